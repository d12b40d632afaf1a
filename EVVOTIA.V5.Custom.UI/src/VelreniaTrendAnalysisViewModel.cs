/*
 * Holds settings, axis ranges and prices for a trend analysis dialog, replacing null settings or
 * ranges with new objects and null prices with a one-element array. OK is enabled only when
 * psFamilies has text after trimming, so "" or "   " keeps it disabled.
 */
using System;
using System.Windows;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Commands;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    public class VelreniaTrendAnalysisViewModel : ViewBaseModel<VelreniaTrendAnalysisViewModel>
    {
        public VelreniaTrendAnalysisSettings Settings { get; set; }
        public VelreniaAxisRanges AxisRanges { get; set; }
        public VelreniaPrices[] Prices { get; set; }

        public VelreniaTrendAnalysisViewModel(VelreniaTrendAnalysisSettings settings, VelreniaAxisRanges axisranges, VelreniaPrices[] prices)
        {
            Settings = settings != null ? settings : new VelreniaTrendAnalysisSettings();
            AxisRanges = axisranges != null ? axisranges : new VelreniaAxisRanges();
            Prices = prices != null ? prices : new VelreniaPrices[1];
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            if (Settings.psFamilies.Trim() != "")
            {
                return true;
            }
            return false;
        }
    }
}
