using System.Windows;

namespace EVVOTIA.V5.V5Monitor.Shared.UI
{
    /// <summary>
    /// The notifications the service has for the user, newest first (NotificationViewModel).
    /// </summary>
    public partial class NotificationWindow : Window
    {
        public NotificationWindow()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
