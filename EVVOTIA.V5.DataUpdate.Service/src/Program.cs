/*
 * Hosts the data update server as a Topshelf Windows service. It configures log4net first, then
 * has Topshelf build the server by resolving IDataUpdateServer from a Unity container loaded from
 * configuration. Start, stop, pause, continue and shutdown events are forwarded to that server,
 * and the container is disposed after stop or shutdown.
 */
using EVVOTIA.V5.DataUpdate.Service.Server;
using log4net;
using log4net.Config;
using Unity;
using Microsoft.Practices.Unity.Configuration;
using Topshelf;
using Topshelf.Common.Logging;


namespace EVVOTIA.V5.DataUpdate.Service
{
    class Program
    {
        static void Main(string[] args)
        {
            // Logging is configured from the <log4net> section of the service's .config.
            XmlConfigurator.Configure();
            HostFactory.Run(x =>
             {
                 // The container is declared outside the lambdas so the stop and shutdown handlers
                 // can dispose what ConstructUsing created.
                 IUnityContainer container = null;
                 x.UseCommonLogging();
                 x.Service<IDataUpdateServer>(sc =>
                 {
                     sc.ConstructUsing(() =>
                     {
                         // LoadConfiguration reads Unity registrations from the config file, so
                         // those registrations decide which implementations the server receives.
                         container = new UnityContainer()
                                      .LoadConfiguration();
                         return container.Resolve<IDataUpdateServer>();
                     });

                     sc.WhenStarted(s => s.Start());
                     sc.WhenStopped(s =>
                     {
                         s.Stop();
                         // The null check covers a stop that arrives when ConstructUsing never
                         // assigned the container.
                         if (container != null)
                             container.Dispose();
                     });
                     sc.WhenPaused(s => s.Pause());
                     sc.WhenContinued(s => s.Continue());
                     // Shutdown does the same cleanup as stop: it stops the server, then disposes
                     // the container.
                     sc.WhenShutdown(s =>
                     {
                         s.Stop();
                         if (container != null)
                             container.Dispose();
                     });
                 });
             });
        }
    }
}
