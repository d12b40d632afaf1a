/*
 * Abstract base for Quartz jobs that install a database. It keeps the database, configuration and
 * licence managers for derived jobs, and creates a logger named after the concrete type. The
 * string constants are the JobDataMap keys under which BaseDatabaseStatusJob.CreateInstallTrigger
 * stores the database code, install directory, resolved file paths, archive flag and auto-install
 * flag. Derived jobs find their inputs under these same names.
 */
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using log4net;
using Quartz;
using EVVOTIA.V5.Shared.Model;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    public abstract class BaseInstallJob : IJob
    {
        public const string DatabaseName = "Database.Name";
        public const string InstallDirectory = "Install.Directory";
        public const string InstallFiles = "Install.Files";
        public const string ArchiveFiles = "Archive.Files";
        public const string AutoInstall = "Auto.Install";
        public const int Priority = 10;

        #region IJob Members

        public abstract Task Execute(IJobExecutionContext context);

        #endregion IJob Members

        protected ILog _log;
        protected readonly IDatabaseManager _databaseManager;
        protected readonly IConfigurationManager _configurationManger;
        protected readonly ILicenceManager _licManager;

        protected BaseInstallJob(IDatabaseManager databaseManager, IConfigurationManager configurationManager, ILicenceManager licMan)
        {
            Throw.IfNull(databaseManager, "databaseManager");
            Throw.IfNull(configurationManager, "configurationManager");

            _databaseManager = databaseManager;
            _configurationManger = configurationManager;
            _licManager = licMan;
            _log = LogManager.GetLogger(GetType());
        }
    }
}
