/*
 * Sets the application-wide wait cursor and clears it from a timer that fires once the dispatcher
 * reaches idle priority.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace EVVOTIA.V5.Shared.UI.Styles.UtiHelper
{
    /// <summary>
    /// Shows the wait cursor until the application is idle again.
    /// </summary>
    public static class UiServices
    {
        private static bool _isBusy;

        public static void SetBusyState()
        {
            // Calls while busy do nothing, so only one timer is pending; without an application
            // there is no dispatcher to clear the cursor.
            if (_isBusy || Application.Current == null)
            {
                return;
            }

            _isBusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            // A zero interval at ApplicationIdle priority fires once queued work has run; stopping
            // the timer makes it fire once.
            new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, (sender, e) =>
            {
                ((DispatcherTimer)sender).Stop();
                Mouse.OverrideCursor = null;
                _isBusy = false;
            }, Application.Current.Dispatcher);
        }
    }
}
