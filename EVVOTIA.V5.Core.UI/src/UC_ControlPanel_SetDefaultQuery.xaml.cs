/*
 * Code-behind for the default query page that forwards drop-down opening to the page's
 * SetDefaultQueryPageViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    public partial class UC_ControlPanel_SetDefaultQuery : UserControl
    {
        

        #region Construct
        /// <summary>
        /// Set default query constructor
        /// </summary>
        public UC_ControlPanel_SetDefaultQuery()
        {
            InitializeComponent();
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // This cast throws if the page's DataContext is not a SetDefaultQueryPageViewModel.
            SetDefaultQueryPageViewModel setDefaultQueryPageViewModel = (SetDefaultQueryPageViewModel)DataContext;
            ComboBox comboBox = (ComboBox)sender;

            // The combo box's own DataContext is the row item, so the view model learns which row
            // opened.
            setDefaultQueryPageViewModel.DropDownOpened(comboBox.DataContext);
            // This runs after the view model call, so the combo box shows whatever selection that
            // call left.
            comboBox.SelectedItem = setDefaultQueryPageViewModel.SelectedDBQueryDetails.SelectedQuery;
        }
        #endregion
    }
}
