using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Grid;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    /// <summary>
    /// What the context menu commands do to the grid given as their parameter.
    /// </summary>
    public static partial class ContextMenuCommands
    {
        /// <summary>
        /// Turns the columns' filtering on or off; off clears the filters set.
        /// </summary>
        private static void OnToggleFilteringClicked(object parameter)
        {
            var grid = parameter as SfDataGrid;
            if (grid == null)
            {
                return;
            }
            bool allow = !grid.Columns.Any(c => c.AllowFiltering);
            foreach (var column in grid.Columns)
            {
                column.AllowFiltering = allow;
            }
            if (!allow)
            {
                grid.ClearFilters();
            }
        }

        /// <summary>
        /// Groups the rows by the first column, or ungroups them.
        /// </summary>
        private static void OnToggleGroupingClicked(object parameter)
        {
            var grid = parameter as SfDataGrid;
            var rows = grid == null ? null : grid.Content as ItemsControl;
            if (rows == null || grid.Columns.Count == 0)
            {
                return;
            }
            if (rows.Items.GroupDescriptions.Count > 0)
            {
                rows.Items.GroupDescriptions.Clear();
            }
            else
            {
                rows.Items.GroupDescriptions.Add(new PropertyGroupDescription(grid.Columns[0].MappingName));
            }
        }
    }
}
