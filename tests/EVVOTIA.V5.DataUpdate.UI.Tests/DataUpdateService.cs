/*
 * Starts the Data Update service as a separate mono process from a fresh copy of its build output,
 * with its program data, home, config, database and registry folders all redirected under one
 * unique temporary root. The constructor copies the build, starts the process and blocks until its
 * output announces that it is running; afterwards a background thread keeps draining that output.
 * Dispose closes the service's standard input, waits up to 30 seconds, then deletes the whole
 * root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVOTIA.V5.DataUpdate.UI.Tests
{
    /// <summary>
    /// The Data Update service (013) started as the README starts it, mono
    /// EVVOTIA.V5.DataUpdate.Service.exe, from a copy of its build folder with folders of its own
    /// (PROGRAMDATA, HOME, the database folder, a registry); it listens on its fixed ports, where
    /// the client's .config looks for it. No licence is installed, so it runs up to its licence checks.
    /// </summary>
    public sealed class DataUpdateService : IDisposable
    {
        private readonly Process _service;

        public DataUpdateService()
        {
            // The Debug net48 build of the service project must already exist under the repository
            // root.
            string source = Path.Combine(RepositoryRoot, "EVVOTIA.V5.DataUpdate.Service", "bin", "Debug", "net48");
            Directory.CreateDirectory(Folder);
            // Only top-level files are copied, and without overwrite, which is safe because Root
            // is new for each instance.
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            // The executable's path is quoted so a temp path with spaces still reaches mono as one
            // argument.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, "EVVOTIA.V5.DataUpdate.Service.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Root
            };
            start.EnvironmentVariables["PROGRAMDATA"] = ProgramData;
            start.EnvironmentVariables["HOME"] = Path.Combine(Root, "home");
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Root, "home", ".config");
            start.EnvironmentVariables["EVVOTIA_DB_DIR"] = Path.Combine(Root, "db");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            _service = Process.Start(start);
            string line;
            var output = new List<string>();
            // Lines before the marker are kept so a failed start can show them; a null line means
            // the output ended first.
            while ((line = _service.StandardOutput.ReadLine()) != null && !line.Contains("The service is running"))
            {
                output.Add(line);
            }
            // The output ended without the marker, so the test fails and the service's output
            // becomes the message.
            Assert.True(line != null, string.Join("\n", output));
            // Keeps reading the rest so the redirected pipe never fills and stalls the service's
            // own writes.
            new System.Threading.Thread(() => _service.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so parallel or leftover runs never
        /// share a root.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "evvotia-du-ui-" + Guid.NewGuid().ToString("N"));

        public string ProgramData => Path.Combine(Root, "programdata");

        private string Folder => Path.Combine(Root, "service");

        public static string RepositoryRoot
        {
            get
            {
                string folder = Path.GetDirectoryName(typeof(DataUpdateService).Assembly.Location);
                while (!File.Exists(Path.Combine(folder, "EVVOTIA.V5.sln")))
                {
                    // Trimming a trailing separator makes GetDirectoryName return the parent
                    // instead of the same folder; with no solution file above, this reaches null
                    // and Path.Combine throws.
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                }
                return folder;
            }
        }

        public void Dispose()
        {
            _service.StandardInput.Close();
            _service.WaitForExit(30000);
            _service.Dispose();
            // Deleting recursively removes the copied service and every redirected folder
            // together.
            Directory.Delete(Root, true);
        }
    }
}
