using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.V5Monitor.Shared.UI;
using Microsoft.Win32;
using Xunit;
using static EVVOTIA.Tests.TestPorts;

namespace EVVOTIA.V5.V5Monitor.UI.Tests
{
    [CollectionDefinition("V5 Monitor tray")]
    public class TrayCollection : ICollectionFixture<MonitorTray>
    {
    }

    /// <summary>
    /// The V5 Monitor service started as the README starts it (mono-service, a copy of its build
    /// folder, %ALLUSERSPROFILE% at a new folder), on a V5 client "installed" in a new folder whose
    /// evvotia.ini gives the service and the tray free ports; then the tray without windows, which
    /// connects to it and subscribes. The tray reads the ports once a process, so its tests run in
    /// a process of their own, and its icon needs an X display (build.sh gives both).
    /// </summary>
    public sealed class MonitorTray : IDisposable
    {
        private static readonly string Build = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(MonitorTray).Assembly.Location),
            "..", "..", "..", "..", "..", "EVVOTIA.V5.V5Monitor.Service", "bin", "Debug", "net48"));

        private readonly string _root = Path.Combine(Path.GetTempPath(), "evvotia-tray-" + Guid.NewGuid().ToString("N"));
        private readonly Process _service;

        public MonitorTray()
        {
            string v5 = Path.Combine(_root, "V5");
            Directory.CreateDirectory(v5);
            File.WriteAllText(Path.Combine(v5, "evvotia.ini"), "[Configuration]\nBuild=5.2.1.0\n[V5Monitor]\nListenV5MonitorServicePort=" + FreePort()
                + "\nListenNotificationPort=" + FreePort() + "\n");
            using (RegistryKey install = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EVVOTIA\V5"))
            {
                install.SetValue("V5ClientPath", v5);
            }
            string folder = Path.Combine(_root, "service");
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Build))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            File.Copy(Path.Combine(Build, "..", "..", "..", "V5MonitorSettings.config"), Path.Combine(folder, "V5MonitorSettings.config"), true);
            var start = new ProcessStartInfo("/bin/sh", "-c \"exec mono-service --no-daemon -l:service.lock -d:. EVVOTIA.V5.V5Monitor.Service.exe >> service.out 2>&1\"")
            {
                UseShellExecute = false,
                WorkingDirectory = folder
            };
            start.EnvironmentVariables["ALLUSERSPROFILE"] = Path.Combine(_root, "data");
            _service = Process.Start(start);
            // The tray subscribes once the service's daily tasks at its start are done, the V5 updates
            // last: with no statistics server here they end calling the subscribers back
            // (SendDocServiceFailNotification), whose answer Mono's service does not receive.
            string log = Path.Combine(_root, "data", "EVVOTIA", "LOGS", "V5MonitorService.log");
            for (int i = 0; i < 150 && !(Client.TestV5MonitorConnection("127.0.0.1", V5Settings.ListenV5MonitorServicePort)
                && File.Exists(log) && File.ReadAllText(log).Contains("V5MonitorWCFService::DownloadAndInstallV5Updates completed.")); i++)
            {
                Thread.Sleep(200);
            }
            Context = new V5MonitorApplicationContext(false);
        }

        internal V5MonitorApplicationContext Context { get; }

        internal NotifyIcon TrayIcon => (NotifyIcon)typeof(V5MonitorApplicationContext)
            .GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Context);

        /// <summary>The tray's settings, which its balloons and its settings window use.</summary>
        internal V5MonitorConfiguration Settings
        {
            get { return (V5MonitorConfiguration)typeof(V5MonitorApplicationContext).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Context); }
            set { typeof(V5MonitorApplicationContext).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Context, value); }
        }

        /// <summary>The notification list of the tray's notification window.</summary>
        internal NotificationViewModel Notifications => (NotificationViewModel)typeof(V5MonitorApplicationContext)
            .GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Context);

        /// <summary>Runs one of the tray's own methods that take no arguments.</summary>
        internal void Run(string method)
        {
            typeof(V5MonitorApplicationContext).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Context, null);
        }

        /// <summary>Waits until the condition holds, or 20 s.</summary>
        internal static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(200);
            }
            return condition();
        }

        public void Dispose()
        {
            // The tray's exit: unsubscribed, so that the service stops at once; and Mono's
            // NotifyIcon finalizer fails when the process ends with the icon still there.
            typeof(V5MonitorApplicationContext).GetMethod("StopListen", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Context, null);
            TrayIcon.Dispose();
            if (!_service.HasExited)
            {
                Process.Start("kill", "-TERM " + _service.Id).WaitForExit();
                if (!_service.WaitForExit(30000))
                {
                    _service.Kill();
                }
            }
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\EVVOTIA\V5", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\EVVOTIA\V5 Shared", false);
            Directory.Delete(_root, true);
        }
    }
}
