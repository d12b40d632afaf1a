/*
 * Holds the inputs of a bubble chart dialog: settings, axis ranges, prices, volume data, currency
 * display strings and fixed lists of group names and report types. Assigning a non-null settings
 * object clamps its tax period limitation to its stated maximum, and the constructor replaces null
 * inputs with defaults. OK is enabled only once a group name is entered and at least one chart
 * option is switched on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Commands;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    public class VelreniaBubbleChartViewModel : ViewBaseModel<VelreniaBubbleChartViewModel>
    {
        private VelreniaBubbleChartSettings _Settings;
        public VelreniaBubbleChartSettings Settings
        {
            get { return _Settings; }
            set
            {
                // A null value is replaced by a new settings object and skips the clamp.
                if (value != null)
                {
                    _Settings = value;
                    CheckTaxPeriodLimitation();
                }
                else
                {
                    _Settings = new VelreniaBubbleChartSettings();
                }
            }
        }
        public CurrencyNames[] CurrencyDetails;
        /// <summary>
        /// Worked example: with pbTaxPeriodLimitation true, piTaxPeriodLimitationMAX 10 and
        /// piTaxPeriodLimitation 15, the limitation becomes 10; with the flag false, 15 is kept.
        /// </summary>
        private void CheckTaxPeriodLimitation()
        {
            int iTaxPeriodLimitationMAX = Settings.piTaxPeriodLimitationMAX;

            if (Settings.pbTaxPeriodLimitation && Settings.piTaxPeriodLimitation > iTaxPeriodLimitationMAX)
            {
                Settings.piTaxPeriodLimitation = iTaxPeriodLimitationMAX;
            }
        }

        public VelreniaAxisRanges AxisRanges { get; set; }
        public VelreniaPrices[] Prices { get; set; }

        public VolumesInfo[] VolumesInfo { get; set; }
        public VelreniaBubbleChartVolumesWeightingData[] VolumesWeightingData { get; set; }

        /// <summary>
        /// Default group names offered by the view; the GroupName property can replace the whole
        /// list.
        /// </summary>
        private List<string> _GroupNames = new List<string>()
        {
            {"VelreniaCompactSUV_From_2021-01-01"},
            {"VelreniaMidsizeSUV_From_2021-01-01"},
            {"VelreniaCompactCars_From_2021-01-01"},
            {"VelreniaMidsizeCars_From_2021-01-01"},
            {"CUVXover_From_2021-01-01"},
        };
        public List<string> GroupName
        {
            get { return _GroupNames; }
            set { _GroupNames = value; }
        }

        /// <summary>
        /// Builds two throwaway VelreniaBubbleChart views just to read their two report-type
        /// strings.
        /// </summary>
        private List<string> _ReportType = new List<string>() { new VelreniaBubbleChart().hpsPriceEvolutionReport, new VelreniaBubbleChart().hpsCostDemositionAnalysis };
        public List<string> ReportType
        {
            get { return _ReportType; }
            set { _ReportType = value; }
        }
        public BindingList<string> CurrencyNames { get; set; }

        public VelreniaBubbleChartViewModel(VelreniaBubbleChartSettings settings, VelreniaAxisRanges axisranges, VelreniaPrices[] prices, CurrencyNames[] currencynames, VolumesInfo[] volumesinfo, VelreniaBubbleChartVolumesWeightingData[] volumesweightingdata)
        {
            Settings = settings != null ? settings : new VelreniaBubbleChartSettings();
            AxisRanges = axisranges != null ? axisranges : new VelreniaAxisRanges();
            // Each null array here becomes a one-element array holding the type's default value,
            // not an empty one.
            Prices = prices != null ? prices : new VelreniaPrices[1];
            VolumesInfo = volumesinfo != null ? volumesinfo : new VolumesInfo[1];
            VolumesWeightingData = volumesweightingdata != null ? volumesweightingdata : new VelreniaBubbleChartVolumesWeightingData[1];

            this.CurrencyNames = (currencynames != null && currencynames.Count() > 0) ?
                new BindingList<string>(currencynames.Where(x => x != null).OrderBy(x => x.sCountryName).Select(val => val.sCountryName + " (" + val.sISOAbbr + ")").ToList()) :
                new BindingList<string>();
            // Null or empty input gives an empty array; otherwise the caller's array is kept, null
            // entries included.
            CurrencyDetails = (currencynames != null && currencynames.Count() > 0) ? currencynames : new CurrencyNames[0];

        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // OK needs a group name that is not blank after trimming, so "  " fails, plus at least
            // one of the six option flags.
            if (Settings.psGroupName.Trim() != "")
            {
                if (Settings.pbEconomicSegment || Settings.pbPriceDemOSegment || Settings.pbPriceEvolution || Settings.pbDealerAdvantageVSProfitWarning || Settings.pbPrestigeDSegment || Settings.pbStandardAxis)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
