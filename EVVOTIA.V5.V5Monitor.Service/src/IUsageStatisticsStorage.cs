/*
 * Contract for usage statistics storage: load entries, add or delete them by licence number, read
 * the latest licence, and report corruption and the last error.
 */
using EVVOTIA.V5.V5Monitor.Service.Models;
using System.Collections.Generic;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public interface IUsageStatisticsStorage
    {
        bool Corrupted { get; }

        string LastError { get; }

        List<StatsInfo> LoadFromDB();

        bool AddUsageStatistics(int licenceNo, string key, string details);

        bool DeleteUsageStatistics(int licenseNo, int maxId);

        int GetLatestLicence();
    }
}
