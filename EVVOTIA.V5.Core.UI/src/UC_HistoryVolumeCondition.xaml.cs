using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_HistoryVolumeCondition.xaml
    /// </summary>
    public partial class UC_HistoryVolumeCondition : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UC_HistoryVolumeCondition()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ensures that the selected year-tree-item is brought into view
        /// </summary>
        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            // The handler is attached through a style setter on every TreeViewItem, so sender is
            // the item that raised Selected.
            var treeViewItem = sender as TreeViewItem;
            if (treeViewItem != null)
            {
                treeViewItem.BringIntoView();
                // Selected bubbles up through parent items; marking it handled stops each ancestor
                // from also scrolling itself into view.
                e.Handled = true;
            }
        }
    }
}
