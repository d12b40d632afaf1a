/*
 * Prepares settings, value sheets and currency display strings for a value analysis dialog. The
 * constructor stores the raw currency array first, normalises the value sheets, then builds the
 * sorted "Country (ISO)" list. No currency is selected during construction, so SelectCurrencyName
 * stays null and Settings.psCurrency keeps the caller's code until the view assigns a selection.
 * OK is always enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Commands;
using EVVOTIA.V5.Shared.UI.Styles;


namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// View model for the Selrozo NA dialog. The incentive lists, vehicles and prices are accepted
    /// but not stored.
    /// </summary>
    public class SelrozoNAValueAnalysisViewModel : ViewBaseModel<SelrozoNAValueAnalysisViewModel>
    {
        public SelrozoNAValueAnalysisSettings Settings { get; set; }
        public BindingList<SelrozoNAValueAnalysisValueSheetNames> ValueSheets { get; set; }
        public BindingList<string> CurrencyNames { get; set; }
        public IncentivesList[] IncentivesFullListChildFiltered;
        public CurrencyNames[] CurrencyDetails;

        public SelrozoNAValueAnalysisViewModel(IntPtr parent, SelrozoNAValueAnalysisSettings settings, SelrozoNAValueAnalysisValueSheetNames[] ValueSheetNamesList, IncentivesList[] incentivesList, IncentivesList[] incentivesFullList, CurrencyNames[] currencyNames, SelrozoNAValueAnalysisVehicleDetails[] vehicles, SelrozoNAValueAnalysisPrices[] prices)
        {
            this.Settings = settings ?? new SelrozoNAValueAnalysisSettings();
            // Assigned before anything else, since the SelectCurrencyName setter loops over it.
            CurrencyDetails = currencyNames;

            SetupValueSheetNames(ValueSheetNamesList, incentivesFullList, vehicles);
            
            // Null entries are dropped and the rest sorted by country name; a null or empty array
            // yields an empty list.
            this.CurrencyNames = (currencyNames != null && currencyNames.Count() > 0) ?
                new BindingList<string>(currencyNames.Where(x => x != null).OrderBy(x => x.sCountryName).Select(val => val.sCountryName + " (" + val.sISOAbbr + ")").ToList()) :
                new BindingList<string>();
                
        }

        private string _SelectCurrencyName;
        public string SelectCurrencyName
        {
            get { return _SelectCurrencyName; }
            set
            {
                if (value != null)
                {
                    // CurrencyDetails is the raw array, so it throws when it is null; null
                    // entries are skipped.
                    foreach (CurrencyNames _CurrencyDetails in CurrencyDetails)
                    {
                        // The first non-null entry whose rebuilt "Country (ISO)" string equals the
                        // chosen value supplies the ISO code, e.g. "Canada (CAD)" sets psCurrency
                        // to "CAD".
                        if (_CurrencyDetails != null && value == _CurrencyDetails.sCountryName + " (" + _CurrencyDetails.sISOAbbr + ")")
                        {
                            Settings.psCurrency = _CurrencyDetails.sISOAbbr;
                            break;
                        }
                    }
                }
                // Stored and announced even when nothing matched, in which case psCurrency is left
                // as it was.
                _SelectCurrencyName = value;
                NotifyPropertyChanged("SelectCurrencyName");
            }
        }

        /// <summary>
        /// A null list becomes one "EmptyUID" sheet named "Base"; if any sheet lacks a UID, a
        /// rebuilt list puts one such sheet in front of all sheets whose UID is not "EmptyUID";
        /// each original name has "/" turned into "-" and blank names become "Base".
        /// </summary>
        private void SetupValueSheetNames(SelrozoNAValueAnalysisValueSheetNames[] ValueSheetNamesList, IncentivesList[] incentivesFullList, SelrozoNAValueAnalysisVehicleDetails[] vehicles)
        {
            try
            {
                if (ValueSheetNamesList != null)
                {
                    ValueSheets = new BindingList<SelrozoNAValueAnalysisValueSheetNames>(ValueSheetNamesList);
                    foreach (SelrozoNAValueAnalysisValueSheetNames _ValueSheetNames in ValueSheets)
                    {
                        if (string.IsNullOrEmpty(_ValueSheetNames.UID))
                        {
                            // Rebuilt once per sheet with no UID; the filter below drops the
                            // previous synthetic sheet, so exactly one stays at the front, e.g.
                            // [A, B with no UID] becomes [Base, A, B].
                            List<SelrozoNAValueAnalysisValueSheetNames> _NewValueSheets = new List<SelrozoNAValueAnalysisValueSheetNames>();

                            _NewValueSheets.Add(new SelrozoNAValueAnalysisValueSheetNames() { UID = "EmptyUID", sValuationName = "Base" });
                            foreach (SelrozoNAValueAnalysisValueSheetNames _ValueSheetName in ValueSheets)
                            {
                                if (_ValueSheetName.UID != "EmptyUID")
                                {
                                    _NewValueSheets.Add(_ValueSheetName);
                                }
                            }

                            ValueSheetNamesList = _NewValueSheets.ToArray();

                            // The outer foreach keeps walking the original list, whose sheets are
                            // the same objects as in the new one, so the renaming below still
                            // applies to them.
                            ValueSheets = new BindingList<SelrozoNAValueAnalysisValueSheetNames>(ValueSheetNamesList);
                        }


                        // check valuations names to not contain special characters like forward slash "/"
                        _ValueSheetNames.sValuationName = _ValueSheetNames.sValuationName != null ? _ValueSheetNames.sValuationName.Replace("/", "-") : null;

                        // After the slash replacement, null, empty or whitespace-only names fall
                        // back to "Base".
                        if (string.IsNullOrWhiteSpace(_ValueSheetNames.sValuationName))
                        {
                            _ValueSheetNames.sValuationName = "Base";
                        }

                    }
                }
                else
                {
                    // Null input gives a one-sheet list so the view always has a choice.
                    ValueSheetNamesList = new SelrozoNAValueAnalysisValueSheetNames[1];
                    ValueSheetNamesList[0] = new SelrozoNAValueAnalysisValueSheetNames() { UID = "EmptyUID", sValuationName = "Base" };
                    ValueSheets = new BindingList<SelrozoNAValueAnalysisValueSheetNames>(ValueSheetNamesList);
                }

            }
            catch (Exception exc)
            {
                // Logged and not rethrown, so the currency list is still built.
                Log.Error("Failed to Settup ValueSheetNames", exc);
            }
        }

        /// <summary>
        /// OK is always enabled.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }

    }
}
