using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_ChooseVehicle.xaml
    /// </summary>
    public partial class UC_ChooseVehicle : UserControl
    {
        public UC_ChooseVehicle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The grids take the view model's columns as added columns and give their basket
        /// selection as a list of their own, so both are handed over here.
        /// </summary>
        private void ChooseVehicleUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChooseVehicleViewModel viewModel = e.NewValue as ChooseVehicleViewModel;
            if (viewModel != null)
            {
                viewModel.SelectedVersions = SelectedVehiclesGrid.SelectedItems;
                AddColumns(VehicleGrid, viewModel.ColumnCollection);
                AddColumns(SelectedVehiclesGrid, viewModel.ColumnBasketCollection);
            }
        }

        internal static void AddColumns(SfDataGrid grid, ObservableCollection<GridColumn> columns)
        {
            grid.Columns.Clear();
            foreach (GridColumn column in columns)
            {
                grid.Columns.Add(column);
            }
            columns.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (GridColumn column in e.NewItems)
                    {
                        grid.Columns.Add(column);
                    }
                }
            };
        }

        /// <summary>
        /// Hands the grid to the command its Tag holds (FilterChangedCommand), which keeps it and
        /// its filters, so that the filters outlast the refreshes of the versions.
        /// </summary>
        private void VehicleGrid_FilterChanged(object sender, GridFilterEventArgs e)
        {
            ((ICommand)((FrameworkElement)sender).Tag).Execute(sender);
        }

        /// <summary>
        /// Expanded is a routed event that bubbles, so this handler also sees expansions of nested
        /// items; only country nodes trigger loading their models.
        /// </summary>
        private void CountryItemsTreeView_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem expandedItem = e.OriginalSource as TreeViewItem;
            if (expandedItem != null)
            {
                if (expandedItem.Header is CountryItem)
                {
                    // The DataContext must be a ChooseVehicleViewModel, or this cast throws.
                    ChooseVehicleViewModel viewModel = (ChooseVehicleViewModel)this.DataContext;
                    CountryItem country = (CountryItem)expandedItem.Header;
                    viewModel.AddModels(country);
                }
            }
        }
    }

}
