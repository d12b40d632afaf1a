using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// How the grid sizes its columns: AutoWithLastColumnFill sizes each column to its cells and
    /// lets the last fill the rest of the width.
    /// </summary>
    public enum GridColumnSizing
    {
        None,
        AutoWithLastColumnFill
    }

    /// <summary>
    /// The data grid of the dialogs.
    /// </summary>
    public class EVVOTIADataGrid : SfDataGrid
    {
        public static readonly DependencyProperty GridColumnSizingProperty =
            DependencyProperty.Register("GridColumnSizing", typeof(GridColumnSizing), typeof(EVVOTIADataGrid),
                new PropertyMetadata(GridColumnSizing.None, (d, e) => ((EVVOTIADataGrid)d).SizeColumns()));

        public EVVOTIADataGrid()
        {
            Columns.CollectionChanged += (sender, e) => SizeColumns();
        }

        public GridColumnSizing GridColumnSizing
        {
            get => (GridColumnSizing)GetValue(GridColumnSizingProperty);
            set => SetValue(GridColumnSizingProperty, value);
        }

        private void SizeColumns()
        {
            if (GridColumnSizing != GridColumnSizing.AutoWithLastColumnFill || !(Content is DataGrid grid))
            {
                return;
            }
            for (var i = 0; i < grid.Columns.Count; i++)
            {
                grid.Columns[i].Width = i == grid.Columns.Count - 1 ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.SizeToCells;
            }
        }
    }
}
