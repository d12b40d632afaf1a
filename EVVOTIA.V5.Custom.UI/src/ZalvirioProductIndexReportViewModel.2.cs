/*
 * Prepares value sheets and a currency picker for a product index report dialog. The constructor
 * normalises the value sheets, builds sorted "Country (ISO)" strings, keeps the raw currency array
 * and then calls UpdateCurrency, which selects the entry matching Settings.psCurrency or a
 * fallback. The SelectCurrencyName setter maps a chosen display string back to its ISO code in
 * Settings.psCurrency. OK is always enabled.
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
    /// Value sheet and currency selection view model for the Zalvirio product index report.
    /// </summary>
    public class ZalvirioProductIndexReportViewModel : ViewBaseModel<ZalvirioProductIndexReportViewModel>
    {
        public ZalvirioProductIndexReportSettings Settings { get; set; }
        public BindingList<ZalvirioProductIndexReportValueSheetNames> ValueSheets { get; set; }
        
        public BindingList<string> ValueSheetNames { get; set; }
        /// <summary>
        /// Raw caller array, possibly null or with null entries, in the caller's order; read by the
        /// setter and UpdateCurrency.
        /// </summary>
        public CurrencyNames[] CurrencyDetails;
        public BindingList<string> CurrencyNames { get; set; }

        // Initialise parameter(s)

        public ZalvirioProductIndexReportViewModel(IntPtr parent, ZalvirioProductIndexReportSettings settings, ZalvirioProductIndexReportValueSheetNames[] ValueSheetNamesList, CurrencyNames[] currencyNames)
        {
            this.Settings = settings ?? new ZalvirioProductIndexReportSettings();

            SetupValueSheetNames(ValueSheetNamesList);

            this.CurrencyNames = (currencyNames != null && currencyNames.Count() > 0) ?
                new BindingList<string>(currencyNames.Where(x => x != null).OrderBy(x => x.sCountryName).Select(val => val.sCountryName + " (" + val.sISOAbbr + ")").ToList()) :
                new BindingList<string>();
            // Set before UpdateCurrency because the setter it triggers loops over this array.
            CurrencyDetails = currencyNames;
            // There is no default code afterwards, so an empty currency list can leave
            // Settings.psCurrency empty.
            UpdateCurrency(); 
                
        }

        private string _SelectCurrencyName;
        public string SelectCurrencyName
        {
            get { return _SelectCurrencyName; }
            set
            {
                if (value != null)
                {
                    foreach (CurrencyNames _CurrencyDetails in CurrencyDetails)
                    {
                        // Only a non-null entry whose rebuilt display string equals the value
                        // changes the code, e.g. "Canada (CAD)" sets "CAD".
                        if (_CurrencyDetails != null && value == _CurrencyDetails.sCountryName + " (" + _CurrencyDetails.sISOAbbr + ")")
                        {
                            Settings.psCurrency = _CurrencyDetails.sISOAbbr;
                            break;
                        }
                    }
                }
                // Stored and announced even when nothing matched, leaving psCurrency as it was.
                _SelectCurrencyName = value;
                NotifyPropertyChanged("SelectCurrencyName");
            }
        }
        /// <summary>
        /// With no stored code it selects the first sorted display string (or an empty string);
        /// with a code it selects the first raw entry carrying that code, and if none does, the
        /// first raw entry. Every selection goes through the setter, so psCurrency ends up as the
        /// selected entry's code.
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
                        // Raw order decides ties: when two countries share a code, the earlier one
                        // in the caller's array is chosen.
                        foreach (CurrencyNames _CurrencyDetails in CurrencyDetails)
                        {
                            if (_CurrencyDetails.sISOAbbr == Settings.psCurrency)
                            {
                                SelectCurrencyName = _CurrencyDetails.sCountryName + " (" + _CurrencyDetails.sISOAbbr + ")";
                                break;
                            }
                        }
                        // SelectCurrencyName is still null here when the loop found no match,
                        // because nothing set it earlier in construction.
                        if (SelectCurrencyName == "" || SelectCurrencyName == null)
                        {
                            SelectCurrencyName = CurrencyDetails[0].sCountryName + " (" + CurrencyDetails[0].sISOAbbr + ")";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Logged and not rethrown, leaving whatever selection was made before the failure.
                Log.Error("Failed to Update Currency", exc);
            }
        }
        /// <summary>
        /// A null list becomes one "EmptyUID" sheet named "Base". Otherwise each sheet without a
        /// UID triggers a rebuild with one such sheet in front of all sheets whose UID is not
        /// "EmptyUID", and every original name has "/" turned into "-", with blank names set to
        /// "Base".
        /// </summary>
        private void SetupValueSheetNames(ZalvirioProductIndexReportValueSheetNames[] ValueSheetNamesList)
        {
            try
            {
                if (ValueSheetNamesList != null)
                {
                    ValueSheets = new BindingList<ZalvirioProductIndexReportValueSheetNames>(ValueSheetNamesList);
                    foreach (ZalvirioProductIndexReportValueSheetNames _ValueSheetNames in ValueSheets)
                    {
                        if (string.IsNullOrEmpty(_ValueSheetNames.UID))
                        {
                            // Worked example: [A with UID "1", B with no UID] becomes [Base, A,
                            // B]; a second UID-less sheet rebuilds again and the filter below
                            // drops the earlier synthetic sheet.
                            List<ZalvirioProductIndexReportValueSheetNames> _NewValueSheets = new List<ZalvirioProductIndexReportValueSheetNames>();

                            _NewValueSheets.Add(new ZalvirioProductIndexReportValueSheetNames() { UID = "EmptyUID", sValuationName = "Base" });
                            foreach (ZalvirioProductIndexReportValueSheetNames _ValueSheetName in ValueSheets)
                            {
                                if (_ValueSheetName.UID != "EmptyUID")
                                {
                                    _NewValueSheets.Add(_ValueSheetName);
                                }
                            }

                            ValueSheetNamesList = _NewValueSheets.ToArray();

                            // The outer foreach still walks the original list, whose sheets are
                            // shared with this one, so the renaming below reaches every original
                            // sheet.
                            ValueSheets = new BindingList<ZalvirioProductIndexReportValueSheetNames>(ValueSheetNamesList);
                        }


                        // check valuations names to not contain special characters like forward slash "/"
                        _ValueSheetNames.sValuationName = _ValueSheetNames.sValuationName != null ? _ValueSheetNames.sValuationName.Replace("/", "-") : null;

                        // After the slash replacement, null, empty or whitespace-only names become
                        // "Base".
                        if (string.IsNullOrWhiteSpace(_ValueSheetNames.sValuationName))
                        {
                            _ValueSheetNames.sValuationName = "Base";
                        }

                    }
                }
                else
                {
                    // Null input still yields one selectable sheet.
                    ValueSheetNamesList = new ZalvirioProductIndexReportValueSheetNames[1];
                    ValueSheetNamesList[0] = new ZalvirioProductIndexReportValueSheetNames() { UID = "EmptyUID", sValuationName = "Base" };
                    ValueSheets = new BindingList<ZalvirioProductIndexReportValueSheetNames>(ValueSheetNamesList);
                }

            }
            catch (Exception exc)
            {
                // Logged and not rethrown, so the currency setup still runs.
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
