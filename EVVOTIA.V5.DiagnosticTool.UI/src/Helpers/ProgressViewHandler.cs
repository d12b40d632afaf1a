/*
 * Shows a progress window on a dedicated STA thread running its own dispatcher loop, so the window
 * stays responsive while the calling thread is busy. Close later shuts it down from the caller's
 * thread, so Show must be called first. A ManualResetEvent set by the worker thread tells Close
 * when the window and its dispatcher exist.
 */
using EVVOTIA.V5.DiagnosticTool.UI.Views;
using System;
using System.Threading;
using System.Windows.Threading;

namespace EVVOTIA.V5.DiagnosticTool.UI.Helpers
{
    public class ProgressViewHandler
    {
        #region Private Members.

        /// <summary>The progress bar thread</summary>
        private Thread _progressThread;

        /// <summary>Progress bar view</summary>
        private ProgressView _progressView;

        /// <summary>Signalled once the progress view is shown and its dispatcher exists</summary>
        private ManualResetEvent _progressReady;

        #endregion // Private Members.

        #region Public Methods

        /// <summary>
        /// Display the processing view
        /// </summary>
        /// <param name="title">Title in view</param>
        /// <param name="pleaseWait">Message in view</param>
        /// <returns>Was successful</returns>
        public bool Show(string title, string pleaseWait)
        {
            try
            {
                // Kept in a local as well as the field so the lambda signals the event created by
                // this call.
                ManualResetEvent progressReady = new ManualResetEvent(false);
                this._progressReady = progressReady;
                this._progressThread = new Thread(() =>
                {
                    this._progressView = new ProgressView();
                    ProgressViewModel progressViewModel = new ProgressViewModel(title, pleaseWait);
                    this._progressView.Topmost = false;
                    this._progressView.DataContext = progressViewModel;
                    this._progressView.Show();
                    progressReady.Set();
                    // Runs the thread's message loop until Close calls InvokeShutdown; without it
                    // the window would get no input or redraws.
                    Dispatcher.Run();
                });
                // WPF windows require a single-threaded apartment thread.
                this._progressThread.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the process alive once the application shuts
                // down.
                this._progressThread.IsBackground = true;
                this._progressThread.Priority = ThreadPriority.Highest;
                this._progressThread.Start();

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Close the processing view
        /// </summary>
        /// <returns>Was successful</returns>
        public bool Close()
        {
            try
            {
                if (this._progressThread != null)
                {
                    // Close the progress view
                    this._progressReady.WaitOne();
                    // Invoke runs the close on the thread that owns the window and blocks until it
                    // is done.
                    Dispatcher.FromThread(this._progressThread).Invoke(delegate
                    {
                        if (this._progressView != null)
                        {
                            this._progressView.Close();
                            this._progressView = null;
                        }
                    });

                    // Shutdown the dispatcher
                    Dispatcher.FromThread(this._progressThread).InvokeShutdown();
                    this._progressThread = null;
                    return true;
                }
            }
            catch (Exception)
            {
            }

            // Also reached when Show was never called or Close already ran, since _progressThread
            // is then null.
            return false;
        }

        #endregion // Public Methods
    }
}
