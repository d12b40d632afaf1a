using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Interaction logic for TalvedexESVA.xaml
    /// </summary>
    public partial class TalvedexESVA : Window
    {
        /// <summary>
        /// InitializeComponent must run first; the controls named in the XAML are null until it
        /// does.
        /// </summary>
        public TalvedexESVA()
        {
            InitializeComponent();

            // The grid's columns are made by the view model from the vehicle headers.
            DataContextChanged += (sender, e) =>
            {
                var viewModel = DataContext as TalvedexESVAViewModel;
                if (viewModel != null)
                    foreach (var column in viewModel.ColumnCollection)
                        VehiclesGrid.Columns.Add(column);
            };

            // Selects the value set the report procedure marked.
            Loaded += (sender, e) =>
            {
                var viewModel = DataContext as TalvedexESVAViewModel;
                if (viewModel != null)
                    viewModel.OnLoadCommand.Execute(null);
            };
        }
    }    
}
