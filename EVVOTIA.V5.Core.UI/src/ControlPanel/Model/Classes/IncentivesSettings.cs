/*
 * Keeps the Take Rate Adjusted option for incentives and whether that option is enabled, reading
 * and writing them through the settings store inherited from SettingsBase. SaveSettings writes the
 * enabled flag under Configuration and copies TakeRateAdjusted into both the Value Analysis and
 * Ladder sections. LoadSettings reads the enabled flag and then the option, which it takes only
 * from Value Analysis. Both methods log any exception and return false instead of throwing.
 */
using System;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Settings;
using log4net;
using System.Reflection;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class IncentivesSettings : SettingsBase,IIncentivesSettings
    {
         #region Constructors
        public IncentivesSettings(IJATOSettingsProvider provider, bool excelRunning) : base(provider, excelRunning)
        {
        }

        #endregion

        #region IIncentivesSettings members

        /// <summary>
        /// Take Rate Adjusted for incentives sorting
        /// </summary>
        public bool TakeRateAdjusted { get; set; }
        

        /// <summary>
        /// Whether the Take Rate Adjusted option is enabled
        /// </summary>
        public bool TakeRateAdjustedEnabled { get; set; }
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool SaveSettings()
        {
            try
            {
                // The enabled flag goes through _settings directly, while the option itself goes
                // through SaveUserSetting.
                _settings.Set(SourceSettings.User, "Configuration", "EnableTakeRateAdjusted", TakeRateAdjustedEnabled);

                SaveUserSetting("Value Analysis", "TakeRateAdjusted", TakeRateAdjusted);
                // If this second write throws, the Value Analysis value has already been saved and
                // the method still returns false.
                SaveUserSetting("Ladder", "TakeRateAdjusted", TakeRateAdjusted);

                return true;
            }
            catch (Exception exception)
            {
                Log.Error("Error Saving Incentives Settings Data", exception);
                return false;
            }
        }

        /// <summary>
        /// Loads the settings.
        /// </summary>
        public bool LoadSettings()
        {
            try
            {
                // When no value is stored, the option starts out disabled.
                TakeRateAdjustedEnabled = _settings.Query(SourceSettings.User, "Configuration", "EnableTakeRateAdjusted", false);

                // Ladder is not read back, so the two saved copies are only kept in step by
                // SaveSettings.
                TakeRateAdjusted = LoadUserSetting("Value Analysis", "TakeRateAdjusted", true, false);

                return true;
            }
            catch (Exception exception)
            {
                Log.Error("Error loading Incentives Settings Data", exception);
                return false;
            }
        }

        #endregion
    }
}
