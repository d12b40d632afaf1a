using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using EVVOTIA.V5.V5Monitor.Shared;
using Microsoft.Win32;
using Xunit;
using static EVVOTIA.Tests.TestPorts;

namespace EVVOTIA.V5.V5Monitor.Service.Tests
{
    [CollectionDefinition("V5 Monitor service")]
    public class MonitorCollection : ICollectionFixture<MonitorService>
    {
    }

    /// <summary>
    /// The V5 Monitor service started as the README starts it (mono-service, the build's own
    /// configuration, %ALLUSERSPROFILE% at a new folder), on a V5 client "installed" in a new folder
    /// (HKLM\SOFTWARE\EVVOTIA\V5 V5ClientPath, whose evvotia.ini gives the build and the monitor's
    /// free ports), with the remote servers stand-in on http://127.0.0.1:80, where the
    /// configuration points.
    /// </summary>
    public sealed class MonitorService : IDisposable
    {
        private static readonly string Build = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(MonitorService).Assembly.Location),
            "..", "..", "..", "..", "..", "EVVOTIA.V5.V5Monitor.Service", "bin", "Debug", "net48"));

        private readonly string _root = Path.Combine(Path.GetTempPath(), "evvotia-monitor-" + Guid.NewGuid().ToString("N"));
        private readonly List<ICommunicationObject> _channels = new List<ICommunicationObject>();
        private Process _process;
        private int _requestsBeforeStart;

        public MonitorService()
        {
            string v5 = Path.Combine(_root, "V5");
            Directory.CreateDirectory(v5);
            File.WriteAllText(Path.Combine(v5, "evvotia.ini"), "[Configuration]\nBuild=5.2.1.0\n[V5Monitor]\nListenV5MonitorServicePort=" + Port
                + "\nListenNotificationPort=" + ListenerPort + "\n");
            using (RegistryKey install = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EVVOTIA\V5"))
            {
                install.SetValue("V5ClientPath", v5);
            }
            Directory.CreateDirectory(ServiceFolder);
            foreach (string file in Directory.GetFiles(Build))
            {
                File.Copy(file, Path.Combine(ServiceFolder, Path.GetFileName(file)));
            }
            Servers = StartServers();
            Start();
        }

        public int Port { get; } = FreePort();

        public int ListenerPort { get; } = FreePort();

        public string ServiceFolder => Path.Combine(_root, "service");

        public RemoteServers.RemoteServers Servers { get; }

        public EndpointAddress Address => new EndpointAddress("net.tcp://127.0.0.1:" + Port + "/V5MonitorService");

        /// <summary>
        /// A channel to the service's contract that needs no callback, open until CloseChannels: under
        /// Mono the service takes no more than 10 open sessions, and waits for one to close.
        /// </summary>
        public IV5MonitorServiceBase Monitor()
        {
            var channel = Client.OpenChannel(() => new ChannelFactory<IV5MonitorServiceBase>(new NetTcpBinding(SecurityMode.None), Address), out _);
            _channels.Add((ICommunicationObject)channel);
            return channel;
        }

        public void CloseChannels()
        {
            _channels.ForEach(channel => channel.Abort());
            _channels.Clear();
        }

        /// <summary>
        /// Stops the service and starts it again with the settings it was built with, so that its
        /// scheduler runs the daily tasks at once, as on a first start. Requested then sees only
        /// the new process's requests, not those the old one made while stopping.
        /// </summary>
        public void Restart()
        {
            Stop();
            _requestsBeforeStart = Servers.Requests.Length;
            Start();
        }

        /// <summary>Waits until the stand-in has had the request ("{method} {path} {licence number}").</summary>
        public bool Requested(string request)
        {
            for (int i = 0; i < 100 && !Servers.Requests.Skip(_requestsBeforeStart).Contains(request); i++)
            {
                Thread.Sleep(200);
            }
            return Servers.Requests.Skip(_requestsBeforeStart).Contains(request);
        }

        public void Dispose()
        {
            Stop();
            Servers.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\EVVOTIA\V5", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\EVVOTIA\V5 Shared", false);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Starts the service and waits until its daily tasks are done, the V5 updates last: each may
        /// end calling the subscribers back (SendDocServiceFailNotification), whose answer Mono's
        /// service does not receive, so a test subscribes only after them.
        /// </summary>
        private void Start()
        {
            int passes = Passes();
            // The settings as the project gives them: the build's copy is the one a started service rewrites.
            File.Copy(Path.Combine(Build, "..", "..", "..", "V5MonitorSettings.config"), Path.Combine(ServiceFolder, "V5MonitorSettings.config"), true);
            var start = new ProcessStartInfo("/bin/sh", "-c \"exec mono-service --no-daemon -l:service.lock -d:. EVVOTIA.V5.V5Monitor.Service.exe >> service.out 2>&1\"")
            {
                UseShellExecute = false,
                WorkingDirectory = ServiceFolder
            };
            start.EnvironmentVariables["ALLUSERSPROFILE"] = Path.Combine(_root, "data");
            _process = Process.Start(start);
            for (int i = 0; i < 150 && (!Client.TestV5MonitorConnection("127.0.0.1", Port) || Passes() == passes); i++)
            {
                Thread.Sleep(200);
            }
        }

        /// <summary>The daily tasks the service's log tells of as done.</summary>
        private int Passes()
        {
            string log = Path.Combine(_root, "data", "EVVOTIA", "LOGS", "V5MonitorService.log");
            return File.Exists(log) ? File.ReadLines(log).Count(line => line.Contains("V5MonitorWCFService::DownloadAndInstallV5Updates completed.")) : 0;
        }

        private void Stop()
        {
            if (_process != null && !_process.HasExited)
            {
                Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
                if (!_process.WaitForExit(30000))
                {
                    _process.Kill();
                }
            }
            File.Delete(Path.Combine(ServiceFolder, "service.lock"));
        }

        /// <summary>Port 80 may be held a while by another run of these tests.</summary>
        private static RemoteServers.RemoteServers StartServers()
        {
            for (int i = 0; ; i++)
            {
                var servers = new RemoteServers.RemoteServers(80);
                try
                {
                    servers.Start();
                    return servers;
                }
                catch (Exception) when (i < 90)
                {
                    Thread.Sleep(2000);
                }
            }
        }
    }
}
