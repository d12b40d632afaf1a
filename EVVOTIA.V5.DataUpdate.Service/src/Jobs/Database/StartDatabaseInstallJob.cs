/*
 * Quartz job that takes a database name from the merged job data and hands it to the injected
 * database job controller to start installing that database.
 */
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using Quartz;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    public class StartDatabaseInstallJob : IJob
    {
        /// <summary>
        /// Same key string as the other database jobs, so one data map entry can drive any of them.
        /// </summary>
        public const string DatabaseName = "Database.Name";

        #region Properties
        private readonly IDatabaseJobController _databaseJobController;
        #endregion

        #region Constructors
        public StartDatabaseInstallJob(IDatabaseJobController databaseJobController)
        {
            Throw.IfNull(databaseJobController, "databaseJobController");

            _databaseJobController = databaseJobController;
        }
        #endregion

        #region IJob Members
        public async Task Execute(IJobExecutionContext context)
        {
            var databaseName = context.MergedJobDataMap.GetValue<string>(DatabaseName);

            _databaseJobController.StartInstall(databaseName);
        }
        #endregion
    }
}
