/*
 * Gathers licence details for display: the stored licence number, a row per licensed database, the
 * list of allowed database dates and two feature flags. LoadSettings fills all of them, taking
 * everything except the licence number from the licence manager; SaveSettings stores nothing.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Configuration.System.Country;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class LicenceSettings : SettingsBase, ILicenceSettings
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private ILicenceManager _licManager = null;

        /// <summary>
        /// Replaced with a new list only when the manager returns entries; otherwise the previous
        /// value, null at first, is kept. DatabaseDates below follows the same rule.
        /// </summary>
        public BindingList<LicenceDBAccessDate> DatabaseAccessInfo { get; set; }
        public BindingList<AllowDatabaseDate> DatabaseDates { get; set; }
        public string LicenceNumber { get; set; }
        public bool VolumesForecastReportsAccess { get; set; }
        public bool WLTPAccess { get; set; }
        
        /// <summary>
        /// licManager may be null, in which case LoadSettings fills only the licence number and
        /// clears the forecast flag.
        /// </summary>
        public LicenceSettings(ILicenceManager licManager, IJATOSettingsProvider provider, bool excelRunning) : base(provider, excelRunning)
        {
            _licManager = licManager;
        }

        /// <summary>
        /// Nothing is stored; always reports success.
        /// </summary>
        public bool SaveSettings()
        {
            return true;
        }

        /// <summary>
        /// Load Settings
        /// </summary>
        /// <returns></returns>
        public bool LoadSettings()
        {
            try
            {
                // Get Licence Number from Settings
                LicenceNumber = LoadUserSetting<string>("Licence Control", "LicenceNo", null, true);
                // The forecast flag is reset on each load, but WLTPAccess is only ever set to true
                // here and is never cleared.
                VolumesForecastReportsAccess = false;

                if (_licManager != null)
                {
                    // Load Database Access Information
                    Dictionary<string, DBLicenceSettings> _licDBSettings = _licManager.GetDatabaseLicencedDetails();
                    if (_licDBSettings != null && _licDBSettings.Count > 0)
                    {
                        DatabaseAccessInfo = new BindingList<LicenceDBAccessDate>();
                        CountryManager countryMgr = new CountryManager();
                        foreach (KeyValuePair<string, DBLicenceSettings> dbItem in _licDBSettings)
                        {
                            LicenceDBAccessDate dbAccess = new LicenceDBAccessDate();
                            // Database Name - Friendly name
                            DatabaseInfo dbInfo = DatabaseInfo.Parse(dbItem.Value.DBCode, countryMgr);
                            // The display name is the translated database type and the translated
                            // country joined by a space.
                            string dbName = DatabaseTypeToTranslatedTextConverter.Translate(dbInfo.Type.ToString()) + " " + CountryEVVOTIACodeToTranslatedNameConverter.Translate(dbInfo.Country.EvvotiaCode);
                            dbAccess.DatabaseName = dbName;
                            // Expiry is shown as two-digit day and month with a four-digit year,
                            // separated by slashes.
                            dbAccess.LicDatabaseDate = dbItem.Value.ExpiryDate.ToString("dd/MM/yyyy");
                            // Each licence flag becomes the translated yes or no string.
                            dbAccess.PublicIncentives = dbItem.Value.PublicIncentives ? LanguageManager.GetLanguageString("KeyYes") : LanguageManager.GetLanguageString("KeyNo");
                            dbAccess.DealerIncentives = dbItem.Value.DealerIncentives ? LanguageManager.GetLanguageString("KeyYes") : LanguageManager.GetLanguageString("KeyNo");
                            dbAccess.ColourAndTrim = dbItem.Value.ColourAndTrim ? LanguageManager.GetLanguageString("KeyYes") : LanguageManager.GetLanguageString("KeyNo");
                            DatabaseAccessInfo.Add(dbAccess);
                        }
                    }
            
                    List<DateTime> accessDates = _licManager.GetDatabaseAccessDates();
                    if (accessDates != null && accessDates.Count > 0)
                    {
                        DatabaseDates = new BindingList<AllowDatabaseDate>();
                        foreach (DateTime dt in accessDates)
                        {
                            AllowDatabaseDate dates = new AllowDatabaseDate();
                            // Full month name and year, with month names from the current culture.
                            dates.DatabaseDate = dt.ToString("MMMM yyyy");
                            DatabaseDates.Add(dates);
                        }
                    }

                    int _features = _licManager.GetLicenceFunctionality();
                    // Each feature is a bit in the returned mask, and a flag is set only when all
                    // of its bits are present, so a mask holding both bits sets both flags.
                    if ((_features & (int)FeatureDescription.FORECADAST_REPORTS_FUNCTIONALITY) == (int)FeatureDescription.FORECADAST_REPORTS_FUNCTIONALITY)
                    {
                        this.VolumesForecastReportsAccess = true;
                    }

                    // Get access levels for user based on the Global licence.
                    if ((_features & (int)FeatureDescription.WLTP_FUNCTIONALITY) == (int)FeatureDescription.WLTP_FUNCTIONALITY)
                    {
                        this.WLTPAccess = true;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error Loading Header Settings Data", ex);
                return false;
            }
        }

    }
}
