using System;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Shared.Tests
{
    public class ContractTests
    {
        /// <summary>
        /// The engine keeps update times to the second, while a downloaded file's write time has
        /// fractions; names match without regard to case or folder.
        /// </summary>
        [Fact]
        public void UpdateFilesMatchByNameAndTimeToTheSecond()
        {
            var installed = new DatabaseUpdateFileInfo { Filename = "UK240215.V01", Timestamp = new DateTime(2024, 2, 15, 8, 0, 0, DateTimeKind.Utc) };

            Assert.True(installed.Compare(new DatabaseUpdateFileInfo { Filename = "/updates/uk240215.v01", Timestamp = new DateTime(2024, 2, 15, 8, 0, 0, 999, DateTimeKind.Utc) }));
            Assert.False(installed.Compare("UK240215.V01", new DateTime(2024, 2, 15, 8, 0, 1, DateTimeKind.Utc)));
            Assert.False(installed.Compare("UK240215.V02", installed.Timestamp));
        }

        /// <summary>
        /// The service shows the furthest state of a database's download, install and update jobs
        /// (compared with >=), and starts them again only from the idle state.
        /// </summary>
        [Fact]
        public void DatabaseStatesRiseAlongTheInstallFlowFromOneIdleState()
        {
            Assert.All(new[] { DatabaseUpdateState.Initialising, DatabaseUpdateState.Ready, DatabaseUpdateState.NoUpdates, DatabaseUpdateState.UpdateUndefined,
                    DatabaseUpdateState.UpdateCompleted, DatabaseUpdateState.StalledScheduledToUpdate },
                state => Assert.Equal(DatabaseUpdateState.Complete, state));
            var flow = new[]
            {
                DatabaseUpdateState.Complete, DatabaseUpdateState.Started, DatabaseUpdateState.WaitingToDownloadDatabase, DatabaseUpdateState.DownloadingInstaller,
                DatabaseUpdateState.WaitingToDownloadUpdate, DatabaseUpdateState.DownloadingUpdate, DatabaseUpdateState.WaitingToInstallDatabase,
                DatabaseUpdateState.InstallingScheduled, DatabaseUpdateState.InstallingDatabase, DatabaseUpdateState.WaitingToInstallUpdate,
                DatabaseUpdateState.UpdatedDatabase, DatabaseUpdateState.WaitingToPremarkDatabase, DatabaseUpdateState.PremarkingScheduled,
                DatabaseUpdateState.PremarkingCompleted
            };
            for (int i = 1; i < flow.Length; i++)
            {
                Assert.True(flow[i] > flow[i - 1], flow[i] + " follows " + flow[i - 1]);
            }
        }

        /// <summary>
        /// The UI uploads licence, database, update and user-data files under its own names; each
        /// must be one of the types the service stores.
        /// </summary>
        [Fact]
        public void FilesTheUIUploadsAreTypesTheServiceAccepts()
        {
            Assert.Equal(FileType.LicenceFile, FileType.BASE_LICENSE);
            Assert.Equal(FileType.DatabaseFile, FileType.FullInstallFiles);
            Assert.Equal(FileType.DatabaseUpdateFile, FileType.UpdateInstallFiles);
            Assert.Equal(FileType.DatabaseUserData, FileType.ExportFile);
            Assert.Equal(FileType.DatabaseUserDataImport, FileType.UDVFile);
        }
    }
}
