using System.Collections.Generic;
using System.Windows;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.V5Monitor.Shared.Helper;

namespace EVVOTIA.V5.V5Monitor.UI.ViewModel
{
    /// <summary>
    /// The V5 Monitor's settings, as the service gave them to the tray: the window edits a copy, and
    /// OK saves it through the service and into the tray's; Cancel leaves the tray's as they were.
    /// </summary>
    public class SettingsViewModel : ViewBaseModel<SettingsViewModel>
    {
        private readonly V5MonitorConfiguration _traySettings;

        public SettingsViewModel(V5MonitorConfiguration settings)
        {
            _traySettings = settings;
            Settings = new V5MonitorConfiguration();
            Settings.CopyPropertyValues(settings);
        }

        public V5MonitorConfiguration Settings { get; private set; }

        /// <summary>
        /// The periods the service deletes older notifications after.
        /// </summary>
        public IList<string> KeepNotificationsPeriods { get; } = new[] { "1 day", "3 days", "7 days", "1 month", "3 months", "6 months", "12 months", "forever" };

        /// <summary>
        /// Saves the settings and closes the window; when the service does not take them, says that
        /// it is not running and leaves the window open.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            if (V5MonitorApplicationContext.SaveSettings(Settings))
            {
                _traySettings.CopyPropertyValues(Settings);
                base.ExecuteOKCommand(parameter);
            }
            else
            {
                StylesManager.ShowNotification<Window>(null, 212, new[] { "" });
            }
        }
    }
}
