using System;
using EVVOTIA.V5.DataUpdate.Tests;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Premark.Database.Tests
{
    public sealed class PremarkTests : IDisposable
    {
        private readonly DataUpdateFolders _folders = new DataUpdateFolders();

        public void Dispose()
        {
            _folders.Dispose();
        }

        /// <summary>
        /// The engine's answer is the exit code: 0 once premarked, its error code (10) for a
        /// database that is not installed.
        /// </summary>
        [Fact]
        public void InstalledDatabaseIsPremarked()
        {
            _folders.Installed("UK", new DateTime(2024, 1, 31, 10, 0, 0, DateTimeKind.Utc));

            Assert.Equal(0, _folders.Run("EVVOTIA.V5.DataUpdate.Premark.Database", "EVVOTIA.V5.DataUpdate.Premark.Database.exe", "uk"));
            Assert.Equal(10, _folders.Run("EVVOTIA.V5.DataUpdate.Premark.Database", "EVVOTIA.V5.DataUpdate.Premark.Database.exe", "DE"));
        }
    }
}
