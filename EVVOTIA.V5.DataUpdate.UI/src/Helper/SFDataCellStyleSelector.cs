/*
 * Gives grid cells the InstalledCellStyle resource when the bound item's IsInstalled is true; the
 * dynamic lookup throws at runtime if the item lacks that property.
 */
using Syncfusion.UI.Xaml.Grid;
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    public class SFDataCellStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            dynamic rowData = item;
            if (rowData.IsInstalled)
            {
                return Application.Current.Resources["InstalledCellStyle"] as Style;
            }
            return base.SelectStyle(item, container);
        }
    }
}
