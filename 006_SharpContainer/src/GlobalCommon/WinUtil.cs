using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SharpLogger;

namespace GlobalCommon
{
    /// <summary>
    /// Window helpers shared by the dialogs.
    /// </summary>
    public static class WinUtil
    {
        // How often, and how long, the message box is looked for.
        private const int PollInterval = 50;
        private static readonly TimeSpan SearchTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Called just before MessageBox.Show: once the message box with this caption appears on
        /// the calling thread, it is centred on the screen and brought to the front. The search
        /// runs on a WinForms timer, which the message box's own message loop drives, and stops
        /// when the box is found or after SearchTime.
        /// </summary>
        public static void FindAndMoveMsgBox(string caption)
        {
            var started = DateTime.Now;
            var timer = new Timer { Interval = PollInterval };
            timer.Tick += (sender, e) =>
            {
                Form box = null;
                try
                {
                    // Forms of other threads are left alone: this thread shows the box.
                    box = Application.OpenForms.Cast<Form>().ToArray()
                        .FirstOrDefault(f => !f.InvokeRequired && f.Visible && f.Text == caption);
                }
                catch (InvalidOperationException)
                {
                    // The list of open forms changed while it was read; look again on the next tick.
                }

                if (box == null && DateTime.Now - started < SearchTime) return;

                timer.Stop();
                timer.Dispose();
                if (box == null)
                {
                    Log.Debug("Message box \"{0}\" not found", caption);
                    return;
                }

                var area = Screen.FromControl(box).WorkingArea;
                box.Location = new Point(area.Left + (area.Width - box.Width) / 2, area.Top + (area.Height - box.Height) / 2);
                box.TopMost = true;
                box.BringToFront();
                box.Activate();
            };
            timer.Start();
        }
    }
}
