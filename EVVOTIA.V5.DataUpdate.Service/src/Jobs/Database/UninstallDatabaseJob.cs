/*
 * Quartz job that removes a database, optionally saving its user data first. With the backup flag
 * set, it exports user query segments and user-defined vehicles into timestamped files under the
 * configured user data directory. Then it uninstalls the database and drops its entry from the
 * saved database settings.
 */
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.Shared.Settings;
using log4net;
using Quartz;
using Quartz.Util;
using System;
using System.IO;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// Quartz never runs two instances of this job detail at the same time.
    /// </summary>
    [DisallowConcurrentExecution]
    public class UninstallDatabaseJob : IJob
    {
        public const string DatabaseName = "Database.Name";

        public const string BackupUserData = "Backup.User.Data";

        public const int Priority = 10;

        #region Properties

        protected readonly IDatabaseManager _databaseManager;
        protected readonly IConfigurationManager _configurationManger;
        #endregion

        #region Constructors

        public UninstallDatabaseJob(IDatabaseManager databaseManager, IConfigurationManager configurationManager)
        {
            Throw.IfNull(databaseManager, "databaseManager");
            Throw.IfNull(configurationManager, "configurationManager");

            _databaseManager = databaseManager;
            _configurationManger = configurationManager;
        }
        #endregion

        #region Methods

        public async Task Execute(IJobExecutionContext context)
        {
            var databaseName = context.MergedJobDataMap.GetValue<string>(DatabaseName);
             
            
            // When this is false, the export block is skipped and only the uninstall and settings
            // update run.
            var backupUserData = context.MergedJobDataMap.GetBoolean(BackupUserData);
            

            if (backupUserData)
            { 
                // The base name is the database name plus a local yyMMdd_HHmmss timestamp, so
                // uninstalls a second or more apart write distinct files.
                string exportDir = Path.Combine(_configurationManger.SystemConfiguration.DatabaseUserDataDirectory, $"{databaseName}{DateTime.Now.ToString("yyMMdd_HHmmss")}");

                // The .EXP and .TFF files share one base name, which pairs them.
                string segmentExport = Path.ChangeExtension(exportDir, ".EXP");

                string vehicleExport = Path.ChangeExtension(exportDir, ".TFF");

                if (_databaseManager.IsInstalled(databaseName))
                {
                    // Export runs only for an installed database that reports a date. Otherwise no
                    // directory or file is created, but the uninstall still runs.
                    if (_databaseManager.GetDatabaseDate(databaseName) != null)
                    {
                        _log.InfoFormat("Exporting user data from database {0}", databaseName);
                        if (!Directory.Exists(_configurationManger.SystemConfiguration.DatabaseUserDataDirectory))
                        { 
                            Directory.CreateDirectory(_configurationManger.SystemConfiguration.DatabaseUserDataDirectory);
                        }
 
                        _databaseManager.ExportUserQueriesSegments(databaseName, segmentExport, null);
                        _databaseManager.ExportUserDefinedVehicles(databaseName, vehicleExport, null);
                    }
                }
            }

            // If this throws, the exception leaves the job and the settings below stay unchanged.
            _databaseManager.UninstallDatabase(databaseName, true);

            var databases = DatabaseSettings.Get( _configurationManger.CountryManager);

            // Every entry whose code matches the name in any letter case is dropped before the
            // list is saved back.
            databases.RemoveAll(db => db.Code.Equals(databaseName, StringComparison.OrdinalIgnoreCase));
            DatabaseSettings.Set(databases);
        }
        #endregion

        private static readonly ILog _log = LogManager.GetLogger(typeof(UninstallDatabaseJob));


    }
}
