using System.Windows.Controls;

namespace EVVOTIA.V5.DataUpdate.UI.Control
{
    /// <summary>
    /// Import of queries, segments and user-defined vehicles from a file uploaded to the service.
    /// </summary>
    public partial class ImportUserDataControl
    {
        public ImportUserDataControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Another file replaces both grids' rows, so both searches are cleared.
        /// </summary>
        private void QueriesAndSegmentsFilesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ImportQueriesDataGrid.SearchHelper.ClearSearch();
            ImportQueriesSearch.SearchText = string.Empty;
            ImportSegmentsDataGrid.SearchHelper.ClearSearch();
            ImportSegmentsSearch.SearchText = string.Empty;
        }

        private void UDVsFilesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ImportUDVsDataGrid.SearchHelper.ClearSearch();
            ImportUDVsSearch.SearchText = string.Empty;
        }
    }
}
