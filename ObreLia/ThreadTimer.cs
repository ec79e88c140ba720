using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace ObreLia;
/// <summary>
/// Runs a delegate repeatedly on its own background thread, about every Interval milliseconds. When
/// an owner control is given and needs Invoke, each call is marshaled to that control's thread.
/// </summary>
public class ThreadTimer : IDisposable
{
    private MethodInvoker method;

    private Control ownerControl;

    private int interval;

    private Thread thread;

    private int maxStackSize;

    private CultureInfo culture;

    private ThreadStart threadMethod;

    private ThreadPriority priority;

    private bool stop;

    private bool disposing;

    private bool disposedValue;

    /// <summary>
    /// All constructors share this setup. Defaults are a 100 ms interval, normal priority and no
    /// culture; a stack size of 0 lets Thread use its default size.
    /// </summary>
    private void CreateInstance(MethodInvoker method, Control ownerControl)
    {
        this.ownerControl = ownerControl;
        this.method = method;
        interval = 100;
        thread = null;
        maxStackSize = 0;
        culture = null;
        threadMethod = null;
        priority = ThreadPriority.Normal;
        stop = false;
        disposing = false;
    }

    public ThreadTimer(MethodInvoker method, Control ownerControl)
    {
        CreateInstance(method, ownerControl);
    }

    public ThreadTimer(MethodInvoker method)
    {
        CreateInstance(method, null);
    }

    public ThreadTimer(Control ownerControl)
    {
        CreateInstance(null, ownerControl);
    }

    public MethodInvoker Method
    {
        get
        {
            return method;
        }
        set
        {
            method = value;
        }
    }

    public ThreadPriority Priority
    {
        get
        {
            return priority;
        }
        set
        {
            priority = value;
        }
    }

    public int Interval
    {
        get
        {
            return interval;
        }
        set
        {
            interval = value;
        }
    }

    public int MaxStackSize
    {
        get
        {
            return maxStackSize;
        }
        set
        {
            maxStackSize = value;
        }
    }

    public bool Enabled
    {
        get
        {
            // Returns true only while the worker thread is alive and neither paused nor shutting
            // down, so a thread paused by Stop reports false.
            if (thread != null && thread.IsAlive && !stop && !disposing)
            {
                return true;
            }
            return false;
        }
        set
        {
            if (value)
            {
                Start();
                return;
            }
            Stop();
        }
    }

    /// <summary>
    /// Reports only whether the worker thread is alive, so it stays true while the timer is paused.
    /// </summary>
    public bool ThreadState
    {
        get
        {
            if (thread != null && thread.IsAlive)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The stored culture is applied only when Start creates the thread, so calling this afterwards
    /// leaves a running thread unchanged.
    /// </summary>
    public void SetCulture(CultureInfo culture)
    {
        this.culture = culture;
    }

    private void SetCulture()
    {
        if (culture != null && thread != null)
        {
            thread.CurrentCulture = culture;
            thread.CurrentUICulture = culture;
        }
    }

    /// <summary>
    /// Only the first call creates the thread. Later calls just clear the stop flag so the existing
    /// loop resumes, and this holds while the field still refers to that thread.
    /// </summary>
    public void Start()
    {
        stop = false;
        if (thread == null)
        {
            threadMethod = TimerMethod;
            thread = new Thread(threadMethod, maxStackSize);
            thread.SetApartmentState(ApartmentState.MTA);
            thread.IsBackground = true;
            thread.Priority = priority;
            SetCulture();
            thread.Start();
        }
    }

    public void Stop()
    {
        // This only pauses the timer; the loop keeps polling about every millisecond.
        stop = true;
    }

    /// <summary>
    /// The loop polls roughly every millisecond until disposing is set. Timing uses wall-clock
    /// DateTime.Now differences.
    /// </summary>
    private void TimerMethod()
    {
        DateTime intervalStart = DateTime.Now;
        TimeSpan elapsed;
        bool wasStopped = false;
        IAsyncResult asyncResult = null;
        while (!disposing)
        {
            Thread.Sleep(1);
            if (stop)
            {
                if (!wasStopped)
                {
                    wasStopped = true;
                }
                continue;
            }
            // On resuming, the interval restarts from now. With an Interval of 100, the first call
            // after a resume comes about 100 ms later rather than at once.
            if (wasStopped)
            {
                wasStopped = false;
                intervalStart = DateTime.Now;
                continue;
            }
            try
            {
                elapsed = DateTime.Now - intervalStart;
            }
            catch
            {
                continue;
            }
            // For example, with an Interval of 100 and 40 ms elapsed, this tick is skipped. The
            // clock resets after each call, so calls are spaced by the interval plus the
            // delegate's run time.
            if (elapsed.TotalMilliseconds < interval)
            {
                continue;
            }
            bool marshaled = false;
            // When Invoke is needed but the handle does not exist yet, the tick is dropped instead
            // of running here, and the clock still resets.
            if (ownerControl != null && ownerControl.InvokeRequired)
            {
                marshaled = true;
                if (ownerControl.IsHandleCreated)
                {
                    try
                    {
                        asyncResult = ownerControl.BeginInvoke(method);
                        // Waits for the UI call to finish so calls never overlap, but stops
                        // waiting on Stop or shutdown.
                        while (!asyncResult.IsCompleted)
                        {
                            if (stop || disposing)
                            {
                                break;
                            }
                            Thread.Sleep(1);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Exceptions from the delegate are swallowed, so one failing call does not end the
            // loop.
            if (!marshaled)
            {
                try
                {
                    method();
                }
                catch
                {
                }
            }
            intervalStart = DateTime.Now;
        }
        asyncResult = null;
    }

    /// <summary>
    /// Setting both flags ends the loop after its current pass.
    /// </summary>
    public void ThreadStop()
    {
        stop = true;
        disposing = true;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposedValue)
        {
            return;
        }
        // The thread gets up to 500 ms to leave its loop before Abort is tried. Then all
        // references are dropped, and disposedValue makes any later Dispose do nothing.
        if (disposing)
        {
            if (thread != null)
            {
                if (thread.IsAlive)
                {
                    ThreadStop();
                    thread.Join(500);
                    if (thread.IsAlive)
                    {
                        try
                        {
                            thread.Abort();
                        }
                        catch
                        {
                        }
                    }
                }
                thread = null;
            }
            if (threadMethod != null)
            {
                threadMethod = null;
            }
            if (method != null)
            {
                method = null;
            }
            if (ownerControl != null)
            {
                ownerControl = null;
            }
            maxStackSize = 0;
            interval = 0;
        }
        disposedValue = true;
    }

    public void Dispose()
    {
        Dispose(disposing: true);
    }
}
