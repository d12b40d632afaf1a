using System.Windows;
using System.Windows.Controls;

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
