using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EVVOTIA.V5.DataUpdate.Database.Utilities
{
    /// <summary>
    /// The database engine's data folder, named by the environment variable EVVOTIA_DB_DIR as
    /// for the engine itself: each installed database is a folder named by its code (matched
    /// without regard to case) that holds CODE.DBS with the database's dates
    /// ("Timestamp=" and "CutOff=", UTC, in the engine's format yyyy-MM-dd-HH.mm.ss).
    /// </summary>
    internal static class DatabaseFolder
    {
        public const string EngineTimeFormat = "yyyy-MM-dd-HH.mm.ss";

        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("EVVOTIA_DB_DIR");
                if (string.IsNullOrEmpty(root))
                {
                    throw new InvalidOperationException("The database folder is not set (EVVOTIA_DB_DIR)");
                }
                return root;
            }
        }

        /// <summary>
        /// The database's folder when it is there, else null.
        /// </summary>
        public static string Find(string databaseCode)
        {
            return Directory.Exists(Root)
                ? Directory.EnumerateDirectories(Root).FirstOrDefault(d => string.Equals(Path.GetFileName(d), databaseCode, StringComparison.OrdinalIgnoreCase))
                : null;
        }

        /// <summary>
        /// The folder of the installed database; throws when the database is not installed.
        /// </summary>
        public static string Installed(string databaseCode)
        {
            string folder = Find(databaseCode);
            if (folder == null || !File.Exists(DatabaseFile(folder)))
            {
                throw new DirectoryNotFoundException(string.Format("Database {0} is not installed in {1}", databaseCode, Root));
            }
            return folder;
        }

        public static string DatabaseFile(string folder)
        {
            return Path.Combine(folder, Path.GetFileName(folder) + ".DBS");
        }

        public static string FormatTime(DateTime utc)
        {
            return utc.ToString(EngineTimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
