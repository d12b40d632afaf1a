/*
 * Runs the utility executable through DataUpdateFolders with the export, import and install
 * commands. It then checks the results with the same managers the program uses. Each test instance
 * gets its own DataUpdateFolders, and Dispose releases it. Installed prepares a database by code
 * and time, Input writes a JSON input file, Run returns the process exit code, and Output is read
 * for the failure text.
 */
using System;
using System.IO;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Database.Utilities;
using EVVOTIA.V5.DataUpdate.Tests;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Utility.Tests
{
    public sealed class UtilityTests : IDisposable
    {
        /// <summary>
        /// Every Run call passes these two values, the second being the executable's file name.
        /// </summary>
        private const string Part = "EVVOTIA.V5.DataUpdate.Utility";
        private const string Program = "EVVOTIA.V5.DataUpdate.Utility.exe";

        private readonly DataUpdateFolders _folders = new DataUpdateFolders();

        public void Dispose()
        {
            _folders.Dispose();
        }

        [Fact]
        public void ExportWritesTheQueriesAndSegmentsToTheFile()
        {
            _folders.Installed("UK", new DateTime(2024, 1, 31, 10, 0, 0, DateTimeKind.Utc));
            // Export needs existing user data, so the queries and segments are imported straight
            // through the manager before the program runs.
            UserQuerySegmentManager.Import("UK", _folders.Input("in.EXP",
                @"{ ""Database"": ""UK"", ""Queries"": [ { ""Name"": ""Small cars"" } ], ""Segments"": [ { ""Name"": ""City"" } ] }"), false);
            string file = Path.Combine(_folders.Root, "out.EXP");

            // An exit code of 0 counts as success, after which the written file is read back for
            // database UK.
            Assert.Equal(0, _folders.Run(Part, Program, "export", "-t", "SegmentQuery", "-d", "UK", "-f", file));

            Assert.Equal(new[] { "Small cars" }, UserQuerySegmentManager.GetQueriesFromFile(file, "UK").Select(q => q.Name));
            Assert.Equal(new[] { "City" }, UserQuerySegmentManager.GetSegmentsFromFile(file, "UK").Select(s => s.Name));
        }

        [Fact]
        public void ImportAddsTheFilesVehiclesToTheDatabase()
        {
            _folders.Installed("UK", new DateTime(2024, 1, 31, 10, 0, 0, DateTimeKind.Utc));
            string file = _folders.Input("in.TFF", @"{ ""Database"": ""UK"", ""Vehicles"": [ { ""Name"": ""Concept 1"" }, { ""Name"": ""Concept 2"" } ] }");

            Assert.Equal(0, _folders.Run(Part, Program, "import", "-t", "Vehicle", "-d", "UK", "-f", file));

            // The names must come back in the same order as the input file lists them.
            Assert.Equal(new[] { "Concept 1", "Concept 2" }, UserDefinedVehicleManager.GetUDVItemNames("UK"));
        }

        [Fact]
        public void FailedImportSaysItWasTheImport()
        {
            // No Installed call is made here, so database UK is not prepared, and the vehicle list
            // is empty as well.
            string file = _folders.Input("in.TFF", @"{ ""Database"": ""UK"", ""Vehicles"": [] }");

            Assert.NotEqual(0, _folders.Run(Part, Program, "import", "-t", "Vehicle", "-d", "UK", "-f", file));

            // The printed output must begin with the import-failure sentence that names the
            // database.
            Assert.StartsWith("Failed to import user data into database UK.", _folders.Output);
        }

        [Fact]
        public void InstallInstallsAndRecordsTheDatabase()
        {
            string package = _folders.Package("UK", new DateTime(2024, 1, 31, 10, 0, 0, DateTimeKind.Utc));

            Assert.Equal(0, _folders.Run(Part, Program, "install", "-d", "UK", "-f", package, "-e", "United Kingdom"));

            // A freshly installed database has no user-defined vehicles.
            Assert.Empty(UserDefinedVehicleManager.GetVehiclesFromDatabase("UK"));
            // DatabaseSettings holds its provider statically, so it is pointed at this test's
            // folders before reading. Get(null) must then return exactly one record.
            DatabaseSettings.SettingsProvider = new EVVOTIASettingsProvider(_folders.Root, _folders.UserSettings);
            DatabaseConfig recorded = DatabaseSettings.Get(null).Single();
            Assert.Equal("United Kingdom", recorded.Description);
            // Only the day is recorded: the package's 10:00 time of day is dropped.
            Assert.Equal(new DateTime(2024, 1, 31), recorded.Date);
        }
    }
}
