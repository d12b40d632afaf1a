/*
 * Collects statistics about one installed database and sends them to the V5 monitor. The
 * DatabaseStatus given to the constructor supplies the database code. A lazily created
 * DatabaseManager uses that code to count user-defined vehicles, segments and queries.
 * PopulateStatsInfo stamps the completion time and copies dates, schedule types and flags from the
 * status passed to it, then fills the three counts. SendStatistics posts a payload keyed by
 * licence number and key, and returns whether it succeeded.
 */
using System.Linq;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.V5Monitor.Shared;
using Common.Logging;

namespace EVVOTIA.V5.DataUpdate.Service.Model
{
    public class V5DatabaseStats
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(V5DatabaseStats));
        private IDatabaseManager _databaseManager;
        private DatabaseStatus _databaseStatus;
        public V5DatabaseStats(DatabaseStatus dbStatus)
        {
            _databaseStatus = dbStatus;
        }

        private IDatabaseManager DatabaseManager
        {
            get
            {
                // The manager is created on first use, so constructing this class never touches
                // the database.
                if (_databaseManager == null)
                {
                    _databaseManager = new DatabaseManager();
                }
                return _databaseManager;
            }
        }

        public int GetInstalledUDVCount()
        {
            // Count() walks the whole returned sequence; the code always comes from the
            // constructor's status.
            return DatabaseManager.GetUserDefinedVehicles(_databaseStatus.Database.DatabaseInfo.Code).Count();
        }

        public int GetInstalledSegmentsCount()
        {
            return DatabaseManager.GetUserSegments(_databaseStatus.Database.DatabaseInfo.Code).Count();
        }

        public int GetInstalledQueriesCount()
        {
            return DatabaseManager.GetUserQueries(_databaseStatus.Database.DatabaseInfo.Code).Count();
        }

        public void PopulateStatsInfo(StatsInfo stats, DatabaseStatus databaseStatus)
        {
            // The completion stamp is local time from DateTime.Now, taken before the counts are
            // queried.
            stats.ProcessCompletion = System.DateTime.Now;
            stats.CutOffDate = databaseStatus.Database.DatabaseCutOffDate;
            stats.DateOfData = databaseStatus.Database.DatabaseDate;
            stats.InstallMode = databaseStatus.Database.DatabaseConfig.InstallSchedule.Type.ToString();
            stats.DownloadMode = databaseStatus.Database.DatabaseConfig.DownloadSchedule.Type.ToString();
            // This is true only when UpdateType equals LatestComplete; every other update type
            // gives false.
            stats.UseLatestDB = DatabaseConfiguration.DatabaseUpdateType.LatestComplete == databaseStatus.Database.DatabaseConfig.UpdateType;
            stats.InstallDBOnly = DatabaseConfiguration.DatabaseInstallType.UseExisting == databaseStatus.Database.DatabaseConfig.InstallType;
            stats.PremarkSegments = databaseStatus.Database.DatabaseConfig.Premark;
            stats.ArchiveDBDownloaded = databaseStatus.Database.DatabaseConfig.ArchiveFiles;
            // The counts use the constructor's status, not the databaseStatus parameter, so both
            // must describe the same database or the counts won't match the dates.
            stats.TotalQueries = GetInstalledQueriesCount();
            stats.TotalUDVs = GetInstalledUDVCount();
            stats.TotalSegments = GetInstalledSegmentsCount();
        }

        /// <summary>
        /// json is passed through as an object unchanged; any serialization happens inside the
        /// client call.
        /// </summary>
        public bool SendStatistics(int licenseNo, string key, object json)
        {
            bool success = false;
            // A false return is logged as an error and reported to the caller as false rather than
            // thrown.
            if (!EVVOTIA.V5.V5Monitor.Shared.Client.AddStatsWCF(licenseNo, key, json, "127.0.0.1", null))
            {
                _log.Error("Failed to send usage Statistics to V5 monitor");
                success = false;
            }
            else
            {
                success = true;
            }
            return success;
        }
    }
}
