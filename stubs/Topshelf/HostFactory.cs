// Stands in for Topshelf and Topshelf.Common.Logging, which are not served. The host runs the
// service in the console, as Topshelf does when a service program is started by hand: it builds
// the service, starts it, and stops it when Ctrl+C is pressed or the console's input ends (a
// program or script that started it closes its input), then returns. Installing as a Windows
// service, pausing and continuing from outside, and the other host options are not stood in for.
using System;
using System.Threading;
using Common.Logging;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        ServiceControlRequestFailed = 2
    }

    public static class HostFactory
    {
        /// <summary>Configures the host, runs the service until it is stopped, and returns.</summary>
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            return configurator.Run();
        }
    }

    public class HostConfigurator
    {
        private Func<TopshelfExitCode> _run = () => TopshelfExitCode.Ok;

        internal ILog Log { get; set; } = LogManager.GetLogger("Topshelf");

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            _run = () => service.Run(Log);
        }

        internal TopshelfExitCode Run()
        {
            return _run();
        }
    }

    /// <summary>How the host makes, starts and stops the service.</summary>
    public class ServiceConfigurator<T> where T : class
    {
        private Func<T> _construct;
        private Action<T> _started = s => { };
        private Action<T> _stopped = s => { };
        private Action<T> _paused = s => { };
        private Action<T> _continued = s => { };
        private Action<T> _shutdown = s => { };

        public void ConstructUsing(Func<T> construct)
        {
            _construct = construct;
        }

        public void WhenStarted(Action<T> started)
        {
            _started = started;
        }

        public void WhenStopped(Action<T> stopped)
        {
            _stopped = stopped;
        }

        public void WhenPaused(Action<T> paused)
        {
            _paused = paused;
        }

        public void WhenContinued(Action<T> continued)
        {
            _continued = continued;
        }

        public void WhenShutdown(Action<T> shutdown)
        {
            _shutdown = shutdown;
        }

        internal TopshelfExitCode Run(ILog log)
        {
            try
            {
                T service = _construct();
                _started(service);
                log.Info("The service is running; press Control+C or close the input to stop it");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    stop.Set();
                }) { IsBackground = true }.Start();
                stop.WaitOne();
                log.Info("Stopping the service");
                _stopped(service);
                return TopshelfExitCode.Ok;
            }
            catch (Exception e)
            {
                // Its text: Common.Logging would read each property of the exception, and some throw
                // under Mono (ConfigurationErrorsException.Errors).
                log.Error("The service failed: " + e);
                return TopshelfExitCode.AbnormalExit;
            }
        }
    }
}

namespace Topshelf.Common.Logging
{
    public static class CommonLoggingConfigurator
    {
        /// <summary>Topshelf logs through Common.Logging, as configured for the program.</summary>
        public static void UseCommonLogging(this HostConfigurator configurator)
        {
            configurator.Log = LogManager.GetLogger("Topshelf");
        }
    }
}
