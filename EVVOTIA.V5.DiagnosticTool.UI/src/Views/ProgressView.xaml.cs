using System.Windows;

namespace EVVOTIA.V5.DiagnosticTool.UI.Views
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml: a busy window whose title and message come from a
    /// ProgressViewModel.
    /// </summary>
    public partial class ProgressView : Window
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
