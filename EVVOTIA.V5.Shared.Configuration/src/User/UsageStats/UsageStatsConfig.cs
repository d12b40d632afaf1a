/*
 * Records when usage statistics were last sent, using a user configuration section. The clock is
 * passed in as a function, and the parameterless constructor uses DateTime.Now.
 * AlreadySentThisMonth compares year and month with that clock, and setting LastSent saves the
 * section at once.
 */
using System;
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.User.UsageStats
{
    public class UsageStatsConfig
    {
        private UsageStatsConfigurationSection _configSection;
        private Func<DateTime> _now;

        public UsageStatsConfig() : this("usageStats", () => DateTime.Now) { }

        public UsageStatsConfig(string configSection, Func<DateTime> now)
        {
            var config = ConfigurationSystem.GetUserConfiguration();
            _configSection = ConfigurationSystem.GetSection<UsageStatsConfigurationSection>(config, configSection);
            _now = now;
        }

        /// <summary>
        /// Never sent gives false; the same month in a different year also gives false.
        /// </summary>
        public bool AlreadySentThisMonth()
        {
            var date = LastSent;
            var now = _now();

            if (!date.HasValue)
            {
                return false;
            }

            return date.Value.Year == now.Year && date.Value.Month == now.Month;
        }

        public DateTime? LastSent
        {
            get
            {
                return _configSection.LastSent;
            }

            set
            {
                _configSection.LastSent = value;
                ConfigurationSystem.Save(_configSection);
            }
        }
    }
}
