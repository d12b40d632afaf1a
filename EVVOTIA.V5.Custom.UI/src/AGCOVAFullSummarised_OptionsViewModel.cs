/*
 * Backs an options tab by turning string-coded settings ("TRUE"/"FALSE", "Yes"/"No", descriptive
 * average text) into bindable checkboxes, a price type choice and an average enum. Every setter
 * writes its value straight back to Settings, so Settings is the state shared with the rest of the
 * report and follows each change in the view at once. The value chart checkbox gates the others:
 * turning it off clears the price label and X-axis crossing checks and disables the chart index
 * boxes. The UIDCountBiggerThen16 flag can disable the value chart itself. The constructor's order
 * matters because later steps read Settings fields that earlier setters have just rewritten.
 */
using EVVOTIA.V5.Core.UI;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.UI.Languages;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Custom.UI
{
    public class AGCOVAFullSummarised_OptionsViewModel : VATabPageViewModel
    {
        #region Properties
        public WELVEDEXValueAnalysisFullSummarisedSettings Settings { get; set; }
        public BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails> VehiclesDetailsList{ get; set; }

        #endregion

        #region Constructors

        public AGCOVAFullSummarised_OptionsViewModel(string headerKey, WELVEDEXValueAnalysisFullSummarisedSettings settings, bool UIDCountBiggerThen16, BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails> vehiclesDetailsList)
        {
            _header = headerKey;
            Settings = settings;
            VehiclesDetailsList = vehiclesDetailsList;
            // ToUpper makes the stored label flag case-insensitive; the property setter then
            // writes it back normalised to "TRUE" or "FALSE".
            DisplayAllPricesOnChartChecked = (Settings.PsPriceDataLabel.ToUpper() == "TRUE") ? true : false;

            IsDisplayAllPricesOnChartEnabled = DisplayValueChartChecked;

            //if index zero based, disable x axis crosses at 100% 
            if (Settings.PbIndexZeroBased == true)
            {
                Settings.XAxisCrossesEnabled = false;              
            }
            else
            {
                // When the index is not zero based, crossing is allowed only while all prices are
                // labelled on the chart.
                Settings.XAxisCrossesEnabled = DisplayAllPricesOnChartChecked;
            }

            // This must stay before the next line. When UIDCountBiggerThen16 is true, that line's
            // setter forces DisplayValueChartChecked back to false and rewrites PsValueChart to
            // "No", so the value chart ends off even if it was stored as "Yes".
            DisplayValueChartChecked = (Settings.PsValueChart == "Yes") ? true : false;

            IsDisplayValueChartEnabled = UIDCountBiggerThen16 == false;

            // PsDatabase must be non-empty here, since Substring(0, 1) throws
            // ArgumentOutOfRangeException on an empty string. A leading "W" makes IsVisible
            // "Visible".
            if (Settings.PsDatabase.Substring(0, 1) == "W")
            {
                IsVisible = "Visible";
            }
            else
            {
                IsVisible = "Collapsed";
            }

            // PsValueChart is read after IsDisplayValueChartEnabled may have rewritten it. With
            // UIDCountBiggerThen16 true, the else branch runs and every chart index check is
            // cleared, which also stores "FALSE" for each in Settings.
            if (Settings.PsValueChart == "Yes")
            {
                // Checked only when the index is not zero based and the stored flag is exactly
                // "TRUE"; unlike the other flags, this comparison is case-sensitive.
                XAxisCrossesYAxisAt100Checked = ((Settings.PbIndexZeroBased == false && Settings.PsXAxisCrosses == "TRUE"));

                if (Settings.PsDatabase.Substring(0, 1) == "W")
                {
                    // Each index flag goes through ToString and ToUpper, so "true" and "True" both
                    // count as checked; the setters then store "TRUE" or "FALSE".
                    BasePriceIndexChecked = Settings.PsBasePriceIndex.ToString().ToUpper() == "TRUE";
                    CustomerVAAdjustedIndexChecked = Settings.PsCustomerVAIndex.ToString().ToUpper() == "TRUE";
                    TotalVAAdjustedIndexChecked = Settings.PsTotalVAIndex.ToString().ToUpper() == "TRUE";

                    IsChartIndexesEnabled = true;
                }
                else
                {
                    IsChartIndexesEnabled = false;
                }
            }
            else
            {
                BasePriceIndexChecked = false;
                CustomerVAAdjustedIndexChecked = false;
                XAxisCrossesYAxisAt100Checked = false;
                TotalVAAdjustedIndexChecked = false;
                IsChartIndexesEnabled = false;
            }

            // Only price columns with a nonzero index are offered, keyed by a fixed name with the
            // localized label as value. When PsPriceType is empty, the first offered type claims
            // it, and later branches then see a non-empty PsPriceType and leave it alone. Example:
            // Col1 0 with Col2 and Col3 nonzero and PsPriceType "" gives "Base". If the stored
            // type's column is 0, SelectedPriceType stays unset.
            PriceType = new Dictionary<string, string>();
            if (Settings.PiBenchPrice1Col != 0)
            {
                PriceType.Add("Retail", LanguageManager.GetLanguageString("KeyRetailPrice"));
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

            // Maps the stored average text to EnumAverage through its setter, which calls
            // UpdateAverage and writes the text back. Text that matches none of the six cases
            // leaves EnumAverage at its default value and PsAverageIncludes unchanged.
            UpdateAverageBack();

            // A null or empty description falls back to the localized text keyed by the enum
            // member's name, the same key that UpdateAverage uses.
            if (Settings.PsAverageDescription == null || Settings.PsAverageDescription == "")
            {
                Settings.PsAverageDescription = LanguageManager.GetLanguageString(EnumAverage.ToString());
            }
            AverageDescription = Settings.PsAverageDescription;
        }
        #endregion

        #region Bindable Properties

        #region ReportComponentsGroup

        #region ChartComponentsGroup

        /// <summary>
        /// Like the other two index checkboxes, the setter writes "TRUE" or "FALSE" into its
        /// Settings field before storing the field and raising the change.
        /// </summary>
        private bool _TotalVAAdjustedIndexChecked;
        public bool TotalVAAdjustedIndexChecked
        {
            get { return _TotalVAAdjustedIndexChecked; }
            set
            {
                this.Settings.PsTotalVAIndex = value ? "TRUE" : "FALSE";
                this._TotalVAAdjustedIndexChecked = value;
                base.OnPropertyChanged("TotalVAAdjustedIndexChecked");
            }
        }

        private bool _CustomerVAAdjustedIndexChecked;
        public bool CustomerVAAdjustedIndexChecked
        {
            get { return _CustomerVAAdjustedIndexChecked; }
            set
            {
                this.Settings.PsCustomerVAIndex = value ? "TRUE" : "FALSE";
                this._CustomerVAAdjustedIndexChecked = value;
                base.OnPropertyChanged("CustomerVAAdjustedIndexChecked");
            }
        }

        private bool _BasePriceIndexChecked;
        public bool BasePriceIndexChecked
        {
            get { return _BasePriceIndexChecked; }
            set
            {
                this.Settings.PsBasePriceIndex = value ? "TRUE" : "FALSE";
                this._BasePriceIndexChecked = value;
                base.OnPropertyChanged("BasePriceIndexChecked");
            }
        }

        private bool _IsChartIndexesEnabled;
        public bool IsChartIndexesEnabled
        {
            get { return _IsChartIndexesEnabled; }
            set
            {
                this._IsChartIndexesEnabled = value;
                base.OnPropertyChanged("IsChartIndexesEnabled");

            }

        }

        /// <summary>
        /// Holds a visibility name as text, either "Visible" or "Collapsed", and is set only in the
        /// constructor from the database letter.
        /// </summary>
        private string _IsVisible;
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
        #endregion

        #endregion

        #region ChartAppearanceGroup
        private bool _XAxisCrossesYAxisAt100Checked;
        public bool XAxisCrossesYAxisAt100Checked
        {
            get { return _XAxisCrossesYAxisAt100Checked; }
            // Besides its own name, the setter raises a change notification for "PsValueChart".
            set
            {
                this._XAxisCrossesYAxisAt100Checked = value;
                this.Settings.PsXAxisCrosses = value ? "TRUE" : "FALSE";
                base.OnPropertyChanged("XAxisCrossesYAxisAt100Checked");
                base.OnPropertyChanged("PsValueChart");
            }
        }

        private bool _DisplayAllPricesOnChartChecked;
        public bool DisplayAllPricesOnChartChecked
        {
            get { return _DisplayAllPricesOnChartChecked; }
            set
            {
                this.Settings.PsPriceDataLabel = value ? "TRUE" : "FALSE";
                this._DisplayAllPricesOnChartChecked = value;
                base.OnPropertyChanged("DisplayAllPricesOnChartChecked");
            }
        }


        private bool _IsDisplayAllPricesOnChartEnabled;
        public bool IsDisplayAllPricesOnChartEnabled 
        {
            get { return _IsDisplayAllPricesOnChartEnabled; }
            set
            {     
                this._IsDisplayAllPricesOnChartEnabled = value;
                base.OnPropertyChanged("IsDisplayAllPricesOnChartEnabled");
            }
        }

        private bool _DisplayValueChartChecked;
        /// <summary>
        /// Master switch for the chart options. Turning it off unchecks price labels and X-axis
        /// crossing, which stores "FALSE" for both in Settings, and disables the chart indexes.
        /// Turning it on rereads PsPriceDataLabel, so after an off-then-on toggle price labels stay
        /// unchecked because the off step stored "FALSE". X-axis crossing is not rechecked.
        /// </summary>
        public bool DisplayValueChartChecked
        {
            get { return _DisplayValueChartChecked; }
            set
            {
                this.Settings.PsValueChart = value ? "Yes" : "No";
                this._DisplayValueChartChecked = value;

                if (value == false)
                {
                    DisplayAllPricesOnChartChecked = false;
                    XAxisCrossesYAxisAt100Checked = false;
                }
   
                IsDisplayAllPricesOnChartEnabled = value;

                // X-axis crossing ends up allowed only when the value chart is on and the index is
                // not zero based.
                if (Settings.PbIndexZeroBased == true)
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
                    DisplayAllPricesOnChartChecked = (Settings.PsPriceDataLabel.ToUpper() == "TRUE") ? true : false;
                    // Chart indexes are re-enabled only for a database whose name starts with "W",
                    // matching the constructor.
                    if (Settings.PsDatabase.Substring(0, 1) == "W")
                    {
                        IsChartIndexesEnabled = true;
                    }
                    else
                    {
                        IsChartIndexesEnabled = false;
                    }
                }
                else
                {
                    DisplayAllPricesOnChartChecked = false;
                    IsChartIndexesEnabled = false;
                }


                base.OnPropertyChanged("DisplayValueChartChecked");

            }
        }


        private bool _IsDisplayValueChartEnabled;
        /// <summary>
        /// Disabling also unchecks the value chart, cascading through DisplayValueChartChecked's
        /// setter; enabling leaves the check as it was.
        /// </summary>
        public bool IsDisplayValueChartEnabled
        {
            get { return _IsDisplayValueChartEnabled; }
            set
            {
                _IsDisplayValueChartEnabled = value;

                if (value == false)
                {
                    DisplayValueChartChecked = false;
                }

                base.OnPropertyChanged("IsDisplayValueChartEnabled");

            }
        }


        /// <summary>
        /// The setter mirrors the value into Settings.XAxisCrossesEnabled. The constructor and
        /// DisplayValueChartChecked write that Settings field directly, without going through this
        /// property or raising its change.
        /// </summary>
        private bool _IsXAxisCrossesEnabled;
        public bool IsXAxisCrossesEnabled
        {
            get { return _IsXAxisCrossesEnabled; }
            set
            {
                this._IsXAxisCrossesEnabled = value;
                this.Settings.XAxisCrossesEnabled = value;
                base.OnPropertyChanged("IsXAxisCrossesEnabled");
            }
        }
        #endregion

        #region PriceDetailsGroup
        /// <summary>
        /// Built once in the constructor; its keys are the values SelectedPriceType stores in
        /// Settings.PsPriceType.
        /// </summary>
        public Dictionary<string, string> PriceType { get; set; }

        private string _SelectedPriceType;
        public string SelectedPriceType
        {
            get { return _SelectedPriceType; }
            set
            {
                this.Settings.PsPriceType = value;
                this._SelectedPriceType = value;
                base.OnPropertyChanged("SelectedPriceType");
            }
        }

        private string _AverageDescription;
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
                base.OnPropertyChanged("AverageDescription");
            }
        }

        private EnumAverage _EnumAverage;
        public EnumAverage EnumAverage
        {
            get { return _EnumAverage; }
            // UpdateAverage runs before the field is stored, so it must work from its argument;
            // the EnumAverage property still holds the old value during that call.
            set
            {
                UpdateAverage(value);
                _EnumAverage = value;
                base.OnPropertyChanged("EnumAverage");
            }
        }
        #endregion


        #endregion

        #region Private Methods

        /// <summary>
        /// Inverse of UpdateAverage. Matching is exact and case-sensitive, so the six strings here
        /// and there must stay identical when a member is added.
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

        /// <summary>
        /// A member not listed in the switch leaves PsAverageIncludes as it was.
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


            // The description is replaced only while it still equals one of the six localized
            // defaults, so text the user typed survives a change of average. Example: if the
            // description equals the localized KeyAverageIncludingAll text and
            // KeyAverageExcludingOwnMake is picked, it becomes that member's localized text, while
            // a custom description stays unchanged.
            if (AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingOwnMakeGroup") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageIncludingAll") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingBenchmark") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingOwnMake") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageExcludingSelectedVehicles") ||
                AverageDescription == LanguageManager.GetLanguageString("KeyAverageNotCalculated"))
            {
                Settings.PsAverageDescription = LanguageManager.GetLanguageString(value.ToString());
                AverageDescription = Settings.PsAverageDescription;
            }

        }
        #endregion


        #region IValidatableViewModel
        /// <summary>
        /// Any combination of these options is accepted, so the tab never blocks on validation.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }
        #endregion





    }

}
