/*
 * Keeps the user's consent to send usage statistics in the user source's Statistics section under
 * key SENDSTATS, through the injected settings provider.
 */
using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.Shared.Licencing.Settings
{
    /// <summary>
    /// The statistics consent, kept as user.ini [Statistics] SENDSTATS.
    /// </summary>
    public class StatisticsSettings : IStatisticsSettings
    {
        private readonly IJATOSettingsProvider _settingsProvider;

        public StatisticsSettings(IJATOSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public bool? Get()
        {
            bool canSendStats;
            // Any stored text that bool.TryParse rejects, such as "1", reads as null, the same as
            // never asked.
            return bool.TryParse(_settingsProvider.Query<string>(SourceSettings.User, "Statistics", "SENDSTATS", null), out canSendStats) ? canSendStats : (bool?)null;
        }

        public void Set(bool canSendStats)
        {
            _settingsProvider.Set(SourceSettings.User, "Statistics", "SENDSTATS", canSendStats);
        }
    }
}
