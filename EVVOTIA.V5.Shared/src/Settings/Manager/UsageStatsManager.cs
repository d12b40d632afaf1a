using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using EVVOTIA.V5.Shared.Settings.Model;
using log4net;

namespace EVVOTIA.V5.Shared.Settings.Manager
{
    /// <summary>
    /// Collects usage statistics and posts them, as JSON, to the statistics server, whose address
    /// the options file gives in [EVVOTIAStatsService] Address.
    /// </summary>
    public static class UsageStatsManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string DefaultAddress = "http://127.0.0.1:18085/Statistics";

        /// <summary>
        /// The statistic of an operation, with the licence number and versions the settings give
        /// (a default provider when null) and the patches it installed.
        /// </summary>
        public static UsageStats Collect(IJATOSettingsProvider settings, string operation, IEnumerable<PatchInfo> patches = null)
        {
            settings = settings ?? new EVVOTIASettingsProvider();
            return new UsageStats
            {
                Operation = operation,
                LicenceNumber = settings.Query(SourceSettings.User, "Licence Control", "LicenceNo", 0),
                Date = DateTime.Now,
                MachineName = Environment.MachineName,
                UserName = Environment.UserName,
                V5Version = settings.V5ClientVersion,
                DUVersion = settings.DUVersion,
                Patches = patches == null ? new List<PatchInfo>() : patches.ToList()
            };
        }

        /// <summary>
        /// Posts the statistic; false when the server can't be reached or refuses it.
        /// </summary>
        public static bool SendStatistic(UsageStats stats, IJATOSettingsProvider settings = null)
        {
            string address = (settings ?? new EVVOTIASettingsProvider()).Query(SourceSettings.Application, "EVVOTIAStatsService", "Address", DefaultAddress);
            try
            {
                using (var body = new MemoryStream())
                using (var client = new WebClient())
                {
                    new DataContractJsonSerializer(typeof(UsageStats)).WriteObject(body, stats);
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.UploadData(address, "POST", body.ToArray());
                }
                return true;
            }
            catch (WebException e)
            {
                Log.Error("Unable to send the usage statistics to " + address, e);
                return false;
            }
        }

        /// <summary>
        /// The patches (V5 updates) installed on the V5 client, Data Update and the Data Update
        /// service.
        /// </summary>
        public static IEnumerable<PatchInfo> GetV5Updates()
        {
            return EVVOTIASettingsProvider.Patches("V5").Concat(EVVOTIASettingsProvider.Patches("DU")).Concat(EVVOTIASettingsProvider.Patches("DS")).ToList();
        }
    }
}
