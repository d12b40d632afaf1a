/*
 * Window code-behind that closes either from its button or when a data context implementing
 * ICloseable raises RequestClose.
 */
#region Using

using EVVOTIA.V5.DataUpdate.UI.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;

#endregion Using

namespace EVVOTIA.V5.DataUpdate.UI.View
{
    /// <summary>
    /// Interaction logic for UninstallDatabase.xaml
    /// </summary>
    public partial class UninstallDatabase : Window
    {
        public UninstallDatabase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the window directly, without going through the view model.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void wUninstallDatabase_Activated(object sender, EventArgs e)
        {
            // The type check lets the window activate with a data context that has no close
            // request; in that case no view-model close is wired.
            if (DataContext is ICloseable)
                (DataContext as ICloseable).RequestClose += ((_, __) => Close());
        }
    }
}
