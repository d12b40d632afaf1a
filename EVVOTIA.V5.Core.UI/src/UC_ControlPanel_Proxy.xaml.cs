/*
 * Copies a proxy password by hand between a password box and the data context's ProxyPassword:
 * loading fills the box, and each change writes it back.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_ControlPanel_Proxy.xaml
    /// </summary>
    public partial class UC_ControlPanel_Proxy : UserControl
    {
        public UC_ControlPanel_Proxy()
        {
            InitializeComponent();
        }

        private void ProxyPasswordPasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            // A null password shows as an empty box, and DataContext must be a ProxyPageViewModel
            // or the cast throws.
            ProxyPasswordPasswordBox.Password = ((ProxyPageViewModel)DataContext).ProxyPassword ?? string.Empty;
        }

        private void ProxyPasswordPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((ProxyPageViewModel)DataContext).ProxyPassword = ProxyPasswordPasswordBox.Password;
        }
    }
}
