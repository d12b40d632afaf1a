using System;
using EVVOTIA.V5.DataUpdate.Tests;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.QuickUpdate.Installer.Tests
{
    public sealed class QuickUpdateTests : IDisposable
    {
        private const string Part = "EVVOTIA.V5.DataUpdate.QuickUpdate.Installer";
        private const string Program = "EVVOTIA.V5.DataUpdate.QuickUpdate.Installer.exe";

        private readonly DataUpdateFolders _folders = new DataUpdateFolders();

        public QuickUpdateTests()
        {
            _folders.Installed("UK", new DateTime(2024, 1, 31, 10, 0, 0, DateTimeKind.Utc));
        }

        public void Dispose()
        {
            _folders.Dispose();
        }

        /// <summary>
        /// The path is passed on as given (a lower-case name on a case-sensitive file system); the
        /// engine then knows the update as applied.
        /// </summary>
        [Fact]
        public void QuickUpdateIsAppliedOnce()
        {
            string update = _folders.QuickUpdate("uk240215.v01", new DateTime(2024, 2, 15, 8, 0, 0, DateTimeKind.Utc));

            Assert.Equal(0, _folders.Run(Part, Program, "UK", update, "true"));
            Assert.Equal(23, _folders.Run(Part, Program, "UK", update, "true"));
        }

        /// <summary>
        /// Updates apply in time order: one no newer than the database or than the last update
        /// applied is refused (engine code 24).
        /// </summary>
        [Fact]
        public void UpdatesApplyInTimeOrder()
        {
            Assert.Equal(0, _folders.Run(Part, Program, "UK", _folders.QuickUpdate("UK240215.V01", new DateTime(2024, 2, 15, 8, 0, 0, DateTimeKind.Utc)), "false"));
            Assert.Equal(24, _folders.Run(Part, Program, "UK", _folders.QuickUpdate("UK240201.V01", new DateTime(2024, 2, 1, 8, 0, 0, DateTimeKind.Utc)), "false"));
            Assert.Equal(24, _folders.Run(Part, Program, "UK", _folders.QuickUpdate("UK240101.V01", new DateTime(2024, 1, 1, 8, 0, 0, DateTimeKind.Utc)), "false"));
            Assert.Equal(0, _folders.Run(Part, Program, "UK", _folders.QuickUpdate("UK240301.M01", new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc)), "false"));
        }

        [Fact]
        public void WrongArgumentsEndWithCode1()
        {
            Assert.Equal(1, _folders.Run(Part, Program, "UK"));
        }
    }
}
