/*
 * Runs the installer program through DataUpdateFolders against a packaged database, checking its
 * exit codes and the database settings it records; each test gets its own folders, released in
 * Dispose.
 */
using System;
using System.IO;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Tests;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Database.Installer.Tests
{
    public sealed class InstallerTests : IDisposable
    {
        private const string Part = "EVVOTIA.V5.DataUpdate.Database.Installer";
        private const string Program = "EVVOTIA.V5.DataUpdate.Database.Installer.exe";

        private readonly DataUpdateFolders _folders = new DataUpdateFolders();

        public void Dispose()
        {
            _folders.Dispose();
        }

        [Fact]
        public void DatabaseIsInstalledAndRecordedInTheDatabaseSettings()
        {
            string package = _folders.Package("UK", new DateTime(2024, 1, 31, 10, 0, 0, DateTimeKind.Utc));

            // Arguments are the database code, the package folder, "false" and the description;
            // exit code 0 means success.
            Assert.Equal(0, _folders.Run(Part, Program, "UK", package, "false", "United Kingdom"));

            Assert.True(Directory.Exists(Path.Combine(_folders.Databases, "UK")));
            // The settings provider must point at the test root and user settings before
            // DatabaseSettings is read, or it reads the real ones.
            DatabaseSettings.SettingsProvider = new EVVOTIASettingsProvider(_folders.Root, _folders.UserSettings);
            DatabaseConfig recorded = DatabaseSettings.Get(null).Single();
            Assert.Equal("UK", recorded.Code);
            Assert.Equal("United Kingdom", recorded.Description);
            // The package time, 10:00 UTC on 31 January, is recorded as that date at midnight.
            Assert.Equal(new DateTime(2024, 1, 31), recorded.Date);
        }

        [Fact]
        public void MissingFolderEndsWithCode2()
        {
            Assert.Equal(2, _folders.Run(Part, Program, "UK", Path.Combine(_folders.Root, "nowhere"), "false", ""));
            // A missing package folder ends with code 2, while the code alone with no further
            // arguments ends with 1.
            Assert.Equal(1, _folders.Run(Part, Program, "UK"));
        }
    }
}
