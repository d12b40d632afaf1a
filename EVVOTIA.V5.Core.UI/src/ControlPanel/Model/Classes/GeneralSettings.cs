/*
 * Loads and saves the control panel's general user settings: database, currency, output and
 * working languages, date and number formats, query defaults and which price columns to show.
 * LoadSettings first fills the choice lists, then reads stored values and turns the stored
 * language ID and ISO code into display names. SaveSettings reverses this: it maps the selected
 * names back to an ID and ISO code, writes each value, and switches the UI language only when the
 * working-language ISO code differs from the one captured at load. Both methods log any exception
 * and return false instead of throwing, and LoadSettings must run before SaveSettings so that
 * snapshot exists.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Text;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Core.UI.Utility;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.Configuration;
using log4net;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    class GeneralSettings : SettingsBase, IGeneralSettings
    {
        protected static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Database manager handed to ControlPanelUtility when listing databases and their
        /// descriptions.
        /// </summary>
        IDatabaseManager dbMgr;
        readonly LanguageUICodes langconfig;
        /// <summary>
        /// Holds the working-language ISO code as read by LoadSettings; SaveSettings compares the
        /// current code against it to decide whether the UI language must be switched.
        /// </summary>
        string INIOldSelectedV5ShouldWorkInLanguageID;

        /// <summary>
        /// Price-column IDs, stored comma-joined in the Output/Prices setting and detected there by
        /// substring search.
        /// </summary>
        private static readonly string _PRICE_MSRP_ID = "129";
        private static readonly string _PRICE_BASE_ID = "130";
        private static readonly string _PRICE_WHOLESALE_ID = "131";

        /// <summary>
        /// Excel instance used only to read currencies; the base class is told only whether one was
        /// supplied.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application ExcelApp;

        public List<string> AvailableDBLanguages { get; set; }
        public List<string> AvailableUILanguages { get; set; }
        public string SelectedOutputLanguage { get; set; }
        public string SelectedV5ShouldWorkInLanguage { get; set; }
        public string INISelectedV5ShouldWorkInLanguage { get; set; }
        public int SelectedOutputLanguageID { get; set; }
        public int SelectedV5ShouldWorkInLanguageID { get; set; }
        public Dictionary<string, string> Currencies { get; set; }
        public string SelectedCurrency { get; set; }
        public List<string> AvailableDBs { get; set; }
        public List<string> AvailableDBdescriptions { get; set; }
        public string SelectedDB { get; set; }
        public bool IsEnabled { get { return true; } }
        public List<string> AvailableDateFormats { get; set; }
        public string SelectedDateFormat { get; set; }
        public List<string> AvailablePriceFormats { get; set; }
        public string SelectedPriceFormat { get; set; }
        public QueryDefaults QueryDefaults { get; set; }
        public bool IncludeOptionsIncentives { get; set; }
        public bool BuildSupport { get; set; }
        public bool ShowMsrp { get; set; }
        public bool ShowBasePrice { get; set; }
        public bool ShowWholesalePrice { get; set; }
        public int DatabaseOutOfDateDays { get; set; }


        /// <summary>
        /// All choice lists start empty and stay so until LoadSettings fills them.
        /// </summary>
        public GeneralSettings(IDatabaseManager databaseManager, IJATOSettingsProvider provider, Microsoft.Office.Interop.Excel.Application excelApp)
            : base(provider, excelApp != null)
        {
            this.dbMgr = databaseManager;
            this.langconfig = new LanguageUICodes("languages");

            Currencies = new Dictionary<string, string>();
            AvailableDateFormats = new List<string>();
            AvailableDBLanguages = new List<string>();
            AvailableDBs = new List<string>();
            AvailableDBdescriptions = new List<string>();
            AvailablePriceFormats = new List<string>();
            AvailableUILanguages = new List<string>();
            this.ExcelApp = excelApp;
        }

        private void PopulateCurrencies()
        {
            // The fourth argument differs between settings here; its meaning lies in the base
            // class and is passed through unchanged.
            string filePath = LoadUserSetting<string>("User", "SupportFilesPath", _settings.DefaultSupportFilesPath, true);
            filePath = Environment.ExpandEnvironmentVariables(filePath);
            // Ensures the folder path ends with a backslash, e.g. a stored "%APPDATA%\Support" is
            // expanded and then gets a trailing "\" appended.
            if (filePath[filePath.Length - 1] != '\\')
            {
                filePath += "\\";
            }
            // Cleared first so repeated loads do not hit duplicate keys from an earlier run.
            Currencies.Clear();
            List<CurrencyNames> currencies = ControlPanelUtility.GetCurrenciesFromCurrencyManager(filePath,ExcelApp);

            foreach (CurrencyNames currency in currencies)
            {
                // Builds the display text, e.g. country "Japan" with code "JPY" is stored under
                // key "JPY" as "Japan (JPY)"; a repeated code makes Dictionary.Add throw, which
                // LoadSettings turns into a false result.
                string currencyName = currency.CountryName + " (" + currency.CurrencyCode + ")";
                Currencies.Add(currency.CurrencyCode, currencyName);
            }
        }

        /// <summary>
        /// Lists database language names and resolves the names of the currently selected IDs.
        /// Within LoadSettings it runs before the IDs are read, so those matches use earlier
        /// values; the output-language name is settled later by PopulateOutputLanguageDescription.
        /// </summary>
        public void PopulateAvailableDBLanguages()
        {
            AvailableDBLanguages.Clear();
            List<LanguageConfigurationElement> elements = this.langconfig.dbLanguages;
            foreach (LanguageConfigurationElement element in elements)
            {
                if (element.Id == SelectedOutputLanguageID)
                {
                    SelectedOutputLanguage = element.Name;
                }
                if (element.Id == SelectedV5ShouldWorkInLanguageID)
                {
                    SelectedV5ShouldWorkInLanguage = element.Name;
                }
                AvailableDBLanguages.Add(element.Name);
            }
        }

        /// <summary>
        /// Same as the database-language list but over the UI languages; LoadSettings calls it
        /// first, so any matches from the database list overwrite names set here.
        /// </summary>
        public void PopulateAvailableUILanguages()
        {
            AvailableUILanguages.Clear();
            List<LanguageConfigurationElement> elements = this.langconfig.uiLanguages;
            foreach (LanguageConfigurationElement element in elements)
            {
                if (element.Id == SelectedOutputLanguageID)
                {
                    SelectedOutputLanguage = element.Name;
                }
                if (element.Id == SelectedV5ShouldWorkInLanguageID)
                {
                    SelectedV5ShouldWorkInLanguage = element.Name;
                }
                AvailableUILanguages.Add(element.Name);
            }
        }

        /// <summary>
        /// Order matters: lists are filled first, then stored values are read, then language names
        /// are derived from those values, so the description lookups see the freshly loaded ID and
        /// ISO code.
        /// </summary>
        public bool LoadSettings()
        {
            try
            {
                PopulateCurrencies();
                AvailablePriceFormats = ControlPanelUtility.GetAvailablePriceFormats();
                AvailableDateFormats = ControlPanelUtility.GetAvailableDateFormats();
                PopulateAvailableUILanguages();
                PopulateAvailableDBLanguages();
                AvailableDBs = ControlPanelUtility.GetAvailableDBs(dbMgr);
                AvailableDBdescriptions = ControlPanelUtility.GetAvailableDBdescriptions(dbMgr);
                SelectedDB = LoadUserSetting<string>("User", "Database", null, true);                
                SelectedCurrency = LoadUserSetting<string>("User", "DEFAULTQUERYCURRENCY", "NTV", false);
                SelectedOutputLanguageID = LoadUserSetting<int>("User", "Language", 19, false);
                INISelectedV5ShouldWorkInLanguage = LoadUserSetting<string>("User", "UILanguage", null, true);
                DatabaseOutOfDateDays = LoadUserSetting <int>("User", "DatabaseOutOfDateDays", 43, true);

                SelectedDateFormat = LoadUserSetting<string>("Output", "DateFormat", "dd-mmm-yy", false);
                SelectedPriceFormat = LoadUserSetting<string>("Output", "NumberFormat", "#,##0.00", false);

                IncludeOptionsIncentives = LoadUserSetting<bool>("Query", "Options", false, true);
                BuildSupport = LoadUserSetting<bool>("Query", "BuildSupport", false, true);
                // A stored true for Append maps to QueryDefaults.Append and false to Replace;
                // SaveSettings writes the reverse comparison.
                QueryDefaults = LoadUserSetting<bool>("Query", "Append", true, true) ? QueryDefaults.Append : QueryDefaults.Replace;

                // Snapshot taken before the description lookups so the later change check in
                // SaveSettings compares against what was stored.
                INIOldSelectedV5ShouldWorkInLanguageID = INISelectedV5ShouldWorkInLanguage;

                PopulateOutputLanguageDescription();
                PopulateV5ShouldWorkInLanguageDescription();
                LoadOptionPrices();

                // The missing-setting default is "dd-mmm-yy"; this fallback only applies when an
                // empty string was actually stored.
                if (SelectedDateFormat.Length == 0)
                {
                    SelectedDateFormat = "d-mmm-yy";
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error Loading Analysis Settings Data", ex);
                return false;
            }
        } 

        /// <summary>
        /// With nothing stored, only MSRP is shown. A stored "129,131" turns on MSRP and wholesale
        /// and leaves base price off.
        /// </summary>
        private void LoadOptionPrices()
        {
            string savedPrices = LoadUserSetting<string>("Output", "Prices", _PRICE_MSRP_ID, false);

            ShowMsrp = savedPrices.Contains(_PRICE_MSRP_ID);
            ShowBasePrice = savedPrices.Contains(_PRICE_BASE_ID);
            ShowWholesalePrice = savedPrices.Contains(_PRICE_WHOLESALE_ID);
        }

        /// <summary>
        /// Language IDs and ISO code are derived from the selected names first, because the writes
        /// below use them.
        /// </summary>
        public bool SaveSettings()
        {
            bool bRet;
            try
            {
                PopulateOutputLanguageID();
                PopulateV5ShouldWorkInLanguageID();

                SaveUserSetting("User", "Database", SelectedDB);
                SaveUserSetting("User", "DEFAULTQUERYCURRENCY", SelectedCurrency);
                // The selected currency is written under two keys with the same value.
                SaveUserSetting("User", "DEFAULTCURRENCYCODE", SelectedCurrency);
                SaveUserSetting("User", "Language", SelectedOutputLanguageID);
                SaveUserSetting("User", "UILanguage", INISelectedV5ShouldWorkInLanguage);
                SaveUserSetting("User", "DatabaseOutOfDateDays", DatabaseOutOfDateDays);

                SaveUserSetting("Output", "DateFormat", SelectedDateFormat);
                SaveUserSetting("Output", "NumberFormat", SelectedPriceFormat);

                SaveUserSetting("Query", "Append", QueryDefaults == QueryDefaults.Append);
                SaveUserSetting("Query", "Options", IncludeOptionsIncentives);
                SaveUserSetting("Query", "BuildSupport", BuildSupport);

                // The output language is also written straight to the user settings source under
                // an upper-case key, alongside the SaveUserSetting call above.
                _settings.Set(SourceSettings.User, "User", "LANGUAGE", SelectedOutputLanguageID.ToString());

                SaveOptionPrices();

                // Only when the working-language ISO code changed since LoadSettings is the UI
                // language switched, using UISettings.ISOLanguage.
                if (INIOldSelectedV5ShouldWorkInLanguageID != INISelectedV5ShouldWorkInLanguage)
                {
                    LanguageManager.SetLanguage(UISettings.ISOLanguage);
                }

                bRet = true;
            }
            catch (Exception ex)
            {
                Log.Error("Error Saving General Settings Data", ex);
                bRet = false;
            }
            return bRet;
        }       

        /// <summary>
        /// Joins the selected price IDs with commas, with no leading or doubled separator: all
        /// three give "129,130,131", base price alone gives "130", and none gives an empty string.
        /// </summary>
        private void SaveOptionPrices()
        {
            StringBuilder savedPrices = new StringBuilder(ShowMsrp ? _PRICE_MSRP_ID : string.Empty);

            if (ShowBasePrice)
            {
                if (savedPrices.Length > 0)
                {
                    savedPrices.Append(",");
                }
                savedPrices.Append(_PRICE_BASE_ID);
            }

            if (ShowWholesalePrice)
            {
                if (savedPrices.Length > 0)
                {
                    savedPrices.Append(",");
                }
                savedPrices.Append(_PRICE_WHOLESALE_ID);
            }

            SaveUserSetting("Output", "Prices", savedPrices.ToString());
        }

        /// <summary>
        /// Reads the "languages" section from the system configuration; if it is missing an empty
        /// section is used, so nothing matches and the name keeps its earlier value. The first
        /// element with a matching ID wins.
        /// </summary>
        private void PopulateOutputLanguageDescription()
        {
            LanguageConfigurationSection languageSection;
            System.Configuration.Configuration config = ConfigurationSystem.GetSystemConfiguration();
            languageSection = (LanguageConfigurationSection)config.GetSection("languages") ??
                              new LanguageConfigurationSection();

            foreach (LanguageConfigurationElement element in languageSection.Language)
            {
                if (element.Id == SelectedOutputLanguageID)
                {
                    SelectedOutputLanguage = element.Name;
                    break;
                }
            }
        }

        /// <summary>
        /// Looks up the stored working-language ISO code and, on the first match, sets both the ID
        /// and display name; with no match both keep their earlier values.
        /// </summary>
        private void PopulateV5ShouldWorkInLanguageDescription()
        {
            LanguageConfigurationSection languageSection;
            System.Configuration.Configuration config = ConfigurationSystem.GetSystemConfiguration();
            languageSection = (LanguageConfigurationSection)config.GetSection("languages") ??
                              new LanguageConfigurationSection();

            foreach (LanguageConfigurationElement element in languageSection.Language)
            {
                if (element.ISOCode == INISelectedV5ShouldWorkInLanguage)
                {
                    SelectedV5ShouldWorkInLanguageID = element.Id;
                    SelectedV5ShouldWorkInLanguage = element.Name;
                    INISelectedV5ShouldWorkInLanguage = INISelectedV5ShouldWorkInLanguage;
                    break;
                }
            }
        }

        /// <summary>
        /// Reverse lookup by display name; if no element has that name, the ID keeps its loaded
        /// value and that is what gets saved.
        /// </summary>
        private void PopulateOutputLanguageID()
        {
            LanguageConfigurationSection languageSection;
            System.Configuration.Configuration config = ConfigurationSystem.GetSystemConfiguration();
            languageSection = (LanguageConfigurationSection)config.GetSection("languages") ??
                              new LanguageConfigurationSection();

            foreach (LanguageConfigurationElement element in languageSection.Language)
            {
                if (element.Name == SelectedOutputLanguage)
                {
                    SelectedOutputLanguageID = element.Id;
                    break;
                }
            }
        }

        /// <summary>
        /// Also sets the ISO code, which SaveSettings writes as UILanguage and compares with the
        /// load-time snapshot to decide on a language switch.
        /// </summary>
        private void PopulateV5ShouldWorkInLanguageID()
        {
           LanguageConfigurationSection languageSection;
            System.Configuration.Configuration config = ConfigurationSystem.GetSystemConfiguration();
            languageSection = (LanguageConfigurationSection)config.GetSection("languages") ??
                              new LanguageConfigurationSection();

            foreach (LanguageConfigurationElement element in languageSection.Language)
            {
                if (element.Name == SelectedV5ShouldWorkInLanguage)
                {
                    SelectedV5ShouldWorkInLanguageID = element.Id;
                    SelectedV5ShouldWorkInLanguage = element.Name;
                    INISelectedV5ShouldWorkInLanguage = element.ISOCode;
                    break;
                }
            }
        }

    }
}
