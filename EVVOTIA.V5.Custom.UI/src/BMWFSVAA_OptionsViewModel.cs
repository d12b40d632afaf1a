using System;
using System.Collections.Generic;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

using System.ComponentModel;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFSVAA_OptionsViewModel : VATabPageViewModel
    {
        #region private fields
        private bool _TotalVAAdjustedIndexChecked = false;
        private bool _CustomerVAAdjustedIndexChecked = false;
        private bool _BasePriceIndexChecked = false;
        private bool _IsChartIndexesEnabled;
        private string _IsVisible;
        private bool _XAxisCrossesYAxisAt100Checked;
        private bool _DisplayAllPricesOnChartChecked;
        private bool _IsDisplayAllPricesOnChartEnabled;
        private bool _DisplayValueChartChecked;
        private bool _IsDisplayValueChartEnabled;
        private bool _IsXAxisCrossesEnabled;
        private string _SelectedPriceType;
        private string _AverageDescription;
        private EnumAverage _EnumAverage;

        #endregion

        /// <summary>
        /// The order of steps matters: several setters below write straight back into Settings, so
        /// each assignment both reads and rewrites the stored report options.
        /// </summary>
        public BMWFSVAA_OptionsViewModel(string headerKey, BMWFSVAASettings settings, bool UIDCountBiggerThen16, BindingList<BMWFSVAAVehicleDetails> vehiclesDetailsList)
        {
            _header = headerKey;
            Settings = settings;
            VehiclesDetailsList = vehiclesDetailsList;

            // Display price on chart
            DisplayAllPricesOnChartChecked = (Settings.PsPriceDataLabel.ToUpper() == "TRUE" ? true : false);
            // DisplayValueChartChecked has not been set from Settings yet here, so this reads the
            // field default; the setter of DisplayValueChartChecked below sets this flag again.
            IsDisplayAllPricesOnChartEnabled = DisplayValueChartChecked;

            // Display x-axis crosses Y axis at 0, disabled if the index is zero based, otherwise enabled only if prices
            // are displayed on the chart
            if (Settings.PbIndexZeroBased)
                Settings.XAxisCrossesEnabled = false;
            else
                Settings.XAxisCrossesEnabled = DisplayAllPricesOnChartChecked;

            // Display chart
            DisplayValueChartChecked = (Settings.PsValueChart == "Yes" ? true : false);
            // With more than 16 UIDs the chart option is disabled, and that setter also unchecks
            // the chart, which writes "No" to PsValueChart.
            IsDisplayValueChartEnabled = !UIDCountBiggerThen16;

            // Only the first character of PsDatabase is checked, so PsDatabase must not be empty
            // or Substring throws; "W" shows the chart index group.
            if (Settings.PsDatabase.Substring(0, 1) == "W")
                IsVisible = "Visible";
            else
                IsVisible = "Collapsed";

            // Just the default checkbox selection is based on the PsValueChart setting, the chart seen based on the selected vehicles. If any vehicles outside of the age range, the chart will not be displayed.
            if (Settings.PsValueChart == "Yes")
            {
                // Calculate X Axis Crosses 100 at boolean value from the settings, because in older versions PsXAxisCrosses didn't have any value. 
                // The X axis will crossed the Y axis at the middle by default (100) unless the AA has its own mapping. 
                // But in newer versions each AA has to have PsXAxisCrosses setting under Page Header.
                XAxisCrossesYAxisAt100Checked = Settings.PbIndexZeroBased ? false : ((Settings.PsXAxisCrosses == "TRUE") ? true : false);

                // Index checkboxes are loaded from Settings only for a "W" database; for other
                // databases they keep their false defaults and the stored values are left alone.
                if (Settings.PsDatabase.Substring(0, 1) == "W")
                {
                    // Each setter writes its value back to Settings, normalizing any stored text
                    // to "TRUE" or "FALSE".
                    BasePriceIndexChecked = Settings.PsBasePriceIndex.ToString().ToUpper() == "TRUE" ? true : false;
                    CustomerVAAdjustedIndexChecked = Settings.PsCustomerVAIndex.ToString().ToUpper() == "TRUE" ? true : false;
                    TotalVAAdjustedIndexChecked = Settings.PsTotalVAIndex.ToString().ToUpper() == "TRUE" ? true : false;
                    IsChartIndexesEnabled = true;
                }
                else
                {
                    IsChartIndexesEnabled = false;
                }
            }
            else
            {
                //if Chart is Not selected ,then Chart Indices are Not Ticked
                BasePriceIndexChecked = false;
                // Each of these setters also writes "FALSE" to Settings, so turning the chart off
                // clears the stored index choices.
                CustomerVAAdjustedIndexChecked = false;
                XAxisCrossesYAxisAt100Checked = false;
                TotalVAAdjustedIndexChecked = false;
                IsChartIndexesEnabled = false;
            }

            // Average Price
            PriceType = new Dictionary<string, string>();
            // A price type is offered only when its bench price column is configured, that is, not
            // 0.
            if (Settings.PiBenchPrice1Col != 0)
            {
                PriceType.Add("Retail", LanguageManager.GetLanguageString("KeyRetailPrice"));
                // An empty PsPriceType takes the first offered type and writes it to Settings, so
                // the following checks see a value and keep it.
                if (Settings.PsPriceType == "Retail" || Settings.PsPriceType == "")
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

            // Must run before the empty-description default, which is built from the EnumAverage
            // that this call sets.
            UpdateAverageBack();
            // Set default Average description from dictionary if setting is empty
            if (Settings.PsAverageDescription == null || Settings.PsAverageDescription == "")
                Settings.PsAverageDescription = LanguageManager.GetLanguageString(EnumAverage.ToString());

            // With AverageDescription empty up to here, the EnumAverage setter called from
            // UpdateAverageBack does not overwrite the description.
            AverageDescription = Settings.PsAverageDescription;
        }

        #region Properties

        public BMWFSVAASettings Settings { get; set; }

        public BindingList<BMWFSVAAVehicleDetails> VehiclesDetailsList { get; set; }

        #endregion

        #region Properties for view

        #endregion

        #region methods

        public override bool IsValid()
        {
            return true;
        }

        #endregion

        #region property changed notification

        public bool TotalVAAdjustedIndexChecked
        {
            get
            {
                return _TotalVAAdjustedIndexChecked;
            }
            set
            {
                // Settings always receive "TRUE" or "FALSE", which the constructor reads back
                // case-insensitively.
                Settings.PsTotalVAIndex = value ? "TRUE" : "FALSE";
                _TotalVAAdjustedIndexChecked = value;
                OnPropertyChanged("TotalVAAdjustedIndexChecked");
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
                Settings.PsCustomerVAIndex = value ? "TRUE" : "FALSE";
                _CustomerVAAdjustedIndexChecked = value;
                OnPropertyChanged("CustomerVAAdjustedIndexChecked");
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
                Settings.PsBasePriceIndex = value ? "TRUE" : "FALSE";
                _BasePriceIndexChecked = value;
                OnPropertyChanged("BasePriceIndexChecked");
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
                OnPropertyChanged("IsChartIndexesEnabled");
            }
        }

        /// <summary>
        /// Chart Indexes Group box should only for the W Database. Its Hard coded at the moment
        /// </summary>
        public string IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                _IsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// X axis will cross the Y axis at 0 only if the xAxisCrossesEnabled true, If the value false or the checked always true
        /// PsXAxisCrosses will be used to keep the value
        /// </summary>
        public bool XAxisCrossesYAxisAt100Checked
        {
            get
            {
                return _XAxisCrossesYAxisAt100Checked;
            }
            set
            {
                _XAxisCrossesYAxisAt100Checked = value;
                Settings.PsXAxisCrosses = value ? "TRUE" : "FALSE";
                OnPropertyChanged("XAxisCrossesYAxisAt100Checked");
                // Also signals PsValueChart, so bindings on that name update together with this
                // box.
                OnPropertyChanged("PsValueChart");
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
                Settings.PsPriceDataLabel = value ? "TRUE" : "FALSE";
                _DisplayAllPricesOnChartChecked = value;
                OnPropertyChanged("DisplayAllPricesOnChartChecked");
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
                OnPropertyChanged("IsDisplayAllPricesOnChartEnabled");
            }
        }

        /// <summary>
        /// Display chart checkbox
        /// </summary>
        public bool DisplayValueChartChecked
        {
            get
            {
                return _DisplayValueChartChecked;
            }
            set
            {
                // Stored as "Yes" or "No", unlike the other flags; the constructor compares
                // against "Yes" exactly.
                Settings.PsValueChart = value ? "Yes" : "No";

                _DisplayValueChartChecked = value;

                // display all prices / x-axis crosses not disabled if the display chart checked
                if (!value)
                {
                    // Unchecking the chart also clears and stores both chart sub-options.
                    DisplayAllPricesOnChartChecked = false;
                    XAxisCrossesYAxisAt100Checked = false;
                }

                IsDisplayAllPricesOnChartEnabled = value;

                // The x-axis crosses y-axis at 0 option is enabled only if the chart is displayed and the index is not zero based.
                if (Settings.PbIndexZeroBased)
                    Settings.XAxisCrossesEnabled = false;
                else
                    Settings.XAxisCrossesEnabled = value;

                // Display or not the price label on every chart points. The default is No. 
                // Unless PsPriceDataLabel setting has been defined (in the uservariables, under General setting for Options page), to force display prices all the time
                IsDisplayAllPricesOnChartEnabled = value;
                if (value)
                {
                    // On re-checking, the price-label box takes the stored value, which becomes
                    // "FALSE" whenever the chart has been unchecked.
                    DisplayAllPricesOnChartChecked = (Settings.PsPriceDataLabel.ToUpper() == "TRUE" ? true : false);
                    // Chart index visibility
                    if (Settings.PsDatabase.Substring(0, 1) == "W")
                        IsChartIndexesEnabled = true;
                    else
                        IsChartIndexesEnabled = false;
                }
                else
                {
                    DisplayAllPricesOnChartChecked = false;
                    IsChartIndexesEnabled = false;
                }

                OnPropertyChanged("DisplayValueChartChecked");
            }
        }

        /// <summary>
        /// For the displayrequest page, the display chart options need to be disabled as this is not available on the request stage
        /// </summary>
        public bool IsDisplayValueChartEnabled
        {
            get
            {
                return _IsDisplayValueChartEnabled;
            }
            set
            {
                _IsDisplayValueChartEnabled = value;

                // Chart will be never displayed As page1 will only display in outputform 1 so set to false over here
                if (!value)
                {
                    // Disabling the option also unchecks the chart, which stores "No" and clears
                    // its sub-options.
                    DisplayValueChartChecked = false;
                }
                OnPropertyChanged("IsDisplayValueChartEnabled");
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
                _IsXAxisCrossesEnabled = value;
                // Kept in step with Settings.XAxisCrossesEnabled, which the chart setter also
                // writes directly.
                Settings.XAxisCrossesEnabled = value;
                OnPropertyChanged("IsXAxisCrossesEnabled");
            }
        }

        //Average Price
        public Dictionary<string, string> PriceType
        {
            get;
            set;
        }

        /// <summary>
        /// Price type: Retail, Base, Wholesale
        /// </summary>
        public string SelectedPriceType
        {
            get
            {
                return _SelectedPriceType;
            }
            set
            {
                // Written through to Settings at once, with no check against the offered price
                // types.
                Settings.PsPriceType = value;
                _SelectedPriceType = value;
                OnPropertyChanged("SelectedPriceType");
            }
        }

        /// <summary>
        /// For description box
        /// </summary>
        public string AverageDescription
        {
            get
            {
                return _AverageDescription;
            }
            set
            {
                Settings.PsAverageDescription = value;
                _AverageDescription = value;
                OnPropertyChanged("AverageDescription");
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
                // UpdateAverage runs before the backing field changes, so it gets the new value as
                // a parameter instead of reading the property.
                UpdateAverage(value);
                _EnumAverage = value;
                OnPropertyChanged("EnumAverage");
            }
        }

        private void UpdateAverageBack()
        {

            // Maps the stored text to the enum. Text that matches none of these leaves EnumAverage
            // at its default and makes no call to UpdateAverage.
            if (Settings.PsAverageIncludes == "Exclude Own Make Group")
            {
                EnumAverage = EnumAverage.KeyAverageExcludingOwnMakeGroup;
            }
            if (Settings.PsAverageIncludes == "No Average")
            {
                EnumAverage = EnumAverage.KeyAverageNotCalculated;
            }
            if (Settings.PsAverageIncludes == "Include All")
            {
                EnumAverage = EnumAverage.KeyAverageIncludingAll;
            }
            if (Settings.PsAverageIncludes == "Exclude Benchmark")
            {
                EnumAverage = EnumAverage.KeyAverageExcludingBenchmark;
            }
            if (Settings.PsAverageIncludes == "Exclude Own Make")
            {
                EnumAverage = EnumAverage.KeyAverageExcludingOwnMake;
            }
            if (Settings.PsAverageIncludes == "Exclude Selected Vehicles")
            {
                EnumAverage = EnumAverage.KeyAverageExcludingSelectedVehicles;
            }

        }

        /// <summary>
        /// Writes the stored text for the chosen average and, when the description is still one of
        /// the standard localized texts, swaps it for the new one; a text the user typed is kept.
        /// </summary>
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
            }

            //Description
            if (AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingOwnMakeGroup") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageIncludingAll") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingBenchmark") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingOwnMake") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingSelectedVehicles") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageNotCalculated"))
            {
                // The enum member name is also its language key, e.g. KeyAverageIncludingAll gives
                // that key's localized text.
                Settings.PsAverageDescription = LanguageManager.GetLanguageString(value.ToString());
                AverageDescription = Settings.PsAverageDescription;
            }
        }
        #endregion
    }
}
