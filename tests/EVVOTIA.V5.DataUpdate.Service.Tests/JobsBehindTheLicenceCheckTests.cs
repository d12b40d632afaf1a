/*
 * Drives the Data Update service end to end through StartedService, a class fixture shared by
 * every test in JobsBehindTheLicenceCheckTests that starts the service through ServiceDomain in
 * its own AppDomain against an UpdateSource. Because the fixture is shared, tests share service
 * state: the UK install is cached in InstallStates and done by whichever test reads it first, and
 * the test that uninstalls clears that cache so a later reader installs again. The service reports
 * Running with LicenceInvalid, so the ServiceDomain methods run the jobs themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.JLUS.Client;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Service.Tests
{
    /// <summary>
    /// The service started as Program.Main starts it, in a domain of its own (ServiceDomain), with
    /// the licence refusing; the tests begin behind its licence checks.
    /// </summary>
    public sealed class StartedService : IDisposable
    {
        /// <summary>
        /// Every domain created, since Restart makes a new one without unloading the old.
        /// </summary>
        private readonly List<AppDomain> _domains = new List<AppDomain>();

        public StartedService()
        {
            Start();
        }

        public UpdateSource Source { get; } = new UpdateSource();

        public ServiceDomain Service { get; private set; }

        /// <summary>
        /// The service stopped, and started again in a new domain on its configuration as it is now.
        /// The domains are unloaded at the end only: Mono crashes in a domain made after an unload.
        /// </summary>
        public void Restart()
        {
            // The old server is stopped, but its domain stays in _domains until Dispose.
            Service.Stop();
            Start();
        }

        public void Dispose()
        {
            Service.Stop();
            // All domains are unloaded together, once no further domain will be created.
            _domains.ForEach(AppDomain.Unload);
            Source.Dispose();
        }

        private void Start()
        {
            // The out domain is kept only so Dispose can unload it; the returned proxy is what the
            // tests call.
            Service = ServiceDomain.Create(Source.Service, out AppDomain domain);
            _domains.Add(domain);
            Service.Start();
        }

        /// <summary>The UK database of the update source, installed through the jobs once.</summary>
        public Tuple<int, int>[] InstallStates => _installStates ?? (_installStates = Service.DownloadAndInstall("UK"));

        /// <summary>
        /// Null means UK is not installed through the jobs in this fixture.
        /// </summary>
        private Tuple<int, int>[] _installStates;

        /// <summary>The UK database uninstalled: the next test that needs it installs it again.</summary>
        public Tuple<int, int>[] Uninstall()
        {
            // Cleared before uninstalling, so the next read of InstallStates reinstalls even if
            // Uninstall throws.
            _installStates = null;
            return Service.Uninstall(true);
        }
    }

    /// <summary>
    /// Test order is not fixed, so each test needing UK reads InstallStates rather than counting on
    /// an earlier test.
    /// </summary>
    public class JobsBehindTheLicenceCheckTests : IClassFixture<StartedService>
    {
        private readonly StartedService _started;

        public JobsBehindTheLicenceCheckTests(StartedService started)
        {
            _started = started;
        }

        [Fact]
        public void DatabaseIsDownloadedAndInstalledFromTheUpdateSourceAndTheJlusClientListsIt()
        {
            // The licence check fails yet the service keeps running.
            Assert.Equal(Tuple.Create((int)ServiceStatus.ServiceState.Running, (int)ErrorCode.LicenceInvalid), _started.Service.ServiceStatus);

            var states = _started.InstallStates;

            // Distinct keeps first-seen order, so this also asserts the order: scheduled,
            // completed, then stalled awaiting an update.
            Assert.Equal(new[] { DatabaseUpdateState.InstallingScheduled, DatabaseUpdateState.InstallingCompleted, DatabaseUpdateState.StalledScheduledToUpdate },
                states.Select(s => (DatabaseUpdateState)s.Item1).Distinct().ToArray());
            Assert.All(states, s => Assert.Equal(ErrorCode.NoError, (ErrorCode)s.Item2));
            Assert.Equal(UpdateSource.DatabaseDate, _started.Service.DatabaseDate("UK"));
            // The download folder is code plus the database timestamp as yyyyMMdd; 20240131 is the
            // UK package's date.
            string download = Path.Combine(_started.Source.ProgramData, "EVVOTIA", "DataUpdate", "DatabaseArchive", "UK", "20240131");
            // Ordinal sort gives one order on every platform; exactly four names means nothing
            // else was downloaded.
            Assert.Equal(new[] { "DB202401.RAR", "JATODATA.001", "JATODATA.cfg", "UK.DBS" }, Directory.GetFiles(download).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));

            // 006 asks the running service for the database list, keeps it and writes the blacklist.
            Assert.Equal(0, _started.Source.Run("EVVOTIA.V5.JLUS.Client/bin/Debug/net48/EVVOTIA.V5.JLUS.Client.exe", "4"));
            Assert.Contains("Database:", _started.Source.Output);
            // Pointed at the source's service and user settings, DatabaseSettings reads the list
            // the client saved.
            DatabaseSettings.SettingsProvider = new EVVOTIASettingsProvider(_started.Source.Service, _started.Source.UserSettings);
            Assert.Equal("UK", DatabaseSettings.Get(null).Single().Code);
            BlackList blackList = BlackList.Read(Path.Combine(_started.Source.UserSettings, BlackList.DefaultFileName));
            Assert.Equal(new uint[] { 2024, 1, 2 }, new[] { blackList.Year, blackList.Month, blackList.BackValue });
        }

        [Fact]
        public void SavedConfigurationsKeepEverySectionAndEarlierChangeAndTheServiceStartsAgainOnThem()
        {
            _started.Service.SaveConfigurations("UK", 7);

            string config = File.ReadAllText(_started.Source.ServiceConfig);
            // Every section must survive the rewrite, along with the install window and polling
            // interval just saved.
            foreach (string kept in new[] { "<unity", "<log4net>", "<countries>", "<appSettings", "<startup>", "<runtime>", "<system.serviceModel>", "<common>",
                "<userProxyConfiguration", "<dllmap dll=\"EVVOTIA.V5.DB.dll\"", "<dllmap dll=\"EVVOTIA.V5.QU.core.dll\"", "<database id=\"UK\"", "<schedule start=\"0 0 1 * * ?\"", "remoteServerPollingInterval=\"7\"" })
            {
                Assert.Contains(kept, config);
            }
            // The new domain reads the saved file, so the interval of 7 must come back from disk.
            _started.Restart();
            Assert.Equal(Tuple.Create((int)ServiceStatus.ServiceState.Running, (int)ErrorCode.LicenceInvalid), _started.Service.ServiceStatus);
            Assert.Equal(7, _started.Service.PollingInterval);
        }

        [Fact]
        public void ScheduledDownloadStartsAtOnceOnlyInsideItsWindow()
        {
            // Windows around the current local hour: at 14, 13–15 holds now and 15–16 does not; at
            // 0, (0 + 23) % 24 gives 23, a window over midnight.
            int hour = DateTime.Now.Hour;
            Assert.True(_started.Service.DownloadRunsWithWindow("DE", (hour + 23) % 24, (hour + 1) % 24));
            Assert.False(_started.Service.DownloadRunsWithWindow("DE", (hour + 1) % 24, (hour + 2) % 24));
        }

        [Fact]
        public void InstalledDatabaseIsUpdatedPremarkedItsUserDataMovedAndItIsUninstalled()
        {
            // Installs UK unless an earlier test in the fixture already did.
            Assert.NotEmpty(_started.InstallStates);
            string userData = Path.Combine(_started.Source.ProgramData, "EVVOTIA", "DataUpdate", "UserData");

            _started.Service.DownloadAndInstallUpdate("UK");
            Assert.Equal(UpdateSource.UpdateDate, _started.Service.LastUpdateDate("UK"));

            var premark = _started.Service.Premark();
            // ElementAt(1) is the second distinct state reported, expected to be the completed
            // premark.
            Assert.Equal(DatabaseUpdateState.PremarkingCompleted, premark.Select(s => (DatabaseUpdateState)s.Item1).Distinct().ElementAt(1));
            Assert.True(File.Exists(Path.Combine(_started.Source.Databases, "UK", "PREMARK.TXT")));

            Directory.CreateDirectory(userData);
            string queries = Path.Combine(userData, "UK.EXP");
            File.WriteAllText(queries, "{ \"Database\": \"UK\", \"Queries\": [ { \"Name\": \"Small cars\", \"Definition\": {} } ], \"Segments\": [] }");
            // The job returns the query count afterwards: importing the single "Small cars" gives
            // 1.
            Assert.Equal(1, _started.Service.UserData("UK", "ImportUserData", UserDataType.Queries, queries));
            string export = Path.Combine(userData, "UKexport.EXP");
            _started.Service.UserData("UK", "ExportUserData", UserDataType.Queries, export);
            Assert.Contains("Small cars", File.ReadAllText(export));
            // Delete is given every query GetUserQueries lists, so none remain.
            Assert.Equal(0, _started.Service.UserData("UK", "DeleteUserData", UserDataType.Queries, null));
            // Exactly one UK backup in UserDataBackUp is expected at this point, before the
            // uninstall.
            Assert.Single(Directory.GetFiles(Path.Combine(_started.Source.ProgramData, "EVVOTIA", "UserDataBackUp"), "UK*.EXP"));

            // Uninstall also clears the cached install states.
            var uninstall = _started.Uninstall();
            Assert.Contains(DatabaseUpdateState.Uninstalled, uninstall.Select(s => (DatabaseUpdateState)s.Item1));
            Assert.False(_started.Service.IsInstalled("UK"));
            Assert.False(Directory.Exists(Path.Combine(_started.Source.Databases, "UK")));
        }
    }
}
