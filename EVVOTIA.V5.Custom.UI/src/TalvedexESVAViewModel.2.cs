/*
 * Prepares a dialog with value sheets, a currency picker, price types, vehicles and vehicle
 * headers. The constructor normalises the value sheets, keeps the raw currency array (or an empty
 * one for null), builds sorted "Country (ISO)" strings and then selects the first of them, which
 * through the SelectCurrencyName setter overwrites Settings.psCurrency with that entry's code.
 * Price types, headers and vehicles are wrapped in binding lists, empty when null. The OK command
 * is never enabled by this view model.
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
    public class TalvedexESVAViewModel : ViewBaseModel<TalvedexESVAViewModel>
    {
        public TalvedexESVASettings Settings { get; set; }
        public BindingList<TalvedexESVAValueSheetNames> ValueSheets { get; set; }
        /// <summary>
        /// Raw currency array in the caller's order; the constructor sets it to an empty array when
        /// the caller passes null.
        /// </summary>
        public CurrencyNames[] CurrencyNamesAux;
        public BindingList<string> CurrencyNames { get; set; }
        public BindingList<TalvedexESVAPriceTypes> PriceTypesListAux { get; set; }
        public BindingList<TalvedexESVAVehicleDetails> VehicleDetails { get; set; }
        public BindingList<VehicleHeader> VehicleHeadersListAux { get; set; }

        public TalvedexESVAViewModel(IntPtr parent, TalvedexESVASettings settings, TalvedexESVAValueSheetNames[] ValueSheetNamesList, CurrencyNames[] currencyNames, TalvedexESVAPriceTypes[] PriceTypesList, TalvedexESVAVehicleDetails[] vehicles, VehicleHeader[] vehicleheaders)

        {

            this.Settings = settings ?? new TalvedexESVASettings();


            SetupValueSheetNames(ValueSheetNamesList);


            // Must precede the SelectCurrencyName assignment below, because the setter reads this
            // array.
            CurrencyNamesAux = currencyNames ?? new CurrencyNames[0];

            this.CurrencyNames = (currencyNames != null && currencyNames.Count() > 0) ?
                new BindingList<string>(currencyNames.Where(x => x != null).OrderBy(x => x.sCountryName).Select(val => val.sCountryName + " (" + val.sISOAbbr + ")").ToList()) :
                new BindingList<string>();

            // Always picks the first sorted name, regardless of the code already in
            // Settings.psCurrency; e.g. with "Brazil (BRL)" and "Canada (CAD)" and a stored "CAD",
            // the setter writes "BRL". With no currencies the empty string matches nothing and the
            // stored code stays.
            SelectCurrencyName = (CurrencyNames.Count > 0) ? CurrencyNames.FirstOrDefault() : string.Empty;



            PriceTypesListAux = (PriceTypesList != null) ? new BindingList<TalvedexESVAPriceTypes>(PriceTypesList) : new BindingList<TalvedexESVAPriceTypes>();
            VehicleHeadersListAux = (vehicleheaders != null) ? new BindingList<VehicleHeader>(vehicleheaders) : new BindingList<VehicleHeader>();
            VehicleDetails = (vehicles != null) ? new BindingList<TalvedexESVAVehicleDetails>(vehicles) : new BindingList<TalvedexESVAVehicleDetails>();
        }

        private string _SelectCurrencyName;
        public string SelectCurrencyName
        {
            get { return _SelectCurrencyName; }
            set
            {
                if (value != null)
                {
                    foreach (CurrencyNames _CurrencyDetails in CurrencyNamesAux)
                    {
                        // Null entries are skipped; only an exact match on the rebuilt display
                        // string changes psCurrency.
                        if (_CurrencyDetails != null && value == _CurrencyDetails.sCountryName + " (" + _CurrencyDetails.sISOAbbr + ")")
                        {
                            // only change Currency
                            Settings.psCurrency = _CurrencyDetails.sISOAbbr;

                            break;
                        }
                    }
                }
                // Stored and announced even when unmatched or null.
                _SelectCurrencyName = value;
                NotifyPropertyChanged("SelectCurrencyName");
            }
        }

        /// <summary>
        /// A null list becomes a single "EmptyUID" sheet named "Base". Otherwise each sheet without
        /// a UID triggers a rebuild that puts one such sheet in front of all sheets whose UID is
        /// not "EmptyUID", and every original sheet has "/" replaced by "-", with blank names set
        /// to "Base".
        /// </summary>
        private void SetupValueSheetNames(TalvedexESVAValueSheetNames[] ValueSheetNamesList)
        {
            try
            {
                if (ValueSheetNamesList != null)
                {
                    ValueSheets = new BindingList<TalvedexESVAValueSheetNames>(ValueSheetNamesList);
                    foreach (TalvedexESVAValueSheetNames _ValueSheetNames in ValueSheets)
                    {
                        if (string.IsNullOrEmpty(_ValueSheetNames.UID))
                        {
                            // For [A, B with no UID] the result is [Base, A, B]; a second UID-less
                            // sheet repeats the rebuild, and the filter below drops the earlier
                            // synthetic sheet so only one remains.
                            List<TalvedexESVAValueSheetNames> _NewValueSheets = new List<TalvedexESVAValueSheetNames>();

                            _NewValueSheets.Add(new TalvedexESVAValueSheetNames() { UID = "EmptyUID", sValuationName = "Base" });
                            foreach (TalvedexESVAValueSheetNames _ValueSheetName in ValueSheets)
                            {
                                if (_ValueSheetName.UID != "EmptyUID")
                                {
                                    _NewValueSheets.Add(_ValueSheetName);
                                }
                            }

                            ValueSheetNamesList = _NewValueSheets.ToArray();

                            // The outer loop still enumerates the original list, whose sheets are
                            // shared with the rebuilt one, so later sheets are still cleaned.
                            ValueSheets = new BindingList<TalvedexESVAValueSheetNames>(ValueSheetNamesList);
                        }

                        // check valuations names to not contain special characters like forward slash "/"
                        if (_ValueSheetNames.sValuationName != null)
                        {
                            _ValueSheetNames.sValuationName = _ValueSheetNames.sValuationName.Replace("/", "-");
                        }

                        // Checked after the replacement, so a name of only whitespace also becomes
                        // "Base".
                        if (string.IsNullOrWhiteSpace(_ValueSheetNames.sValuationName))
                        {
                            _ValueSheetNames.sValuationName = "Base";
                        }
                    }
                }
                else
                {
                    ValueSheetNamesList = new TalvedexESVAValueSheetNames[1];
                    ValueSheetNamesList[0] = new TalvedexESVAValueSheetNames { UID = "EmptyUID", sValuationName = "Base" };
                    ValueSheets = new BindingList<TalvedexESVAValueSheetNames>(ValueSheetNamesList);
                }
            }
            catch (Exception exc)
            {
                // Logged and not rethrown, so the currency and list setup still runs.
                Log.Error("Failed to Settup ValueSheetNames", exc);
            }
        }

        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return false;
        }
    }
}
