/*
 * A Quartz job that calls Validate on the licence manager with an empty string argument, then
 * reloads its state. It checks the licence and logs whether it is valid. The boolean goes into the
 * job context's Result.
 */
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.Shared.Model;
using log4net;
using Quartz;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Licence
{
    [DisallowConcurrentExecution]
    public class LicenceValidateJob : IJob
    {
        private readonly ILicenceManager _licenceManager;

        public LicenceValidateJob(ILicenceManager licenceManager)
        {
            Throw.IfNull(licenceManager, "licenceManager");
            
            _licenceManager = licenceManager;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            // Validate runs before Refresh, so the refresh and the check both see the state left
            // after validation.
            _licenceManager.Validate("");
            
            _licenceManager.Refresh();

            bool result = _licenceManager.IsLicenceValid();

            _log.InfoFormat("Licence is {0}", result ? "valid" : "invalid");

            context.Result = result;
        }

        private static readonly ILog _log = LogManager.GetLogger(typeof(LicenceCheckJob));
    }
}
