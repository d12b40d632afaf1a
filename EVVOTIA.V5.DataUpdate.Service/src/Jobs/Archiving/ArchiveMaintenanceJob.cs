/*
 * Deletes aged download data on a schedule. Execute reads the retention threshold and computes one
 * UTC cutoff. Under the database download root it removes whole subfolders that hold at least one
 * file at or before that cutoff. Under the updates download root it removes individual old files.
 * CheckDirectory recurses depth-first, and DeleteDirectory and DeleteFile log and swallow each
 * failure, so one locked item does not stop the run. DisallowConcurrentExecution stops Quartz from
 * running two instances of this job at once.
 */
using log4net;
using Quartz;
using System;
using System.IO;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Archiving
{
    [DisallowConcurrentExecution]
    public class ArchiveMaintenanceJob : IJob
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ArchiveMaintenanceJob));

        /// <summary>
        /// Configuration is read at the start of each Execute rather than copied into fields, so
        /// each run uses whatever SystemConfiguration returns at that moment.
        /// </summary>
        protected readonly IConfigurationManager _configurationManger;

        public ArchiveMaintenanceJob(IConfigurationManager configurationManger)
        {
            Throw.IfNull(configurationManger, "configurationManger");

            _configurationManger = configurationManger;
        }

        #region IJob Members

        public async Task Execute(IJobExecutionContext context)
        {
            var daysToRetain = _configurationManger.SystemConfiguration.ArchiveDeleteDayThreshold;
            // A threshold of zero or below switches cleanup off: the method returns before either
            // directory is touched.
            if (daysToRetain < 1)
            {
                _log.InfoFormat("Delete threshold is not configured");
                return;
            }

            var databaseDownloadDirectory = _configurationManger.SystemConfiguration.DatabaseDownloadDirectory;
            var updateDownloadDirectory = _configurationManger.SystemConfiguration.UpdatesDownloadDirectory;

            // Example: with daysToRetain 30, a file last written 30 or more days before now (UTC)
            // counts as old. The checks below use <=, so a file exactly on the cutoff is also old.
            var thresholdDate = DateTime.UtcNow.AddDays(-daysToRetain);
            _log.InfoFormat("Files older than {0} will be deleted", thresholdDate.ToString());

            // Database folders
            if (Directory.Exists(databaseDownloadDirectory))
            {
                // Only the immediate subfolders are examined. Files lying directly in the database
                // root are never checked or deleted, and the root itself is never removed.
                var directories = Directory.GetDirectories(databaseDownloadDirectory);
                foreach (var directory in directories)
                {
                    CheckDirectory(directory, thresholdDate);
                }
            }

            // Update download files
            if (Directory.Exists(updateDownloadDirectory))
            {
                // Only top-level files are considered here; subdirectories of the updates
                // directory are left alone. Write times are read in UTC to match the UTC cutoff.
                foreach (var filePath in Directory.EnumerateFiles(updateDownloadDirectory))
                {
                    if (File.GetLastWriteTimeUtc(filePath) <= thresholdDate)
                    {
                        DeleteFile(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Recurses into children before judging this folder, so deeper folders with old files are
        /// deleted first. The parent is then judged only on its own direct files. Example: if A
        /// holds only new files and A/B holds an old one, B is deleted and A is kept. If A itself
        /// holds an old file, A goes with everything under it, newer files included.
        /// </summary>
        private void CheckDirectory(string directoryName, DateTime dateThreshold)
        {
            // Check whether this directory contains any subdirectories
            var subFolders = Directory.EnumerateDirectories(directoryName);
            foreach (var subFolder in subFolders)
            {
                CheckDirectory(subFolder, dateThreshold);
            }

            // If files exist in the directory that are older than the threshold, delete everything.
            // The assumption here is that we only care if this directory contains *something* old enough, and not that everything is old enough
            var directoryHasFilesExceedingThreshold = Directory.EnumerateFiles(directoryName).Any(f => File.GetLastWriteTimeUtc(f) <= dateThreshold);
            // A folder with no direct files never matches, so empty folders are kept.
            if (directoryHasFilesExceedingThreshold)
            {
                DeleteDirectory(directoryName);
            }
        }

        private void DeleteDirectory(string directoryName)
        {
            try
            {
                // recursive: true removes all contents. Any exception, such as a locked file,
                // missing permission or a path already gone, is logged as a warning and the caller
                // carries on with the next entry.
                Directory.Delete(directoryName, recursive: true);
                _log.InfoFormat("Deleted directory {0}", directoryName);
            }
            catch (Exception ex)
            {
                _log.Warn(string.Format("Failed to delete directory {0}", directoryName), ex);
            }
        }

        private void DeleteFile(string fileName)
        {
            try
            {
                // Failures are logged as warnings, not rethrown, so the loop in Execute continues
                // with the remaining files.
                File.Delete(fileName);
                _log.InfoFormat("Deleted file {0}", fileName);
            }
            catch (Exception ex)
            {
                _log.Warn(string.Format("Failed to delete file {0}", fileName), ex);
            }
        }

        #endregion IJob Members
    }
}
