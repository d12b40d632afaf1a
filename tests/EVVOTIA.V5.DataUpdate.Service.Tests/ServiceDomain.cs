using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload;
using EVVOTIA.V5.DataUpdate.Service.Server;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using log4net.Config;
using Microsoft.Practices.Unity.Configuration;
using Quartz;
using Quartz.Impl.Matchers;
using Quartz.Listener;
using SharpCompress.Readers;
using Unity;

namespace EVVOTIA.V5.DataUpdate.Service.Tests
{
    /// <summary>
    /// The Data Update service started as Program.Main starts it (its container from the
    /// &lt;unity&gt; section, IDataUpdateServer.Start), in an application domain of its own whose
    /// base is the service's folder and whose configuration is the service's .config. The licence
    /// refuses, so the service stops at its licence checks; the methods here begin behind them and
    /// run the service's jobs on its scheduler, as the status jobs and the controller would once a
    /// licence is valid. States and errors cross to the tests as numbers.
    /// </summary>
    public sealed class ServiceDomain : MarshalByRefObject
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);

        private IUnityContainer _container;
        private IDataUpdateServer _server;
        private IScheduler _scheduler;
        private DatabaseInstanceJobController _instance;
        private readonly List<Tuple<int, int>> _statuses = new List<Tuple<int, int>>();

        /// <summary>A new domain for the service in the folder, with this class loaded in it.</summary>
        public static ServiceDomain Create(string serviceFolder, out AppDomain domain)
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = serviceFolder,
                ConfigurationFile = Path.Combine(serviceFolder, "EVVOTIA.V5.DataUpdate.Service.exe.config")
            };
            // Once a program loads System.Web (the V5 Monitor client's HttpUtility), Mono reads the
            // configuration of a domain without an entry assembly from System.Web.dll.config.
            File.Copy(setup.ConfigurationFile, Path.Combine(serviceFolder, "System.Web.dll.config"), true);
            domain = AppDomain.CreateDomain("EVVOTIA.V5.DataUpdate.Service", null, setup);
            // The tests and what they use are loaded from the service's folder, so that the domain
            // has one copy of each assembly.
            string testsFolder = Path.GetDirectoryName(typeof(ServiceDomain).Assembly.Location);
            foreach (string file in Directory.GetFiles(testsFolder, "*.dll").Concat(Directory.GetFiles(testsFolder, "*.exe")))
            {
                if (!File.Exists(Path.Combine(serviceFolder, Path.GetFileName(file))))
                {
                    File.Copy(file, Path.Combine(serviceFolder, Path.GetFileName(file)));
                }
            }
            string tests = Path.Combine(serviceFolder, Path.GetFileName(typeof(ServiceDomain).Assembly.Location));
            return (ServiceDomain)domain.CreateInstanceFromAndUnwrap(tests, typeof(ServiceDomain).FullName);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start()
        {
            XmlConfigurator.Configure();
            _container = new UnityContainer().LoadConfiguration();
            _server = _container.Resolve<IDataUpdateServer>();
            _server.Start();
            _scheduler = _container.Resolve<IScheduler>();
        }

        public void Stop()
        {
            _server.Stop();
            _container.Dispose();
        }

        public Tuple<int, int> ServiceStatus => Tuple.Create((int)_container.Resolve<IServiceJobController>().Status.State, (int)_container.Resolve<IServiceJobController>().Status.Error);

        public DateTime? DatabaseDate(string code) => Manager.GetDatabaseDate(code);

        public DateTime? LastUpdateDate(string code) => Manager.GetLastUpdateDate(code);

        public bool IsInstalled(string code) => Manager.IsInstalled(code);

        private IDatabaseManager Manager => _container.Resolve<IDatabaseManager>();

        public int PollingInterval => Settings.RemoteServerPollingInterval;

        /// <summary>
        /// The saves a client's SaveDatabaseConfiguration and SaveSystemConfiguration make: the
        /// database's configuration with an install window, then the system configuration with
        /// another polling interval.
        /// </summary>
        public void SaveConfigurations(string code, int pollingInterval)
        {
            var manager = _container.Resolve<IConfigurationManager>();
            DatabaseConfiguration configuration = Configuration(code);
            configuration.InstallSchedule.Schedules = new List<Schedule> { new Schedule { Start = "0 0 1 * * ?", End = "0 0 5 * * ?" } };
            manager.SaveDatabaseConfiguration(configuration);
            SystemConfiguration system = manager.SystemConfiguration;
            system.RemoteServerPollingInterval = pollingInterval;
            manager.SaveSystemConfiguration(system);
        }

        private SystemConfiguration Settings => _container.Resolve<IConfigurationManager>().SystemConfiguration;

        /// <summary>
        /// The remote status download job of the service, which the licence check leaves
        /// unscheduled, run now; the updates its archive lists.
        /// </summary>
        public string[] DownloadStatus()
        {
            Run(new JobKey("Remote Status Download"), new JobDataMap());
            return StatusItems().Select(u => u.Filename).ToArray();
        }

        /// <summary>
        /// The database instance that DatabaseJobController.Add makes past its licence check; its
        /// file download job fetches the database's files that the status archive lists into the
        /// download folder, and its install workflow installs them through the install job.
        /// </summary>
        /// <returns>The install workflow's statuses.</returns>
        public Tuple<int, int>[] DownloadAndInstall(string code)
        {
            DownloadStatus();
            IUpdateItem database = StatusItems().First(u => u.IsDatabaseUpdate && u.HasDatabaseCode(code));
            string target = Path.Combine(Settings.DatabaseDownloadDirectory, code, database.Timestamp.ToString("yyyyMMdd"));
            Download(code, database.DatabaseFilenames, target);
            return Watch(() => _instance.InstallDatabase(target));
        }

        /// <summary>The quick update the status archive lists, downloaded and installed by the update install job.</summary>
        public void DownloadAndInstallUpdate(string code)
        {
            IUpdateItem update = StatusItems().First(u => !u.IsDatabaseUpdate);
            Download(code, new[] { update.Filename }, Settings.UpdatesDownloadDirectory);
            var data = new JobDataMap
            {
                { "Database.Name", code },
                { "Install.Files", new[] { Path.Combine(Settings.UpdatesDownloadDirectory, Path.GetFileName(update.Filename)) } },
                { "Archive.Files", true },
                { "Auto.Install", true }
            };
            Run(new JobKey("Database Update Install"), data);
        }

        public Tuple<int, int>[] Premark()
        {
            return Watch(() => _instance.PremarkDatabase());
        }

        public Tuple<int, int>[] Uninstall(bool backupUserData)
        {
            return Watch(() => _instance.UninstallDatabase(backupUserData));
        }

        /// <summary>
        /// Runs the user data workflow's job (ImportUserData, ExportUserData, DeleteUserData, the
        /// database's queries) for the database; the number of its queries afterwards.
        /// </summary>
        public int UserData(string code, string job, UserDataType type, string file)
        {
            WaitFor(new JobKey(job, code), () =>
            {
                switch (job)
                {
                    case "ImportUserData":
                        _instance.ImportUserData(type, file, true, null);
                        break;
                    case "ExportUserData":
                        _instance.ExportUserData(type, file, null);
                        break;
                    default:
                        _instance.DeleteUserData(type, Manager.GetUserQueries(code).ToList());
                        break;
                }
            });
            return Manager.GetUserQueries(code).Count();
        }

        private void Download(string code, IEnumerable<string> files, string target)
        {
            if (_instance == null)
            {
                _instance = NewInstance(Configuration(code));
                _instance.StatusUpdate += s =>
                {
                    lock (_statuses)
                    {
                        _statuses.Add(Tuple.Create((int)s.State, (int)s.Error));
                        Monitor.PulseAll(_statuses);
                    }
                };
            }
            var downloads = files.Select(f => new FileDownload { SourcePath = f, DestinationPath = Path.Combine(target, Path.GetFileName(f)) }).ToArray();
            Run(new JobKey("File Download", code), new JobDataMap { { "File.Download.List", downloads } });
        }

        /// <summary>
        /// A database instance that DatabaseJobController.Add takes on past its licence check, given
        /// a daily download window by the controller's Update, which schedules it as Add does:
        /// whether its download runs now.
        /// </summary>
        public bool DownloadRunsWithWindow(string code, int startHour, int endHour)
        {
            var controller = (DatabaseJobController)_container.Resolve<IDatabaseJobController>();
            var instances = (ConcurrentDictionary<string, DatabaseInstanceJobController>)typeof(DatabaseJobController)
                .GetField("_dbInstances", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
            DatabaseConfiguration configuration = Configuration(code);
            DatabaseInstanceJobController instance = instances.GetOrAdd(code, c => NewInstance(configuration));
            configuration.DownloadSchedule = new ScheduleConfiguration
            {
                Type = ScheduleConfiguration.ScheduleType.Scheduled,
                Schedules = new List<Schedule> { new Schedule { Start = "0 0 " + startHour + " * * ?", End = "0 0 " + endHour + " * * ?" } }
            };
            controller.Update(configuration);
            var listener = (DatabaseJobListener)typeof(DatabaseInstanceJobController)
                .GetField("_downloadJobListener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance);
            return listener.Enabled;
        }

        private DatabaseConfiguration Configuration(string code)
        {
            return new DatabaseConfiguration
            {
                Id = code,
                DatabaseInfo = DatabaseInfo.Parse(code, _container.Resolve<IConfigurationManager>().CountryManager),
                Priority = DatabaseConfiguration.InstallPriority.Medium,
                DownloadSchedule = new ScheduleConfiguration { Type = ScheduleConfiguration.ScheduleType.Manual },
                InstallSchedule = new ScheduleConfiguration { Type = ScheduleConfiguration.ScheduleType.Manual }
            };
        }

        private DatabaseInstanceJobController NewInstance(DatabaseConfiguration configuration)
        {
            return new DatabaseInstanceJobController(configuration, new JobKey("Database Install"), new JobKey("Database Update Install"),
                new JobKey("Premark Database"), _scheduler, _container.Resolve<IServiceJobController>(), Manager,
                _container.Resolve<IJobRetryStrategy>(), _container.Resolve<ILicenceManager>());
        }

        private IEnumerable<IUpdateItem> StatusItems()
        {
            using (var stream = File.OpenRead(Path.Combine(Settings.DatabaseDownloadDirectory, Settings.RemoteStatusFileName)))
            using (var reader = ReaderFactory.Open(stream))
            {
                reader.MoveToNextEntry();
                using (var entry = reader.OpenEntryStream())
                {
                    return UpdateStatusParser.Parse(entry).ToList();
                }
            }
        }

        /// <summary>Starts a workflow and returns the statuses it reports until it is back at rest.</summary>
        private Tuple<int, int>[] Watch(Action start)
        {
            lock (_statuses)
            {
                _statuses.Clear();
            }
            start();
            lock (_statuses)
            {
                DateTime end = DateTime.UtcNow + Timeout;
                while (!_statuses.Any(s => s.Item1 != (int)DatabaseUpdateState.Complete) || (_statuses.Last().Item1 != (int)DatabaseUpdateState.Complete && _statuses.Last().Item2 == (int)ErrorCode.NoError))
                {
                    if (!Monitor.Wait(_statuses, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
                    {
                        throw new TimeoutException("The workflow did not end: " + string.Join(", ", _statuses));
                    }
                }
                return _statuses.ToArray();
            }
        }

        private void Run(JobKey job, JobDataMap data)
        {
            WaitFor(job, () => _scheduler.TriggerJob(job, data).GetAwaiter().GetResult());
        }

        /// <summary>Starts the job and waits until it has run; its failure is thrown here.</summary>
        private void WaitFor(JobKey job, Action start)
        {
            var listener = new JobDone(job);
            _scheduler.ListenerManager.AddJobListener(listener, KeyMatcher<JobKey>.KeyEquals(job));
            try
            {
                start();
                if (!listener.Done.Wait(Timeout))
                {
                    throw new TimeoutException("Job " + job + " did not run");
                }
                if (listener.Failure != null)
                {
                    throw new InvalidOperationException(listener.Failure.ToString());
                }
            }
            finally
            {
                _scheduler.ListenerManager.RemoveJobListener(listener.Name);
            }
        }

        private class JobDone : JobListenerSupport
        {
            private readonly JobKey _job;

            public JobDone(JobKey job)
            {
                _job = job;
            }

            public override string Name => "Test wait for " + _job;

            public ManualResetEventSlim Done { get; } = new ManualResetEventSlim();

            public Exception Failure { get; private set; }

            public override Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
            {
                Failure = jobException;
                Done.Set();
                return Task.CompletedTask;
            }
        }
    }
}
