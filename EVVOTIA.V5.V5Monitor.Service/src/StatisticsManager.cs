/*
 * Sends stored usage statistics to a remote statistics service, one request per licence, and
 * deletes the sent rows once a send succeeds. SendUsageStatistics loads every stored row, groups
 * the rows by licence, builds a JSON body for each group and hands it to ProcessUsageStatistics.
 * ProcessUsageStatistics awaits the client and copies the client's connection flag into this
 * class. ConnectedToDocService therefore follows the last send attempt, or is set true when there
 * was nothing to send.
 */
using EVVOTIA.V5.Shared.Settings;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public class StatisticsManager
    {
        private readonly IUsageStatisticsStorage _statisticsStorage;
        private readonly NotificationStorage _notificationStorage;

        private readonly string _baseUrl; 
        private readonly string _licUrl; 

        private IUserStatsClient _userStatsClient;
        
        /// <summary>
        /// Starts false and is written only by SendUsageStatistics and ProcessUsageStatistics.
        /// </summary>
        private bool _connectedToDocService;

        public bool ConnectedToDocService
        {
            get
            {
                return this._connectedToDocService;
            }
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public StatisticsManager(IUsageStatisticsStorage statisticsStorage, NotificationStorage notificationStorage)
        {
            this._statisticsStorage = statisticsStorage;
            this._notificationStorage = notificationStorage;

            // ConfigurationManager.AppSettings gives null for a missing key, and that value goes
            // to the client unchanged; the licence URL is the client's first argument.
            this._baseUrl = System.Configuration.ConfigurationManager.AppSettings["statsAPIUrl"];
            this._licUrl = System.Configuration.ConfigurationManager.AppSettings["statsLicUrl"];

            this._userStatsClient = new UserStatsClient(_licUrl, _baseUrl);
        }

        /// <summary>
        /// Any exception, such as a duplicate Key within one licence or a failing send, ends the
        /// whole run, so licences after the failing one wait for the next call.
        /// </summary>
        public void SendUsageStatistics(bool tryOnce = false, CancellationToken cancellationToken = default(CancellationToken))
        {

            var maxId = 0;
            var licenceNo = 0;

            Dictionary<string, object> jsonData = new Dictionary<string, object>();

            try
            {
                List<Models.StatsInfo> storedUsages = _statisticsStorage.LoadFromDB();
                List<int> licences = storedUsages.Select(x => x.LicenceNo).Distinct().ToList();

                // Send Usage Stats for each licence separately.
                var licensesCoun = licences.Count;

                Log.Info((licensesCoun == 0 ? "No stats to process" : "Stats found for processing."));
                // With no rows there is nothing to confirm, so the flag is set true without
                // contacting the service.
                if (licensesCoun== 0)
                {
                    this._connectedToDocService = true;
                }

                foreach (var license in licences)
                {
                    // Check licence number is valid.
                    if (license < 1)
                    {
                        Log.ErrorFormat("The licence number {0} is invalid. Skipped.", license);
                        continue;
                    }

                    Log.InfoFormat("Processing stats for licence {0}", license);

                    licenceNo = license;
                    jsonData = new Dictionary<string, object>();
                    var usages = storedUsages.Where(f => f.LicenceNo == license).OrderByDescending(x => x.MaxId).ToList();
                    // Rows with MaxId 7, 12 and 9 give maxId 12, the bound passed to
                    // DeleteUsageStatistics for this licence.
                    maxId = usages.Max(x => x.MaxId);

                    foreach (var item in usages)
                    {
                        object vals = null;
                        // A row carries either a list of values or a plain count; the count is
                        // sent only when Values is null.
                        if (item.Values == null)
                        {
                            vals = item.Count;
                        }
                        else
                        {
                            vals =  item.Values;
                        }

                        jsonData.Add(item.Key, vals);
                    }

                    var installationId = _notificationStorage.GetInstallationId();
                    // The anonymous type's property names become the JSON field names; Timestamp
                    // is local time from DateTime.Now.
                    var data = new
                    {
                        InstallationId = installationId,
                        Licence = licenceNo,
                        Timestamp = DateTime.Now,
                        data = jsonData
                    };

                    string json = JsonConvert.SerializeObject(data);

                    var _result = ProcessUsageStatistics(licenceNo, json, tryOnce, cancellationToken);
                    
                    // Reading Result blocks this thread until the async send finishes; rows are
                    // deleted only when it reports true, so a failed send leaves them for the next
                    // call.
                    if (_result.Result)
                    {
                        _statisticsStorage.DeleteUsageStatistics(licenceNo, maxId);
                    }                   
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to get usageStatistics. {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Copies the client's ConnectedToDocService after each send, successful or not.
        /// </summary>
        private async Task<bool> ProcessUsageStatistics(int licenceNo, string jsonData, bool tryOnce = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = await _userStatsClient.SendStatistics(licenceNo, jsonData, tryOnce, cancellationToken).ConfigureAwait(false);
            this._connectedToDocService = _userStatsClient.ConnectedToDocService;
            return result;
        }
    }
}
