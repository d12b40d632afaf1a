/*
 * A bag of usage statistics for one data update run, serialized with Newtonsoft.Json. It holds
 * database dates, the run's timestamps, configuration flags and schedule modes, and counts of
 * installed queries, segments and user-defined vehicles. Most fields are filled by
 * V5DatabaseStats.PopulateStatsInfo.
 */
using Newtonsoft.Json;
using System;
namespace EVVOTIA.V5.DataUpdate.Service.Model
{
    public class StatsInfo
    {
        /// <summary>
        /// Name, QUFileName, QUProcessed, ProcessStart and DownloadCompletion are not set by
        /// PopulateStatsInfo.
        /// </summary>
        public string Name { get; set; }
        public DateTime? CutOffDate { get; set; }
        public DateTime? DateOfData { get; set; }
        public string QUFileName { get; set; }

        public int QUProcessed { get; set; }
        public DateTime? ProcessStart { get; set; }
        public DateTime? DownloadCompletion { get; set; }
        public DateTime? ProcessCompletion { get; set; }
        public bool UseLatestDB { get; set; }
        public bool InstallDBOnly { get; set; }
        public bool PremarkSegments { get; set; }
        public bool ArchiveDBDownloaded { get; set; }
        public string InstallMode { get; set; }
        public string DownloadMode { get; set; }

        public int TotalQueries { get; set; }= 0;
        public int TotalSegments { get; set; }= 0;
        public int TotalUDVs { get; set; } = 0;
        /// <summary>
        /// Newtonsoft.Json skips Key, so it never appears in the serialized JSON.
        /// </summary>
        [JsonIgnore]
        public string Key { get; set; }
    }

}
