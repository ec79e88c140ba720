using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using ObreLia;
using Xunit;

namespace Tests
{
    // The machines are noisy: waits are generous and the asserts look at counts and threads only.
    public class ThreadTimerTests
    {
        private static bool WaitUntil(Func<bool> condition)
        {
            // The 20-second limit leaves room for slow machines. Returning false rather than
            // throwing lets the calling Assert report the timeout.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }

        [Fact]
        public void Enabled_CallsMethodRepeatedlyOnBackgroundThread_EvenWhenItThrows()
        {
            int calls = 0;
            Thread callThread = null;
            using (ThreadTimer timer = new ThreadTimer(() =>
            {
                callThread = Thread.CurrentThread;
                Interlocked.Increment(ref calls);
                // Every call throws, to show that an exception neither stops the calls nor turns
                // Enabled off.
                throw new InvalidOperationException();
            }))
            {
                timer.Interval = 10;
                timer.Enabled = true;

                Assert.True(WaitUntil(() => calls >= 3));
                Assert.True(timer.Enabled);
                Assert.NotSame(Thread.CurrentThread, callThread);
                Assert.True(callThread.IsBackground);
            }
        }

        [Fact]
        public void StopPausesAndStartResumesOnTheSameThread()
        {
            int calls = 0;
            HashSet<int> threadIds = new HashSet<int>();
            using (ThreadTimer timer = new ThreadTimer(() =>
            {
                lock (threadIds)
                {
                    threadIds.Add(Thread.CurrentThread.ManagedThreadId);
                }
                Interlocked.Increment(ref calls);
            }))
            {
                timer.Interval = 10;
                timer.Start();
                Assert.True(WaitUntil(() => calls >= 3));

                timer.Enabled = false;
                Assert.False(timer.Enabled);
                // ThreadState stays true while disabled, because stopping pauses the thread rather
                // than ending it.
                Assert.True(timer.ThreadState);
                // The first sleep lets a call already under way finish. From then on the count
                // must stay still.
                Thread.Sleep(500);
                int paused = calls;
                Thread.Sleep(500);
                Assert.Equal(paused, calls);

                timer.Start();
                Assert.True(timer.Enabled);
                Assert.True(WaitUntil(() => calls >= paused + 3));
                // A single thread id shows that Start resumed the paused thread rather than
                // creating a new one.
                Assert.Single(threadIds);
            }
        }

        [Fact]
        public void OwnerControl_RunsEveryCallOnTheFormThread()
        {
            List<int> threadIds = new List<int>();
            int formThreadId = Thread.CurrentThread.ManagedThreadId;
            // Under Mono, GDI+ started before the first control keeps the X display from failing
            // to open now and then on a loaded machine.
            new System.Drawing.Bitmap(1, 1).Dispose();
            using (Form form = new Form())
            using (ThreadTimer timer = new ThreadTimer(form))
            {
                timer.Interval = 20;
                timer.Method = () =>
                {
                    lock (threadIds)
                    {
                        threadIds.Add(Thread.CurrentThread.ManagedThreadId);
                        if (threadIds.Count == 3)
                        {
                            // The count check and Close run under the lock so that exactly one
                            // call closes the form, which ends Application.Run.
                            form.Close();
                        }
                    }
                };
                // Starting in Load means the form's message loop is already running when calls
                // start going to its thread.
                form.Load += (sender, e) => timer.Start();
                // Closes the form anyway if the timer never does, so a broken timer fails instead of hanging.
                System.Windows.Forms.Timer guard = new System.Windows.Forms.Timer();
                guard.Interval = 20000;
                guard.Tick += (sender, e) => form.Close();
                guard.Start();

                Application.Run(form);
                Thread.Sleep(300);
            }

            // The check is at least 3, not exactly 3, because a call may still arrive before Close
            // takes effect.
            Assert.True(threadIds.Count >= 3);
            Assert.All(threadIds, id => Assert.Equal(formThreadId, id));
        }

        [Fact]
        public void PriorityAndCultureSetBeforeStart_AreTheTimerThreads()
        {
            // Priority starts at Normal, so if BelowNormal is never applied the assert fails.
            ThreadPriority priority = ThreadPriority.Normal;
            CultureInfo culture = null;
            CultureInfo uiCulture = null;
            ManualResetEvent called = new ManualResetEvent(false);
            using (ThreadTimer timer = new ThreadTimer(() =>
            {
                priority = Thread.CurrentThread.Priority;
                culture = Thread.CurrentThread.CurrentCulture;
                uiCulture = Thread.CurrentThread.CurrentUICulture;
                called.Set();
            }))
            {
                timer.Priority = ThreadPriority.BelowNormal;
                timer.SetCulture(new CultureInfo("fr-FR"));
                timer.Start();

                // The wait is bounded, so a timer that never fires fails the test instead of
                // hanging it.
                Assert.True(called.WaitOne(20000));
            }

            Assert.Equal(ThreadPriority.BelowNormal, priority);
            Assert.Equal("fr-FR", culture.Name);
            Assert.Equal("fr-FR", uiCulture.Name);
        }

        [Fact]
        public void ThreadStopEndsForGood_AndDisposeEndsARunningTimerOnce()
        {
            int stoppedCalls = 0;
            ThreadTimer stopped = new ThreadTimer(() => Interlocked.Increment(ref stoppedCalls));
            stopped.Interval = 10;
            stopped.Start();
            Assert.True(WaitUntil(() => stoppedCalls >= 2));

            // ThreadStop ends the thread for good. The later Start must produce no calls and leave
            // ThreadState false.
            stopped.ThreadStop();
            Assert.True(WaitUntil(() => !stopped.ThreadState));
            int afterStop = stoppedCalls;
            stopped.Start();
            Thread.Sleep(500);
            Assert.Equal(afterStop, stoppedCalls);
            Assert.False(stopped.ThreadState);

            int disposedCalls = 0;
            ThreadTimer disposed = new ThreadTimer(() => Interlocked.Increment(ref disposedCalls));
            disposed.Interval = 10;
            disposed.Start();
            Assert.True(WaitUntil(() => disposedCalls >= 2));

            disposed.Dispose();
            // The count is taken once Dispose returns. No call may follow it.
            int afterDispose = disposedCalls;
            Thread.Sleep(500);
            Assert.Equal(afterDispose, disposedCalls);
            Assert.False(disposed.ThreadState);
            // A second Dispose must not throw.
            disposed.Dispose();
        }
    }
}
