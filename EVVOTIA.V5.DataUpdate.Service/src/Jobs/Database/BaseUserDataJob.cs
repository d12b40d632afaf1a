/*
 * Declares UserDataJobResult, which pairs a user data type with a file name, and an abstract
 * Quartz job base for user-data jobs. The base stores the database and configuration managers and
 * creates a logger named after the concrete type. Its constants name the JobDataMap keys for the
 * database, data type, items and file name.
 */
using System;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Shared;
using log4net;
using Quartz;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    public class UserDataJobResult
    {
        public UserDataType UserDataType { get; set; }
        public string UserDataFilename { get; set; }
    }
    public abstract class BaseUserDataJob : IJob
    {
        /// <summary>
        /// The same string as BaseInstallJob.DatabaseName, so both kinds of job store the database
        /// under one key.
        /// </summary>
        public const string DatabaseName = "Database.Name";
        public const string UserDataType = "User.Data.Type";
        public const string UserDataItems = "User.Data.Items";
        public const string UserDataFilename = "User.Data.Filename";
        public const int Priority = 10;
        #region IJob Members

        public abstract Task Execute(IJobExecutionContext context);
        #endregion
        protected ILog _log;
        protected readonly IDatabaseManager _databaseManager;
        protected readonly IConfigurationManager _configurationManger;

        protected BaseUserDataJob(IDatabaseManager databaseManager, IConfigurationManager configurationManager)
        {
            Throw.IfNull(databaseManager, "databaseManager");
            Throw.IfNull(configurationManager, "configurationManager");

            _databaseManager = databaseManager;
            _configurationManger = configurationManager;
            _log = LogManager.GetLogger(GetType());
        }
    }
}
