using EVVOTIA.V5.DataUpdate.UI.ViewModel;
using Syncfusion.UI.Xaml.Grid;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace EVVOTIA.V5.DataUpdate.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            //Max Height set programmaticaly
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Every cell of a column that already has a cell style gets a double-click handler,
        /// wrapped in a derived style based on the existing one. Columns with no cell style are
        /// skipped, so double-clicking their cells does nothing.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The databases' list is filled from other threads (the grid's loading task and the
            // service's callbacks), so the grid's view takes its changes through the dispatcher.
            var databases = ((MainViewModel)DataContext).Databases;
            BindingOperations.EnableCollectionSynchronization(databases, databases);

            (databaseListDataGrid.Columns.ToList()).ForEach(c =>
            {
                if (c.CellStyle == null)
                {
                    return;
                }

                // A derived style is built rather than adding to the existing one. Its setters
                // can't be changed once the style has been sealed in use.
                var newStyle = new Style
                {
                    BasedOn = c.CellStyle,
                    TargetType = typeof(GridCell)
                };
                var gridCellMouseDoubleClick = new EventSetter
                {
                    Event = GridCell.MouseDoubleClickEvent,
                    Handler = new MouseButtonEventHandler(GridCell_MouseDoubleClick)
                };
                newStyle.Setters.Add(gridCellMouseDoubleClick);

                c.CellStyle = newStyle;
            });
        }

        void ucTitleBar_VisibleState(object sender, RoutedEventArgs e)
        {
            // This is only applied when the window is maximized, and it also overrides the
            // MaxHeight set in the constructor.
            if (WindowState.Maximized == WindowState)
            {
                //MaxHeight is decreased programmaticaly to eliminate showing of vertical scrollbar when window is maximized
                this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight - 10;
                this.Height = SystemParameters.MaximizedPrimaryScreenHeight - 10;
            }
        }

        /// <summary>
        /// The double-click opens the editable properties of the database in that row. Cells whose
        /// DataContext is not a DatabaseViewModel are ignored.
        /// </summary>
        private void GridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is GridCell))
            {
                return;
            }

            var gridCell = sender as GridCell;

            if (gridCell.DataContext is DatabaseViewModel dataContext)
            {
                dataContext.ShowDBEditableProperties(null);
            }
        }

        /// <summary>
        /// Filters and searches in the updates grid and in every export/import grid are reset, so
        /// criteria from the previous database don't carry over to the next one.
        /// </summary>
        private void DataGrid_SelectionChanging(object sender, GridSelectionChangingEventArgs e)
        {
            gdDBUpdates.ClearFilters();

            exportUserDataControl.ExportQueriesDataGrid.ClearFilters();
            exportUserDataControl.ExportQueriesDataGrid.SearchHelper.ClearSearch();
            exportUserDataControl.ExportQueriesSearch.SearchText = string.Empty;

            exportUserDataControl.ExportSegmentsDataGrid.ClearFilters();
            exportUserDataControl.ExportSegmentsDataGrid.SearchHelper.ClearSearch();
            exportUserDataControl.ExportSegmentsSearch.SearchText = string.Empty;

            exportUserDataControl.ExportUDVsDataGrid.ClearFilters();
            exportUserDataControl.ExportUDVsDataGrid.SearchHelper.ClearSearch();
            exportUserDataControl.ExportUDVsSearch.SearchText = string.Empty;

            importUserDataControl.ImportQueriesDataGrid.ClearFilters();
            importUserDataControl.ImportQueriesDataGrid.SearchHelper.ClearSearch();
            importUserDataControl.ImportQueriesSearch.SearchText = string.Empty;

            importUserDataControl.ImportSegmentsDataGrid.ClearFilters();
            importUserDataControl.ImportSegmentsDataGrid.SearchHelper.ClearSearch();
            // The import segments step resets ImportQueriesSearch a second time, not a segments
            // search box.
            importUserDataControl.ImportQueriesSearch.SearchText = string.Empty;

            importUserDataControl.ImportUDVsDataGrid.ClearFilters();
            importUserDataControl.ImportUDVsDataGrid.SearchHelper.ClearSearch();
            importUserDataControl.ImportUDVsSearch.SearchText = string.Empty;
        }

        private void ExportUserDataControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //If we dont so this, the UDV columns remain after database selection changes
            //and then when the Syncfusion ICollectionView CollectionChanged runs, it fails as you cant add/remove columns whilst notifications are being sent
            this.exportUserDataControl.ExportUDVsDataGrid.Columns.Clear();
        }

        private void ImportUserDataControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //If we dont so this, the UDV columns remain after database selection changes
            //and then when the Syncfusion ICollectionView CollectionChanged runs, it fails as you cant add/remove columns whilst notifications are being sent
            this.importUserDataControl.ImportUDVsDataGrid.Columns.Clear();
        }

        private void DeleteUserDataControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //If we dont so this, the UDV columns remain after database selection changes
            //and then when the Syncfusion ICollectionView CollectionChanged runs, it fails as you cant add/remove columns whilst notifications are being sent
            this.deleteUserDataControl.UDVsDataGrid.Columns.Clear();
        }
    }
}
