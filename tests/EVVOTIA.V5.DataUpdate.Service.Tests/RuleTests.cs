/*
 * Unit tests of the rules the service's jobs rest on, run without starting the service: parsing
 * the remote status XML into update items, the retry strategy's counting and trigger timing, and
 * how DatabaseStatus values combine and compare. Job contexts are built straight from Quartz
 * builders, with no scheduler.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Service.Jobs.Database;
using EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Service.Tests
{
    /// <summary>The rules the service's jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Shared database info that the matching methods below compare items against.
        /// </summary>
        private static readonly DatabaseInfo Uk = new DatabaseInfo { Code = "UK", Type = DatabaseType.UK, Country = new Country { EvvotiaCode = "UK" } };

        [Fact]
        public void StatusFileListsDatabasesWithTheirFilesAndQuickUpdatesForTheirDatabases()
        {
            // A DE entry is spliced in before the closing tag; its name ends in "001-003", a range
            // the asserts expect expanded to three files.
            string xml = UpdateSource.StatusXml("http://host/V5/").Replace("</VehsFiles>",
                "<VehsFile><Ctry>DE</Ctry><Fn>http://host/V5/DB202402/DE/JATODATA.001-003</Fn><Dt>2024-02-29</Dt><Tm>23:30:00</Tm></VehsFile></VehsFiles>");
            var updates = UpdateStatusParser.Parse(new MemoryStream(Encoding.UTF8.GetBytes(xml))).ToList();

            // Items come back in document order: UK database, quick update, then the spliced DE
            // entry.
            IUpdateItem uk = updates[0], quick = updates[1], de = updates[2];
            Assert.True(uk.IsDatabaseUpdateFor(Uk));
            Assert.Equal(UpdateSource.DatabaseDate, uk.Timestamp);
            // For UK: the numbered file, the control file, then the month's RAR one folder up.
            Assert.Equal(new[] { "http://host/V5/DB202401/UK/JATODATA.001", "http://host/V5/DB202401/UK/JATODATA.cfg", "http://host/V5/DB202401/DB202401.RAR" }, uk.DatabaseFilenames);
            // The 001-003 range yields JATODATA.001, .002 and .003, followed by the control file
            // and DB202402.RAR as for UK.
            Assert.Equal(new[] { "JATODATA.001", "JATODATA.002", "JATODATA.003", "JATODATA.cfg", "DB202402.RAR" }, de.DatabaseFilenames.Select(Path.GetFileName));
            Assert.False(de.IsDatabaseUpdateFor(Uk));
            Assert.False(quick.IsDatabaseUpdate);
            Assert.Equal(UpdateFileType.VolumesUpdate, quick.FileType);
            // A DE info of the same Type is refused, so matching goes by code or country, not by
            // Type.
            Assert.True(quick.IsDatabaseQuickUpdate(Uk, false));
            Assert.False(quick.IsDatabaseQuickUpdate(new DatabaseInfo { Code = "DE", Type = DatabaseType.UK, Country = new Country { EvvotiaCode = "DE" } }, false));
        }

        [Fact]
        public void FailedJobIsRetriedAfterItsDelayUpToItsMaximumThenStops()
        {
            // Read by the asserts as two retries 30 seconds apart, then stop.
            var strategy = new JobRetryStrategy(2, 30, true);
            // FileDownloadJob gets its own settings, zero retries and no delay, in place of the
            // defaults.
            strategy.AddJobSettings(nameof(FileDownloadJob), 0, 0, false);

            IJobExecutionContext install = Context<InstallDatabaseJob>();
            Assert.True(strategy.ShouldRetry(install));
            Assert.True(strategy.ShouldRetry(install));
            // Retries are counted across calls with the same context: the third call is refused.
            Assert.False(strategy.ShouldRetry(install));
            Assert.True(strategy.ShouldStopAfterRetry(install));
            ITrigger retry = strategy.GetTrigger(install);
            Assert.Equal(install.Trigger.Key, retry.Key);
            // The retry reuses the failed trigger's key, starting about 30 s ahead; 25–31 s allows
            // for time spent in the test.
            Assert.InRange(retry.StartTimeUtc - DateTimeOffset.UtcNow, TimeSpan.FromSeconds(25), TimeSpan.FromSeconds(31));

            IJobExecutionContext download = Context<FileDownloadJob>();
            Assert.False(strategy.ShouldRetry(download));
            Assert.False(strategy.ShouldStopAfterRetry(download));
            // With no delay the trigger starts now, within −5 to +1 seconds.
            Assert.InRange(strategy.GetTrigger(download).StartTimeUtc - DateTimeOffset.UtcNow, TimeSpan.FromSeconds(-5), TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void CombinedStatusIsTheFurthestStepAlongTheChainWithTheFirstError()
        {
            var database = new Shared.Database { DatabaseInfo = Uk };
            var install = new DatabaseStatus { Database = database, State = DatabaseUpdateState.WaitingToInstallDatabase };
            var download = new DatabaseStatus { Database = database, State = DatabaseUpdateState.DownloadingInstaller, Error = ErrorCode.DatabaseFileDownloadFailed };
            var updates = new DatabaseStatus { Database = database, State = DatabaseUpdateState.NoUpdates, Error = ErrorCode.NoError };

            // The asserts expect the state of install and the error of download, the first error
            // in the chain; NoError from updates does not clear it.
            DatabaseStatus combined = install.Combine(download).Combine(updates);

            Assert.Equal(DatabaseUpdateState.WaitingToInstallDatabase, combined.State);
            Assert.Equal(ErrorCode.DatabaseFileDownloadFailed, combined.Error);
            Assert.False(updates.HasError);
            // The chain's steps follow one another: a status job at rest (Complete) is started again.
            Assert.True(DatabaseUpdateState.Initialising == DatabaseUpdateState.Complete && DatabaseUpdateState.Started > DatabaseUpdateState.Complete);
            // States are ordered along the chain, so a later step compares greater than the one
            // before.
            Assert.True(DatabaseUpdateState.InstallingDatabase > DatabaseUpdateState.WaitingToInstallDatabase && DatabaseUpdateState.UpdatedDatabase > DatabaseUpdateState.WaitingToInstallUpdate);
            // A clone has not changed; install differs from combined in its error, so it has.
            Assert.False(combined.HasChanged(combined.Clone()));
            Assert.True(combined.HasChanged(install));
            // A version mismatch counts as an install error.
            Assert.True(ErrorCode.DatabaseVersionMismatch.HasDatabaseInstallError());
        }

        /// <summary>
        /// The job's name is typeof(T).Name, the same string AddJobSettings got for
        /// FileDownloadJob, in group "UK" with a trigger "Retry".
        /// </summary>
        private static IJobExecutionContext Context<T>() where T : IJob
        {
            IJobDetail job = JobBuilder.Create<T>().WithIdentity(typeof(T).Name, "UK").Build();
            var trigger = (IOperableTrigger)TriggerBuilder.Create().WithIdentity("Retry", "UK").ForJob(job).StartNow().Build();
            // No scheduler or job instance: the context only carries the job and trigger for the
            // strategy to read.
            return new JobExecutionContextImpl(null, new TriggerFiredBundle(job, trigger, null, false, DateTimeOffset.UtcNow, null, null, null), null);
        }
    }
}
