/*
 * A WPF window whose constructor loads its layout from XAML and whose Cancel handler dismisses it.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.V5Monitor.UI.View
{
    /// <summary>
    /// Interaction logic for UpdateEmailNotificationSvcConsentWindow.xaml
    /// </summary>
    public partial class UpdateEmailNotificationServiceConsentWindow : Window
    {
        public UpdateEmailNotificationServiceConsentWindow()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window without setting DialogResult.
            this.Close();
        }
    }
}
