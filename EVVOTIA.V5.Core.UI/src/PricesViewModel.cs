/*
 * Backs a view with an OK command that takes an IPrices object, lists its named currencies, and
 * lets the user choose which price types are included and one non-native currency to pair with the
 * native one. The constructor copies the current state out of IPrices and the stored user defaults
 * out of the settings provider. The properties raise change notifications for binding.
 * ExecuteOKCommand writes the flags and the currency pair back to IPrices, while SetDefaultCommand
 * stores the same pairing as user defaults. IsOriginalCurrency decides which slot gets the native
 * currency and which gets SelectedCurrency.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Core.UI
{
    public class PricesViewModel : ViewBaseModel<PricesViewModel>
    {
        /// <summary>
        /// Native currency of the latest non-null IPrices given to a constructor; being static, it
        /// is shared by every instance and replaced by each new one.
        /// </summary>
        private static ICurrency originalCurrency;
        /// <summary>
        /// Optional callback that ExecuteOKCommand invokes after writing the choices back to
        /// IPrices and before the base OK handling.
        /// </summary>
        public DoOnOkDelegate doOnSave;
        private ObservableCollection<ICurrency> _currencies;
        /// <summary>
        /// Source and target of the user's stored default currencies, all kept under the "User"
        /// section.
        /// </summary>
        private IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
        /// <summary>
        /// May be null; the constructor then skips all loading and leaves the currencies unset.
        /// </summary>
        private IPrices _prices;
        private ICurrency _currency;
        private ICurrency _alternateCurrency;
        private ICurrency _selectedCurrency;
        private bool _isOriginalCurrency;
        private bool _canSetPrices = true;
        private ICurrency _defaultCurrency;
        private ICurrency _defaultAlternateCurrency;

        public PricesViewModel(IPrices prices)
        {
            _prices = prices;

            if (_prices != null)
            {
                originalCurrency = _prices.GetNativeCurrency();
                // Entries with a null Name are dropped because the sort key calls ToUpper on it;
                // the order ignores case, so "euro" sorts next to "EURO".
                Currencies = new ObservableCollection<ICurrency>(_prices.AvailableCurrencies
                    .Where(c => c.Name != null)
                    .OrderBy(s => s.Name.ToUpper()).ToList());

                var querycur = settings.Query<string>(SourceSettings.User, "User",
                    "DEFAULTQUERYCURRENCY", null);

                var altcur = settings.Query<string>(SourceSettings.User, "User",
                   "DEFAULTALTERNATECURRENCY", null);

                // The native currency is checked first so it is used even if AvailableCurrencies
                // lacks it; otherwise the stored code is looked up in the list, giving null when
                // absent.
                if (querycur == originalCurrency.Code)
                {
                    DefaultCurrency = originalCurrency;
                }
                else
                {
                    DefaultCurrency =
                        Currencies.FirstOrDefault(
                            s =>
                                s.Code == querycur);
                }
                if (altcur == originalCurrency.Code)
                {
                    DefaultAlternateCurrency = originalCurrency;
                }
                else
                {
                    DefaultAlternateCurrency =
                        Currencies.FirstOrDefault(
                            s =>
                                s.Code == altcur);
                }

                // These three flags raise no change notification; ExecuteOKCommand writes them
                // back.
                ShowMsrp = _prices.IsPriceIncluded(PriceDataType.Msrp);
                ShowBasePrice = _prices.IsPriceIncluded(PriceDataType.BasePrice);
                ShowWholesalePrice = _prices.IsPriceIncluded(PriceDataType.WholesalePrice);
                Currency = _prices.Currency;
                AlternateCurrency = _prices.AlternateCurrency;
                // Picks the list entry for the non-native side: the alternate currency when the
                // main Currency is flagged IsDefaultCurrency, else the main one. Example: main EUR
                // flagged default and alternate USD gives the USD entry. It is null if that code
                // is not in Currencies.
                SelectedCurrency =
                    _currencies.FirstOrDefault(
                        c =>
                            c.Code == (_prices.Currency.IsDefaultCurrency ? prices.AlternateCurrency : prices.Currency)
                                .Code);
                IsOriginalCurrency = _prices.Currency.IsDefaultCurrency;

                // Replaces the non-native slot with the instance taken from Currencies, so that
                // property and SelectedCurrency refer to the same entry; the setters compare
                // references, not codes.
                if (IsOriginalCurrency)
                {
                    AlternateCurrency = SelectedCurrency;
                }
                else
                {
                    Currency = SelectedCurrency;
                }
            }

            // Uses the same pairing as ExecuteOKCommand but writes it to user settings instead of
            // IPrices. Both defaults have their Code read, so SelectedCurrency and the native
            // currency must be non-null when it runs.
            SetDefaultCommand = new RelayCommand<object>(
                (o) =>
                {
                    if (IsOriginalCurrency)
                    {
                        DefaultCurrency = originalCurrency;
                        DefaultAlternateCurrency = SelectedCurrency;
                    }
                    else
                    {
                        DefaultCurrency = SelectedCurrency;
                        DefaultAlternateCurrency = originalCurrency;
                    }
                    // The main code is stored under both DEFAULTCURRENCYCODE and
                    // DEFAULTQUERYCURRENCY; the constructor reads DEFAULTQUERYCURRENCY and
                    // DEFAULTALTERNATECURRENCY back.
                    settings.Set(SourceSettings.User, "User", "DEFAULTCURRENCYCODE", DefaultCurrency.Code);
                    settings.Set(SourceSettings.User, "User", "DEFAULTALTERNATECURRENCY", DefaultAlternateCurrency.Code);
                    settings.Set(SourceSettings.User, "User", "DEFAULTQUERYCURRENCY", DefaultCurrency.Code);
                    // The setters already raise these when the values change; these calls raise
                    // them again unconditionally.
                    NotifyPropertyChanged("DefaultCurrencyName");
                    NotifyPropertyChanged("DefaultAlternateCurrencyName");
                }
            );
        }

        /// <summary>
        /// Private setter: only the constructor fills it, and it stays null when no IPrices was
        /// given.
        /// </summary>
        public ObservableCollection<ICurrency> Currencies
        {
            get { return _currencies; }
            private set
            {
                if (value != _currencies)
                {
                    _currencies = value;
                    NotifyPropertyChanged("Currencies");
                }
            }
        }

        /// <summary>
        /// Currently selected currency.
        /// </summary>
        public ICurrency SelectedCurrency
        {
            get { return _selectedCurrency; }
            set
            {
                if (value != _selectedCurrency)
                {
                    _selectedCurrency = value;
                    NotifyPropertyChanged("SelectedCurrency");
                }
            }
        }

        /// <summary>
        /// True to show MSRP (manufacturer's suggested retail price).
        /// </summary>
        public bool ShowMsrp { get; set; }

        /// <summary>
        /// True to show base (invoice) price.
        /// </summary>
        public bool ShowBasePrice { get; set; }

        /// <summary>
        /// True to show wholesale (dealer cost) price.
        /// </summary>
        public bool ShowWholesalePrice { get; set; }

        /// <summary>
        /// Set in the constructor from user settings and by SetDefaultCommand; DefaultCurrencyName
        /// reads its Name, so it must be non-null whenever that name is bound.
        /// </summary>
        public ICurrency DefaultCurrency
        {
            get { return _defaultCurrency; }
            set
            {
                if (value != _defaultCurrency)
                {
                    _defaultCurrency = value;
                    NotifyPropertyChanged("DefaultCurrency");
                    NotifyPropertyChanged("DefaultCurrencyName");
                }
            }
        }

        public string DefaultCurrencyName => DefaultCurrency.Name;

        public ICurrency DefaultAlternateCurrency
        {
            get { return _defaultAlternateCurrency; }
            set
            {
                if (value != _defaultAlternateCurrency)
                {
                    _defaultAlternateCurrency = value;
                    NotifyPropertyChanged("DefaultAlternateCurrency");
                    NotifyPropertyChanged("DefaultAlternateCurrencyName");
                }
            }
        }


        public string DefaultAlternateCurrencyName => DefaultAlternateCurrency.Name;

        /// <summary>
        /// After construction it holds the IPrices currency, or the matching Currencies entry when
        /// it is the non-native side.
        /// </summary>
        public ICurrency Currency
        {
            get { return _currency; }
            set
            {
                if (value != _currency)
                {
                    _currency = value;
                    NotifyPropertyChanged("Currency");
                    NotifyPropertyChanged("CurrencyName");
                }
            }
        }

        public string CurrencyName => Currency.Name;

        /// <summary>
        /// Second, alternate, currency.
        /// </summary>
        public ICurrency AlternateCurrency
        {
            get { return _alternateCurrency; }
            set
            {
                if (value != _alternateCurrency)
                {
                    _alternateCurrency = value;
                    NotifyPropertyChanged("AlternateCurrency");
                    NotifyPropertyChanged("AlternateCurrencyName");
                }
            }
        }

        public string AlternateCurrencyName => AlternateCurrency.Name;

        /// <summary>
        /// True when the main currency is the native one; it decides which slot SelectedCurrency
        /// fills on OK and when saving defaults.
        /// </summary>
        public bool IsOriginalCurrency
        {
            get { return _isOriginalCurrency; }
            set
            {
                if (value != _isOriginalCurrency)
                {
                    _isOriginalCurrency = value;
                    NotifyPropertyChanged("IsOriginalCurrency");
                }
            }
        }

        /// <summary>
        /// OK is never disabled; nothing is validated before saving.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }

        public override void ExecuteOKCommand(object parameter)
        {
            _prices.SetPriceIncluded(PriceDataType.Msrp, ShowMsrp);
            _prices.SetPriceIncluded(PriceDataType.BasePrice, ShowBasePrice);
            _prices.SetPriceIncluded(PriceDataType.WholesalePrice, ShowWholesalePrice);
            // Places the native and selected currencies by IsOriginalCurrency. With it true and
            // SelectedCurrency GBP, Currency becomes native and AlternateCurrency GBP. With it
            // false, Currency is GBP and AlternateCurrency native.
            _prices.AlternateCurrency = IsOriginalCurrency ? SelectedCurrency : originalCurrency;

            // Use "native" (original) currency if IsOriginalCurrency is true
            _prices.Currency = IsOriginalCurrency ? originalCurrency : SelectedCurrency;

            // Runs the caller's callback after IPrices is updated and before the base OK handling.
            doOnSave?.Invoke();
            base.ExecuteOKCommand(parameter);
        }
        public RelayCommand<object> SetDefaultCommand { get; private set; }
        /// <summary>
        /// Starts true; unlike the guarded setters above, this one notifies on every assignment,
        /// even of the same value.
        /// </summary>
        public bool CanSetPrices
        {
            get
            {
                return _canSetPrices;
            }
            set
            {
                _canSetPrices = value;
                NotifyPropertyChanged("CanSetPrices");
            }
        }

        /// <summary>
        /// Parameterless callback type for doOnSave.
        /// </summary>
        public delegate void DoOnOkDelegate();
    }
}
