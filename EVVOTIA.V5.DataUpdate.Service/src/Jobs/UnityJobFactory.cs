using System;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using Quartz;
using Quartz.Spi;
using Unity;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs
{
    /// <summary>
    /// Builds the scheduler's jobs through the Unity container, so that each job gets the parts its
    /// constructor takes. A job the scheduler has finished with is disposed when it is disposable.
    /// </summary>
    public class UnityJobFactory : IJobFactory
    {
        private readonly IUnityContainer _container;

        public UnityJobFactory(IUnityContainer container)
        {
            Throw.IfNull(container, "container");

            _container = container;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            try
            {
                return (IJob)_container.Resolve(bundle.JobDetail.JobType);
            }
            catch (Exception e)
            {
                throw new SchedulerException(string.Format("Unable to build job {0} of type {1}", bundle.JobDetail.Key, bundle.JobDetail.JobType), e);
            }
        }

        public void ReturnJob(IJob job)
        {
            (job as IDisposable)?.Dispose();
        }
    }
}
