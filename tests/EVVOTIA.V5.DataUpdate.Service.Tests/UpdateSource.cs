using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static EVVOTIA.Tests.TestPorts;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVOTIA.V5.DataUpdate.Service.Tests
{
    /// <summary>
    /// A new folder for one run of the Data Update service: a copy of its build folder whose .config
    /// and address.ini point it at the local HTTP stand-in (on a free port, started here), the
    /// remote update server's folder that the stand-in serves (status archive, a UK database of
    /// 2024-01-31 10:00 UTC and a quick update), and the folders the service works in, named by the
    /// environment variables it reads (set for this process too).
    /// </summary>
    public sealed class UpdateSource : IDisposable
    {
        public static readonly DateTime DatabaseDate = new DateTime(2024, 1, 31, 10, 0, 0, DateTimeKind.Utc);
        public static readonly DateTime UpdateDate = new DateTime(2024, 2, 15, 8, 0, 0, DateTimeKind.Utc);

        private readonly RemoteServers.RemoteServers _servers;

        public UpdateSource()
        {
            Port = FreePort();
            Directory.CreateDirectory(Updates);
            Directory.CreateDirectory(Databases);
            Directory.CreateDirectory(Path.Combine(Home, ".config"));
            CopyFolder(Path.Combine(RepositoryRoot, "EVVOTIA.V5.DataUpdate.Service", "bin", "Debug", "net48"), Service);
            string config = File.ReadAllText(ServiceConfig).Replace("http://127.0.0.1:18085/", Remote);
            File.WriteAllText(ServiceConfig, config);
            File.WriteAllText(Path.Combine(Service, "address.ini"),
                "[Licence Server]\nValidationURL=" + Remote + "Licence/Validate\n[EVVOTIAStatsService]\nAddress=" + Remote + "Statistics\n");
            foreach (var variable in Environment)
            {
                System.Environment.SetEnvironmentVariable(variable.Item1, variable.Item2);
            }
            WriteUpdateSource();
            _servers = new RemoteServers.RemoteServers(Port) { UpdatesFolder = Updates };
            _servers.Start();
        }

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "evvotia-service-" + Guid.NewGuid().ToString("N"));

        public int Port { get; }

        public string Remote => "http://127.0.0.1:" + Port + "/";

        public string Service => Path.Combine(Root, "service");

        public string ServiceConfig => Path.Combine(Service, "EVVOTIA.V5.DataUpdate.Service.exe.config");

        public string Updates => Path.Combine(Root, "updates");

        public string ProgramData => Path.Combine(Root, "programdata");

        public string Databases => Path.Combine(Root, "db");

        public string Home => Path.Combine(Root, "home");

        /// <summary>Where user.ini and blacklst.enc are kept: %APPDATA%\EVVOTIA\V5 under the home.</summary>
        public string UserSettings => Path.Combine(Home, ".config", "EVVOTIA", "V5");

        public string[] Requests => _servers.Requests;

        /// <summary>
        /// The environment of the programs started: the folders, and a registry of their own (Mono
        /// keeps it in files), whatever the tests before them left in theirs.
        /// </summary>
        public Tuple<string, string>[] ProgramEnvironment => Environment.Concat(new[] { Tuple.Create("MONO_REGISTRY_PATH", Path.Combine(Root, "registry")) }).ToArray();

        public Tuple<string, string>[] Environment => new[]
        {
            Tuple.Create("PROGRAMDATA", ProgramData),
            Tuple.Create("HOME", Home),
            Tuple.Create("XDG_CONFIG_HOME", Path.Combine(Home, ".config")),
            Tuple.Create("EVVOTIA_DB_DIR", Databases)
        };

        public static string RepositoryRoot
        {
            get
            {
                string folder = Path.GetDirectoryName(typeof(UpdateSource).Assembly.Location);
                while (!File.Exists(Path.Combine(folder, "EVVOTIA.V5.sln")))
                {
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                }
                return folder;
            }
        }

        public void Dispose()
        {
            _servers.Dispose();
            foreach (var variable in Environment)
            {
                System.Environment.SetEnvironmentVariable(variable.Item1, null);
            }
            Directory.Delete(Root, true);
        }

        /// <summary>Sets attributes of the service's systemSettings in its .config.</summary>
        public void SetSystemSetting(string name, string value)
        {
            string config = File.ReadAllText(ServiceConfig);
            File.WriteAllText(ServiceConfig, Regex.Replace(config, " " + name + "=\"[^\"]*\"", " " + name + "=\"" + value + "\""));
        }

        /// <summary>What the last program run wrote to its standard output.</summary>
        public string Output { get; private set; }

        /// <summary>Runs a program of the repository (its Debug build) under Mono with this run's folders; its exit code.</summary>
        public int Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo("mono")
            {
                Arguments = string.Join(" ", new[] { Path.Combine(RepositoryRoot, program) }.Concat(args).Select(a => "\"" + a + "\"")),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            foreach (var variable in ProgramEnvironment)
            {
                start.EnvironmentVariables[variable.Item1] = variable.Item2;
            }
            using (var process = Process.Start(start))
            {
                Output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), program + " did not end");
                return process.ExitCode;
            }
        }

        /// <summary>
        /// The remote update server's folder: the status archive status.dat (a zip of status.xml,
        /// VehsFiles/VehsFile entries) listing the UK database (DB202401/UK/JATODATA.001, its control
        /// file JATODATA.cfg written at the database's date, and DB202401/DB202401.RAR, the package
        /// with UK.DBS) and a quick update for it (QU/UK/uk240215.v01).
        /// </summary>
        private void WriteUpdateSource()
        {
            string database = Path.Combine(Updates, "DB202401", "UK");
            Directory.CreateDirectory(database);
            File.WriteAllText(Path.Combine(database, "JATODATA.001"), "database UK, part 1");
            File.WriteAllText(Path.Combine(database, "JATODATA.cfg"), "control UK");
            File.SetLastWriteTimeUtc(Path.Combine(database, "JATODATA.cfg"), DatabaseDate);
            using (var archive = ZipFile.Open(Path.Combine(Updates, "DB202401", "DB202401.RAR"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("UK.DBS").Open()))
            {
                writer.Write("database UK");
            }
            Directory.CreateDirectory(Path.Combine(Updates, "QU", "UK"));
            File.WriteAllText(Path.Combine(Updates, "QU", "UK", "uk240215.v01"), "volumes update");
            File.SetLastWriteTimeUtc(Path.Combine(Updates, "QU", "UK", "uk240215.v01"), UpdateDate);
            using (var archive = ZipFile.Open(Path.Combine(Updates, "status.dat"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("status.xml").Open()))
            {
                writer.Write(StatusXml(Remote + "Updates/"));
            }
        }

        public static string StatusXml(string remote)
        {
            return "<VehsFiles>"
                + "<VehsFile><Ctry>UK</Ctry><VehTyp>Cars</VehTyp><Fn>" + remote + "DB202401/UK/JATODATA.001</Fn>"
                + "<Dt>2024-01-31</Dt><Tm>10:00:00</Tm><Desc>United Kingdom</Desc></VehsFile>"
                + "<VehsFile><Ctry>UK</Ctry><VolTyp>Registrations</VolTyp><VehTyp>Cars</VehTyp><Fn>" + remote + "QU/UK/uk240215.v01</Fn>"
                + "<Dt>2024-02-15</Dt><Tm>08:00:00</Tm><Desc>Volumes</Desc><Dbs>+UK</Dbs></VehsFile>"
                + "</VehsFiles>";
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
        }
    }
}
