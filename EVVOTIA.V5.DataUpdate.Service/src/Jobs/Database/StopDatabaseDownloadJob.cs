/*
 * Quartz job that reads a database name from the merged job data and asks the injected database
 * job controller to stop that database's download.
 */
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using Quartz;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    public class StopDatabaseDownloadJob : IJob
    {
        public const string DatabaseName = "Database.Name";

        #region Properties
        private readonly IDatabaseJobController _databaseJobController;
        #endregion

        #region Constructors
        public StopDatabaseDownloadJob( IDatabaseJobController databaseJobController )
        {
            // The controller comes from the job factory's constructor injection and is checked
            // before it is stored, so Execute can use it without a null check.
            Throw.IfNull(databaseJobController, "databaseJobController");

            _databaseJobController = databaseJobController;
        }
        #endregion

        #region IJob Members
        public async Task Execute(IJobExecutionContext context)
        {
            var databaseName = context.MergedJobDataMap.GetValue<string>(DatabaseName);

            _databaseJobController.StopDownload(databaseName);
        }
        #endregion
    }
}
