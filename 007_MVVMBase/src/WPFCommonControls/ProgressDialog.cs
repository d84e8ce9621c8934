using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SharpLogger;

namespace WPFCommonControls
{
    /// <summary>
    /// Shows a progress bar while a long action runs on a worker thread. The constructor hands the
    /// caller the callback that moves the bar (0-100); StartTask shows the dialog modally until the
    /// action ends.
    /// </summary>
    public class ProgressDialog : Window
    {
        private readonly Func<bool> _action;
        private readonly ProgressBar _progressBar;
        private bool _finished;

        /// <summary>
        /// The action's result; false also when it threw.
        /// </summary>
        public bool TaskSucceed { get; private set; }

        public ProgressDialog(Func<bool> action, ref Action<int> reportProgress, string caption)
        {
            _action = action;
            Title = caption;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            _progressBar = new ProgressBar { Minimum = 0, Maximum = 100, Width = 320, Height = 20, Margin = new Thickness(12) };
            Content = _progressBar;

            reportProgress = ReportProgress;
            // The user cannot close the dialog while the action still runs.
            Closing += (s, e) => e.Cancel = !_finished;
        }

        /// <summary>
        /// Called from the worker thread; the bar is moved on the dialog's own thread.
        /// </summary>
        private void ReportProgress(int progress)
        {
            Dispatcher.BeginInvoke(new Action(() => _progressBar.Value = Math.Max(0, Math.Min(100, progress))));
        }

        /// <summary>
        /// Runs the action once the dialog is shown and returns when it has ended and the dialog
        /// closed.
        /// </summary>
        public void StartTask()
        {
            Loaded += (s, e) => Task.Factory.StartNew(RunAction);
            ShowDialog();
        }

        private void RunAction()
        {
            try
            {
                TaskSucceed = _action();
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                TaskSucceed = false;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _finished = true;
                Close();
            }));
        }
    }
}
