using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The discounts and incentives of the report's vehicles.
    /// </summary>
    public partial class WELVEDEXValueAnalysisFullSummarisedEditDiscountIncentives : Window
    {
        public WELVEDEXValueAnalysisFullSummarisedEditDiscountIncentives()
        {
            InitializeComponent();
        }
    }
}
