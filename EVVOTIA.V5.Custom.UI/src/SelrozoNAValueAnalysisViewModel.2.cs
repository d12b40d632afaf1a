using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The view model for the value analysis window, it models the selection of value sheets,
    /// currencies and price types, and the value changes made by the user.
    /// </summary>
    public class SelrozoNAValueAnalysisViewModel : ViewBaseModel<SelrozoNAValueAnalysisViewModel>
    {

        #region Fields

        private IntPtr _windowHandle;

        /// <summary>
        /// Backing field for the Value Sheet selected by the user
        /// </summary>
        private SelrozoNAValueAnalysisValueSheetNames _selectedValueSheet;

        /// <summary>
        /// Backing field for the Currency selected by the user
        /// </summary>
        private string _SelectedCurrency;

        /// <summary>
        /// Backing field for the IncentiveCommand.
        /// </summary>
        private DelegateCommand _IncentiveCommand;

        /// <summary>
        /// Backing field for the selected price type.
        /// </summary>
        private SelrozoNAValueAnalysisPrices _SelectPriceTypeItem;

        /// <summary>
        /// Backing field for the PriceTypeList
        /// </summary>
        private BindingList<SelrozoNAValueAnalysisPrices> _PriceTypeList;

        /// <summary>
        /// Backing field for the ValueSheetNamesList
        /// </summary>
        private BindingList<SelrozoNAValueAnalysisValueSheetNames> _ValueSheetNamesList;

        /// <summary>
        /// Will hold the user settings
        /// </summary>
        private SelrozoNAValueAnalysisSettings _Setting;

        /// <summary>
        /// Backing field for the IsPricesVisible.
        /// </summary>
        private string _IsPricesVisible;

        private bool _DiscountsIncentivesChecked;

        #endregion

        #region Constructor

        /// <summary>
        /// The SelrozoNAValueAnalysisViewModel parametrized constructor
        /// </summary>
        /// <param name="parent">Parent window handle, EVVOTIA needs this to position the windows appropriately
        /// when launching Child windows from it.</param>
        /// <param name="settings">SelrozoNAValueAnalysisSettings configuration settings.</param>
        public SelrozoNAValueAnalysisViewModel(IntPtr parent, SelrozoNAValueAnalysisSettings settings, SelrozoNAValueAnalysisValueSheetNames[] ValueSheetNamesList,
           IncentivesList[] incentivesList, IncentivesList[] incentivesFullList, CurrencyNames[] currencyNames, SelrozoNAValueAnalysisVehicleDetails[] vehicle,SelrozoNAValueAnalysisPrices[] prices
         )
        {
            Parent = parent;

            IncentivesList = incentivesList != null ? new BindingList<IncentivesList>(incentivesList.ToList()) : new BindingList<IncentivesList>();
            IncentivesFullList = incentivesFullList != null ? new BindingList<IncentivesList>(incentivesFullList.ToList()) : new BindingList<IncentivesList>();

            IncentiveCommand = new DelegateCommand(IncentiveCommands);
            OnLoadCommand = new DelegateCommand(OnLoadCommandHandler);

            // Null entries are dropped so the selection loops and the OK handler can read every
            // sheet without a null check; a null array itself is not guarded here.
            this.ValueSheetNamesList = new BindingList<SelrozoNAValueAnalysisValueSheetNames>(ValueSheetNamesList.Where(x => x != null).ToList());

            Setting = (settings == null ? new SelrozoNAValueAnalysisSettings() : settings);
            // Price types are listed by schema first and then by date, so entries of one schema
            // stay together and run in date order.
            PriceTypeList = new BindingList<SelrozoNAValueAnalysisPrices>(prices.OrderBy(x => x.lSchemaID).ThenBy(x => x.lDate).ToList());
            // The price flagged as selected in the incoming data wins; otherwise the first price
            // in the original order is used, not the first in the sorted list.
            SelectPriceTypeItem = prices.FirstOrDefault(x => x.bSelected);
            if (SelectPriceTypeItem == null)
            {
                SelectPriceTypeItem = prices.FirstOrDefault();
    }
    // The currency array is stored in a static property, so every instance of this view model
    // shares the most recently constructed one's currencies.
    CurrencyNames = currencyNames;
    // Each entry has the form "Country (ISO)", for example "Canada (CAD)". The selection code
    // matches currencies by rebuilding exactly this string, so the format must stay the same
    // everywhere.
    CurrencyList = (currencyNames == null || currencyNames.Count() == 0) ? new BindingList<string>() :
        new BindingList<string>(currencyNames.Where(x => x != null).OrderBy(x => x.SCountryName)
        .Select(val => val.SCountryName + " (" + val.SISOAbbr + ")").ToList());

    // Each sheet gets a display string for its own currency code. If the code is not among the
    // known currencies, the first currency in the given order is shown instead, when there is one.
    foreach (var valueSheet in this.ValueSheetNamesList)
    {
        valueSheet.sCurrencyCountryAndCode = null;
        valueSheet.SelectCurrencyItem = CurrencyNames?.Where(x => x.SISOAbbr == valueSheet.sCurrencyCode).FirstOrDefault();
        if (valueSheet.SelectCurrencyItem != null)
        {
            valueSheet.sCurrencyCountryAndCode = CurrencyNames.Where(x => (x.SISOAbbr == valueSheet.SelectCurrencyItem.SISOAbbr)).FirstOrDefault().SCountryName + " (" + valueSheet.SelectCurrencyItem.SISOAbbr + ")";
        }
        else if (CurrencyNames != null && CurrencyNames.Any())
        {
            valueSheet.sCurrencyCountryAndCode = CurrencyNames.FirstOrDefault().SCountryName + " (" + CurrencyNames.FirstOrDefault().SISOAbbr + ")";
        }
    }

    // The saved default currency code is turned back into its display string. If it matches no
    // currency, the first entry of the sorted list is used when there is at least one currency.
    foreach (var name in CurrencyNames ?? Enumerable.Empty<CurrencyNames>())
    {
        if (Setting.PsDefaultCurrencyCode == name.SISOAbbr)
        {
            SelectedCurrency = name.SCountryName + " (" + name.SISOAbbr + ")";
            break;
        }
    }

    if (SelectedCurrency == null && CurrencyList.Count > 0)
    {
        SelectedCurrency = CurrencyList[0];
    }


    // These strings are bound as Visibility values, so they must stay valid Visibility names.
    IsPricesVisible = Setting.bIsPriceTypesEnabled ? "Visible" : "Collapsed";
    VehiclesDetailsList = vehicle != null ? new BindingList<SelrozoNAValueAnalysisVehicleDetails>(vehicle.ToList()) : new BindingList<SelrozoNAValueAnalysisVehicleDetails>();
    // The setting stores "Yes" or "No"; anything other than "Yes" unchecks the box.
    DiscountsIncentivesChecked = Setting.PsDiscounts == "Yes" ? true : false;
            EditCommand = new RelayCommand<object>(EditCommands);
        }

        public SelrozoNAValueAnalysisViewModel()
            : base()
        {

        }

        #endregion
        public void OnWindowHandleAvailable(IntPtr windowHandle) => _windowHandle = windowHandle;
        public RelayCommand<object> EditCommand { get; set; }

        /// <summary>
        /// The command parameter is expected to be the owning Window; any other value builds the
        /// sub-dialog model but never shows it. The price type's schema and date pick which price
        /// each vehicle shows; with no price type selected, each vehicle shows 0.
        /// </summary>
        public void EditCommands(object obj)
        {
            Window window = obj as Window;
            SelrozoNAValueAnalysis_Discount_IncentivesViewModel discountView = new SelrozoNAValueAnalysis_Discount_IncentivesViewModel(VehiclesDetailsList, SelectPriceTypeItem == null ? 0 : SelectPriceTypeItem.lSchemaID, SelectPriceTypeItem == null ? 0 : SelectPriceTypeItem.lDate);

            if (window != null)
            {
                StylesManager.Show<SelrozoNAValueAnalysis_Discount_IncentivesViewModel, SelrozoNAValueAnalysisEditDiscountIncentives>(
                    window,
                    discountView);
            }
        }
        public BindingList<SelrozoNAValueAnalysisVehicleDetails> VehiclesDetailsList { get; set; }

        public static CurrencyNames[] CurrencyNames { get; set; }

        public BindingList<string> CurrencyList { get; set; }

        /// <summary>
        /// Get the properties to search
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<string>
                {
                    "sDescription",
                    "sFilename",
                };
            }
        }

        /// <summary>
        /// Get or sets the selected Value sheet 
        /// </summary>
        public SelrozoNAValueAnalysisValueSheetNames SelectedValueSheet
        {
            get
            {
                return this._selectedValueSheet;
            }

            set
            {
                // Null is ignored so a cleared list selection keeps the previous sheet. BSelected
                // is kept on exactly one sheet, because the OK handler reads the flag rather than
                // this property.
                if (value != null)
                {
                    foreach (SelrozoNAValueAnalysisValueSheetNames sheet in ValueSheetNamesList)
                    {
                        sheet.BSelected = false;
                    }

                    this._selectedValueSheet = value;
                    
                    if (_selectedValueSheet != null)
                    {
                        _selectedValueSheet.BSelected = true;
                        // Updating the currency drop down with respect to value sheet currency
                        if (Setting.PbUseValueSetCurrency)
                        {
                            SelectedCurrency = _selectedValueSheet.sCurrencyCountryAndCode;
                            NotifyPropertyChanged("SelectedCurrency");
                        }

                    }
                    NotifyPropertyChanged("SelectedValueSheet");
                }
            }
        }

        /// <summary>
        /// Get or sets the selected Currency 
        /// </summary>
        public string SelectedCurrency
        {
            get
            {
                return this._SelectedCurrency;
            }

            set
            {
                // A display string that matches a known currency updates the saved default code.
                // Choosing a currency different from the selected sheet's turns value-set currency
                // off, so that switching sheets later does not overwrite the user's choice.
                if (value != null)
                {
                    foreach (var Currency in CurrencyNames)
                    {
                        if (value == Currency.SCountryName + " (" + Currency.SISOAbbr + ")")
                        {
                            Setting.PsDefaultCurrencyCode = Currency.SISOAbbr;
                            if (_selectedValueSheet != null && Setting.PsDefaultCurrencyCode != _selectedValueSheet.sCurrencyCode)
                            {
                                UseValueSetCurrency = false;
                                NotifyPropertyChanged("UseValueSetCurrency");
                                }

                            break;
                        }
                    }
                }
                this._SelectedCurrency = value;
                this.NotifyPropertyChanged("SelectedCurrency");
            }
        }

        /// <summary>
        /// Reads false while no settings object is present. Turning it on copies the selected
        /// sheet's currency into SelectedCurrency when a sheet is selected.
        /// </summary>
        public bool UseValueSetCurrency
        {
            get
            {
                return Setting == null ? false : Setting.PbUseValueSetCurrency;
            }
            set
            {
                if (Setting != null)
                {
                    Setting.PbUseValueSetCurrency = value;
                    if (Setting.PbUseValueSetCurrency && _selectedValueSheet != null)
                    {
                        SelectedCurrency = _selectedValueSheet.sCurrencyCountryAndCode;
                        NotifyPropertyChanged("SelectedCurrency");
                    }
                    NotifyPropertyChanged("UseValueSetCurrency");
                }
            }
        }

        #region Properties
        /// <summary>
        /// Contains the Parent handle
        /// </summary>
        private IntPtr Parent { get; set; }

        /// <summary>
        /// Sets or Gets IncentivesList
        /// </summary>
        /// 
        public BindingList<IncentivesList> IncentivesList { get; set; }

        /// <summary>
        /// Sets or Gets IncentivesFullList
        /// </summary>
        /// 
        public BindingList<IncentivesList> IncentivesFullList { get; set; }

        /// <summary>
        /// OnLoadCommand base property.
        /// </summary>
        public DelegateCommand OnLoadCommand { get; private set; }

        /// <summary>
        /// Sets or Gets IncentiveCommand
        /// </summary>
        public DelegateCommand IncentiveCommand
        {
            get
            {
                return this._IncentiveCommand;
            }
            set
            {
                this._IncentiveCommand = value;
                base.NotifyPropertyChanged("IncentiveCommand");
            }
        }

        /// <summary>
        /// Get or Set the selected price type.
        /// </summary>
        public SelrozoNAValueAnalysisPrices SelectPriceTypeItem
        {
            get
            {
                return this._SelectPriceTypeItem;
            }
            set
            {
                if (value != null)
                {
                    foreach (SelrozoNAValueAnalysisPrices item in PriceTypeList)
                    {
                        item.bSelected = false;
                    }
                    this._SelectPriceTypeItem = value;
                    this._SelectPriceTypeItem.bSelected = true;
                    this.NotifyPropertyChanged("SelectPriceTypeItem");
                }
            }
        }

        /// <summary>
        /// Get or sets list for the PriceTypeList.
        /// </summary>
        public BindingList<SelrozoNAValueAnalysisPrices> PriceTypeList
        {
            get
            {
                return this._PriceTypeList;
            }
            set
            {
                this._PriceTypeList = value;
                this.NotifyPropertyChanged("PriceTypeList");
            }
        }

        /// <summary>
        /// Get or sets list for the ValueSheetNamesList.
        /// </summary>
        public BindingList<SelrozoNAValueAnalysisValueSheetNames> ValueSheetNamesList
        {
            get
            {
                return this._ValueSheetNamesList;
            }
            set
            {
                this._ValueSheetNamesList = value;
                this.NotifyPropertyChanged("ValueSheetNamesList");
            }
        }

        /// <summary>
        /// Gets or sets the settings to change the state
        /// </summary>
        public SelrozoNAValueAnalysisSettings Setting
        {
            get
            {
                return _Setting;
            }

            set
            {
                _Setting = value;
                this.NotifyPropertyChanged("Setting");
            }
        }

        public string IsPricesVisible
        {
            get
            {
                return this._IsPricesVisible;
            }
            set
            {
                this._IsPricesVisible = value;
                this.NotifyPropertyChanged("IsPricesVisible");
            }
        }

        /// <summary>
        /// Execute base command
        /// </summary>
        /// <param name="parameter"></param>
        public override void ExecuteOKCommand(object parameter)
        {
            // Only the sheet flagged BSelected is saved, as a file name and a sheet index. With no
            // flagged sheet, nothing is saved and the dialog stays open.
            if (this.ValueSheetNamesList != null)
            {
                var selectedValueSet = this.ValueSheetNamesList.Where(x => x.BSelected).FirstOrDefault();
                if (selectedValueSet != null)
                {
                    Setting.PsDefaultValueSet = selectedValueSet.sFilename;
                    Setting.PiValueSetSheetNameIndex = selectedValueSet.PiValueSetIndex;
                    
                    if (this.OKAction != null)
                    {
                        this.OKAction();
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates if the command can be executed
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return !(null == this.SelectedValueSheet);
        }

        /// <summary>
        /// The incentives dialog edits a copy of four settings. Only TakeRateAdjusted is written
        /// back, and only when the dialog returns true.
        /// </summary>
        public void IncentiveCommands(object obj)
        {
            SelrozoNAValueAnalysisIncentivesSettings data = new SelrozoNAValueAnalysisIncentivesSettings();
            data.bTakeRateAdjusted = Setting.TakeRateAdjusted;
            data.bTakeRateAdjustedEnabled = Setting.TakeRateAdjustedEnabled;
            data.sIncentivesDialogTitle = Setting.sIncentivesDialogTitle;
            data.sIncentivesAllCategoriesTypes = Setting.sIncentivesAllCategoriesTypes;
            // Uses the handle from OnWindowHandleAvailable; until that is called, the handle is
            // IntPtr.Zero.
            bool returnVal = StylesManager.Show<SelrozoNAValueAnalysisIncentivesViewModel, SelrozoNAValueAnalysisIncentivesView>(_windowHandle, new SelrozoNAValueAnalysisIncentivesViewModel(this.IncentivesList, IncentivesFullList,data));

            if (returnVal)
            {
                Setting.TakeRateAdjusted = data.bTakeRateAdjusted;
            }
        }

        /// <summary>
        /// OnLoadCommand handler method.
        /// </summary>
        public void OnLoadCommandHandler(object obj)
        {
            // Re-assigning the flagged sheet runs the setter's side effects, such as the currency
            // sync and the change notifications, once the view has loaded. If no sheet is flagged,
            // null is assigned and ignored.
            SelectedValueSheet = ValueSheetNamesList.FirstOrDefault(v => v.BSelected); //To raise selection changed Event
        }

        /// <summary>
        /// Get or sets the Discounts and Incentives checked status
        /// </summary>
        public bool DiscountsIncentivesChecked
        {
            get
            {
                return this._DiscountsIncentivesChecked;
            }
            // Every change is written to the settings at once, so it is kept even if the dialog is
            // cancelled.
            set
            {
                Setting.PsDiscounts = value ? "Yes" : "No";
                this._DiscountsIncentivesChecked = value;
                this.NotifyPropertyChanged("DiscountsIncentivesChecked");
            }
        }

        #endregion


    }
}
