/*
 * Backs a volume-report dialog: it holds report settings, a list of volume rows and a currency
 * picker, and enables OK only when a volume and a report type are chosen. Currencies appear as
 * "Country (ISO)" strings, and choosing one writes its ISO code into Settings.psCurrency. The
 * constructor calls UpdateCurrency to preselect the entry that matches the stored setting.
 */
using System;
using System.ComponentModel;
using System.Linq;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    public class DradeRioVolumesReportsViewModel : ViewBaseModel<DradeRioVolumesReportsViewModel>
    {
        public DradeRioVolumesReportsSettings Settings { get; set; }
        public BindingList<DradeRioVolumesReportsVolumes> Volumes { get; set; }
        public DradeRioVolumesReportsCurrencyNames[] CurrencyDetails;
        public BindingList<string> CurrencyNames { get; set; }

        public DradeRioVolumesReportsViewModel(DradeRioVolumesReportsSettings settings, DradeRioVolumesReportsVolumes[] volumes, DradeRioVolumesReportsCurrencyNames[] currencyNames)
        {
            Settings = settings != null ? settings : new DradeRioVolumesReportsSettings();
            // Null volume rows are dropped, so CanExecuteOkCommand can read bSelected without a
            // null check.
            Volumes = (volumes != null && volumes.Count() > 0) ? new BindingList<DradeRioVolumesReportsVolumes>(volumes.Where(x => x != null).ToList()) : new BindingList<DradeRioVolumesReportsVolumes>();
            // Builds display strings such as "Austria (EUR)", sorted by country name. The setter
            // and UpdateCurrency rebuild the same format to find matches, so all three formats
            // must stay identical.
            this.CurrencyNames = (currencyNames != null && currencyNames.Count() > 0) ?
                new BindingList<string>(currencyNames.Where(x => x != null).OrderBy(x => x.sCountryName).Select(val => val.sCountryName + " (" + val.sISOAbbr + ")").ToList()) :
                new BindingList<string>();
            // Holds the raw array, including nulls and a null array itself. UpdateCurrency throws
            // on those cases and logs the exception; the setter loop skips null entries.
            CurrencyDetails = currencyNames;
            UpdateCurrency();
        }

        private string _SelectCurrencyName;
        public string SelectCurrencyName
        {
            get { return _SelectCurrencyName; }
            // A value that matches no entry, such as the empty string, is still stored but leaves
            // psCurrency unchanged.
            set
            {
                if (value != null)
                {
                    // Throws when CurrencyDetails is null; outside UpdateCurrency's catch, that
                    // exception reaches whoever set the property.
                    foreach (DradeRioVolumesReportsCurrencyNames _CurrencyDetails in CurrencyDetails)
                    {
                        if (_CurrencyDetails != null && value == _CurrencyDetails.sCountryName + " (" + _CurrencyDetails.sISOAbbr + ")")
                        {
                            Settings.psCurrency = _CurrencyDetails.sISOAbbr;
                            break;
                        }
                    }
                }
                _SelectCurrencyName = value;
                NotifyPropertyChanged("SelectCurrencyName");
            }
        }
        private void UpdateCurrency()
        {
            try
            {
                if (Settings != null)
                {
                    if (String.IsNullOrEmpty(Settings.psCurrency))
                    {
                        // Picks the alphabetically first currency, and through the setter also
                        // writes its ISO code to psCurrency.
                        SelectCurrencyName = (CurrencyNames.Count > 0) ? CurrencyNames.FirstOrDefault() : string.Empty;
                    }
                    else
                    {
                        // On a match, the setter writes the same code back into psCurrency.
                        foreach (DradeRioVolumesReportsCurrencyNames _CurrencyDetails in CurrencyDetails)
                        {
                            if (_CurrencyDetails.sISOAbbr == Settings.psCurrency)
                            {
                                SelectCurrencyName = _CurrencyDetails.sCountryName + " (" + _CurrencyDetails.sISOAbbr + ")";
                                break;
                            }
                        }
                        // SelectCurrencyName is still null here when no ISO code matched, since
                        // this private method runs only from the constructor.
                        if (SelectCurrencyName == "" || SelectCurrencyName == null)
                        {
                            // The fallback uses the first raw entry, not the sorted first. With
                            // [Sweden (SEK), Austria (EUR)] and psCurrency "USD", this picks
                            // "Sweden (SEK)" and psCurrency becomes "SEK". An empty array throws
                            // here and is logged.
                            SelectCurrencyName = CurrencyDetails[0].sCountryName + " (" + CurrencyDetails[0].sISOAbbr + ")";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error("Failed to Update Currency", exc);
            }
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // Volumes has a public setter, so it may be null after construction.
            if (Volumes == null)
            {
                return false;
            }
            // Needs at least one selected volume and at least one report type.
            return Volumes.Any(p => p.bSelected == true) && (Settings.pbPriceEvolutionReport || Settings.pbTendencePerVersionReport || Settings.pbTransactionPriceEvolutionReport);
        }
    }
}
