using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The full summarised value analysis dialog: its options and the report's tab pages.
    /// </summary>
    public partial class WELVEDEXValueAnalysisFullSummarised : Window
    {
        public WELVEDEXValueAnalysisFullSummarised()
        {
            InitializeComponent();
        }
    }
}
