/*
 * Lays out a V5 client, Data Update and a database server under a new temporary root. It redirects
 * the environment variables the diagnostic tool reads (EVVOTIA_MSI_DIR, LOCALAPPDATA,
 * ALLUSERSPROFILE, PUBLIC and COMMONPROGRAMFILES(x86)) into that root. Product writes one text
 * file per product into the msi folder, named by the product code and holding the upgrade code,
 * install location and version. Environment variables are shared by the whole process, so the
 * assembly attribute turns off parallel test runs to keep two installations from redirecting them
 * at once.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVOTIA.V5.DiagnosticTool.Tests
{
    /// <summary>
    /// A V5 client, Data Update (client and server) and Data Service installed into a new folder:
    /// the products are registered with the Windows Installer stand-in (EVVOTIA_MSI_DIR) and the
    /// profile folders the tool reads are pointed there through the environment.
    /// </summary>
    public sealed class FakeInstallation
    {
        /// <summary>
        /// Each upgrade code is paired with a different product code in the constructor.
        /// </summary>
        private const string V5Upgrade = "{1F1A6E96-7C66-4AB2-BBE8-599DFFADB0BE}";
        private const string DataUpdateUpgrade = "{F848E37A-B32F-4CDB-90FF-D3EF38C86699}";
        private const string SqlBaseUpgrade = "{22AD27A2-9A52-42E3-A1FC-7B59994FFDC7}";

        /// <summary>
        /// The root is fixed for the instance's lifetime; callers delete it when they are done.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "evvotia-diag-" + Guid.NewGuid().ToString("N"));

        public string Output => Path.Combine(Root, "V5Support");

        public string UserIni => Path.Combine(Root, "AppData", "EVVOTIA", "V5", "user.ini");

        public string DataUpdateDir => Path.Combine(Root, "Program Files", "EVVOTIA", "V5 Data Update");

        public FakeInstallation()
        {
            // These variables are set before any file is written, and every later path is built
            // under Root.
            Environment.SetEnvironmentVariable("EVVOTIA_MSI_DIR", Path.Combine(Root, "msi"));
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "AppData"));
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(Root, "ProgramData"));
            Environment.SetEnvironmentVariable("PUBLIC", Path.Combine(Root, "Public"));
            Environment.SetEnvironmentVariable("COMMONPROGRAMFILES(x86)", Path.Combine(Root, "Common Files"));

            string v5 = Path.Combine(Root, "Program Files", "EVVOTIA", "V5");
            string sqlBase = Path.Combine(Root, "Program Files", "Unify", "SQLBase");
            Product("{8A7EEF40-B2D1-4100-8413-7B984B372ECA}", V5Upgrade, v5);
            Product("{18A65EC3-C676-4305-85D8-E93DE758D7C0}", DataUpdateUpgrade, DataUpdateDir);
            Product("{5A0C3D4E-0000-4000-8000-000000000012}", SqlBaseUpgrade, sqlBase);

            Write(v5, "EVVOTIA.V5.exe", "");
            // The client's ini names the user profile through %LOCALAPPDATA%, which now points
            // into Root, so the profile it names is the folder UserIni lies in.
            Write(v5, "EVVOTIA.ini", "[Configuration]\nInstallationType=Standalone\nBuild=5.2.1 (V5.2)\n[User]\nUsername=1,%LOCALAPPDATA%\\EVVOTIA\\V5\\USER.INI\n");
            Write(Path.Combine(v5, "PROCS"), "Reports.xla", "procs");
            // The only database is stamped with the current month, so by default no age warning
            // arises.
            Write(Path.GetDirectoryName(UserIni), "user.ini", "[User]\nUILanguage=en\nDatabaseList=UK\n[Databases]\nUK=" + DateTime.Now.ToString("yyyyMM") + "\n");
            Write(Path.Combine(Root, "AppData", "EVVOTIA", "V5", "LICENCE"), "LC1234.enc", "licence");
            Write(Path.Combine(Root, "AppData", "EVVOTIA", "V5", "Logs"), "V5.log", "client log");
            Write(Path.Combine(Root, "ProgramData", "EVVOTIA", "V5"), "shared.ini", "[Shared]");
            Write(Path.Combine(Root, "Common Files", "EVVOTIA", "V5 Monitor"), "monitor.ini", "[Monitor]");

            Write(DataUpdateDir, "EVVOTIA.V5.DataUpdate.UI.exe", "");
            Write(DataUpdateDir, "EVVOTIA.V5.DataUpdate.Service.exe", "");
            // Data Update's own ini names Root/DUServer as its profile, and status.xml is placed
            // in that profile's DatabaseArchive folder.
            Write(DataUpdateDir, "EVVOTIA.ini", "[User]\nUsername=1," + Path.Combine(Root, "DUServer") + "\\USER.INI\n");
            Write(DataUpdateDir, "sql.ini", "[win32client.ws32]\nSERVERPATH=server1,127.0.0.1,1/*\n");
            Write(Path.Combine(Root, "DUServer", "DatabaseArchive"), "status.xml", "<status />");
            Write(Path.Combine(Root, "AppData", "EVVOTIA", "V5 DATA UPDATE"), "client.config", "<configuration />");

            // The session settings lead to a second sql.ini, whose dbdir points to the DB folder
            // that holds UK.dbs.
            Write(sqlBase, "sqltalk.ini", "[Session Settings]\nConfigFileName=" + Path.Combine(Root, "SQLBase", "sql.ini") + "\n");
            Write(Path.Combine(Root, "SQLBase"), "sql.ini", "[dbntsrv]\ndbdir=" + Path.Combine(Root, "DB") + "/\n");
            Write(Path.Combine(Root, "DB", "UK"), "UK.dbs", "database");
        }

        /// <summary>
        /// The folder is created first, so callers can name nested folders that do not exist yet.
        /// An existing file of the same name is overwritten.
        /// </summary>
        public void Write(string folder, string name, string text)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), text);
        }

        private void Product(string productCode, string upgradeCode, string installLocation)
        {
            // The product's file holds three key=value lines.
            Write(Path.Combine(Root, "msi"), productCode, "UpgradeCode=" + upgradeCode + "\nInstallLocation=" + installLocation + "\nVersionString=5.2.1\n");
        }
    }
}
