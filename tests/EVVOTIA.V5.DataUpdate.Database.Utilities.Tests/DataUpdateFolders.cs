using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Database.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVOTIA.V5.DataUpdate.Tests
{
    /// <summary>
    /// A new folder holding the database engine's data folder (EVVOTIA_DB_DIR, set for this
    /// process too), a home for the user settings, and the inputs the tests make: database
    /// packages, quick updates, user-data files. Runs the console tools under Mono with them.
    /// </summary>
    public sealed class DataUpdateFolders : IDisposable
    {
        public DataUpdateFolders()
        {
            Directory.CreateDirectory(Databases);
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("EVVOTIA_DB_DIR", Databases);
        }

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "evvotia-dataupdate-" + Guid.NewGuid().ToString("N"));

        public string Databases => Path.Combine(Root, "db");

        public string Home => Path.Combine(Root, "home");

        /// <summary>Where the tools keep user.ini: %APPDATA%\EVVOTIA\V5 under the home.</summary>
        public string UserSettings => Path.Combine(Home, ".config", "EVVOTIA", "V5");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EVVOTIA_DB_DIR", null);
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// A database package in its own folder: CODE.DBS and the control file JATODATA.CFG,
        /// written at the time given (UTC).
        /// </summary>
        public string Package(string code, DateTime writtenUtc)
        {
            string folder = Path.Combine(Root, "package-" + code + "-" + writtenUtc.Ticks);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, code + ".DBS"), "database " + code);
            string control = Path.Combine(folder, "JATODATA.CFG");
            File.WriteAllText(control, "control " + code);
            File.SetLastWriteTimeUtc(control, writtenUtc);
            return folder;
        }

        /// <summary>The database installed from a package of the time given.</summary>
        public void Installed(string code, DateTime writtenUtc)
        {
            DatabaseInstallManager.Install(code, Package(code, writtenUtc), false);
        }

        /// <summary>A quick-update file written at the time given (UTC).</summary>
        public string QuickUpdate(string name, DateTime writtenUtc)
        {
            string file = Path.Combine(Root, name);
            File.WriteAllText(file, "update " + name);
            File.SetLastWriteTimeUtc(file, writtenUtc);
            return file;
        }

        public string Input(string name, string content)
        {
            string file = Path.Combine(Root, name);
            File.WriteAllText(file, content);
            return file;
        }

        /// <summary>What the last program run wrote to its standard output.</summary>
        public string Output { get; private set; }

        /// <summary>
        /// Runs the program of the part's folder (its Debug build) under Mono; its exit code.
        /// </summary>
        public int Run(string partFolder, string program, params string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(DataUpdateFolders).Assembly.Location);
            while (!File.Exists(Path.Combine(folder, "EVVOTIA.V5.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            var start = new ProcessStartInfo("mono")
            {
                Arguments = string.Join(" ", new[] { Path.Combine(folder, partFolder, "bin", "Debug", "net48", program) }.Concat(args).Select(a => "\"" + a + "\"")),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["EVVOTIA_DB_DIR"] = Databases;
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            using (var process = Process.Start(start))
            {
                Output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), program + " did not end");
                return process.ExitCode;
            }
        }
    }
}
