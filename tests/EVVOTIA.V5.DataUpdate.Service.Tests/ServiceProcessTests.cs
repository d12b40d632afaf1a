/*
 * Runs the Data Update service as a child Mono process inside a fresh UpdateSource folder, then
 * drives it over WCF from the test. Each test builds its own UpdateSource in the field
 * initialiser, and Start must run before any channel is opened, since it returns only once the
 * service reports that it is running. The duplex contract's callback records every service status
 * it is sent, and the tests compare that list with the state changes they request. Dispose ends
 * the child process before the source deletes the folder the service runs from.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Service.Tests
{
    /// <summary>
    /// The service started by its README command, mono EVVOTIA.V5.DataUpdate.Service.exe, and its
    /// WCF operations asked for by clients on 127.0.0.1, the licence refusing.
    /// </summary>
    public sealed class ServiceProcessTests : IDisposable
    {
        private readonly UpdateSource _source = new UpdateSource();
        /// <summary>
        /// Null until Start runs, so Dispose skips the process part for a test that never started
        /// the service.
        /// </summary>
        private Process _service;

        public void Dispose()
        {
            if (_service != null)
            {
                // Standard input is closed before a wait bounded to 30 seconds, so disposal goes
                // on even if the process has not exited by then.
                _service.StandardInput.Close();
                _service.WaitForExit(30000);
                _service.Dispose();
            }
            _source.Dispose();
        }

        [Fact]
        public void ServiceRunsUpToItsLicenceChecksAndAnswersItsClients()
        {
            // The archive file is dated 61 days back before the service starts; the assertion that
            // it no longer exists shows the service cleared it at startup.
            string old = Path.Combine(_source.ProgramData, "EVVOTIA", "DataUpdate", "UpdatesArchive", "old.v01");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            File.WriteAllText(old, "old update");
            File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-61));
            Directory.CreateDirectory(Path.Combine(_source.UserSettings, "LICENCE"));
            // The installed copy goes under the user settings LICENCE folder; LicenceFile itself
            // writes the source copy into Root.
            File.Copy(LicenceFile(), Path.Combine(_source.UserSettings, "LICENCE", "LC1234.enc"));
            Start();
            var callback = new Callback();

            using (var factory = new DuplexChannelFactory<IDataUpdateServiceContract>(new InstanceContext(callback), Binding, "net.tcp://127.0.0.1:18087/DataUpdateServer"))
            {
                IDataUpdateServiceContract client = factory.CreateChannel();
                client.Subscribe(true);
                // Waits up to 10 seconds for the first ServiceStatusUpdate, which the subscription
                // causes. That first status carries the licence error.
                Assert.True(callback.Received.Wait(10000));
                Assert.Equal(ErrorCode.LicenceInvalid, callback.Statuses.First().Error);

                // The installed licence was checked and validated, and refused; nothing is downloaded
                // or licensed, and old downloads were cleared from the archive.
                Assert.Equal(ServiceStatus.ServiceState.Running, client.GetServiceStatus().State);
                Assert.Empty(client.GetAvailableDatabases());
                Assert.Empty(client.GetDatabaseStatus());
                Assert.Empty(client.GetUserConfiguration().Databases);
                Assert.Contains(_source.Requests, r => r.StartsWith("POST /Licence/Validate"));
                Assert.DoesNotContain(_source.Requests, r => r.StartsWith("GET /Updates"));
                Assert.False(File.Exists(old));
                LicenceValidationResult licence = client.InstallLicence(LicenceFile(), Environment.UserName);
                Assert.False(licence.IsValid);
                Assert.Equal(61036, licence.MessageCode);
                Assert.Equal(_source.Remote + "Updates", client.GetSystemConfiguration().RemoteStatusPath);

                // The database operations stop at the licence check: no database is taken on.
                client.StartDatabaseInstall("UK");
                client.InstallDatabase(new DatabaseInfo { Code = "UK" });
                client.PremarkDatabase("UK");
                client.ExportDatabaseUserData(new DatabaseInfo { Code = "UK" }, UserDataType.Queries, 1, 1);
                Assert.Empty(client.GetDatabaseStatus());

                // Service control, and the status each change sends to the subscribed client.
                client.PauseService();
                Assert.Equal(ServiceStatus.ServiceState.Paused, client.GetServiceStatus().State);
                client.ResumeService();
                client.StopService();
                Assert.Equal(ServiceStatus.ServiceState.Stopped, client.GetServiceStatus().State);
                Assert.False(client.GetSystemConfiguration().ServiceEnabled);
                client.StartService();
                Assert.Equal(ServiceStatus.ServiceState.Running, client.GetServiceStatus().State);
                Assert.True(client.GetSystemConfiguration().ServiceEnabled);
                // Callbacks arrive on their own, so the pause gives the last status time to be
                // recorded before the list is read.
                Thread.Sleep(500);
                // Skip(1) drops the status sent on subscribing, leaving one entry per control
                // call: pause, resume, stop and start.
                Assert.Equal(new[] { ServiceStatus.ServiceState.Paused, ServiceStatus.ServiceState.Running, ServiceStatus.ServiceState.Stopped, ServiceStatus.ServiceState.Running },
                    callback.Statuses.Skip(1).Select(s => s.State).ToArray());

                // A setting a client changes is saved to the service's configuration file.
                var system = client.GetSystemConfiguration();
                system.RemoteServerPollingInterval = 7;
                client.SaveSystemConfiguration(system);
                // The saved value is checked as attribute text in the service's .config file.
                Assert.Contains("remoteServerPollingInterval=\"7\"", File.ReadAllText(_source.ServiceConfig));
                client.Unsubscribe();
            }
        }

        [Fact]
        public void FilesGoBothWaysAndTheSmallerEndpointsAnswer()
        {
            Start();
            string userData = Path.Combine(_source.ProgramData, "EVVOTIA", "DataUpdate", "UserData");
            // Streamed transfer with a 1 << 20 limit, which is 1,048,576 bytes, is far more than
            // the small JSON sent here.
            using (var factory = new ChannelFactory<IDataUpdateServiceFileTransferContract>(new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = 1 << 20 }, "http://127.0.0.1:18088/DataUpdateServerFileTransfer"))
            using (var duplex = new DuplexChannelFactory<IDataUpdateServiceContract>(new InstanceContext(new Callback()), Binding, "net.tcp://127.0.0.1:18087/DataUpdateServer"))
            {
                var content = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("{ \"Database\": \"UK\", \"Queries\": [], \"Segments\": [] }"));
                var written = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
                // Path is "elsewhere", yet the file is looked for in ProgramData's UserData
                // folder. Its last write time must equal the one sent.
                factory.CreateChannel().FileUpload(new UploadFile { Filename = "UKmine.EXP", Type = FileType.DatabaseUserData, Path = "elsewhere", LastWriteTimeUtc = written, FileStream = content });

                string uploaded = Path.Combine(userData, "UKmine.EXP");
                Assert.Equal(written, File.GetLastWriteTimeUtc(uploaded));
                IDataUpdateServiceContract client = duplex.CreateChannel();
                // The service compares the checksum it is given with the file on disk; "0" does
                // not match, so the second call returns false.
                Assert.True(client.FileExists(uploaded, UploadFile.GenerateFileChecksum(uploaded)));
                Assert.False(client.FileExists(uploaded, "0"));
                Assert.Equal(new[] { uploaded }, client.GetUserDataFiles(UserDataType.Queries, new DatabaseInfo { Code = "UK" }));
                using (var reader = new StreamReader(factory.CreateChannel().FileDownload("UKmine.EXP")))
                {
                    Assert.Contains("\"Queries\"", reader.ReadToEnd());
                }
            }

            // Each of the three endpoints on ports 18089 to 18091 gets its own net.tcp channel and
            // is asked for one empty or default answer.
            Assert.Empty(Channel<IDatabaseConfigurationService>("net.tcp://127.0.0.1:18090/DatabaseConfigurationServer").GetDatabases(0));
            Assert.Equal(EVVOTIA.V5.Shared.Model.Proxy.ProxyType.NoProxy, Channel<IDataUpdateGetProxy>("net.tcp://127.0.0.1:18089/DataUpdateServerProxy").GetProxy().ProxyType);
            Assert.Null(Channel<IDataUpdateGetLicence>("net.tcp://127.0.0.1:18091/DataUpdateServerLicence").GetLicence());
        }

        /// <summary>
        /// Each use builds a new binding with no security.
        /// </summary>
        private static NetTcpBinding Binding => new NetTcpBinding(SecurityMode.None);

        private static T Channel<T>(string address)
        {
            return new ChannelFactory<T>(Binding, address).CreateChannel();
        }

        /// <summary>Starts the service as the README does and waits until it listens.</summary>
        private void Start()
        {
            // The executable path is quoted, so a temporary folder whose name contains spaces
            // still reaches mono as one argument.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(_source.Service, "EVVOTIA.V5.DataUpdate.Service.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = _source.Root
            };
            foreach (var variable in _source.ProgramEnvironment)
            {
                // These variables point the service at this run's folders and give it a Mono
                // registry of its own.
                start.EnvironmentVariables[variable.Item1] = variable.Item2;
            }
            _service = Process.Start(start);
            string line;
            var output = new List<string>();
            // Reads lines until one contains the ready message or the output ends. Lines read
            // before it are kept so a failed start shows them in the assertion message.
            while ((line = _service.StandardOutput.ReadLine()) != null && !line.Contains("The service is running"))
            {
                output.Add(line);
            }
            // line is null only when the output ended without the ready message, meaning the
            // service stopped before listening.
            Assert.True(line != null, string.Join("\n", output));
            // A background thread drains the rest of standard output, so a full pipe buffer cannot
            // block the service's writes.
            new Thread(() => _service.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
        }

        /// <summary>A licence file for number 1234, which the licence server stand-in refuses.</summary>
        private string LicenceFile()
        {
            string path = Path.Combine(_source.Root, "LC1234.enc");
            // Writes the licence into Root on every call, overwriting the copy from any earlier
            // call, and returns that path.
            File.WriteAllText(path, "[Licence]\nLicenceNo=1234\nLicenceCode=0123456789ABCDEF0123456789ABCDEF001234\nExpiryDate=2099-12-31\n"
                + "Functionality=3\nAccessDates=2024-01-01\n[Databases]\nUK=2099-12-31\n");
            return path;
        }

        /// <summary>
        /// Only status updates are recorded; the other callbacks do nothing.
        /// </summary>
        private class Callback : IDataUpdateServiceCallback
        {
            public ManualResetEventSlim Received { get; } = new ManualResetEventSlim();

            public List<ServiceStatus> Statuses { get; } = new List<ServiceStatus>();

            public void AvailableDatabasesUpdate(List<EVVOTIA.V5.DataUpdate.Shared.Database> availableDatabases)
            {
            }

            public void DatabaseStatusUpdate(DatabaseStatus databaseStatus)
            {
            }

            public void ServiceStatusUpdate(ServiceStatus serviceStatus)
            {
                // The list is locked because WCF can deliver callbacks on its own threads.
                lock (Statuses)
                {
                    Statuses.Add(serviceStatus);
                }
                // Set on every status, though the test waits only for the first.
                Received.Set();
            }

            public void ConfigurationUpdated()
            {
            }
        }
    }
}
