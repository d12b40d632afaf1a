using System.Collections.ObjectModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.V5Monitor.UI
{
    /// <summary>
    /// The user's important notifications, shown above the tray while there are any. A notice's
    /// link (ListItemTemplateSelector) asks the service to restart itself for the tray's own system
    /// notices (200, 212), and shows the other notices' link actions.
    /// </summary>
    public class ImportantNotificationViewModel : Notifier
    {
        /// <summary>
        /// The service's name, as its installer registers it.
        /// </summary>
        private const string V5MonitorServiceName = "V5MonitorService";

        private ObservableCollection<ImportantNotificationItem> _notifications;

        public ImportantNotificationViewModel()
        {
            LinkCommand = new DelegateCommand(item => OpenLink((ImportantNotificationItem)item));
        }

        public ObservableCollection<ImportantNotificationItem> Notifications
        {
            get { return _notifications; }
            set
            {
                _notifications = value;
                OnPropertyChanged("Notifications");
            }
        }

        public DelegateCommand LinkCommand { get; private set; }

        private void OpenLink(ImportantNotificationItem item)
        {
            if (item.Value.MessageId == 200 || item.Value.MessageId == 212)
            {
                V5MonitorApplicationContext.RestartService(V5MonitorServiceName);
            }
            else if (item.Actions != null)
            {
                var window = new ActionSelectionWindow { DataContext = item };
                window.ShowDialog();
            }
        }
    }
}
