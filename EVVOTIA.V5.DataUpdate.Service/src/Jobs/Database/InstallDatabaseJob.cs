/*
 * Installs a full database from a package directory named in the merged job data map, extracting
 * any RAR archive there first. If the database is already installed and has a date, its user
 * queries, segments and user-defined vehicles are exported first and imported again after the
 * install. The installed database date is checked against the write time of the package's config
 * file, and the extracted files may then be removed. Failures to install or verify are raised as
 * JobExecutionException, while cleanup failures are only logged.
 */
using System;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Database;
using Quartz;
using System.IO;
using SharpCompress.Readers;
using SharpCompress.Archives;
using EVVOTIA.V5.DataUpdate.Shared;
using Microsoft.Practices.Unity;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// Install new databases from Net Data update packages.
    /// </summary>
    [DisallowConcurrentExecution]
    public class InstallDatabaseJob : BaseInstallJob
    {
        /// <summary>
        /// Initializes a new instance of <see cref="InstallDatabaseJob"/>.
        /// </summary>
        /// <param name="databaseManager">
        /// An instance implementing the <see cref="IDatabaseManager"/> interface.
        /// </param>
        /// <param name="configurationManager">
        /// An instance implementing the <see cref="IConfigurationManager"/> interface.
        /// </param>
        public InstallDatabaseJob(IDatabaseManager databaseManager, IConfigurationManager configurationManager)
            : base(databaseManager, configurationManager, null)
        {
        }

        /// <summary>
        /// Called by the <see cref="T:Quartz.IScheduler" /> when a
        /// <see cref="T:Quartz.ITrigger" /> fires that is associated with
        /// the <see cref="T:Quartz.IJob" />.
        /// </summary>
        public override async Task Execute(IJobExecutionContext context)
        {
            string databaseName = context.MergedJobDataMap.GetValue<string>(DatabaseName);
            string installDirectory = context.MergedJobDataMap.GetValue<string>(InstallDirectory);
            bool deleteFiles = context.MergedJobDataMap.GetValue<bool>(ArchiveFiles);

            _log.InfoFormat("Installing database {0}...", databaseName);

            if (!Directory.Exists(installDirectory))
            {
                throw new JobExecutionException(string.Format("Failed to install database {0}. Install directory {1} does not exist", databaseName, installDirectory));
            }

            // Only the first file with a ".rar" extension, matched case-insensitively, is
            // extracted. When there is none, the directory is installed as it stands.
            string rarFile = Directory.EnumerateFiles(installDirectory).FirstOrDefault(f => Path.GetExtension(f).Equals(".RAR", StringComparison.OrdinalIgnoreCase));

            if (rarFile != null)
            {
                //Extract the rar file to the install dir
                using (FileStream fileStream = File.Open(rarFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (IReader reader = ReaderFactory.Open(fileStream))
                {
                    // Entries are written into the same install directory, next to the archive, so
                    // the install step below sees the extracted files.
                    reader.WriteAllToDirectory(installDirectory);
                }
            }

            // One timestamped base name is shared by both export files, so the existence checks
            // after the install find exactly the files written here.
            string userDataFileName = Path.Combine(_configurationManger.SystemConfiguration.DatabaseUserDataDirectory,
                string.Format("{0}{1}", databaseName, DateTime.Now.ToString("yyMMdd_HHmmss")));

            string queriesFileName = Path.ChangeExtension(userDataFileName, ".EXP");
            string vehiclesFileName = Path.ChangeExtension(userDataFileName, ".TFF");

            // User data is exported only when the database is installed and reports a date.
            // Otherwise no backup files are written and the import steps below find nothing to
            // restore.
            if (_databaseManager.IsInstalled(databaseName) == true)
            {
                DateTime? installedDate = _databaseManager.GetDatabaseDate(databaseName);

                if (installedDate.HasValue)
                {
                    _log.InfoFormat("Exporting user data from database {0}", databaseName);

                    //Export user data
                    Directory.CreateDirectory(_configurationManger.SystemConfiguration.DatabaseUserDataDirectory);

                    _databaseManager.ExportUserQueriesSegments(databaseName, queriesFileName, null);
                    _databaseManager.ExportUserDefinedVehicles(databaseName, vehiclesFileName, null);
                }
            }

            // This can be null when the user configuration has no entry for this database, in
            // which case a null description is passed to the install.
            DatabaseConfiguration dbConfig = _configurationManger.UserConfiguration.Databases.FirstOrDefault(db => db.Id == databaseName);

            //Install the database
            _databaseManager.InstallDatabase(databaseName, installDirectory, false, _configurationManger.SystemConfiguration.DatabaseInstallTimeoutSeconds, dbConfig?.DatabaseInfo.Description );

            //Check that the database timestamp matches the file timestamp
            string fileName = Path.Combine(installDirectory, "JATODATA.CFG");

            if (!File.Exists(fileName))
            {
                // Falls back to a subfolder named after the database, for packages that extract
                // into their own folder. If neither path exists, the timestamp check is skipped.
                fileName = Path.Combine(installDirectory, databaseName, Path.GetFileName(fileName));
            }

            if (File.Exists(fileName))
            {
                // The database date is to the second, so the sub-second ticks are removed first.
                // For example, a write time of 10:15:30.750 loses 7,500,000 ticks and becomes
                // 10:15:30.000.
                DateTime fileTimestamp = File.GetLastWriteTimeUtc(fileName);

                //Mains DB by default has a timestamp accurate to the second
                //Convert the file timestamp to match this
                fileTimestamp = fileTimestamp.AddTicks(-(fileTimestamp.Ticks % TimeSpan.TicksPerSecond));

                DateTime? dbTimestamp = _databaseManager.GetDatabaseDate(databaseName);

                // A missing database date counts as a failed install, as does any difference from
                // the file time.
                if (!dbTimestamp.HasValue || fileTimestamp != dbTimestamp.Value)
                {
                    throw new JobExecutionException(string.Format("Failed to install database {0}. Expected timestamp {1} but was {2}", databaseName, fileTimestamp, dbTimestamp.HasValue ? dbTimestamp.Value.ToString() : "null"));
                }
            }

            if (File.Exists(queriesFileName))
            {
                //Restore queries and segments
                _log.InfoFormat("Importing queries and segments from {0} into database {1}", queriesFileName, databaseName);

                // Queries and segments are restored with overwrite set to true, so the exported
                // copies replace any with the same identity in the new database.
                _databaseManager.ImportUserQueriesSegments(databaseName, queriesFileName, true, null);
            }

            if (File.Exists(vehiclesFileName))
            {
                //Restore user defined vehicles
                _log.InfoFormat("Importing UDVs from {0} into database {1}", vehiclesFileName, databaseName);

                _databaseManager.ImportUserDefinedVehicles(databaseName, vehiclesFileName, null);
            }

            // The extracted directory is removed only when the ArchiveFiles flag is false.
            if (!deleteFiles)
            {
                //Delete the extracted directory
                DeleteDirectory(installDirectory);

                //Delete the root directory if it's empty
                string rootDirPath = Path.GetDirectoryName(installDirectory);
                // The parent folder is removed only when nothing else is left in it, so other
                // packages stored beside this one are kept.
                if (!Directory.EnumerateFileSystemEntries(rootDirPath).Any())
                {
                    DeleteDirectory(rootDirPath);
                }
            }
        }

        /// <summary>
        /// Deletes recursively and logs a warning on any exception instead of rethrowing, so a
        /// cleanup failure never fails a database that has already been installed and restored.
        /// </summary>
        private void DeleteDirectory(string directoryName)
        {
            try
            {
                Directory.Delete(directoryName, true);
            }
            catch (Exception e)
            {
                _log.Warn(string.Format("Failed to delete directory {0}", directoryName), e);
            }
        }
    }
}
