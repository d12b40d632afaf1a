using EVVOTIA.V5.Shared.UI.BaseVM;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Controls;

namespace EVVOTIA.V5.DataUpdate.UI.Control
{
    /// <summary>
    /// UserDataControl.xaml 的交互逻辑
    /// </summary>
    public partial class UserDataControl
    {
        /// <summary>
        /// The three grids, searches and buttons are fields generated from the XAML by
        /// InitializeComponent.
        /// </summary>
        public UserDataControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// handle selection changed event of query/segment files combobox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueriesAndSegmentsFilesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new queries/segments file replaces both grids' rows, so both searches are cleared;
            // clearing only the grid would leave stale text in the search box.
            QueriesDataGrid.SearchHelper.ClearSearch();
            QueriesSearch.SearchText = string.Empty;
            SegmentsDataGrid.SearchHelper.ClearSearch();
            SegmentsSearch.SearchText = string.Empty;
        }

        /// <summary>
        /// handle selection changed event of UDVs files combobox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UDVsFilesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the UDV grid is reset here, because this file list feeds just that column.
            UDVsDataGrid.SearchHelper.ClearSearch();
            UDVsSearch.SearchText = string.Empty;
        }
    }
}
