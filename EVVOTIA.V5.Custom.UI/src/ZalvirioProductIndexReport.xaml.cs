/*
 * Code-behind for a WPF window whose only logic runs after the window has loaded. At that point it
 * looks for a ZalvirioProductIndexReportViewModel in the DataContext and, if it finds one,
 * executes that view model's OnLoadCommand with a null parameter.
 */
using System.Windows;
using System.Windows.Controls;


using System.Windows.Media.Animation;


using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.BaseVM;






using Syncfusion.UI.Xaml.Grid;
using System.Windows.Forms;
using log4net;
using System.Windows.Threading;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;


namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Interaction logic for ZalvirioProductIndexReport.xaml
    /// </summary>
    public partial class ZalvirioProductIndexReport : Window
    {
        #region Construction and Initialization

        public ZalvirioProductIndexReport()
        {
            InitializeComponent();

            // Selects the value set the report procedure marked.
            Loaded += (sender, e) =>
            {
                // The as-cast gives null when no DataContext is set or it holds another type, so
                // the command is then skipped instead of throwing.
                var viewModel = DataContext as ZalvirioProductIndexReportViewModel;
                if (viewModel != null)
                    viewModel.OnLoadCommand.Execute(null);
            };

        }
     

        #endregion


    }
}
