/*
 * Exposes a COM-visible wrapper that reads the licence number from user settings once at
 * construction, then passes it with each stats key, and optional details, to Client.AddStatsWCF.
 */
using System.Runtime.InteropServices;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.V5Monitor.Shared;

namespace EVVOTIA.Shared.Stats
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class StatsClient
    {
        private readonly int LicenceNumber;

        public StatsClient()
        {

            EVVOTIASettingsProvider settings = new EVVOTIASettingsProvider();
            LicenceNumber = settings.Query(SourceSettings.User, "Licence Control", "LicenceNo", 0);
            // Client.SettingProvider is static, so each new StatsClient replaces the provider for
            // every instance.
            Client.SettingProvider = settings;
        }

        public bool AddStatsVBA(string key)
        {

            return Client.AddStatsWCF(LicenceNumber, key);
        }

        public bool AddStatsVBAWithDetails(string key, object details)
        {

            return Client.AddStatsWCF(LicenceNumber, key, details);
        }
    }
}
