/*
 * Configuration section holding one optional lastSent timestamp; its null default is what
 * UsageStatsConfig reads as never sent.
 */
using System;
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.User.UsageStats
{
    internal class UsageStatsConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("lastSent", DefaultValue = null, IsRequired = false)]
        public DateTime? LastSent
        {
            get
            {
                return (DateTime?)this["lastSent"];
            }
            set
            {
                this["lastSent"] = value;
            }
        }
    }
}
