/*
 * Holds the agriculture full-spec filter flag and saves it as a boolean user setting under
 * "Query"/"APPLYFULLSPECSFILTER" through the base class helpers. The constructor records the
 * database name and type. LoadSettings fills in the name from the "User"/"Database" setting, then
 * reads the flag. Both save and load log any exception and return false instead of throwing.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using System;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    class AgricultureSettings : SettingsBase, IAgricultureSettings
    {
        private string _dbName;
        private DatabaseType _databaseType;

        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region IAgricultureSettings Members

        public bool VehicleWithFullSpec
        {
            get;
            set;
        }

        public bool SetControl
        {
            get
            { 
                // True only for the Agricultural_Equipment database type; every other type gives
                // false.
                return _databaseType == DatabaseType.Agricultural_Equipment? true : false; 
            }
        }

        #endregion

        #region ISettingsBase Members

        public bool SaveSettings()
        {
            try
            {
                return this.SaveUserSetting<bool>("Query", "APPLYFULLSPECSFILTER", VehicleWithFullSpec);
            }
            catch (Exception e)
            {
                Log.Error("Error Saving Agriculture Settings Data", e);
                return false;
            }
        }

        public bool LoadSettings()
        {
            try
            {
                // The stored name is reloaded only when the constructor received an empty string;
                // a non-empty name passed in is kept.
                if (_dbName.Length == 0)
                {
                    _dbName = this.LoadUserSetting<string>("User", "Database");
                }           

                VehicleWithFullSpec = this.LoadUserSetting("Query", "APPLYFULLSPECSFILTER", true);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Error loading Agriculture Settings Data", e);
                return false;
            }
        }
        #endregion ISettingsBase Members

        #region Constructor
        public AgricultureSettings(IJATOSettingsProvider provider, bool excelRunning, string DBName, DatabaseType databaseType) : 
            base(provider, excelRunning)
        {
            _dbName = DBName;
            _databaseType = databaseType;
        }
        #endregion

    }
}
