using System;
using System.Windows.Forms;
using CheckLib;
using ObreLia;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Block.SetBlockStatus();
            Console.WriteLine("Blocked after SetBlockStatus: " + Block.GetBlockStatus());
            Block.RemoveBlockStatus();
            Console.WriteLine("Blocked after RemoveBlockStatus: " + Block.GetBlockStatus());

            // Under Mono, GDI+ started before the first control keeps the X display from failing
            // to open now and then on a loaded machine.
            new System.Drawing.Bitmap(1, 1).Dispose();
            Form form = new Form();
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            form.Controls.Add(label);
            int ticks = 0;
            using (ThreadTimer timer = new ThreadTimer(form))
            {
                timer.Interval = 300;
                // Runs on the form's thread, so it may touch the label and close the form.
                timer.Method = () =>
                {
                    ticks++;
                    label.Text = "Tick " + ticks;
                    if (ticks == 5)
                    {
                        form.Close();
                    }
                };
                form.Load += (sender, e) => timer.Start();
                Application.Run(form);
            }
            Console.WriteLine("Window closed after " + ticks + " ticks");
        }
    }
}
