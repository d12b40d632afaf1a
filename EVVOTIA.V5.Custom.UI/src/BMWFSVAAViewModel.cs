/*
 * Backs a settings dialog for a vehicle report. The constructor wraps the incoming arrays in
 * bindable lists and builds one tab view model per settings category. It also turns string flags
 * in Settings ("Yes"/"No", "Show"/"Hide", "TRUE"/"FALSE") into checkbox properties. Each checkbox
 * setter writes its value back to Settings in the same string form, and some setters cascade into
 * others to keep the two centring options exclusive and to switch option-code controls on or off.
 * The tabs share the same Settings object and lists with this class. OK is allowed only when every
 * tab validates; executing it writes the final option-code, sort and translation values, then
 * calls OKAction.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFSVAAViewModel : ViewBaseModel<BMWFSVAAViewModel>
    {
        #region Constructors
        
        /// <summary>
        /// Settings, vehicle and query fall back to empty defaults when null. Header, translation
        /// and sUIDs are used directly, and header is read at indexes 0 to 2, so it needs at least
        /// three entries.
        /// </summary>
        public BMWFSVAAViewModel(IntPtr parent, BMWFSVAASettings settings, BMWFSVAAVehicleDetails[] vehicle, BMWFSVAAQuery[] query, BMWFSVAAHeader[] header, BMWFSVAATranslation[] translation, string[] sUIDs)
        {
            Parent = parent;
            Settings = settings != null ? settings : new BMWFSVAASettings();
            // ToList copies the array, so adding or removing vehicles in the dialog leaves the
            // caller's array unchanged.
            VehiclesDetailsList = vehicle != null ? new BindingList<BMWFSVAAVehicleDetails>(vehicle.ToList()) : new BindingList<BMWFSVAAVehicleDetails>();
            QueryList = query != null ? new ObservableCollection<BMWFSVAAQuery>(query.ToList()) : new ObservableCollection<BMWFSVAAQuery>();
            Header = header;
            Translation = translation;
            // Translations are split by their type string. An entry whose type is neither
            // "Abbreviations" nor "Field Titles" lands in neither list, and so drops out of
            // Translation when OK rebuilds it.
            AbbreviationsList = new BindingList<BMWFSVAATranslation>(translation.Where(x => x.STranslationType == "Abbreviations").ToList());
            FieldTitlesList = new BindingList<BMWFSVAATranslation>(translation.Where(x => x.STranslationType == "Field Titles").ToList());
            // The flag passed to the options tab is true only above 16 UIDs: 17 gives true, 16
            // gives false. TabItems can be filled here because its field initializer runs before
            // the constructor body.
            TabItems.Add(new BMWFSVAA_OptionsViewModel("KeyOptions", Settings, sUIDs.Count() > 16, VehiclesDetailsList));
            TabItems.Add(new BMWFSVAA_Category_StatusViewModel("KeyCategoryStatus", QueryList));
            TabItems.Add(new BMWFSVAA_Category_PageHeaderViewModel("KeyPageHeader", QueryList, Settings, Header[0]));
            TabItems.Add(new BMWFSVAA_Category_VehicleHeaderViewModel("KeyVehicleHeader", QueryList, Settings, Header[1]));
            TabItems.Add(new BMWFSVAA_Category_ChartHeaderViewModel("KeyChartHeader", QueryList, Settings, Header[2]));
            TabItems.Add(new BMWFSVAA_Category_ChartColoursViewModel("KeyChartColours", Settings));
            TabItems.Add(new BMWFSVAA_Category_AbbrieviationsViewModel("KeyAbbreviations", AbbreviationsList, "Abbreviations"));
            TabItems.Add(new BMWFSVAA_Category_FieldTitleViewModel("KeyFieldTitle", FieldTitlesList, "Field Titles"));
            TabItems.Add(new BMWFSVAA_Category_NumberFormats("KeyNumberFormats", Settings));
            // The luxury car tax tab is added only when the Australia flag is set, so the tab
            // count is 9 or 10.
            if (Settings.pbAustralia)
            {
                TabItems.Add(new BMWFSVAA_Category_LuxuryCarTax("Luxury Car Tax", Settings));
            }

            // Each assignment below runs the property setter, which writes the normalised value
            // back into Settings and may change other properties. The order of these lines
            // therefore matters.
            ShowOptionCodeChecked = Settings.PsShowOptionCodes == "Yes" ? true : false;
            RepeatedOptionCodeChecked = Settings.PsShowRepeatedOptionPrices == "Show" ? true : false;
            ShowFixedFieldsFirstChecked = Settings.PsShowFixedFieldsFirst == "Yes" ? true : false;
            CentreSpecsAndAdsChecked = Settings.PsCentreAdjustment == "Yes" ? true : false;
            CentreAllResultsChecked = Settings.PsCentreAllResults == "Yes" ? true : false;
            // Comparison is case-insensitive, so "true" or "True" also count. The setter always
            // stores "TRUE" or "FALSE".
            ShowLocationsChecked = Settings.PsCurlyBrackets.ToUpper() == "TRUE" ? true : false;
            NoBackgroundColoursChecked = Settings.PsNoBackground.ToUpper() == "TRUE" ? true : false;
            // Volume weighting counts as checked only when volumes exist and the setting is "Yes";
            // a "Yes" with no volumes gives false.
            Settings.VolumesWeightingChecked = Settings.VolumesNotEmpty && Settings.PsVolumesWeighting == "Yes" ? true : false;
            // The setter also picks the make-average label and the x-axis crossing state through
            // ChangeSelectionInIndexesSection.
            IsIndexZeroBasedChecked = Settings.PbIndexZeroBased;
            IsPriceChecked = Settings.PbSortByPrice;
            // Keeps IsVolumesEnabled in step when competitor sorting changes elsewhere, such as in
            // a tab. The handler keeps this view model referenced by Settings for as long as
            // Settings lives.
            Settings.PropertyChanged += (sender, e) => { if (e.PropertyName == "PbSortCompetitors") ChangeSelectionInSortSection(); };
            DiscountsIncentivesChecked = Settings.PsDiscounts == "Yes" ? true : false;
            Settings.AverageHundredPercent = Settings.PsAverageHundredPercent == "Yes" ? true : false;
            IsAscending = Settings.PbSortAscending;
            EditCommand = new RelayCommand<object>(EditCommands);
        }
        #endregion
        #region Public Properties

        public RelayCommand<Object> EditCommand { get; set; }

        /// <summary>
        /// Opens the discounts and incentives editor
        /// </summary>
        public void EditCommands(object obj)
        {
            //open edit dialog
            var widow = obj as Window;
            var DiscountIncentivesVm = new BMWFSVAA_Discount_IncentivesViewModel(VehiclesDetailsList, Settings.PsPriceType);
            if (widow != null)
                StylesManager.Show<BMWFSVAA_Discount_IncentivesViewModel, BMWFSVAAEditDiscountIncentives>(widow, DiscountIncentivesVm, true, false);
        }

        public BMWFSVAASettings Settings
        {
            get;
            set;
        }

        public BindingList<BMWFSVAAVehicleDetails> VehiclesDetailsList
        {
            get;
            set;
        }

        public ObservableCollection<BMWFSVAAQuery> QueryList
        {
            get;
            set;
        }

        public BMWFSVAAHeader[] Header
        {
            get;
            set;
        }

        IntPtr Parent { get; set; }

        public BindingList<BMWFSVAATranslation> AbbreviationsList { get; set; }

        public BindingList<BMWFSVAATranslation> FieldTitlesList { get; set; }

        public BMWFSVAATranslation[] Translation
        {
            get;
            set;
        }

        public bool IsAscending { get; set; }
        #endregion
        /// <summary>
        /// OK is enabled only while every tab reports itself valid.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return TabItems.All(t => t.IsValid());
        }
        #region Properties and Indexers

        private ObservableCollection<VATabPageViewModel> _tabItems = new ObservableCollection<VATabPageViewModel>();

        public ObservableCollection<VATabPageViewModel> TabItems
        {
            get { return _tabItems; }
            private set
            {
                _tabItems = value;
                NotifyPropertyChanged("TabItems");
            }
        }

        /// <summary>
        /// Unchecking also disables the repeated option prices control. Its stored value stays as
        /// it is until OK, which writes "Hide" when the control is disabled.
        /// </summary>
        public bool ShowOptionCodeChecked
        {
            get { return _showOptionCodeChecked; }
            set
            {
                Settings.PsShowOptionCodes = value ? "Yes" : "No";
                IsRepeatedOptionCodeEnabled = value;
                _showOptionCodeChecked = value;
                NotifyPropertyChanged("ShowOptionCodeChecked");
            }
        }
        private bool _showOptionCodeChecked;

        /// <summary>
        /// Only CentreAllResultsChecked sets this: false while all results are centred, true
        /// otherwise.
        /// </summary>
        public bool IsOptionCodeEnabled
        {
            get { return _isOptionCodeEnabled; }
            set
            {
                _isOptionCodeEnabled = value;
                NotifyPropertyChanged("IsOptionCodeEnabled");
            }
        }
        private bool _isOptionCodeEnabled;

        /// <summary>
        /// Checking this stores "Yes" for option codes in Settings but leaves ShowOptionCodeChecked
        /// unchanged.
        /// </summary>
        public bool RepeatedOptionCodeChecked
        {
            get { return _RepeatedOptionCodeChecked; }
            set
            {
                Settings.PsShowRepeatedOptionPrices = value ? "Show" : "Hide";
                if (value)
                {
                    Settings.PsShowOptionCodes = "Yes";
                }
                _RepeatedOptionCodeChecked = value;
                NotifyPropertyChanged("RepeatedOptionCodeChecked");
            }
        }
        private bool _RepeatedOptionCodeChecked;

        public bool IsRepeatedOptionCodeEnabled
        {
            get { return _isRepeatedOptionCodeEnabled; }
            set
            {
                _isRepeatedOptionCodeEnabled = value;
                NotifyPropertyChanged("IsRepeatedOptionCodeEnabled");
            }
        }
        private bool _isRepeatedOptionCodeEnabled;

        public bool ShowFixedFieldsFirstChecked
        {
            get { return _ShowFixedFieldsFirstChecked; }
            set
            {
                Settings.PsShowFixedFieldsFirst = value ? "Yes" : "No";
                _ShowFixedFieldsFirstChecked = value;
                NotifyPropertyChanged("ShowFixedFieldsFirstChecked");
            }
        }
        private bool _ShowFixedFieldsFirstChecked;

        /// <summary>
        /// Checking this unchecks CentreAllResultsChecked, and that setter re-enables the
        /// option-code controls.
        /// </summary>
        public bool CentreSpecsAndAdsChecked
        {
            get { return _CentreSpecsAndAdsChecked; }
            set
            {
                Settings.PsCentreAdjustment = value ? "Yes" : "No";
                _CentreSpecsAndAdsChecked = value;

                if (value)
                {
                    CentreAllResultsChecked = false;
                }
                NotifyPropertyChanged("CentreSpecsAndAdsChecked");
            }
        }
        private bool _CentreSpecsAndAdsChecked;

        /// <summary>
        /// This option and centring specs and ads exclude each other. The cascade stops because
        /// setting either one to false does not set the other. Turning this on disables both
        /// option-code controls. Turning it off re-enables option codes, and enables repeated
        /// prices only if option codes are checked.
        /// </summary>
        public bool CentreAllResultsChecked
        {
            get { return _CentreAllResultsChecked; }
            set
            {
                Settings.PsCentreAllResults = value ? "Yes" : "No";
                _CentreAllResultsChecked = value;

                if (value)
                {
                    IsOptionCodeEnabled = false;
                    IsRepeatedOptionCodeEnabled = false;
                    CentreSpecsAndAdsChecked = false;
                }
                else
                {
                    IsOptionCodeEnabled = true;
                    IsRepeatedOptionCodeEnabled = ShowOptionCodeChecked;
                }

                NotifyPropertyChanged("CentreAllResultsChecked");
            }
        }
        private bool _CentreAllResultsChecked;

        public bool ShowLocationsChecked
        {
            get { return _ShowLocationsChecked; }
            set
            {
                Settings.PsCurlyBrackets = value ? "TRUE" : "FALSE";
                _ShowLocationsChecked = value;
                NotifyPropertyChanged("ShowLocationsChecked");
            }
        }
        private bool _ShowLocationsChecked;

        public bool NoBackgroundColoursChecked
        {
            get { return _NoBackgroundColoursChecked; }
            set
            {
                Settings.PsNoBackground = value ? "TRUE" : "FALSE";
                _NoBackgroundColoursChecked = value;
                NotifyPropertyChanged("NoBackgroundColoursChecked");
            }
        }
        private bool _NoBackgroundColoursChecked;

        public bool IsIndexZeroBasedChecked
        {
            get { return _IsIndexZeroBasedChecked; }
            set
            {
                Settings.PbIndexZeroBased = value;
                _IsIndexZeroBasedChecked = value;
                ChangeSelectionInIndexesSection();
                NotifyPropertyChanged("IsIndexZeroBasedChecked");
            }
        }
        private bool _IsIndexZeroBasedChecked;

        /// <summary>
        /// Zero-based indexes label the average as 0 and disable x-axis crossing. Otherwise the
        /// label is 100, and crossing is enabled only when the value chart setting is "Yes".
        /// </summary>
        public void ChangeSelectionInIndexesSection()
        {
            if(IsIndexZeroBasedChecked == true)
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

        /// <summary>
        /// The label text is also stored in Settings.MakeAverage.
        /// </summary>
        public string AverageHundredPercent
        {
            get { return _AverageHundredPercent; }
            set
            {
                Settings.MakeAverage = value;
                _AverageHundredPercent = value;
                NotifyPropertyChanged("AverageHundredPercent");
            }
        }
        private string _AverageHundredPercent;

        /// <summary>
        /// The sort check below can override this. With no volumes, setting false still leaves
        /// PbSortByPrice true in Settings, while this property holds false.
        /// </summary>
        public bool IsPriceChecked
        {
            get { return _IsPriceChecked; }
            set
            {
                Settings.PbSortByPrice = value;
                _IsPriceChecked = value;
                ChangeSelectionInSortSection();
                NotifyPropertyChanged("IsPriceChecked");
            }
        }
        private bool _IsPriceChecked;

        public bool IsVolumesEnabled
        {
            get { return _IsVolumesEnabled; }
            set
            {
                _IsVolumesEnabled = value;
                NotifyPropertyChanged("IsVolumesEnabled");
            }
        }
        private bool _IsVolumesEnabled;
        /// <summary>
        /// Without volumes, sorting by price is forced on. The volumes option is enabled only when
        /// volumes exist and competitors are sorted, for example volumes present with
        /// PbSortCompetitors true gives true.
        /// </summary>
        public void ChangeSelectionInSortSection()
        {
            if (!Settings.VolumesNotEmpty == true && Settings.PbSortByPrice != true)
            {
                Settings.PbSortByPrice = true;
            }

            IsVolumesEnabled = Settings.VolumesNotEmpty == true && Settings.PbSortCompetitors == true ? true : false;
        }
        public bool DiscountsIncentivesChecked
        {
            get { return _DiscountsIncentivesChecked; }
            set
            {
                Settings.PsDiscounts = value ? "Yes" : "No";
                _DiscountsIncentivesChecked = value;
                NotifyPropertyChanged("DiscountsIncentivesChecked");
            }
        }
        private bool _DiscountsIncentivesChecked;

        #endregion

        /// <summary>
        /// Option codes are saved as shown only if both checked and enabled. With all results
        /// centred, "No" and "Hide" are written whatever the checkboxes say.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
  
                Settings.PsShowOptionCodes = ShowOptionCodeChecked&&IsOptionCodeEnabled ? "Yes" : "No";
                Settings.PsShowRepeatedOptionPrices = RepeatedOptionCodeChecked&&IsRepeatedOptionCodeEnabled  ? "Show" : "Hide";
                 // Rebuilds Translation from the two edited lists, field titles first, then
                 // abbreviations.
                 Translation = FieldTitlesList.Concat(AbbreviationsList).ToArray();
                // IsAscending raises no change notification; its value reaches Settings only here.
                Settings.PbSortAscending = IsAscending;
                if (OKAction != null)
                {
                    OKAction();
                }
                   
        }

    }
}
