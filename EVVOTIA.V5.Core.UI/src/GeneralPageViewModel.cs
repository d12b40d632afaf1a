using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using log4net;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Settings tab for database, currency, languages, formats, price display and query defaults;
    /// every value is read from and written straight through to the injected IGeneralSettings.
    /// </summary>
    public class GeneralPageViewModel : TabPageViewModel
    {
        //** FIELDS

        private IGeneralSettings _genSett = null;

        //** END FIELDS

        //** CONSTRUCTOR

        public GeneralPageViewModel(string headerKey, IGeneralSettings genSett)
        {
            _header = headerKey;
            _genSett = genSett;
            // The enabled state is taken once here, so TabEnabled does not follow later changes to
            // _genSett.IsEnabled.
            _isEnabled = _genSett.IsEnabled;
            // Settings are loaded before any binding reads them, so the view sees stored values
            // from the start.
            Load();
        }

        //** END CONSTRUCTOR

        //** PUBLIC PROPERTIES

        #region Tab header

        public override string Header
        {
            get { return LanguageManager.GetLanguageString(_header); }
        }

        #endregion

        #region Tab enabled

        public override bool TabEnabled
        {
            get { return _isEnabled; }
        }

        #endregion

        #region Tab is valid

        public override bool IsValid()
        {
            return true;
        }

        #endregion

        #region Tab Load

        public override bool Load()
        {
            _genSett.LoadSettings();
            return true;
        }

        #endregion

        #region Tab Save

        public override bool Save()
        {
            return _genSett.SaveSettings();
        }

        #endregion

        #region Database list

        /// <summary>
        /// List with all database available. It wont change in this session.
        /// </summary>
        public List<string> ListOfAvailDBs
        {
            get
            {
                return _genSett.AvailableDBs;
            }
        }

        public List<string> ListOfAvailDBdescriptions
        {
            get
            {
                return _genSett.AvailableDBdescriptions;
            }
        }

        /// <summary>
        /// Selected database. The default database will be found when user open ControlPanel.
        /// </summary>
        public string SelectedDB
        {
            get
            {
                // With no descriptions the list lookup below would fail, so an empty list shows as
                // an empty selection.
                if (ListOfAvailDBdescriptions.Count() == 0)
                {
                    return string.Empty;
                }
                // ListOfAvailDBs and ListOfAvailDBdescriptions are parallel lists: the stored
                // value is a database name, the user sees the description at the same index. If
                // SelectedDB is not in the names list, IndexOf gives -1 and the indexer throws.
                return (ListOfAvailDBdescriptions[ListOfAvailDBs.IndexOf(_genSett.SelectedDB)]);
            }
            set
            {
                // Maps the shown description back to its name by index; an unknown description
                // gives -1 and ElementAt throws, so the view must offer only listed descriptions.
                _genSett.SelectedDB = ListOfAvailDBs.ElementAt(ListOfAvailDBdescriptions.IndexOf(value));
                OnPropertyChanged("SelectedDB");
            }
        }

        #endregion

        #region Currencies

        /// <summary>
        /// The list of the available currencies.
        /// </summary>
        public Dictionary<string, string> Currencies
        {
            get
            {
                return _genSett.Currencies;
            }
        }

        /// <summary>
        /// The selected currency.
        /// </summary>
        public string SelectedCurrency
        {
            get
            {
                return _genSett.SelectedCurrency;
            }
            set
            {
                _genSett.SelectedCurrency = value;
                OnPropertyChanged("SelectedCurrency");
            }
        }
        #endregion

        #region Output language

        /// <summary>
        /// List with all languages available
        /// </summary>
        public List<string> ListOfAvailUILanguages
        {
            get
            {
                return _genSett.AvailableUILanguages;
            }
        }

        /// <summary>
        /// List with all (DB) languages available
        /// </summary>
        public List<string> ListOfAvailDBLanguages
        {
            get
            {
                return _genSett.AvailableDBLanguages;
            }
        }

        /// <summary>
        /// Selected output language.
        /// </summary>
        public string SelectedOutputLanguage
        {
            get
            {
                return _genSett.SelectedOutputLanguage;
            }
            set
            {
                _genSett.SelectedOutputLanguage = value;
                OnPropertyChanged("SelectedOutputLanguage");
            }
        }

        /// <summary>
        /// Selected work language
        /// </summary>
        public string SelectedV5ShouldWorkInLanguage
        {
            get
            {
                return _genSett.SelectedV5ShouldWorkInLanguage;
            }
            set
            {
                _genSett.SelectedV5ShouldWorkInLanguage = value;
                OnPropertyChanged("SelectedV5ShouldWorkInLanguage");
            }
        }
        #endregion

        #region SelectedDateFormat

        /// <summary>
        /// List with all available date formats
        /// </summary>
        public List<string> ListOfAvailableDateFormat
        {
            get
            {
                return _genSett.AvailableDateFormats;
            }
        }

        /// <summary>
        /// Selected date format
        /// </summary>
        public string SelectedDateFormat
        {
            get
            {
                return _genSett.SelectedDateFormat;
            }
            set
            {
                _genSett.SelectedDateFormat = value;
                OnPropertyChanged("SelectedDateFormat");
            }
        }
        #endregion

        #region SelectedPriceFormat
        /// <summary>
        /// List with all available price formats
        /// </summary>
        public List<string> ListOfAvailablePriceFormat
        {
            get
            {
                List<string> res = new List<string>();
                
                foreach(string format in _genSett.AvailablePriceFormats)
                {
                    // Formats are stored with invariant separators and shown in the current
                    // culture, so a German user sees "#.##0,00" for a stored "#,##0.00".
                    res.Add(ConvertToLocalCulture(format));
                }
                
                return res;
            }
        }
        /// <summary>
        /// Selected price format
        /// </summary>
        public string SelectedPriceFormat
        {
            get
            {
                return ConvertToLocalCulture(_genSett.SelectedPriceFormat);
            }
            set
            {
                // Converted back to invariant separators before storing, so the stored value does
                // not depend on the culture that saved it.
                _genSett.SelectedPriceFormat = ConvertBackFromLocalCulture(value);
                OnPropertyChanged("SelectedPriceFormat");
            }
        }
        #endregion

        #region Query defaults

        /// <summary>
        /// Query defaults
        /// </summary>
        public QueryDefaults QueryDefaults
        {
            get
            {
                return _genSett.QueryDefaults;
            }
            set
            {
                _genSett.QueryDefaults = value;
                OnPropertyChanged("QueryDefaults");
            }
        }
        #endregion

        #region IncludeOptionsIncentives

        /// <summary>
        /// Include options and incentives in an existing vehicle
        /// </summary>
        public Boolean IncludeOptionsIncentives
        {
            get
            {
                return _genSett.IncludeOptionsIncentives;
            }
            set
            {
                _genSett.IncludeOptionsIncentives = value;
                OnPropertyChanged("IncludeOptionsIncentives");
            }
        }
        #endregion

        #region BuildSupport

        /// <summary>
        /// Include support items with each new vehicle
        /// </summary>
        public Boolean BuildSupport
        {
            get
            {
                return _genSett.BuildSupport;
            }
            set
            {
                _genSett.BuildSupport = value;
                OnPropertyChanged("BuildSupport");
            }
        }
        #endregion

        #region MSRP/BasePrice/WholesalePrice

        /// <summary>
        /// Show MSRP
        /// </summary>
        public Boolean ShowMsrp
        {
            get
            {
                return _genSett.ShowMsrp;
            }
            set
            {
                //MSRP can be False if any other one is rendered
                _genSett.ShowMsrp = (value || _genSett.ShowBasePrice || _genSett.ShowWholesalePrice) ? value : true;
                OnPropertyChanged("ShowMsrp");
            }
        }

        /// <summary>
        /// Show BasePrice (OTR)
        /// </summary>
        public Boolean ShowBasePrice
        {
            get
            {
                return _genSett.ShowBasePrice;
            }
            set
            {
                _genSett.ShowBasePrice = (value || _genSett.ShowMsrp || _genSett.ShowWholesalePrice) ? value : true; //It can be false only if ShowMSRP or ShowWholeSalePrice at least is true
                OnPropertyChanged("ShowBasePrice");
            }
        }

        /// <summary>
        /// Show WholesalePrice (OTR)
        /// </summary>
        public Boolean ShowWholesalePrice
        {
            get
            {
                return _genSett.ShowWholesalePrice;
            }
            set
            {
                _genSett.ShowWholesalePrice = (value || _genSett.ShowMsrp || _genSett.ShowBasePrice) ? value : true;
                OnPropertyChanged("ShowWholesalePrice");
            }
        }

        public bool DefaultCurrencyEnabled
        {
            get
            {
                // Without currencies there is nothing to pick, so the default currency control is
                // disabled.
                if (_genSett.Currencies.Count() == 0)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region Display DB out of date warning after x days

        /// <summary>
        /// Database out of date days properties. If value is not between 1 and 100, shows error.
        /// </summary>
        public string DatabaseOutOfDateDays
        {
            get { return _genSett.DatabaseOutOfDateDays.ToString(); }
            set
            {
                // Only whole numbers from 1 to 99 are accepted; anything else throws
                // FormatException, which a binding with exception validation shows as an input
                // error and the stored value stays as it was.
                int numDays = 0;
                if (int.TryParse(value, out numDays))
                {
                    if ((numDays > 0) && (numDays < 100))
                    {
                        _genSett.DatabaseOutOfDateDays = numDays;
                    }
                    else
                    {
                        throw new FormatException();
                    }
                }
                else
                {
                    throw new FormatException();
                }
                OnPropertyChanged("DatabaseOutOfDateDays");
            }
        }
        #endregion

        //** END PUBLIC PROPERTIES

        //** PRIVATE METHODS

        private string ConvertToLocalCulture(string PriceFormat)
        {
            // Commas and dots are first swapped for placeholders so the two replacements cannot
            // act on each other, e.g. when the culture's group separator is "." and its decimal
            // separator is ",".
            PriceFormat = PriceFormat.Replace(",", "*THD*");
            PriceFormat = PriceFormat.Replace(".", "*DEC*");

            PriceFormat = PriceFormat.Replace("*THD*", CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator);
            PriceFormat = PriceFormat.Replace("*DEC*", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            return PriceFormat;
        }

        private string ConvertBackFromLocalCulture(string PriceFormat)
        {
            // Same placeholder trick in reverse: current-culture separators become invariant ","
            // and ".". Where the group separator is a space, every space in the format is treated
            // as one.
            PriceFormat = PriceFormat.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "*THD*");
            PriceFormat = PriceFormat.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "*DEC*");

            PriceFormat = PriceFormat.Replace("*THD*", CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator);
            PriceFormat = PriceFormat.Replace("*DEC*", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);

            return PriceFormat;
        }
        //** PRIVATE METHODS
    }
}
