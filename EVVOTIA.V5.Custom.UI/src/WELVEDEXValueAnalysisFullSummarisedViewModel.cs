/*
 * A dialog view model that edits one WELVEDEXValueAnalysisFullSummarisedSettings object for the
 * full summarised value analysis. The constructor copies the incoming arrays into bindable lists
 * and splits the translations into abbreviations and field titles. It builds ten tab page view
 * models that share the same Settings and lists, then maps string-valued settings such as
 * "Yes"/"No", "Show"/"Hide" and "TRUE"/"FALSE" onto checkbox properties. Each checkbox setter
 * writes its string straight back into Settings and updates dependent enable flags. OK is allowed
 * only while every tab is valid, and ExecuteOKCommand reconciles the option-code settings,
 * rebuilds Translation and stores the sort direction before calling OKAction.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// NotifyPropertyChanged and OKAction are used here without being declared in this class, so
    /// they come from ViewBaseModel.
    /// </summary>
    public class WELVEDEXValueAnalysisFullSummarisedViewModel : ViewBaseModel<WELVEDEXValueAnalysisFullSummarisedViewModel>
    {
        #region Members
        /// <summary>
        /// Backing fields for the checkbox properties; each matching setter writes the same choice
        /// into Settings, so the field and the setting change together.
        /// </summary>
        bool _showOptionCodeChecked;
        bool _isOptionCodeEnabled;
        bool _RepeatedOptionCodeChecked;
        bool _isRepeatedOptionCodeEnabled;
        bool _ShowFixedFieldsFirstChecked;
        bool _CentreSpecsAndAdsChecked;
        bool _CentreAllResultsChecked;
        bool _ShowLocationsChecked;
        bool _NoBackgroundColoursChecked;
        bool _IsIndexZeroBasedChecked;
        string _AverageHundredPercent;
        bool _IsPriceChecked;
        bool _IsVolumesEnabled;
        bool _DiscountsIncentivesChecked;
        /// <summary>
        /// Created non-null up front because the constructor adds the tab pages through the
        /// TabItems getter.
        /// </summary>
        private ObservableCollection<VATabPageViewModel> _tabItems =
           new ObservableCollection<VATabPageViewModel>();

        #endregion

        public WELVEDEXValueAnalysisFullSummarisedViewModel(IntPtr parent, WELVEDEXValueAnalysisFullSummarisedSettings settings, WELVEDEXValueAnalysisFullSummarisedVehicleDetails[] vehicle,
            WELVEDEXValueAnalysisFullSummarisedQuery[] query, WELVEDEXValueAnalysisFullSummarisedHeader[] header, WELVEDEXValueAnalysisFullSummarisedTranslation[] translation, string[] sUIDs)
        {
            Parent = parent;
            // A null settings argument is replaced by a default instance, so the rest of the class
            // can dereference Settings freely.
            Settings = settings != null ? settings : new WELVEDEXValueAnalysisFullSummarisedSettings();
            // A null vehicle array gives an empty list; otherwise the elements are copied into a
            // new BindingList that the options tab and discount dialog share.
            VehiclesDetailsList = vehicle != null ? new BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails>(vehicle.ToList()) : new BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails>();


            QueryList = query != null ? new ObservableCollection<WELVEDEXValueAnalysisFullSummarisedQuery>(query.ToList()) : new ObservableCollection<WELVEDEXValueAnalysisFullSummarisedQuery>();
            // The header array is stored as given, and the constructor later reads Header[0],
            // Header[1] and Header[2], so it must hold at least three entries.
            Header = header;
            Translation = translation;
            // Entries are picked by exact STranslationType text; entries of any other type stay
            // only in Translation until ExecuteOKCommand replaces it.
            AbbreviationsList = new BindingList<WELVEDEXValueAnalysisFullSummarisedTranslation>(translation.Where(x => x.STranslationType == "Abbreviations").ToList());
            FieldTitlesList = new BindingList<WELVEDEXValueAnalysisFullSummarisedTranslation>(translation.Where(x => x.STranslationType == "Field Titles").ToList());

            // The options tab gets true only when more than 16 UIDs are passed; for example, 17
            // UIDs give true and 16 give false.
            TabItems.Add(new AGCOVAFullSummarised_OptionsViewModel(LanguageManager.GetLanguageString("KeyOptions"), Settings,sUIDs.Count() > 16 ? true : false, VehiclesDetailsList));
            // This tab title is a literal string rather than a LanguageManager key.
            TabItems.Add(new AGCOVAFullSummarised_Category_TrendChartsViewModel(("Trend Charts"), Settings));
            TabItems.Add(new AGCOVAFullSummarised_Category_StatusViewModel(LanguageManager.GetLanguageString("KeyCategoryStatus"), QueryList));
            TabItems.Add(new AGCOVAFullSummarised_Category_PageHeaderViewModel(LanguageManager.GetLanguageString("KeyPageHeader"), QueryList, Settings, Header[0]));
            TabItems.Add(new AGCOVAFullSummarised_Category_VehicleHeaderViewModel(LanguageManager.GetLanguageString("KeyVehicleHeader"), QueryList, Settings, Header[1]));
            TabItems.Add(new AGCOVAFullSummarised_Category_ChartHeaderViewModel(LanguageManager.GetLanguageString("KeyChartHeader"), QueryList, Settings, Header[2]));
            TabItems.Add(new AGCOVAFullSummarised_Category_ChartColoursViewModel(LanguageManager.GetLanguageString("KeyChartColours"), Settings));
            // These two tabs receive the same BindingList instances that ExecuteOKCommand
            // concatenates, so edits made in the tabs reach the rebuilt Translation.
            TabItems.Add(new AGCOVAFullSummarised_Category_AbbrieviationsViewModel(LanguageManager.GetLanguageString("KeyAbbreviations"), AbbreviationsList, "Abbreviations"));
            TabItems.Add(new AGCOVAFullSummarised_Category_FieldTitleViewModel(LanguageManager.GetLanguageString("KeyFieldTitle"), FieldTitlesList, "Field Titles"));
            TabItems.Add(new AGCOVAFullSummarised_Category_NumberFormats(LanguageManager.GetLanguageString("KeyNumberFormats"), Settings));


            // Order matters here: each setter writes back to Settings and can change other flags.
            // Comparisons are case-sensitive, so a stored "yes" reads as false and is rewritten as
            // "No".
            ShowOptionCodeChecked = Settings.PsShowOptionCodes == "Yes" ? true : false;
            RepeatedOptionCodeChecked = Settings.PsShowRepeatedOptionPrices == "Show" ? true : false;
            ShowFixedFieldsFirstChecked = Settings.PsShowFixedFieldsFirst == "Yes" ? true : false;
            // If both centring settings are "Yes", this setter clears CentreAllResultsChecked and
            // writes PsCentreAllResults = "No", so the next line reads "No" and the specs-and-ads
            // option wins.
            CentreSpecsAndAdsChecked = Settings.PsCentreAdjustment == "Yes" ? true : false;
            // Runs after ShowOptionCodeChecked, so its else branch recomputes
            // IsRepeatedOptionCodeEnabled from the already loaded show-option-codes state.
            CentreAllResultsChecked = Settings.PsCentreAllResults == "Yes" ? true : false;
            // ToUpper makes this comparison case-insensitive, so "true" or "True" count as
            // checked; the setter then stores "TRUE".
            ShowLocationsChecked = Settings.PsCurlyBrackets.ToUpper() == "TRUE" ? true : false;
            NoBackgroundColoursChecked = Settings.PsNoBackground.ToUpper() == "TRUE" ? true : false;
            // Volumes weighting is only checked when volume data exists, whatever
            // PsVolumesWeighting holds.
            Settings.VolumesWeightingChecked = Settings.VolumesNotEmpty && Settings.PsVolumesWeighting == "Yes" ? true : false;
            // The setter also runs ChangeSelectionInIndexesSection, which sets the average label
            // and XAxisCrossesEnabled.
            IsIndexZeroBasedChecked = Settings.PbIndexZeroBased;
            // The setter runs ChangeSelectionInSortSection, which can force PbSortByPrice to true
            // when there are no volumes.
            IsPriceChecked = Settings.PbSortByPrice;
            // Keeps IsVolumesEnabled in step when PbSortCompetitors is changed anywhere through
            // Settings, such as from a tab page; the handler keeps this view model referenced by
            // Settings.
            Settings.PropertyChanged += (sender, e) => { if (e.PropertyName == "PbSortCompetitors") ChangeSelectionInSortSection(); };
            DiscountsIncentivesChecked = Settings.PsDiscounts == "Yes" ? true : false;
            // This sets the bool on Settings, not the localized AverageHundredPercent string
            // property of this class.
            Settings.AverageHundredPercent = Settings.PsAverageHundredPercent == "Yes" ? true : false;
            // IsAscending does not raise change notifications or write through; it reaches
            // Settings only on OK.
            IsAscending = Settings.PbSortAscending;


            EditCommand = new RelayCommand<Object>(EditCommands);

        }
        #region EditCommand
        public RelayCommand<Object> EditCommand { get; set; }

        /// <summary>
        /// Opens the discount and incentives editor over the shared vehicle list and the current
        /// price type; it is shown only when the command parameter is a Window.
        /// </summary>
        public void EditCommands(Object obj)
        {
            Window window = obj as Window;

            var DiscountIncentivesVM = new AGCOVAFullSummarised_Discount_IncentivesViewModel(VehiclesDetailsList, Settings.PsPriceType);
            if (window != null)
            {
                StylesManager.Show<AGCOVAFullSummarised_Discount_IncentivesViewModel, WELVEDEXValueAnalysisFullSummarisedEditDiscountIncentives>(window, DiscountIncentivesVM, true, false);
            }
        }
        #endregion


        #region "Properties"
        public WELVEDEXValueAnalysisFullSummarisedSettings Settings { get; set; }
        public BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails> VehiclesDetailsList { get; set; }
        public ObservableCollection<WELVEDEXValueAnalysisFullSummarisedQuery> QueryList { get; set; }
        public WELVEDEXValueAnalysisFullSummarisedHeader[] Header { get; set; }
        IntPtr Parent { get; set; }
        public BindingList<WELVEDEXValueAnalysisFullSummarisedTranslation> AbbreviationsList { get; set; }
        public BindingList<WELVEDEXValueAnalysisFullSummarisedTranslation> FieldTitlesList { get; set; }
        public WELVEDEXValueAnalysisFullSummarisedTranslation[] Translation { get; set; }
        public bool IsAscending { get; set; }
        #region"Common Functions"
        /// <summary>
        /// Enable.All returns true for an empty collection, but the constructor always adds ten
        /// tabs, so each of them must report IsValid.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return TabItems.All(t => t.IsValid());
        }

        public ObservableCollection<VATabPageViewModel> TabItems
        {
            get
            {
                return _tabItems;
            }

            private set
            {
                _tabItems = value;
                NotifyPropertyChanged("TabItems");
            }
        }

        #endregion

        #region "Options"
        public bool ShowOptionCodeChecked
        {
            get
            {
                return _showOptionCodeChecked;
            }
            set
            {
                // Showing option codes is what enables the repeated-option-prices control.
                Settings.PsShowOptionCodes = value ? "Yes" : "No";
                IsRepeatedOptionCodeEnabled = value;
                _showOptionCodeChecked = value;
                NotifyPropertyChanged("ShowOptionCodeChecked");

            }
        }
        public bool IsOptionCodeEnabled
        {
            get
            {
                return _isOptionCodeEnabled;
            }
            set
            {
                _isOptionCodeEnabled = value;
                NotifyPropertyChanged("IsOptionCodeEnabled");
            }
        }
        public bool RepeatedOptionCodeChecked
        {
            get
            {
                return _RepeatedOptionCodeChecked;
            }
            set
            {
                Settings.PsShowRepeatedOptionPrices = value ? "Show" : "Hide";
                // Checking repeated prices forces PsShowOptionCodes to "Yes" without touching
                // ShowOptionCodeChecked; ExecuteOKCommand later recomputes that setting from the
                // checkbox.
                if (value)
                {
                    Settings.PsShowOptionCodes = "Yes";
                }
                _RepeatedOptionCodeChecked = value;
                NotifyPropertyChanged("RepeatedOptionCodeChecked");
            }
        }
        public bool IsRepeatedOptionCodeEnabled
        {
            get
            {
                return _isRepeatedOptionCodeEnabled;
            }
            set
            {
                _isRepeatedOptionCodeEnabled = value;
                NotifyPropertyChanged("IsRepeatedOptionCodeEnabled");
            }
        }
        public bool ShowFixedFieldsFirstChecked
        {
            get
            {
                return _ShowFixedFieldsFirstChecked;
            }
            set
            {
                Settings.PsShowFixedFieldsFirst = value ? "Yes" : "No";
                _ShowFixedFieldsFirstChecked = value;
                NotifyPropertyChanged("ShowFixedFieldsFirstChecked");
            }
        }
        public bool CentreSpecsAndAdsChecked
        {
            get
            {
                return _CentreSpecsAndAdsChecked;
            }
            set
            {
                Settings.PsCentreAdjustment = value ? "Yes" : "No";
                _CentreSpecsAndAdsChecked = value;
                // Keeps the two centring choices mutually exclusive; the recursion stops because
                // setting the other property to false does not set this one again.
                if (value)
                {
                    CentreAllResultsChecked = false;
                }
                NotifyPropertyChanged("CentreSpecsAndAdsChecked");
            }
        }
        public bool CentreAllResultsChecked
        {
            get
            {
                return _CentreAllResultsChecked;
            }
            set
            {
                Settings.PsCentreAllResults = value ? "Yes" : "No";
                _CentreAllResultsChecked = value;
                // Centring all results disables both option-code controls; unchecking re-enables
                // option codes and re-enables repeated prices only if option codes are shown.
                if (value)
                {
                    IsOptionCodeEnabled = false;
                    IsRepeatedOptionCodeEnabled = false;
                    CentreSpecsAndAdsChecked = false;
                }
                else
                {
                    IsOptionCodeEnabled = true;
                    IsRepeatedOptionCodeEnabled = ShowOptionCodeChecked ? true : false;
                }
                NotifyPropertyChanged("CentreAllResultsChecked");
            }
        }
        public bool ShowLocationsChecked
        {
            get
            {
                return _ShowLocationsChecked;
            }
            set
            {
                Settings.PsCurlyBrackets = value ? "TRUE" : "FALSE";
                _ShowLocationsChecked = value;
                NotifyPropertyChanged("ShowLocationsChecked");
            }
        }
        public bool NoBackgroundColoursChecked
        {
            get
            {
                return _NoBackgroundColoursChecked;
            }
            set
            {
                Settings.PsNoBackground = value ? "TRUE" : "FALSE";
                _NoBackgroundColoursChecked = value;
                NotifyPropertyChanged("NoBackgroundColoursChecked");
            }
        }
        #endregion

        #region "Indexes"
        public bool IsIndexZeroBasedChecked
        {
            get
            {
                return _IsIndexZeroBasedChecked;
            }
            set
            {
                Settings.PbIndexZeroBased = value;
                _IsIndexZeroBasedChecked = value;
                ChangeSelectionInIndexesSection();
                NotifyPropertyChanged("IsIndexZeroBasedChecked");
            }
        }
        /// <summary>
        /// Zero-based indexes use the "KeyMakeAverage0" label and turn off x-axis crossing;
        /// otherwise the "KeyMakeAverage100" label is used and crossing follows PsValueChart.
        /// </summary>
        public void ChangeSelectionInIndexesSection()
        {
            if (IsIndexZeroBasedChecked)
            {
                AverageHundredPercent = LanguageManager.GetLanguageString("KeyMakeAverage0");
                Settings.XAxisCrossesEnabled = false;
            }
            else
            {
                AverageHundredPercent = LanguageManager.GetLanguageString("KeyMakeAverage100");
                Settings.XAxisCrossesEnabled = Settings.PsValueChart == "Yes" ? true : false;
            }
        }
        public string AverageHundredPercent
        {
            get
            {
                return _AverageHundredPercent;
            }
            set
            {
                // The localized label text itself is what gets stored in Settings.MakeAverage.
                Settings.MakeAverage = value;
                _AverageHundredPercent = value;
                NotifyPropertyChanged("AverageHundredPercent");
            }
        }
        #endregion

        #region "Sort"

        public bool IsPriceChecked
        {
            get
            {
                return _IsPriceChecked;
            }
            set
            {
                Settings.PbSortByPrice = value;
                _IsPriceChecked = value;
                ChangeSelectionInSortSection();
                NotifyPropertyChanged("IsPriceChecked");
            }
        }

        public bool IsVolumesEnabled
        {
            get
            {
                return _IsVolumesEnabled;
            }
            set
            {
                _IsVolumesEnabled = value;
                NotifyPropertyChanged("IsVolumesEnabled");
            }
        }

        public void ChangeSelectionInSortSection()
        {
            // Without volume data, price sorting is forced on; for example, VolumesNotEmpty false
            // and PbSortByPrice false leave PbSortByPrice true. Only the setting changes here, not
            // the _IsPriceChecked field.
            if (!Settings.VolumesNotEmpty && !Settings.PbSortByPrice)
            {
                Settings.PbSortByPrice = true;
            }
            // Volumes controls are enabled only when volume data exists and competitor sorting is
            // on.
            IsVolumesEnabled = Settings.VolumesNotEmpty && Settings.PbSortCompetitors ? true : false;
        }
        public bool DiscountsIncentivesChecked
        {
            get
            {
                return _DiscountsIncentivesChecked;
            }
            set
            {
                Settings.PsDiscounts = value ? "Yes" : "No";
                _DiscountsIncentivesChecked = value;
                NotifyPropertyChanged("DiscountsIncentivesChecked");
            }
        }
        #endregion
        public override void ExecuteOKCommand(object parameter)
        {
            // Final values depend on enable state too; for example, option codes that are checked
            // but disabled by CentreAllResultsChecked are saved as "No".
            Settings.PsShowOptionCodes = ShowOptionCodeChecked && IsOptionCodeEnabled ? "Yes" : "No";
            Settings.PsShowRepeatedOptionPrices = RepeatedOptionCodeChecked && IsRepeatedOptionCodeEnabled ? "Show" : "Hide";

            // Field titles come first, then abbreviations; translations of any other type are
            // dropped from the result.
            Translation = FieldTitlesList.Concat(AbbreviationsList).ToArray();

            Settings.PbSortAscending = IsAscending;
            // OKAction is optional; without it the settings are updated but no follow-up action
            // runs.
            if (OKAction != null)
            {
                OKAction();
            }
        }
        #endregion
    }
}
