#region Using Directives

using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using System.Windows.Threading;

#endregion

namespace EVVOTIA.V5.Core.UI
{
    public partial class OrganiseVehiclesAndSelections : Window
    {
        #region Constructors

        /// <summary>
        /// Move, remove, benchmark, OK and Cancel buttons run the view model's commands.
        /// </summary>
        public OrganiseVehiclesAndSelections()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The basket grid takes the view model's columns as added columns and gives its selection
        /// as a list of its own.
        /// </summary>
        private void OrganiseVehiclesAndSelectionsWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OrganiseVehiclesAndSelectionsVM viewModel = e.NewValue as OrganiseVehiclesAndSelectionsVM;
            if (viewModel != null)
            {
                viewModel.SelectedVersions = SelectedVehiclesGrid.SelectedItems;
                UC_ChooseVehicle.AddColumns(SelectedVehiclesGrid, viewModel.ColumnBasketCollection);
            }
        }

        #endregion Constructors
    }
}
