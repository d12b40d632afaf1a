using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI.Segmentation.View
{
    /// <summary>
    /// Interaction logic for SegmentManagerConditions.xaml
    /// </summary>
    public partial class ConditionsMainWindow : Window
    {
        /// <summary>
        /// Condition list, schema tree and global flag bind to the view model the caller sets.
        /// </summary>
        public ConditionsMainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tree's selection is read-only to bindings, so the chosen schema item is passed on here.
        /// </summary>
        private void SchemaItemsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((ViewModel.SegmentManagerConditionsViewModel)DataContext).SelectedSchemaItem = e.NewValue as SchemaItem;
        }
    }
}
