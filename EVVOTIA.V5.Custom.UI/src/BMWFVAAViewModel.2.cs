/*
 * Prepares the state for a dialog with a value sheet list and a currency picker. The constructor
 * fills default report and log names, normalises the value sheets through SetupValueSheetNames,
 * then builds sorted "Country (ISO)" display strings and keeps the raw currency array beside them.
 * UpdateCurrency picks the display string matching Settings.psCurrency, and the SelectCurrencyName
 * setter maps a chosen display string back to its ISO code in Settings.psCurrency. The incentive
 * lists and vehicles are accepted as arguments but not kept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Commands;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFVAAViewModel : ViewBaseModel<BMWFVAAViewModel>
    {
        public BMWFVAASettings Settings { get; set; }

        private string _TransformationLogReportNameValue;
        public string TransformationLogReportNameValue
        {
            get { return _TransformationLogReportNameValue; }
            // The transformation report and debug log name setters both pass every assignment
            // through ValidateName, so the stored value is that method's result, not the raw
            // input.
            set { _TransformationLogReportNameValue = ValidateName(value); }
        }

        private string _DebugLogFileNameValue;
        public string DebugLogFileNameValue
        {
            get { return _DebugLogFileNameValue; }
            set { _DebugLogFileNameValue = ValidateName(value); }
        }

        public BindingList<BMWFVAAValueSheetNames> ValueSheets { get; set; }
        /// <summary>
        /// Raw caller array, kept in the caller's order and possibly null or holding null entries;
        /// the currency setter and UpdateCurrency read it to translate between display strings and
        /// ISO codes.
        /// </summary>
        public CurrencyNames[] CurrencyDetails;
        /// <summary>
        /// Display strings shown to the user, sorted by country name; for example an entry with
        /// country "Canada" and code "CAD" becomes "Canada (CAD)".
        /// </summary>
        public BindingList<string> CurrencyNames { get; set; }

        public BMWFVAAViewModel(IntPtr parent, BMWFVAASettings settings, BMWFVAAValueSheetNames[] ValueSheetNamesList, IncentivesList[] incentivesList, IncentivesList[] incentivesFullList, CurrencyNames[] currencyNames, BMWFSVAAVehicleDetails[] vehicles)
        {
            this.Settings = settings ?? new BMWFVAASettings();

            if (string.IsNullOrEmpty(this.Settings.psTransformationLogReportName))
            {
                TransformationLogReportNameValue = "TransformationReport";
            }
            else
            {
                TransformationLogReportNameValue = this.Settings.psTransformationLogReportName;
            }

            if (string.IsNullOrEmpty(this.Settings.psDebugLogFileName))
            {
                DebugLogFileNameValue = "DebugLog";
            }
            else
            {
                DebugLogFileNameValue = this.Settings.psDebugLogFileName;
            }

            // Runs before the currency setup; it catches its own exceptions, so a bad value sheet
            // list does not stop the currencies from being prepared.
            SetupValueSheetNames(ValueSheetNamesList);

            // Null entries are dropped before sorting; a null or empty array gives an empty list.
            this.CurrencyNames = (currencyNames != null && currencyNames.Count() > 0) ?
                new BindingList<string>(currencyNames.Where(x => x != null).OrderBy(x => x.sCountryName).Select(val => val.sCountryName + " (" + val.sISOAbbr + ")").ToList()) :
                new BindingList<string>();
            // Must be assigned before UpdateCurrency, because the setter that UpdateCurrency
            // triggers loops over this array.
            CurrencyDetails = currencyNames;
            UpdateCurrency(); // select the currency only AFTER all Currencies are added to the current list

            // Checked after UpdateCurrency, so "USD" is written only when no currency was chosen
            // there, for instance when the currency list is empty.
            if (string.IsNullOrEmpty(Settings.psCurrency))
            {
                this.Settings.psCurrency = "USD";
            }
        }

        private string _SelectCurrencyName;
        public string SelectCurrencyName
        {
            get { return _SelectCurrencyName; }
            // A value that matches no currency, or null, is still stored and announced, but
            // Settings.psCurrency keeps its previous code.
            set
            {
                if (value != null)
                {
                    foreach (CurrencyNames _CurrencyDetails in CurrencyDetails)
                    {
                        // Null entries are skipped; the first entry whose rebuilt display string
                        // equals the value supplies the code.
                        if (_CurrencyDetails != null && value == _CurrencyDetails.sCountryName + " (" + _CurrencyDetails.sISOAbbr + ")")
                        {
                            // only change Currency
                            Settings.psCurrency = _CurrencyDetails.sISOAbbr;

                            break;
                        }
                    }
                }
                _SelectCurrencyName = value;
                NotifyPropertyChanged("SelectCurrencyName");
            }
        }
        /// <summary>
        /// Chooses the initial display string from Settings.psCurrency. With no code set it takes
        /// the first sorted display string, or an empty string when there are none; with a code set
        /// it looks the code up in the raw array. Assigning through SelectCurrencyName means the
        /// chosen entry's ISO code is written back into Settings.psCurrency.
        /// </summary>
        private void UpdateCurrency()
        {
            try
            {
                if (Settings != null)
                {
                    if (String.IsNullOrEmpty(Settings.psCurrency))
                    {
                        SelectCurrencyName = (CurrencyNames.Count > 0) ? CurrencyNames.FirstOrDefault() : string.Empty;
                    }
                    else
                    {
                        // Scans in the caller's order, so when several countries share a code,
                        // such as two entries with "EUR", the first one in the raw array is
                        // selected.
                        foreach (CurrencyNames _CurrencyDetails in CurrencyDetails)
                        {
                            if (_CurrencyDetails.sISOAbbr == Settings.psCurrency)
                            {
                                SelectCurrencyName = _CurrencyDetails.sCountryName + " (" + _CurrencyDetails.sISOAbbr + ")";
                                break;
                            }
                        }
                        // No entry carried the stored code, so the first raw (unsorted) entry is
                        // selected instead, which through the setter also replaces
                        // Settings.psCurrency with that entry's code.
                        if (SelectCurrencyName == "" || SelectCurrencyName == null)
                        {
                            SelectCurrencyName = CurrencyDetails[0].sCountryName + " (" + CurrencyDetails[0].sISOAbbr + ")";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged and not rethrown, so the constructor continues with
                // whatever selection was made before the failure.
                Log.Error("Failed to Update Currency", exc);
            }
        }
        /// <summary>
        /// Normalises the value sheet list into ValueSheets. A null list becomes a single sheet
        /// with UID "EmptyUID" named "Base". Otherwise, if any sheet has no UID, the list is
        /// rebuilt with such a "Base" sheet in front; every original sheet then has "/" in its name
        /// replaced by "-", and blank names become "Base".
        /// </summary>
        private void SetupValueSheetNames(BMWFVAAValueSheetNames[] ValueSheetNamesList)
        {
            try
            {
                if (ValueSheetNamesList != null)
                {
                    ValueSheets = new BindingList<BMWFVAAValueSheetNames>(ValueSheetNamesList);
                    foreach (BMWFVAAValueSheetNames _ValueSheetNames in ValueSheets)
                    {
                        if (string.IsNullOrEmpty(_ValueSheetNames.UID))
                        {
                            // Worked example: sheets A (UID "1") and B (UID null) become ["Base"
                            // with "EmptyUID", A, B]; B keeps its null UID and stays in the list.
                            List<BMWFVAAValueSheetNames> _NewValueSheets = new List<BMWFVAAValueSheetNames>();

                            _NewValueSheets.Add(new BMWFVAAValueSheetNames() { UID = "EmptyUID", sValuationName = "Base" });
                            foreach (BMWFVAAValueSheetNames _ValueSheetName in ValueSheets)
                            {
                                // Skipping earlier "EmptyUID" sheets matters because the rebuild
                                // runs once per sheet without a UID; with two such sheets the
                                // second rebuild drops the first synthetic sheet and adds a fresh
                                // one, leaving exactly one in front.
                                if (_ValueSheetName.UID != "EmptyUID")
                                {
                                    _NewValueSheets.Add(_ValueSheetName);
                                }
                            }

                            // Reassigning ValueSheets does not change what the outer foreach
                            // enumerates; it keeps walking the original list, whose sheets are the
                            // same objects placed in the rebuilt list, so the renaming below still
                            // reaches them.
                            ValueSheetNamesList = _NewValueSheets.ToArray();

                            ValueSheets = new BindingList<BMWFVAAValueSheetNames>(ValueSheetNamesList);
                        }


                        // check valuations names to not contain special characters like forward slash "/"
                        _ValueSheetNames.sValuationName = _ValueSheetNames.sValuationName != null ? _ValueSheetNames.sValuationName.Replace("/", "-") : null;

                        // Runs after the "/" replacement, so a null, empty or whitespace name ends
                        // as "Base", while a name such as "Retail/Fleet" becomes "Retail-Fleet".
                        if (string.IsNullOrWhiteSpace(_ValueSheetNames.sValuationName))
                        {
                            _ValueSheetNames.sValuationName = "Base";
                        }

                    }
                }
                else
                {
                    // A null input still yields one selectable sheet.
                    ValueSheetNamesList = new BMWFVAAValueSheetNames[1];
                    ValueSheetNamesList[0] = new BMWFVAAValueSheetNames() { UID = "EmptyUID", sValuationName = "Base" };
                    ValueSheets = new BindingList<BMWFVAAValueSheetNames>(ValueSheetNamesList);
                }

            }
            catch (Exception exc)
            {
                // Logged and not rethrown, so construction carries on with the currency setup.
                Log.Error("Failed to Settup ValueSheetNames", exc);
            }
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // OK is always enabled for this dialog.
            return true;
        }

    }
}
