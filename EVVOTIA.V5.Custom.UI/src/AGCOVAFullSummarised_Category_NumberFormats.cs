/*
 * Tab page view model that turns three decimal-place settings into checkbox-style booleans. The
 * constructor reads the setting strings and pushes them through the property setters. Each setter
 * writes "3" or "2" back into the shared settings object and then raises change notification, so
 * the view and the settings stay in step.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    public class AGCOVAFullSummarised_Category_NumberFormats : VATabPageViewModel
    {
        /// <summary>
        /// Backing fields that mirror the settings strings: true stands for "3" places and false
        /// for "2".
        /// </summary>
        private bool _DecimalPlaces;
        private bool _PriceDecimalPlaces;
        private bool _IndexDecimalPlaces;

        public AGCOVAFullSummarised_Category_NumberFormats(string keyHeader, WELVEDEXValueAnalysisFullSummarisedSettings settings)
        {

            Settings = settings;
            _header = keyHeader;
            // Only the exact string "3" gives true. Assigning through the property also rewrites
            // the setting: an original "4" or null becomes "2" as soon as this view model is
            // built.
            DecimalPlaces = Settings.PsDecimalPlaces == "3" ? true : false;
            PriceDecimalPlaces = Settings.PsPriceDecimalPlaces == "3" ? true : false;
            IndexDecimalPlaces = Settings.PsIndexDecimalPlaces == "3" ? true : false;
        }

        public bool DecimalPlaces
        {
            get { return _DecimalPlaces; }
            // The settings object is updated before the backing field and the notification, so
            // anything reacting to the change already sees the new string.
            set
            {
                Settings.PsDecimalPlaces = value ? "3" : "2";
                _DecimalPlaces = value;
                OnPropertyChanged("DecimalPlaces");
            }
        }
        public bool PriceDecimalPlaces
        {
            get { return _PriceDecimalPlaces; }
            set
            {
                Settings.PsPriceDecimalPlaces = value ? "3" : "2";
                _PriceDecimalPlaces = value;
                OnPropertyChanged("PriceDecimalPlaces");
            }
        }
        public bool IndexDecimalPlaces
        {
            get { return _IndexDecimalPlaces; }
            set
            {
                Settings.PsIndexDecimalPlaces = value ? "3" : "2";
                _IndexDecimalPlaces = value;
                OnPropertyChanged("IndexDecimalPlaces");
            }
        }

        public override bool IsValid()
        {
            return true;
        }

        public WELVEDEXValueAnalysisFullSummarisedSettings Settings { get; set; }
    }
}
