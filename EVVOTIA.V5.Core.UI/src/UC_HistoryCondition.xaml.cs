/*
 * Code-behind for a WPF user control that loads its XAML and scrolls a tree item into view when
 * the selection changes. The handler acts only when the sender is a TreeViewItem.
 */
using EVVOTIA.V5.Shared.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// UC_HistoryCondition.xaml 的交互逻辑
    /// </summary>
    public partial class UC_HistoryCondition : UserControl
    {
        public UC_HistoryCondition()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the event handled stops it from bubbling further. Any other sender type leaves
        /// the event untouched so it keeps routing.
        /// </summary>
        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            TreeViewItem affectedItem = sender as TreeViewItem;
            if (affectedItem != null)
            {
                affectedItem.BringIntoView();
                e.Handled = true;
            }
        }
    }
}
