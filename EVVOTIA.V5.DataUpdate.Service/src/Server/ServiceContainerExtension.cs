using EVVOTIA.V5.DataUpdate.Service.Jobs;
using EVVOTIA.V5.Shared.Configuration.User.Proxy;
using EVVOTIA.V5.Shared.Model.Proxy;
using Quartz;
using Quartz.Impl;
using Unity;
using Unity.Extension;
using Unity.Lifetime;

namespace EVVOTIA.V5.DataUpdate.Service.Server
{
    /// <summary>
    /// Registers the parts of the service that the &lt;unity&gt; section cannot build from
    /// constructors: the Quartz scheduler, whose jobs the container builds, and the user's proxy
    /// settings, a section of the user configuration. The section names it as an extension.
    /// </summary>
    public class ServiceContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Container.RegisterFactory<IScheduler>(c =>
            {
                var scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
                scheduler.JobFactory = new UnityJobFactory(c);
                return scheduler;
            }, new ContainerControlledLifetimeManager());
            Container.RegisterFactory<IUserProxyConfiguration>(c => UserProxyConfigurationSection.GetConfig(), new ContainerControlledLifetimeManager());
        }
    }
}
