/*
 * Backs the value analysis settings dialog. The constructor copies the incoming arrays into
 * bindable lists, builds the tab pages that share them, and turns the string flags in Settings
 * into checkbox booleans. Each checkbox setter writes its string back to Settings at once, and
 * several setters switch other checkboxes on or off, so the order of assignments in the
 * constructor decides the starting state. ExecuteOKCommand recomputes the option-code flags from
 * the enabled states, rebuilds Translation from the two translation lists and invokes OKAction.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;

namespace EVVOTIA.V5.Custom.UI
{	
	public class TalvedexValueAnalysisViewModel : ViewBaseModel<TalvedexValueAnalysisViewModel>
	{
		private IntPtr Parent { get; set; }
       
                private bool _showOptionCodeChecked;
                private bool _isOptionCodeEnabled;
                private bool _RepeatedOptionCodeChecked;
                private bool _isRepeatedOptionCodeEnabled;
                private bool _ShowFixedFieldsFirstChecked;
                private bool _CentreSpecsAndAdsChecked;
                private bool _CentreAllResultsChecked;
                private bool _ShowLocationsChecked;
                private bool _NoBackgroundColoursChecked;
                private bool _IsIndexZeroBasedChecked;
                private string _AverageHundredPercent;
                private bool _IsPriceChecked;
                private bool _IsVolumesEnabled;
                private bool _DiscountsIncentivesChecked;
                private ObservableCollection<VATabPageViewModel> _tabItems = new ObservableCollection<VATabPageViewModel>();
		
		/// <summary>
		/// Preconditions beyond the null-checked arguments: translation, header and sUIDs must be
		/// non-null, header needs at least three entries, and PsCurlyBrackets and PsNoBackground
		/// must be non-null for the ToUpper calls below.
		/// </summary>
		public TalvedexValueAnalysisViewModel(IntPtr parent, TalvedexValueAnalysisSettings settings, TalvedexValueAnalysisVehicleDetails[] vehicle, TalvedexValueAnalysisQuery[] query, TalvedexValueAnalysisHeader[] header, TalvedexValueAnalysisTranslation[] translation, string[] sUIDs)
        {
			Parent = parent;
			Settings=settings!=null?settings:new TalvedexValueAnalysisSettings ();
			// The vehicle and query arrays are copied into new collections, and a null array gives
			// an empty one.
			VehiclesDetailsList = vehicle != null ? new BindingList<TalvedexValueAnalysisVehicleDetails>(vehicle.ToList()) : new BindingList<TalvedexValueAnalysisVehicleDetails>();
			QueryList = query != null ? new ObservableCollection<TalvedexValueAnalysisQuery>(query.ToList()) : new ObservableCollection<TalvedexValueAnalysisQuery>();
			Header = header;
			Translation = translation;
			// Only entries whose type is exactly "Abbreviations" or "Field Titles" reach these
			// lists. ExecuteOKCommand rebuilds Translation from these two lists alone, so entries
			// of any other type are not in Translation after OK.
			AbbreviationsList = new BindingList<TalvedexValueAnalysisTranslation>(translation.Where(x => x.STranslationType == "Abbreviations").ToList());
			FieldTitlesList = new BindingList<TalvedexValueAnalysisTranslation>(translation.Where(x => x.STranslationType == "Field Titles").ToList());

            // The Options page receives whether more than 16 sUIDs were passed. The abbreviation
            // and field-title pages get the same BindingList instances held here, so their edits
            // feed ExecuteOKCommand. The header pages take Header[0], [1] and [2] in that order.
            TabItems.Add(new TalvedexVA_OptionsViewModel("KeyOptions", this.Settings, sUIDs.Count() > 16 ,VehiclesDetailsList));
            TabItems.Add(new TalvedexVA_Category_StatusViewModel("KeyCategoryStatus", this.QueryList));
            TabItems.Add(new TalvedexVA_Category_PageHeaderViewModel("KeyPageHeader", this.QueryList, this.Settings,this.Header[0]));
            TabItems.Add(new TalvedexVA_Category_VehicleHeaderViewModel("KeyVehicleHeader", this.QueryList, this.Settings,this.Header[1]));
            TabItems.Add(new TalvedexVA_Category_ChartHeaderViewModel("KeyChartHeader", this.QueryList, this.Settings,this.Header[2]));
            TabItems.Add(new TalvedexVA_Category_ChartColoursViewModel("KeyChartColours", this.Settings));
            TabItems.Add(new TalvedexVA_Category_AbbrieviationsViewModel("KeyAbbreviations",AbbreviationsList,"Abbreviations"));
            TabItems.Add(new TalvedexVA_Category_FieldTitleViewModel("KeyFieldTitle",FieldTitlesList,"Field Titles"));
            TabItems.Add(new TalvedexVA_Category_NumberFormats("KeyNumberFormats", this.Settings));



            // Each assignment goes through a setter that writes the string back, so unrecognised
            // values are normalised; for example, PsShowOptionCodes "yes" gives false and is
            // rewritten as "No". This setter also sets IsRepeatedOptionCodeEnabled.
            if (Settings.PsShowOptionCodes == "Yes")
                ShowOptionCodeChecked = true;
            else
                ShowOptionCodeChecked = false;

            // When true, the setter also forces PsShowOptionCodes to "Yes" even if the option-code
            // box is off; ExecuteOKCommand later recomputes PsShowOptionCodes from that checkbox,
            // replacing this value.
            if (Settings.PsShowRepeatedOptionPrices == "Show")
                RepeatedOptionCodeChecked = true;
            else
                RepeatedOptionCodeChecked = false;

            if (Settings.PsShowFixedFieldsFirst == "Yes")
                ShowFixedFieldsFirstChecked = true;
            else
                ShowFixedFieldsFirstChecked = false;

            // These two centring options exclude each other, and CentreAllResults is assigned
            // second, so it wins. With both strings "Yes", CentreSpecsAndAds first turns true and
            // clears CentreAllResults; then CentreAllResults turns true and sets
            // PsCentreAdjustment back to "No". The second setter runs on both branches, which also
            // initialises IsOptionCodeEnabled and IsRepeatedOptionCodeEnabled.
            if (Settings.PsCentreAdjustment == "Yes")
                CentreSpecsAndAdsChecked = true;
            else
                CentreSpecsAndAdsChecked = false;

            if (Settings.PsCentreAllResults == "Yes")
                CentreAllResultsChecked = true;
            else
                CentreAllResultsChecked = false;

            // Compared after ToUpper, so "true" and "True" both count as checked; the setter then
            // writes "TRUE" or "FALSE".
            if (Settings.PsCurlyBrackets.ToUpper() == "TRUE")
                ShowLocationsChecked = true;
            else
                ShowLocationsChecked = false;

            if (Settings.PsNoBackground.ToUpper() == "TRUE")
                NoBackgroundColoursChecked = true;
            else
                NoBackgroundColoursChecked = false;

            // Volume weighting is on only when volumes exist and the stored flag is "Yes"; with no
            // volumes it is false whatever the string says.
            Settings.VolumesWeightingChecked = Settings.VolumesNotEmpty && Settings.PsVolumesWeighting == "Yes" ? true : false;

            // The setter runs ChangeSelectionInIndexesSection, which fills AverageHundredPercent
            // and the x-axis crossing flag.
            IsIndexZeroBasedChecked = Settings.PbIndexZeroBased;
            
             // The setter runs ChangeSelectionInSortSection, and the handler reruns it whenever
             // Settings raises a change for PbSortCompetitors, keeping IsVolumesEnabled current.
             IsPriceChecked = Settings.PbSortByPrice;
             Settings.PropertyChanged += (sender, e) => { if (e.PropertyName == "PbSortCompetitors") ChangeSelectionInSortSection(); };

            if (Settings.PsDiscounts == "Yes")
                DiscountsIncentivesChecked = true;
            else
                DiscountsIncentivesChecked = false;

            // This is a bool on Settings, separate from this class's AverageHundredPercent string,
            // which holds the language text set by ChangeSelectionInIndexesSection.
            Settings.AverageHundredPercent = (Settings.PsAverageHundredPercent == "Yes") ? true : false;

            // Plain copy; the sort direction goes back to Settings only in ExecuteOKCommand.
            IsAscending = Settings.PbSortAscending;
            EditCommand = new RelayCommand<object>(EditCommands);
        }

      
        public RelayCommand<object> EditCommand { get; set; }
        /// <summary>
        /// Builds the discount and incentive dialog over the same VehiclesDetailsList, so its edits
        /// change the vehicles here; the dialog is shown only when the command parameter is a
        /// Window.
        /// </summary>
        public void EditCommands(object obj)
        {
            Window window = obj as Window;
            TalvedexVA_Discount_IncentivesViewModel vm = new TalvedexVA_Discount_IncentivesViewModel(VehiclesDetailsList, Settings.PsPriceType);
            if (window != null)
            {
                StylesManager.Show<TalvedexVA_Discount_IncentivesViewModel, Custom.UI.TalvedexValueAnalysisEditDiscountIncentives>(window, vm, true,false);
            }
        }

        public TalvedexValueAnalysisSettings Settings
        {
            get;
            set;
        }

        public BindingList<TalvedexValueAnalysisVehicleDetails> VehiclesDetailsList
        {
            get;
            set;
        }

        public ObservableCollection<TalvedexValueAnalysisQuery> QueryList
        {
            get;
            set;
        }

        public TalvedexValueAnalysisHeader[] Header
        {
            get;
            set;
        }

        public BindingList<TalvedexValueAnalysisTranslation> AbbreviationsList
        {
            get;
            set;
        }

        public BindingList<TalvedexValueAnalysisTranslation> FieldTitlesList
        {
            get;
            set;
        }

        public TalvedexValueAnalysisTranslation[] Translation
        {
            get;
            set;
        }

        public bool IsAscending
        {
            get;
            set;
        }

        
        /// <summary>
        /// OK is enabled only while every tab page reports itself valid.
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

        /// <summary>
        /// Besides writing PsShowOptionCodes, the setter enables or disables the repeated option
        /// price checkbox to match.
        /// </summary>
        public bool ShowOptionCodeChecked
        {
            get
            {
                return _showOptionCodeChecked;
            }
            set
            {
                if (value == true)
                    Settings.PsShowOptionCodes = "Yes";
                else
                    Settings.PsShowOptionCodes = "No";
                this.IsRepeatedOptionCodeEnabled=value;
                _showOptionCodeChecked = value;
                NotifyPropertyChanged("ShowOptionCodeChecked");
            }
        }

        /// <summary>
        /// Written only by CentreAllResultsChecked: false while all results are centred, true
        /// otherwise.
        /// </summary>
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
                if (value == true)
                    Settings.PsShowRepeatedOptionPrices = "Show";
                else
                    Settings.PsShowRepeatedOptionPrices = "Hide";

                if (value)
                    Settings.PsShowOptionCodes = "Yes";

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
                if (value == true)
                    Settings.PsShowFixedFieldsFirst = "Yes";
                else
                    Settings.PsShowFixedFieldsFirst = "No";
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
                if (value == true)
                    Settings.PsCentreAdjustment = "Yes";
                else
                    Settings.PsCentreAdjustment = "No";

                _CentreSpecsAndAdsChecked = value;
                // Turning this on clears CentreAllResultsChecked. Clearing that option does not
                // call back here, so the pair never loops.
                if (value == true)
                    CentreAllResultsChecked = false;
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
                if (value == true)
                    Settings.PsCentreAllResults = "Yes";
                else
                    Settings.PsCentreAllResults = "No";

                _CentreAllResultsChecked = value;
                // Centring all results disables both option-code checkboxes and clears
                // CentreSpecsAndAds. Turning it off re-enables option codes and enables repeated
                // prices only if option codes are shown.
                if (value == true)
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

        public bool ShowLocationsChecked
        {
            get
            {
                return _ShowLocationsChecked;
            }
            set
            {
                if (value == true)
                    Settings.PsCurlyBrackets = "TRUE";
                else
                    Settings.PsCurlyBrackets = "FALSE";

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
                if (value == true)
                    Settings.PsNoBackground = "TRUE";
                else
                    Settings.PsNoBackground = "FALSE";

                _NoBackgroundColoursChecked = value;
                NotifyPropertyChanged("NoBackgroundColoursChecked");
            }
        }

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
        /// Both branches write Settings.MakeAverage through the AverageHundredPercent setter. With
        /// zero-based indexes, x-axis crossing is always off. Otherwise it follows whether
        /// PsValueChart is "Yes".
        /// </summary>
        public void ChangeSelectionInIndexesSection()
        {
            if (IsIndexZeroBasedChecked == true)
            {
                AverageHundredPercent = LanguageManager.GetLanguageString("KeyMakeAverage0");
                Settings.XAxisCrossesEnabled = false;
            }
            else
            {
                AverageHundredPercent = LanguageManager.GetLanguageString("KeyMakeAverage100");

                Settings.XAxisCrossesEnabled = (Settings.PsValueChart == "Yes") ? true : false;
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
                Settings.MakeAverage = value;
                _AverageHundredPercent = value;
                NotifyPropertyChanged("AverageHundredPercent");
            }
        }

        public bool IsPriceChecked
        {
            get
            {
                return _IsPriceChecked;

            }
            set
            {
                // Settings.PbSortByPrice may not keep the assigned value:
                // ChangeSelectionInSortSection sets it back to true when there are no volumes, so
                // unchecking with VolumesNotEmpty false still leaves sorting by price on in
                // Settings.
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

        /// <summary>
        /// Without volumes, sorting by price is forced on. The volumes choice is enabled only when
        /// volumes exist and PbSortCompetitors is set.
        /// </summary>
        public void ChangeSelectionInSortSection()
        {
            if (!Settings.VolumesNotEmpty && !Settings.PbSortByPrice)
                Settings.PbSortByPrice = true;
            IsVolumesEnabled = Settings.VolumesNotEmpty && Settings.PbSortCompetitors;
        }

        public bool DiscountsIncentivesChecked
        {
            get
            {
                return _DiscountsIncentivesChecked;
            }
            set
            {
                if (value == true)
                    Settings.PsDiscounts = "Yes";
                else
                    Settings.PsDiscounts = "No";
                _DiscountsIncentivesChecked = value;
                NotifyPropertyChanged("DiscountsIncentivesChecked");
            }
        }
       


        /// <summary>
        /// The option-code flags are recomputed so that a checked but disabled box counts as off.
        /// For example, with ShowOptionCodeChecked and CentreAllResultsChecked both true,
        /// IsOptionCodeEnabled is false and PsShowOptionCodes becomes "No". Translation is rebuilt
        /// with field titles first, then abbreviations, before OKAction is invoked if it is set.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            Settings.PsShowOptionCodes = (ShowOptionCodeChecked && IsOptionCodeEnabled) ? "Yes" : "No";
            Settings.PsShowRepeatedOptionPrices = (RepeatedOptionCodeChecked && IsRepeatedOptionCodeEnabled) ? "Show" : "Hide";
            Translation = FieldTitlesList.Concat(AbbreviationsList).ToArray();
            Settings.PbSortAscending = IsAscending;
            base.OKAction?.Invoke();


        }
    }
}
