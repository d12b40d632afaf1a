using System.Windows;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.Languages;
using Syncfusion.UI.Xaml.Grid;
using EVVOTIA.V5.Shared.Settings;
using System.Windows.Controls;
using log4net.Config;
using System.Windows.Threading;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Interaction logic for MelvirixGapChart.xaml
    /// </summary>
    public partial class MelvirixGapChart : Window
    {

        #region INITILIZE
        public MelvirixGapChart()
        {
            // Must run first: the named elements, such as VehiclesGrid and the radio buttons, stay
            // null until the XAML is loaded.
            InitializeComponent();

            // The grid's columns are made by the view model from the vehicle headers.
            DataContextChanged += (sender, e) =>
            {
                var viewModel = DataContext as MelvirixGapChartViewModel;
                if (viewModel != null)
                    foreach (var column in viewModel.ColumnCollection)
                        VehiclesGrid.Columns.Add(column);
            };
        }
        #endregion
    }

}
