/*
 * Exposes the value-analysis chart options as bindable properties over one shared
 * TalvedexValueAnalysisSettings object, converting between its text flags and booleans, a
 * price-type key and an EnumAverage value. The constructor reads the settings into the properties,
 * and most setters write straight back into Settings, so each edit in the tab changes the settings
 * object at once and raises a change notification through the base class. DisplayValueChartChecked
 * acts as the master switch: clearing it clears the price-label and x-axis-crossing options, and
 * disabling it through IsDisplayValueChartEnabled forces it off. The order of the constructor's
 * assignments matters, because later setters overwrite values set earlier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Tab whose state lives in Settings; IsValid accepts every combination of options.
    /// </summary>
    public class TalvedexVA_OptionsViewModel : VATabPageViewModel
    {
        /// <summary>
        /// Backing fields for the check boxes; their setters mirror each value into Settings as
        /// "TRUE" or "FALSE", except the value chart, which uses "Yes" or "No".
        /// </summary>
        private bool _TotalVAAdjustedIndexChecked;
        private bool _CustomerVAAdjustedIndexChecked;
        private bool _BasePriceIndexChecked;

        private bool _IsChartIndexesEnabled;
        /// <summary>
        /// Holds a visibility name as text rather than a bool; the constructor sets it to
        /// "Collapsed".
        /// </summary>
        private string _IsVisible;

        private bool _XAxisCrossesYAxisAt100Checked;
        private bool _DisplayAllPricesOnChartChecked;
        private bool _IsDisplayAllPricesOnChartEnabled;
        private bool _DisplayValueChartChecked;
        private bool _IsDisplayValueChartEnabled;
        private bool _IsXAxisCrossesEnabled;
        private string _SelectedPriceType;
        private string _AverageDescription;

        /// <summary>
        /// Stays at the enum's default value when PsAverageIncludes matches none of the six texts
        /// in UpdateAverageBack.
        /// </summary>
        private EnumAverage _EnumAverage;

        public TalvedexVA_OptionsViewModel(string headerKey, TalvedexValueAnalysisSettings settings, bool UIDCountBiggerThen16, BindingList<TalvedexValueAnalysisVehicleDetails> vehiclesDetailsList)
        {
            _header = headerKey;
            Settings = settings;
            VehiclesDetailsList = vehiclesDetailsList;

            // Compared after ToUpper, so "true" or "True" also count; the setter then rewrites
            // PsPriceDataLabel as exactly "TRUE" or "FALSE".
            DisplayAllPricesOnChartChecked = Settings.PsPriceDataLabel.ToUpper() == "TRUE" ? true : false;
            // DisplayValueChartChecked has not been assigned yet and reads false here; the
            // assignment below replaces this, since that setter sets
            // IsDisplayAllPricesOnChartEnabled to the chart value.
            IsDisplayAllPricesOnChartEnabled = DisplayValueChartChecked;

            // A zero-based index disables the x-axis crossing option. In the other case this value
            // is replaced below, because the DisplayValueChartChecked setter writes
            // XAxisCrossesEnabled again from the chart flag.
            if (Settings.PbIndexZeroBased)
            {
                Settings.XAxisCrossesEnabled = false;
            }
            else
            {
                Settings.XAxisCrossesEnabled = DisplayAllPricesOnChartChecked;
            }

            // Only the exact text "Yes" turns the chart on. The setter rewrites PsValueChart as
            // "Yes" or "No", and when false it also writes "FALSE" into PsPriceDataLabel and
            // PsXAxisCrosses.
            DisplayValueChartChecked = Settings.PsValueChart == "Yes" ? true : false;
            // Must run after the line above: when UIDCountBiggerThen16 is true, the setter forces
            // DisplayValueChartChecked off, which changes Settings.PsValueChart to "No" before the
            // check below reads it. Example: a stored "Yes" with that flag true ends in the else
            // branch.
            IsDisplayValueChartEnabled = !UIDCountBiggerThen16;
            this.IsVisible = "Collapsed";


            if (Settings.PsValueChart == "Yes")
            {
                // Unlike the price label, PsXAxisCrosses is compared case-sensitively, and a
                // zero-based index always leaves the box clear; the setter writes the result back
                // as "TRUE" or "FALSE". In this branch the three index boxes keep their false
                // default without writing to Settings.
                XAxisCrossesYAxisAt100Checked = Settings.PbIndexZeroBased == false && Settings.PsXAxisCrosses == "TRUE" ? true : false;
                IsChartIndexesEnabled = false;
            }
            else
            {
                // With no value chart, each of these setters writes "FALSE" into its Settings
                // field, so stored index and axis choices are cleared.
                BasePriceIndexChecked = false;
                CustomerVAAdjustedIndexChecked = false;
                XAxisCrossesYAxisAt100Checked = false;
                TotalVAAdjustedIndexChecked = false;
                IsChartIndexesEnabled = false;
            }

            // Maps each price key to its localized label; a key is offered only when its bench
            // price column is non-zero.
            PriceType = new Dictionary<string, string>();
            if(Settings.PiBenchPrice1Col != 0)
            {
                PriceType.Add("Retail", LanguageManager.GetLanguageString("KeyRetailPrice"));
                // An empty PsPriceType is claimed by the first available column in the order
                // Retail, Base, Wholesale, because the assignment here makes it non-empty for the
                // later checks. Example: columns 0, 5 and 7 with "" select "Base". A stored type
                // whose column is 0, or a null type, leaves SelectedPriceType unset.
                if(Settings.PsPriceType == "Retail" || Settings.PsPriceType == "")
                {
                    Settings.PsPriceType = "Retail";
                    SelectedPriceType = "Retail";
                }
            }
            if (Settings.PiBenchPrice2Col != 0)
            {
                PriceType.Add("Base", LanguageManager.GetLanguageString("KeyBasePrice"));
                if (Settings.PsPriceType == "Base" || Settings.PsPriceType == "")
                {
                    Settings.PsPriceType = "Base";
                    SelectedPriceType = "Base";
                }
            }
            if (Settings.PiBenchPrice3Col != 0)
            {
                PriceType.Add("Wholesale", LanguageManager.GetLanguageString("KeyWholesalePrice"));
                if (Settings.PsPriceType == "Wholesale" || Settings.PsPriceType == "")
                {
                    Settings.PsPriceType = "Wholesale";
                    SelectedPriceType = "Wholesale";
                }
            }

            // Maps PsAverageIncludes to EnumAverage through its setter, which writes the same text
            // back. AverageDescription is assigned only after this call.
            UpdateAverageBack();
            // An empty description falls back to the localized text whose language key is the enum
            // member's name, e.g. "Include All" gives the text for KeyAverageIncludingAll.
            if (Settings.PsAverageDescription == null || Settings.PsAverageDescription == "")
            {
                Settings.PsAverageDescription = LanguageManager.GetLanguageString(EnumAverage.ToString());
            }
            AverageDescription = Settings.PsAverageDescription;
        }

        public TalvedexValueAnalysisSettings Settings { get; set; }
        public BindingList<TalvedexValueAnalysisVehicleDetails> VehiclesDetailsList { get; set; }

        /// <summary>
        /// The tab has no rule to check, so any combination of options passes.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        public bool TotalVAAdjustedIndexChecked
        {
            get
            {
                return _TotalVAAdjustedIndexChecked;
            }
            set
            {
                Settings.PsTotalVAIndex = value == true ? "TRUE" : "FALSE";
                _TotalVAAdjustedIndexChecked = value;
                base.OnPropertyChanged("TotalVAAdjustedIndexChecked");
            }
        }

        public bool CustomerVAAdjustedIndexChecked
        {
            get
            {
                return _CustomerVAAdjustedIndexChecked;
            }
            set
            {
                Settings.PsCustomerVAIndex = value == true ? "TRUE" : "FALSE";
                _CustomerVAAdjustedIndexChecked = value;
                base.OnPropertyChanged("CustomerVAAdjustedIndexChecked");
            }
        }

        public bool BasePriceIndexChecked
        {
            get
            {
                return _BasePriceIndexChecked;
            }
            set
            {
                Settings.PsBasePriceIndex = value == true ? "TRUE" : "FALSE";
                _BasePriceIndexChecked = value;
                base.OnPropertyChanged("BasePriceIndexChecked");
            }
        }

        public bool IsChartIndexesEnabled
        {
            get
            {
                return _IsChartIndexesEnabled;
            }
            set
            {
                _IsChartIndexesEnabled = value;
                base.OnPropertyChanged("IsChartIndexesEnabled");
            }
        }

        public string IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                _IsVisible = value;
                base.OnPropertyChanged("IsVisible");
            }
        }

        public bool XAxisCrossesYAxisAt100Checked
        {
            get
            {
                return _XAxisCrossesYAxisAt100Checked;
            }
            set
            {
                _XAxisCrossesYAxisAt100Checked = value;
                Settings.PsXAxisCrosses = value == true ? "TRUE" : "FALSE";
                base.OnPropertyChanged("XAxisCrossesYAxisAt100Checked");
                base.OnPropertyChanged("PsValueChart");
            }
        }

        public bool DisplayAllPricesOnChartChecked
        {
            get
            {
                return _DisplayAllPricesOnChartChecked;
            }
            set
            {
                Settings.PsPriceDataLabel = value == true ? "TRUE" : "FALSE";
                _DisplayAllPricesOnChartChecked = value;
                base.OnPropertyChanged("DisplayAllPricesOnChartChecked");
            }
        }

        public bool IsDisplayAllPricesOnChartEnabled
        {
            get
            {
                return _IsDisplayAllPricesOnChartEnabled;
            }
            set
            {
                _IsDisplayAllPricesOnChartEnabled = value;
                base.OnPropertyChanged("IsDisplayAllPricesOnChartEnabled");
            }
        }

        public bool DisplayValueChartChecked
        {
            get
            {
                return _DisplayValueChartChecked;
            }
            set
            {
                // When switching off, the two dependent options are cleared through their setters,
                // not their fields, so PsPriceDataLabel and PsXAxisCrosses also become "FALSE" and
                // their notifications fire.
                Settings.PsValueChart = value == true ? "Yes" : "No";
                _DisplayValueChartChecked = value;
                if (value == false)
                {
                    DisplayAllPricesOnChartChecked = false;
                    XAxisCrossesYAxisAt100Checked = false;                  
                }
                IsDisplayAllPricesOnChartEnabled = value;

                if (Settings.PbIndexZeroBased)
                {
                    Settings.XAxisCrossesEnabled = false;
                }
                else
                {
                    Settings.XAxisCrossesEnabled = value;
                }

                IsDisplayAllPricesOnChartEnabled = value;
                if (value == true)
                {
                    // When turned on, the price-label box is restored from the stored
                    // PsPriceDataLabel; after an earlier switch-off that value is "FALSE", so it
                    // comes back cleared.
                    DisplayAllPricesOnChartChecked = (Settings.PsPriceDataLabel.ToUpper() == "TRUE" ? true : false);
                    // IsChartIndexesEnabled is set false on both paths, so the index check boxes
                    // stay disabled whatever the chart state.
                    IsChartIndexesEnabled = false;
                }
                else
                {
                    DisplayAllPricesOnChartChecked = false;
                    IsChartIndexesEnabled = false;
                }
                base.OnPropertyChanged("DisplayValueChartChecked");
            }
        }

        public bool IsDisplayValueChartEnabled
        {
            get
            {
                return _IsDisplayValueChartEnabled;
            }
            set
            {
                _IsDisplayValueChartEnabled = value;
                // Disabling the control also unticks it, which runs the full switch-off in
                // DisplayValueChartChecked.
                if (value == false)
                {
                    DisplayValueChartChecked = false;
                }
                base.OnPropertyChanged("IsDisplayValueChartEnabled");
            }
        }

        public bool IsXAxisCrossesEnabled
        {
            get
            {
                return _IsXAxisCrossesEnabled;
            }
            set
            {
                // Settings.XAxisCrossesEnabled is also written directly by the constructor and
                // DisplayValueChartChecked, which leave this field and its notification untouched.
                _IsXAxisCrossesEnabled = value;
                Settings.XAxisCrossesEnabled = value;
                base.OnPropertyChanged("IsXAxisCrossesEnabled");
            }
        }

        /// <summary>
        /// Filled once in the constructor; its keys are the values stored in PsPriceType and
        /// SelectedPriceType.
        /// </summary>
        public Dictionary<string, string> PriceType { get; set; }

        public string SelectedPriceType
        {
            get
            {
                return _SelectedPriceType;
            }
            set
            {
                // Writes through to Settings.PsPriceType without checking that the key is in
                // PriceType.
                Settings.PsPriceType = value;
                _SelectedPriceType = value;
                base.OnPropertyChanged("SelectedPriceType");
            }
        }

        public string AverageDescription
        {
            get
            {
                return _AverageDescription;
            }
            set
            {
                // Any text is kept; UpdateAverage only replaces it while it still equals one of
                // the six default texts.
                Settings.PsAverageDescription = value;
                _AverageDescription = value;
                base.OnPropertyChanged("AverageDescription");
            }
        }

        public EnumAverage EnumAverage
        {
            get
            {
                return _EnumAverage;
            }
            set
            {
                // UpdateAverage runs before the field changes, so it works from the new value
                // passed in while the getter still returns the old one.
                UpdateAverage(value);
                _EnumAverage = value;
                base.OnPropertyChanged("EnumAverage");
            }
        }

        /// <summary>
        /// Reverse of UpdateAverage: turns the stored text into the enum. Texts must match exactly,
        /// and unmatched text leaves EnumAverage unchanged without calling its setter.
        /// </summary>
        private void UpdateAverageBack()
        {
            if (Settings.PsAverageIncludes == "Exclude Own Make Group")
            {
                EnumAverage = EnumAverage.KeyAverageExcludingOwnMakeGroup;
            }
            else if (Settings.PsAverageIncludes == "No Average")
            {
                EnumAverage = EnumAverage.KeyAverageNotCalculated;
            }
            else if (Settings.PsAverageIncludes == "Include All")
            {
                EnumAverage = EnumAverage.KeyAverageIncludingAll;
            }
            else if (Settings.PsAverageIncludes == "Exclude Benchmark")
            {
                EnumAverage = EnumAverage.KeyAverageExcludingBenchmark;
            }
            else if (Settings.PsAverageIncludes == "Exclude Own Make")
            {
                EnumAverage = EnumAverage.KeyAverageExcludingOwnMake;
            }
            else if (Settings.PsAverageIncludes == "Exclude Selected Vehicles")
            {
                EnumAverage = EnumAverage.KeyAverageExcludingSelectedVehicles;
            }
        }

        private void UpdateAverage(EnumAverage value)
        {
            switch (value)
            {
                case EnumAverage.KeyAverageExcludingOwnMakeGroup:
                    Settings.PsAverageIncludes = "Exclude Own Make Group";
                    break;
                case EnumAverage.KeyAverageNotCalculated:
                    Settings.PsAverageIncludes = "No Average";
                    break;
                case EnumAverage.KeyAverageIncludingAll:
                    Settings.PsAverageIncludes = "Include All";
                    break;
                case EnumAverage.KeyAverageExcludingBenchmark:
                    Settings.PsAverageIncludes = "Exclude Benchmark";
                    break;
                case EnumAverage.KeyAverageExcludingOwnMake:
                    Settings.PsAverageIncludes = "Exclude Own Make";
                    break;
                case EnumAverage.KeyAverageExcludingSelectedVehicles:
                    Settings.PsAverageIncludes = "Exclude Selected Vehicles";
                    break;
                // Any other enum value leaves PsAverageIncludes as it was.
                default:
                    break;
            }
            // A description equal to one of the six localized defaults counts as untouched, so it
            // follows the new choice; text the user changed is kept. Example: switching from
            // Include All to Exclude Benchmark while the description still shows the Include All
            // text replaces it with the Exclude Benchmark text.
            if(AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingOwnMakeGroup") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageIncludingAll") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingBenchmark") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingOwnMake") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingSelectedVehicles") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageNotCalculated"))
            {
                Settings.PsAverageDescription = LanguageManager.GetLanguageString(value.ToString());
                // The AverageDescription setter writes PsAverageDescription again and raises its
                // notification before the EnumAverage notification.
                AverageDescription = Settings.PsAverageDescription;
            }

        }
    }
}
