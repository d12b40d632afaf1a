// Stands in for SfDataGrid of the Syncfusion WPF grid (not served). The control shows WPF's own
// DataGrid over a view of its own of ItemsSource: its GridColumns (declared, or made from the
// items' properties when AutoGenerateColumns is on) become the DataGrid's columns, a click on a
// header sorts (through the column's SortComparer when it has one), the columns' filter predicates
// filter the rows (FilterChanged follows each ClearFilter(s) and View.RefreshFilter), and
// SelectedItems follows the DataGrid's selection both ways. View gives the rows as shown. The grid
// does not edit (a cell edits through its column's CellTemplate) and has no filter or search boxes
// of its own: filters come from the columns' FilterPredicates.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.Data;
using Syncfusion.Windows.Data;

namespace Syncfusion.UI.Xaml.Grid
{
    public class SfDataGrid : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid),
            new PropertyMetadata(null, (d, e) => ((SfDataGrid)d).OnItemsSourceChanged()));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(SfDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(SfDataGrid),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register(
            nameof(AutoGenerateColumns), typeof(bool), typeof(SfDataGrid),
            new PropertyMetadata(true, (d, e) => ((SfDataGrid)d).GenerateColumns()));

        public static readonly DependencyProperty RowHeaderWidthProperty = DependencyProperty.Register(
            nameof(RowHeaderWidth), typeof(double), typeof(SfDataGrid), new PropertyMetadata(double.NaN));

        private readonly RowsGrid grid = new RowsGrid();
        private ICollectionView rows;
        private bool syncingSelection;

        public SfDataGrid()
        {
            Columns = new GridColumnCollection();
            Columns.CollectionChanged += OnColumnsChanged;
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += OnSelectedItemsChanged;
            SearchHelper = new SearchHelper();

            Focusable = false;
            grid.AutoGenerateColumns = false;
            grid.IsReadOnly = true;
            grid.SetBinding(DataGrid.SelectedItemProperty, new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
            grid.SetBinding(DataGrid.SelectedIndexProperty, new Binding(nameof(SelectedIndex)) { Source = this, Mode = BindingMode.TwoWay });
            grid.SetBinding(DataGrid.RowHeaderWidthProperty, new Binding(nameof(RowHeaderWidth)) { Source = this });
            grid.Sorting += OnSorting;
            grid.SelectionChanged += OnGridSelectionChanged;
            Content = grid;
        }

        /// <summary>Raised when the rows selected change, before SelectedItems follows.</summary>
        public event EventHandler<GridSelectionChangingEventArgs> SelectionChanging;

        /// <summary>Raised when the columns' filters have been applied again.</summary>
        public event EventHandler<GridFilterEventArgs> FilterChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>When on, each property of the items without a column of its own gets a text column.</summary>
        public bool AutoGenerateColumns
        {
            get { return (bool)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        public double RowHeaderWidth
        {
            get { return (double)GetValue(RowHeaderWidthProperty); }
            set { SetValue(RowHeaderWidthProperty, value); }
        }

        public GridColumnCollection Columns { get; }

        /// <summary>The items of the rows selected, in the order they were selected.</summary>
        public ObservableCollection<object> SelectedItems { get; }

        /// <summary>The rows as shown (filtered and sorted); null while there is no ItemsSource.</summary>
        public RecordsView View { get; private set; }

        public SearchHelper SearchHelper { get; }

        /// <summary>Removes the filter predicates of every column and shows all rows again.</summary>
        public void ClearFilters()
        {
            foreach (var column in Columns)
            {
                column.FilterPredicates.Clear();
            }
            RefreshFilters();
        }

        /// <summary>Removes the filter predicates of the column with this mapping name.</summary>
        public void ClearFilter(string mappingName)
        {
            Columns[mappingName]?.FilterPredicates.Clear();
            RefreshFilters();
        }

        /// <summary>Applies the filters again and tells so.</summary>
        private void RefreshFilters()
        {
            ApplyFilters();
            FilterChanged?.Invoke(this, new GridFilterEventArgs());
        }

        /// <summary>Keeps the rows whose values pass the filter predicates of every column that has some.</summary>
        internal void ApplyFilters()
        {
            if (!grid.Items.CanFilter)
            {
                return;
            }
            var filtered = Columns.Where(c => c.FilterPredicates.Count > 0).ToList();
            grid.Items.Filter = filtered.Count == 0 ? null : (Predicate<object>)(item => filtered.All(c => c.Accepts(item)));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            GenerateColumns();
        }

        private void OnItemsSourceChanged()
        {
            // A view of the grid's own, so that its sorting and filters leave other views of the items alone.
            rows = ItemsSource == null ? null : new CollectionViewSource { Source = ItemsSource }.View;
            grid.ItemsSource = rows;
            View = rows == null ? null : new RecordsView(grid.Items, () => Columns, RefreshFilters);
            GenerateColumns();
            ApplyFilters();
        }

        /// <summary>Makes the columns of the items' properties once the grid's declared columns are in.</summary>
        private void GenerateColumns()
        {
            if (!IsInitialized)
            {
                return;
            }
            foreach (var column in Columns.Where(c => c.IsAutoGenerated).ToList())
            {
                Columns.Remove(column);
            }
            var properties = AutoGenerateColumns ? ((IItemProperties)grid.Items).ItemProperties : null;
            if (properties == null)
            {
                return;
            }
            foreach (var property in properties.Where(p => Columns[p.Name] == null))
            {
                Columns.Add(new GridTextColumn { MappingName = property.Name, IsAutoGenerated = true });
            }
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            grid.Columns.Clear();
            foreach (var column in Columns)
            {
                grid.Columns.Add(column.ShowColumn());
            }
        }

        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            var column = Columns.FirstOrDefault(c => c.DataGridColumn == e.Column);
            var view = rows as ListCollectionView;
            if (column?.SortComparer == null || view == null)
            {
                return;
            }
            e.Handled = true;
            var direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            foreach (var other in grid.Columns)
            {
                other.SortDirection = null;
            }
            e.Column.SortDirection = direction;
            var directed = column.SortComparer as ISortDirection;
            if (directed != null)
            {
                directed.SortDirection = direction;
            }
            // A comparer that knows the direction orders for it; the others are reversed here.
            int sign = directed == null && direction == ListSortDirection.Descending ? -1 : 1;
            view.CustomSort = new ItemComparer((x, y) => sign * column.SortComparer.Compare(column.ValueOf(x), column.ValueOf(y)));
        }

        private void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events of controls inside the cells bubble up through the grid too.
            if (e.OriginalSource != grid)
            {
                return;
            }
            SelectionChanging?.Invoke(this, new GridSelectionChangingEventArgs());
            if (syncingSelection)
            {
                return;
            }
            syncingSelection = true;
            try
            {
                foreach (var item in e.RemovedItems)
                {
                    SelectedItems.Remove(item);
                }
                foreach (var item in e.AddedItems.Cast<object>().Where(i => !SelectedItems.Contains(i)))
                {
                    SelectedItems.Add(item);
                }
            }
            finally
            {
                syncingSelection = false;
            }
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (syncingSelection)
            {
                return;
            }
            syncingSelection = true;
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    grid.UnselectAll();
                    return;
                }
                foreach (var item in e.OldItems ?? new object[0])
                {
                    grid.SelectedItems.Remove(item);
                }
                foreach (var item in e.NewItems ?? new object[0])
                {
                    grid.SelectedItems.Add(item);
                }
            }
            finally
            {
                syncingSelection = false;
            }
        }

        /// <summary>The DataGrid shown, whose rows are DataRowBase.</summary>
        private class RowsGrid : DataGrid
        {
            protected override DependencyObject GetContainerForItemOverride()
            {
                return new DataRowBase();
            }
        }

        private class ItemComparer : IComparer
        {
            private readonly Comparison<object> comparison;

            public ItemComparer(Comparison<object> comparison)
            {
                this.comparison = comparison;
            }

            public int Compare(object x, object y)
            {
                return comparison(x, y);
            }
        }
    }

    /// <summary>The columns of a grid; a column can also be found by its mapping name.</summary>
    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        /// <summary>The column with this mapping name, or null.</summary>
        public GridColumn this[string mappingName]
        {
            get { return this.FirstOrDefault(c => c.MappingName == mappingName); }
        }
    }

    public class GridSelectionChangingEventArgs : EventArgs
    {
    }

    public class GridFilterEventArgs : EventArgs
    {
    }

    /// <summary>A row of the grid.</summary>
    public class DataRowBase : DataGridRow
    {
        /// <summary>The item the row shows.</summary>
        public object RowData
        {
            get { return Item; }
        }
    }

    /// <summary>The grid has no search of its own, so there is never a search to clear.</summary>
    public class SearchHelper
    {
        public void ClearSearch()
        {
        }
    }
}
