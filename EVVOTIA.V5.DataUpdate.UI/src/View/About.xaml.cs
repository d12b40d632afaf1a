/*
 * A WPF window that loads its XAML-defined content and closes itself when its one click handler
 * runs.
 */
using EVVOTIA.V5.DataUpdate.UI.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM;
using Microsoft.Practices.Unity;
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.DataUpdate.UI.View
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void button_Cancel100_Click(object sender, RoutedEventArgs e)
        {
            // Closing returns control to any caller that opened this window with ShowDialog.
            this.Close();
        }
    }
}
