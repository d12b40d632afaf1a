/*
 * Window code-behind that closes itself when its data context raises RequestClose through
 * ICloseable, wiring that subscription on activation.
 */
#region Using

using EVVOTIA.V5.DataUpdate.UI.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using Microsoft.Practices.Unity;

#endregion

namespace EVVOTIA.V5.DataUpdate.UI.View
{
    /// <summary>
    /// Interaction logic for SystemSettings.xaml
    /// </summary>
    public partial class SystemSettings : Window
    {

        public SystemSettings()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Hooks the view model's close request to Close; DataContext must already implement
        /// ICloseable here, because the as-cast result is used without a check.
        /// </summary>
        private void SystemSettings_Activated(object sender, EventArgs e)
        {
            (DataContext as ICloseable).RequestClose += ((_, __) => Close());

            return;
        }
    }
}
