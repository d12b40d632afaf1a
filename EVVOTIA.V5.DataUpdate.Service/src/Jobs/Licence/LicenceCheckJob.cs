/*
 * A Quartz job that reloads the licence manager's state, asks whether the licence is valid, logs
 * the answer and stores the boolean in the job context's Result.
 */
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.Shared.Model;
using log4net;
using Quartz;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Licence
{
    /// <summary>
    /// Quartz won't run two instances of this job detail at once, so refresh and check never
    /// overlap.
    /// </summary>
    [DisallowConcurrentExecution]
    public class LicenceCheckJob : IJob
    {
        private readonly ILicenceManager _licenceManager;

        public LicenceCheckJob(ILicenceManager licenceManager)
        {
            Throw.IfNull(licenceManager, "licenceManager");

            _licenceManager = licenceManager;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            // Refresh runs first so the validity check reads reloaded state.
            _licenceManager.Refresh();

            bool result = _licenceManager.IsLicenceValid();

            _log.InfoFormat("Licence is {0}", result ? "valid" : "invalid");

            context.Result = result;
        }

        private static readonly ILog _log = LogManager.GetLogger(typeof(LicenceCheckJob));
    }
}
