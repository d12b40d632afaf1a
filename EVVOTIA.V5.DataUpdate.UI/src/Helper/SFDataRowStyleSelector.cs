/*
 * Gives grid rows the InstalledRowStyle resource when the row's data has IsInstalled set to true.
 * The item must be a DataRowBase whose RowData has IsInstalled, which is resolved at runtime.
 */
using Syncfusion.UI.Xaml.Grid;
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    public class SFDataRowStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            DataRowBase dataRow = item as DataRowBase;
            dynamic rowData = dataRow.RowData;
            if (rowData.IsInstalled)
            {
                return Application.Current.Resources["InstalledRowStyle"] as Style;
            }
            return base.SelectStyle(item, container);
        }
    }
}
