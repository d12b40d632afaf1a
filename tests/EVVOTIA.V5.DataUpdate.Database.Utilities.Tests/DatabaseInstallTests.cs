/*
 * Tests that installing a database package through DatabaseInstallManager registers it with the
 * native engine library, which is called directly through P/Invoke, and that a folder without the
 * package files is refused. Each test gets its own DataUpdateFolders, whose constructor points
 * EVVOTIA_DB_DIR at a new temporary folder, so the engine sees only what that test installs;
 * Dispose clears the variable and deletes the folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.DataUpdate.Tests;
using Xunit;

namespace EVVOTIA.V5.DataUpdate.Database.Utilities.Tests
{
    public sealed class DatabaseInstallTests : IDisposable
    {
        private readonly DataUpdateFolders _folders = new DataUpdateFolders();

        /// <summary>
        /// The tests split the returned string on '~' and, with all three flags true, expect three
        /// dates; for an unknown database they expect the text DB_DOES_NOT_EXIST instead.
        /// </summary>
        [DllImport("EVVOTIA.V5.DB.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string DB_GetDatabaseDates(string DbName, bool bLastUpdateTime, bool bEarliestUpdateTime, bool bDatabaseFileTime);

        public void Dispose()
        {
            _folders.Dispose();
        }

        /// <summary>
        /// The service reads the engine's dates as the Data Update service does
        /// ("yyyy-MM-dd-HH.mm.ss", UTC) and accepts an install only when the database's date is
        /// the control file's write time to the second.
        /// </summary>
        [Fact]
        public void EngineDatesOfTheInstalledDatabaseAreTheControlFilesWriteTimeToTheSecond()
        {
            var expected = new DateTime(2024, 1, 31, 10, 15, 30, DateTimeKind.Utc);

            // The control file is stamped 750 ms past 10:15:30; the asserts expect exactly
            // 10:15:30, so the fraction is dropped, not rounded up to :31.
            DatabaseConfig installed = DatabaseInstallManager.Install("UK", _folders.Package("UK", expected.AddMilliseconds(750)), false);

            // Asked with lower-case "uk" for a database installed as "UK"; the asserts expect it
            // found.
            string[] dates = DB_GetDatabaseDates("uk", true, true, true).Split('~');
            Assert.Equal(3, dates.Length);
            // AssumeUniversal alone would convert the parsed time to local; AdjustToUniversal
            // keeps it in UTC, so its ticks match expected.
            Assert.All(dates, date => Assert.Equal(expected, DateTime.ParseExact(date, "yyyy-MM-dd-HH.mm.ss",
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)));
            Assert.Equal(expected, installed.Date);
            Assert.Equal("UK", installed.Code);
        }

        [Fact]
        public void FolderWithoutTheDatabasesFilesIsNotInstalled()
        {
            // The file's folder is the fixture root, which holds only the db and home folders and
            // README.TXT, with no .DBS or JATODATA.CFG.
            string folder = Path.GetDirectoryName(_folders.Input("README.TXT", "not a database"));

            Assert.Throws<FileNotFoundException>(() => DatabaseInstallManager.Install("DE", folder, false));
            // The failed install must leave nothing registered under DE.
            Assert.Equal("DB_DOES_NOT_EXIST", DB_GetDatabaseDates("DE", true, true, true));
        }
    }
}
