/*
 * Builds an installation for each test with FakeInstallation and runs the diagnostic classes
 * against it. The tests check the zip's entries, the quick-diagnosis, file-list and audit texts,
 * the licence check, the database age warning and the Data Update install type. Dispose removes
 * the whole root folder. The client and Data Update diagnostics are used in the same order:
 * CreateSupportFolder first, then ProcessDiagnosticFiles, which fills a dictionary the caller
 * passes in with named results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace EVVOTIA.V5.DiagnosticTool.Tests
{
    public class DiagnosticToolTests : IDisposable
    {
        private readonly FakeInstallation _install = new FakeInstallation();

        public void Dispose()
        {
            Directory.Delete(_install.Root, true);
        }

        [Fact]
        public void CollectionZipsTheFilesAndReportsIntoTheChosenFolder()
        {
            // ProcessDiagnosticFiles returns only the zip's file name, so it is combined with
            // Output to open the archive.
            string zipName = new DiagnosticManager(_install.Output, default).ProcessDiagnosticFiles();

            // The name starts with the version, the licence name and today's date in yyyyMMdd
            // form.
            Assert.StartsWith("V5.2_LC1234_" + DateTime.Now.ToString("yyyyMMdd"), zipName);
            string zip = Path.Combine(_install.Output, zipName);
            List<string> entries;
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                entries = archive.Entries.Select(entry => entry.FullName).ToList();
            }
            // Subset requires every listed name to be present in the archive and allows extra
            // entries. Nested entries use forward slashes.
            Assert.Subset(new HashSet<string>(entries), new HashSet<string>
            {
                "FileList.txt", "V5QuickDiagFile.txt", "Audit.csv",
                "V5_Shared/monitor.ini", "V5_Shared/V5/shared.ini",
                "V5_Client/evvotia.ini", "V5_Client/user.ini", "V5_Client/LC1234.enc", "V5_Client/LOGS/V5.log",
                "Data Update/Server/status.xml", "Data Update/Client/client.config", "Data Service/sql.ini"
            });
            // The quick-diagnosis, file-list and audit texts are also left beside the zip in the
            // output folder.
            string quick = File.ReadAllText(Path.Combine(_install.Output, "V5QuickDiagFile.txt"));
            Assert.Contains("LicenceCheck: OK", quick);
            Assert.Contains("DUInstType: Complete installation (Client and Server)", quick);
            // The address and port come from the SERVERPATH line in the installation's sql.ini.
            Assert.Contains("DBServerConnection: 127.0.0.1:1 ", quick);
            Assert.Contains("\tUK.dbs\t", File.ReadAllText(Path.Combine(_install.Output, "FileList.txt")));
            Assert.Contains("\"InstType\",\"Standalone\"", File.ReadAllText(Path.Combine(_install.Output, "Audit.csv")));
        }

        [Theory]
        [InlineData(true, "OK", "LC1234")]
        [InlineData(false, "SUSPECT", "")]
        public void LicenceIsCheckedFromTheLcFile(bool withLicence, string check, string name)
        {
            if (!withLicence)
            {
                // Without the licence file, the check reads SUSPECT and the licence name is empty.
                File.Delete(Path.Combine(Path.GetDirectoryName(_install.UserIni), "LICENCE", "LC1234.enc"));
            }

            IDictionary<string, object> info = CollectClient();

            Assert.Equal(check, info["LicenceCheck"]);
            Assert.Equal(name, info["LicenceName"]);
        }

        [Fact]
        public void OnlyListedDatabasesOlderThanThreeMonthsAreWarnedAbout()
        {
            // Four months back counts as older than three months; exactly three months back does
            // not.
            string old = DateTime.Now.AddMonths(-4).ToString("yyyyMM");
            string recent = DateTime.Now.AddMonths(-3).ToString("yyyyMM");
            // UK and DE are listed; BAD has no "=", FR's value is not a number, and IT is old but
            // not in DatabaseList. Only UK should be warned about.
            File.WriteAllText(_install.UserIni, "[User]\nDatabaseList=UK,DE,FR\n[Databases]\nUK=" + old + "\nBAD\nDE=" + recent + "\nFR=20xx01\nIT=" + old + "\n");

            IDictionary<string, object> info = CollectClient();

            // The warning entry is a tab, the "code=month" pair and a CRLF.
            Assert.Equal("\tUK=" + old + "\r\n", info["DBWarning"]);
        }

        [Theory]
        [InlineData(true, true, "Complete installation (Client and Server)")]
        [InlineData(true, false, "Client installation")]
        [InlineData(false, true, "Server installation")]
        [InlineData(false, false, "Not installed")]
        public void DataUpdateInstallTypeFollowsItsExecutables(bool client, bool server, string expected)
        {
            // The install type follows which of the two executables remain in DataUpdateDir.
            if (!client) File.Delete(Path.Combine(_install.DataUpdateDir, "EVVOTIA.V5.DataUpdate.UI.exe"));
            if (!server) File.Delete(Path.Combine(_install.DataUpdateDir, "EVVOTIA.V5.DataUpdate.Service.exe"));
            var dataUpdate = new DataUpdateDiagnostics(_install.Output);
            var info = new Dictionary<string, object>();

            dataUpdate.CreateSupportFolder();
            dataUpdate.ProcessDiagnosticFiles(info);

            Assert.Equal(expected, info["DUInstType"]);
        }

        private IDictionary<string, object> CollectClient()
        {
            var client = new V5ClientDiagnostics(_install.Output);
            var info = new Dictionary<string, object>();
            client.CreateSupportFolder();
            client.ProcessDiagnosticFiles(info);
            return info;
        }
    }
}
