using System.Windows;

namespace EVVOTIA.V5.V5Monitor.UI
{
    /// <summary>
    /// The important notifications, in the corner of the screen above the tray.
    /// </summary>
    public partial class ImportantNotificationWindow : Window
    {
        public ImportantNotificationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Puts the window in the bottom right corner of the work area, by its size now.
        /// </summary>
        public void ResetPosition()
        {
            Rect workArea = SystemParameters.WorkArea;
            Left = workArea.Right - ActualWidth;
            Top = workArea.Bottom - ActualHeight;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ResetPosition();
        }
    }
}
