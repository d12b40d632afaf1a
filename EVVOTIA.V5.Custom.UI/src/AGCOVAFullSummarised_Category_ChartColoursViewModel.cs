/*
 * Tab page view model that holds the shared summarised settings and, once at construction, picks
 * which of two view sections to show. It sets two WPF visibility strings, which are not
 * re-evaluated later.
 */
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    public class AGCOVAFullSummarised_Category_ChartColoursViewModel : VATabPageViewModel
    {
        public AGCOVAFullSummarised_Category_ChartColoursViewModel(string keyHeader, WELVEDEXValueAnalysisFullSummarisedSettings settings)
        {
            _header = keyHeader;
            Settings = settings;
            // PsDatabase must hold at least one character, or Substring(0, 1) throws. A value such
            // as "W01" shows the agriculture section and collapses the other one. Any other first
            // letter does the reverse.
            if (Settings.PsDatabase.Substring(0, 1) == "W")
            {
                IsAgricultureVisible = "Visible";
                IsVisible = "Collapsed";
            }
            else
            {
                IsAgricultureVisible = "Collapsed";
                IsVisible = "Visible";
            }
        }
        public WELVEDEXValueAnalysisFullSummarisedSettings Settings { get; set; }
        public string IsAgricultureVisible { get; set; }
        public string IsVisible { get; set; }

        public override bool IsValid()
        {
            return true;
        }

    }
}
