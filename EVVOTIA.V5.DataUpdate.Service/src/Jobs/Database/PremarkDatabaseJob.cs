/*
 * Runs a premark of one database as a Quartz job. Execute reads the database name from the merged
 * job data, passes it with the configured timeout to the database manager, and turns a failed
 * premark into a job exception. Both dependencies come through the constructor and are
 * null-checked first.
 */
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using Quartz;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// Prevents concurrent premarks for the same job definition.
    /// </summary>
    [DisallowConcurrentExecution]
    public class PremarkDatabaseJob : IJob
    {
        /// <summary>
        /// Job data key that must carry the database name; the other database jobs use the same key
        /// string.
        /// </summary>
        public const string DatabaseName = "Database.Name";

        public const int Priority = 10;

        #region Properties

        private readonly IDatabaseManager _databaseManager;
        private readonly IConfigurationManager _configurationManger;
        #endregion

        #region Constructors

        public PremarkDatabaseJob(IDatabaseManager databaseManager, IConfigurationManager configurationManager)
        {
            // Rejecting nulls here lets Execute use both fields without further checks.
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

            // The timeout comes from system configuration in seconds; a false result becomes a
            // JobExecutionException so Quartz records the failure.
            if (!_databaseManager.PremarkDatabase(databaseName, _configurationManger.SystemConfiguration.DatabasePremarkTimeoutSeconds))
            {
                // The message names the database, so the recorded failure shows which premark
                // returned false.
                throw new JobExecutionException(string.Format("Premark for database {0} failed", databaseName));
            }
        }
        #endregion
    }
}
