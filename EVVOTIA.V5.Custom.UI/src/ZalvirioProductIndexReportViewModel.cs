/*
 * Backs a dialog for choosing one value sheet for a product index report. The constructor labels
 * each sheet with a "Country (CODE)" currency string taken from the currency names it is given.
 * Selection is held both in SelectedValueSheet and in each sheet's BSelected flag, and the setter
 * keeps at most one sheet flagged. The load command restores the selection from the first flagged
 * sheet, and OK writes that sheet's file name and index into Setting before calling OKAction.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EVVOTIA.V5.Custom.UI
{
    public class ZalvirioProductIndexReportViewModel : ViewBaseModel<ZalvirioProductIndexReportViewModel>
    {
        #region Private Fields

        private ZalvirioProductIndexReportValueSheetNames _selectedValueSheet;
        private BindingList<ZalvirioProductIndexReportValueSheetNames> _ValueSheetNamesList;
        private ZalvirioProductIndexReportSettings _Setting;
        #endregion Private Fields

        #region Public Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public ZalvirioProductIndexReportViewModel(IntPtr parent, ZalvirioProductIndexReportSettings settings, ZalvirioProductIndexReportValueSheetNames[] ValueSheetNamesList, CurrencyNames[] currencyNames)
        {
            //Fetching Parent Window Handle.
            Parent = parent;

            OnLoadCommand = new DelegateCommand(OnLoadCommandHandler);
            // A null settings argument becomes a fresh instance, so ExecuteOKCommand can write
            // into Setting without checking for null.
            Setting = settings ?? new ZalvirioProductIndexReportSettings();
            CurrencyNames = currencyNames;
            // Null entries are dropped and the rest are sorted by country name, so a country
            // "France" with code "EUR" shows as "France (EUR)". A null or empty array gives an
            // empty list.
            CurrencyList = currencyNames == null || currencyNames.Count() == 0 ? new BindingList<string>() : new BindingList<string>(currencyNames.Where(x => x != null).OrderBy(x => x.SCountryName).Select(val => val.SCountryName + " (" + val.SISOAbbr + ")").ToList());
            if (ValueSheetNamesList != null)
            {
                // Null sheets are left out, so the loop below and the selection code never meet a
                // null entry.
                this.ValueSheetNamesList = new BindingList<ZalvirioProductIndexReportValueSheetNames>(ValueSheetNamesList.Where(x => x != null).ToList());
                foreach (var sheetName in this.ValueSheetNamesList)
                {
                    // The label is cleared first so that a label set on an earlier pass cannot
                    // outlast a currency that no longer matches.
                    sheetName.sCurrencyCountryAndCode = null;
                    // The sheet's stored currency code is matched against SISOAbbr in the static
                    // CurrencyNames, which this constructor has just replaced.
                    sheetName.SelectCurrencyItem = CurrencyNames?.Where(x => x.SISOAbbr == sheetName.sCurrencyCode).FirstOrDefault();

                    // A sheet with a known currency shows it as country name plus code. Any other
                    // sheet shows the first entry of CurrencyNames when it has one, and otherwise
                    // keeps a null label.
                    if (sheetName.SelectCurrencyItem != null)
                        sheetName.sCurrencyCountryAndCode = CurrencyNames.Where(x => x.SISOAbbr == sheetName.SelectCurrencyItem.SISOAbbr).FirstOrDefault().SCountryName + " (" + sheetName.SelectCurrencyItem.SISOAbbr + ")";
                    else if (CurrencyNames != null && CurrencyNames.Any())
                        sheetName.sCurrencyCountryAndCode = CurrencyNames.FirstOrDefault().SCountryName + " (" + CurrencyNames.FirstOrDefault().SISOAbbr + ")";
                }
            }
        }

        /// <summary>
        /// Leaves Setting, both lists and the selection unset, so CanExecuteOkCommand returns
        /// false.
        /// </summary>
        public ZalvirioProductIndexReportViewModel() { }
        #endregion Public Constructor

        #region Public Properties
        /// <summary>
        /// Static, so every instance shares one array, and each constructor call overwrites it for
        /// all of them.
        /// </summary>
        public static CurrencyNames[] CurrencyNames { get; set; }
        public BindingList<string> CurrencyList { get; set; }
        /// <summary>
        /// Builds a new list on each read, so changes a caller makes to it do not carry over.
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<string>(new[]
                {
                    "sDescription","sFilename"
                });
            }
        }

        public ZalvirioProductIndexReportValueSheetNames SelectedValueSheet
        {
            get
            {
                return _selectedValueSheet;
            }
            set
            {
                // A null value is ignored and the previous selection stays in place.
                if (value != null)
                {
                    // Every flag is cleared before the new sheet is flagged, so at most one sheet
                    // has BSelected set.
                    foreach (ZalvirioProductIndexReportValueSheetNames sheetName in ValueSheetNamesList)
                    {
                        sheetName.BSelected = false;
                    }
                    _selectedValueSheet = value;
                    if (_selectedValueSheet != null)
                    {
                        _selectedValueSheet.BSelected = true;

                    }
                    // Raised on every non-null assignment, even when the same sheet is assigned
                    // again.
                    NotifyPropertyChanged("SelectedValueSheet");
                }
            }
        }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Storing the Parent Window Information
        /// </summary>
        private IntPtr Parent { get; set; }

        #endregion Private Properties

        #region Public Commands

        /// <summary>
        /// On Load command
        /// </summary>
        public DelegateCommand OnLoadCommand { get; private set; }

        /// <summary>
        /// Value Sheet Names Property
        /// </summary>
        public BindingList<ZalvirioProductIndexReportValueSheetNames> ValueSheetNamesList
        {
            get { return _ValueSheetNamesList; }
            set
            {
                _ValueSheetNamesList = value;
                NotifyPropertyChanged("ValueSheetNamesList");
            }
        }

        /// <summary>
        /// Settings Information
        /// </summary>
        public ZalvirioProductIndexReportSettings Setting
        {
            get { return _Setting; }
            set
            {
                _Setting = value;
                NotifyPropertyChanged("Setting");
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// OK Command handler
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            if (ValueSheetNamesList != null)
            {
                // Reads the BSelected flag rather than SelectedValueSheet. If several sheets were
                // flagged before the first selection, the first one in list order wins.
                var selectedValuesSheet = ValueSheetNamesList.Where(x => x.BSelected == true).FirstOrDefault();
                if (selectedValuesSheet != null)
                {
                    // The chosen sheet's file name and index are copied into Setting before
                    // OKAction runs, so the action sees the updated values.
                    Setting.PsDefaultValueSet = selectedValuesSheet.sFilename;
                    Setting.PiValueSetSheetNameIndex = selectedValuesSheet.PiValueSetIndex;
                    // When no sheet is flagged, nothing is written and the dialog is not
                    // confirmed.
                    if (OKAction != null)
                        OKAction();
                }
            }


        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // OK stays disabled until a sheet has been selected through the property.
            return SelectedValueSheet != null;
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Selects the value sheet that is marked as selected on load
        /// </summary>
        public void OnLoadCommandHandler(object obj)
        {
            if (ValueSheetNamesList != null)
            {
                // If no sheet is flagged, FirstOrDefault returns null, which the setter ignores.
                // Nothing is then selected and OK stays disabled.
                SelectedValueSheet = ValueSheetNamesList.FirstOrDefault(v => v.BSelected);
            }
        }
        #endregion


    }
}
