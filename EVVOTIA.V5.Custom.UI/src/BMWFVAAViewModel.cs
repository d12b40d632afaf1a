/*
 * Backs a settings dialog that chooses a default value sheet and its currency, a price type and a
 * discounts flag, and opens two further dialogs through StylesManager.Show. The constructor copies
 * the incoming arrays into bindable lists and derives the price-type choices and per-sheet
 * currency labels from the settings object. It also stores the currency array in a static property
 * shared by all instances. Property setters write choices straight into Setting, while
 * ExecuteOKCommand copies the flagged sheet's file name, index and currency code into it before
 * calling OKAction. OK can execute only once SelectedValueSheet is set, either by
 * OnLoadCommandHandler from the sheet flagged BSelected or through the property setter.
 */
namespace EVVOTIA.V5.Custom.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using EVVOTIA.V5.Shared.UI.BaseVM.Command;
    using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
    using System.Windows;
    using EVVOTIA.V5.Shared.UI.Styles;

    public class BMWFVAAViewModel : ViewBaseModel<BMWFVAAViewModel>
    {
        /// <summary>
        /// Stays IntPtr.Zero until OnWindowHandleAvailable is called; IncentiveCommands passes it
        /// to StylesManager.Show.
        /// </summary>
        private IntPtr _windowHandle;
        private IntPtr Parent { get; set; }
        public BindingList<IncentivesList> IncentivesList { get; set; }
        public BindingList<IncentivesList> IncentivesFullList { get; set; }

        BMWFVAAValueSheetNames _selectedValueSheet;
        public BMWFVAAValueSheetNames SelectedValueSheet
        {
            get
            {
                return _selectedValueSheet;
            }

            // Null is ignored, so the current selection stays. Otherwise every sheet's BSelected
            // is cleared and only the new one is set, which keeps at most one flagged sheet in the
            // list.
            set
            {
                if (value != null)
                {
                    foreach (var spec in this.ValueSheetNamesList)
                    {
                        spec.BSelected = false;
                    }
                    _selectedValueSheet = value;
                    if (_selectedValueSheet != null)
                        _selectedValueSheet.BSelected = true;
                    NotifyPropertyChanged("SelectedValueSheet");
                }
            }
        }

        public DelegateCommand OnLoadCommand { get; private set; }

        private DelegateCommand _IncentiveCommand;
        public DelegateCommand IncentiveCommand
        {
            get
            {
                return _IncentiveCommand;
            }
            set
            {
                _IncentiveCommand = value;
                NotifyPropertyChanged("IncentiveCommand");
            }
        }


        private string _SelectPriceTypeItem;
        public string SelectPriceTypeItem
        {
            get
            {
                return _SelectPriceTypeItem;
            }
            // Maps the chosen display text onto three mutually exclusive flags in Setting. Text
            // matching none of sRetailPrice, sBasePrice or sCountrySpecificPrice is still stored
            // but leaves the flags as they were; if two of those strings are equal, the first
            // matching branch wins.
            set
            {
                if (value == Setting.sRetailPrice)
                {
                    Setting.SelectOptRetailPrice = true;
                    Setting.SelectOptBasePrice = false;
                    Setting.SelectOptCountrySpecificPrice = false;
                }
                else if (value == Setting.sBasePrice)
                {
                    Setting.SelectOptRetailPrice = false;
                    Setting.SelectOptBasePrice = true;
                    Setting.SelectOptCountrySpecificPrice = false;
                }
                else if (value == Setting.sCountrySpecificPrice)
                {
                    Setting.SelectOptRetailPrice = false;
                    Setting.SelectOptBasePrice = false;
                    Setting.SelectOptCountrySpecificPrice = true;
                }
                _SelectPriceTypeItem = value;
                NotifyPropertyChanged("SelectPriceTypeItem");
            }
        }

        private BindingList<string> _PriceTypeList;
        public BindingList<string> PriceTypeList
        {
            get
            {
                return _PriceTypeList;
            }
            set
            {
                _PriceTypeList = value;
                NotifyPropertyChanged("PriceTypeList");
            }
        }

        private BindingList<BMWFVAAValueSheetNames> _ValueSheetNamesList;
        public BindingList<BMWFVAAValueSheetNames> ValueSheetNamesList
        {
            get
            {
                return _ValueSheetNamesList;
            }
            set
            {
                _ValueSheetNamesList = value;
                NotifyPropertyChanged("ValueSheetNamesList");
            }
        }

        private BMWFVAASettings _Setting;
        public BMWFVAASettings Setting
        {
            get
            {
                return _Setting;
            }
            set
            {
                _Setting = value;
                NotifyPropertyChanged("Setting");
            }
        }

        private string _IsPricesVisible;
        public string IsPricesVisible
        {
            get
            {
                return _IsPricesVisible;
            }
            set
            {
                _IsPricesVisible = value;
                NotifyPropertyChanged("IsPricesVisible");
            }
        }

        public BMWFVAAViewModel(IntPtr parent, BMWFVAASettings settings, BMWFVAAValueSheetNames[] ValueSheetNamesList, IncentivesList[] incentivesList, IncentivesList[] incentivesFullList, CurrencyNames[] currencyNames, BMWFSVAAVehicleDetails[] vehicle)
        {
            Parent = parent;
            // Null arrays become empty lists, so the incentives dialog always receives non-null
            // lists.
            IncentivesList = incentivesList != null ? new BindingList<IncentivesList>(incentivesList.ToList()) : new BindingList<IncentivesList>();
            IncentivesFullList = incentivesFullList != null ? new BindingList<IncentivesList>(incentivesFullList.ToList()) : new BindingList<IncentivesList>();
            IncentiveCommand = new DelegateCommand(IncentiveCommands);
            OnLoadCommand = new DelegateCommand(OnLoadCommandHandler);
            // Null entries are dropped from the sheet names before binding.
            this.ValueSheetNamesList = new BindingList<BMWFVAAValueSheetNames>(ValueSheetNamesList.Where(x => x != null).ToList());
            Setting = settings != null ? settings : new BMWFVAASettings();
            PriceTypeList = new BindingList<string>();
            // Price types are added in the fixed order retail, base, country-specific, and each
            // selected one goes through the SelectPriceTypeItem setter, which clears the other
            // flags. If retail and base are both enabled and selected, retail is set first and
            // then replaced by base, leaving only SelectOptBasePrice true.
            if (Setting.IsOptRetailPriceEnabled)
            {
                PriceTypeList.Add(Setting.sRetailPrice);
                if (Setting.SelectOptRetailPrice)
                {
                    SelectPriceTypeItem = Setting.sRetailPrice;
                }
            }
            if (Setting.IsOptBasePriceEnabled)
            {
                PriceTypeList.Add(Setting.sBasePrice);
                if (Setting.SelectOptBasePrice)
                {
                    SelectPriceTypeItem = Setting.sBasePrice;
                }
            }
            if (Setting.IsOptCountrySpecificPriceEnabled)
            {
                PriceTypeList.Add(Setting.sCountrySpecificPrice);
                if (Setting.SelectOptCountrySpecificPrice)
                {
                    SelectPriceTypeItem = Setting.sCountrySpecificPrice;
                }
            }
            // CurrencyNames is static, so this assignment replaces the currency array seen by
            // every instance, including the ExecuteOKCommand of instances created earlier.
            CurrencyNames = currencyNames;
            // Each sheet's label is rebuilt here. The flagged sheet tries
            // Setting.PsDefaultCurrencyCode first and falls back to its own sCurrencyCode, while
            // other sheets use their own code only.
            foreach (var sheetName in this.ValueSheetNamesList)
            {
                sheetName.sCurrencyCountryAndCode = null;
                if (sheetName.BSelected)
                {
                    sheetName.SelectCurrencyItem = CurrencyNames.Where(x => x.SISOAbbr == Setting.PsDefaultCurrencyCode).FirstOrDefault();
                    if (sheetName.SelectCurrencyItem == null)
                        sheetName.SelectCurrencyItem = CurrencyNames.Where(x => x.SISOAbbr == sheetName.sCurrencyCode).FirstOrDefault();
                }
                else
                    sheetName.SelectCurrencyItem = CurrencyNames.Where(x => x.SISOAbbr == sheetName.sCurrencyCode).FirstOrDefault();
                // The label is the country name followed by the ISO code in parentheses; for
                // example, SCountryName "X" with SISOAbbr "EUR" gives "X (EUR)". With no match,
                // the first currency in the array supplies the label while SelectCurrencyItem
                // stays null.
                if (sheetName.SelectCurrencyItem != null)
                    sheetName.sCurrencyCountryAndCode = CurrencyNames.Where(x => x.SISOAbbr == sheetName.SelectCurrencyItem.SISOAbbr).FirstOrDefault().SCountryName + " (" + sheetName.SelectCurrencyItem.SISOAbbr + ")";
                else
                    sheetName.sCurrencyCountryAndCode = CurrencyNames.FirstOrDefault().SCountryName + " (" + CurrencyNames.FirstOrDefault().SISOAbbr + ")";
            }
            // The strings match WPF Visibility value names, driven by bIsPriceTypesEnabled.
            IsPricesVisible = Setting.bIsPriceTypesEnabled ? "Visible" : "Collapsed";
            VehiclesDetailsList = vehicle != null ? new BindingList<BMWFSVAAVehicleDetails>(vehicle.ToList()) : new BindingList<BMWFSVAAVehicleDetails>();
            // Only the exact text "Yes" counts as checked. Assigning through the property also
            // writes back to Setting.PsDiscounts, so any other stored value, including null,
            // becomes "No".
            DiscountsIncentivesChecked = Setting.PsDiscounts == "Yes" ? true : false;
            EditCommand = new RelayCommand<object>(EditCommands);
        }

        public void OnWindowHandleAvailable(IntPtr windowHandle)
        {
            _windowHandle = windowHandle;
        }

        public RelayCommand<object> EditCommand { get; set; }

        /// <summary>
        /// Opens the discount dialog only when the parameter is a Window, passing that window to
        /// StylesManager.Show. The dialog's view model is built from VehiclesDetailsList with the
        /// fixed text "Retail".
        /// </summary>
        public void EditCommands(object obj)
        {

            var window = obj as Window;
            var dataContext = new BMWFSVAA_Discount_IncentivesViewModel(VehiclesDetailsList, "Retail");
            if (window != null)
            {
                StylesManager.Show<BMWFSVAA_Discount_IncentivesViewModel, BMWFSVAAEditDiscountIncentives>(window, dataContext, true, false);
            }
        }
        public BindingList<BMWFSVAAVehicleDetails> VehiclesDetailsList { get; set; }
        public static CurrencyNames[] CurrencyNames { get; set; }
        /// <summary>
        /// A new list is built on each read, so a caller that changes it does not affect later
        /// reads.
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<string> { "sDescription", "sFilename" };
            }
        }
        /// <summary>
        /// Leaves all lists, Setting and commands unassigned.
        /// </summary>
        public BMWFVAAViewModel() { }

       

        /// <summary>
        /// Uses the first sheet flagged BSelected and copies its file name, index and currency code
        /// into Setting. With no flagged sheet, nothing is written and OKAction is not called.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            if (ValueSheetNamesList != null)
            {
                var defaultbj = ValueSheetNamesList.Where(x => x.BSelected).FirstOrDefault();
                if (defaultbj != null)
                {
                    // The currency is found by comparing SDisplayName with the label composed in
                    // the constructor, so a currency matches only when its SDisplayName equals
                    // that "country (ISO)" text.
                    Setting.PsDefaultCurrencyCode = CurrencyNames.Where(x => x.SDisplayName == defaultbj.sCurrencyCountryAndCode).FirstOrDefault().SISOAbbr;
                    Setting.PsDefaultValueSet = defaultbj.sFilename;
                    Setting.PiValueSetSheetNameIndex = defaultbj.PiValueSetIndex;

                    if (OKAction != null)
                        OKAction();
                }
            }
        }
        public override bool CanExecuteOkCommand(object parameter)
        {
            // False until a sheet has been selected, which keeps OK disabled before
            // OnLoadCommandHandler or the view sets SelectedValueSheet.
            return (null != SelectedValueSheet);
        }

        /// <summary>
        /// A fresh settings object carries the take-rate values and labels into the incentives
        /// dialog. Because the dialog holds that same object, a changed bTakeRateAdjusted is copied
        /// back to Setting only when Show returns true. BOutput changes made by the dialog's OK
        /// reach this instance's items directly, since both lists pass in the same item objects.
        /// </summary>
        public void IncentiveCommands(object obj)
        {
            BMWFVAAIncentivesSettings incentivesSettings = new BMWFVAAIncentivesSettings();
            incentivesSettings.bTakeRateAdjusted = Setting.TakeRateAdjusted;
            incentivesSettings.bTakeRateAdjustedEnabled = Setting.TakeRateAdjustedEnabled;
            incentivesSettings.sIncentivesDialogTitle = Setting.sIncentivesDialogTitle;
            incentivesSettings.sIncentivesAllCategoriesTypes = Setting.sIncentivesAllCategoriesTypes;
            var BMWFVAAIncentivesViewModel = new BMWFVAAIncentivesViewModel(IncentivesList, IncentivesFullList, incentivesSettings);
            bool dialogResult = StylesManager.Show<BMWFVAAIncentivesViewModel, BMWFVAAIncentivesView>(_windowHandle, BMWFVAAIncentivesViewModel, true, false);
            if (dialogResult)
            {
                Setting.TakeRateAdjusted = incentivesSettings.bTakeRateAdjusted;
            }
        }
        /// <summary>
        /// Picks the first sheet flagged BSelected. If none is flagged, SelectedValueSheet stays
        /// unchanged because the setter ignores null.
        /// </summary>
        public void OnLoadCommandHandler(object obj)
        {
            SelectedValueSheet = ValueSheetNamesList.Where(v => v.BSelected).FirstOrDefault();
        }


        private bool _DiscountsIncentivesChecked;
        public bool DiscountsIncentivesChecked
        {
            get
            {
                return _DiscountsIncentivesChecked;
            }
            // Setting.PsDiscounts is updated before the field, so the settings carry the same
            // Yes/No value as the checkbox.
            set
            {
                Setting.PsDiscounts = value ? "Yes" : "No";
                _DiscountsIncentivesChecked = value;
                NotifyPropertyChanged("DiscountsIncentivesChecked");
            }
        }
    }


}
