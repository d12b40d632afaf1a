using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.Shared.Settings
{
    /// <summary>
    /// The installed databases, kept in the user settings (user.ini) where the V5 client reads
    /// them: [User] DatabaseList holds four comma-separated fields per database (code, subject
    /// group id, description, server), and [Databases] holds code=yyyyMMdd, the database's date.
    /// A description must hold no comma.
    /// </summary>
    public static class DatabaseSettings
    {
        private static IJATOSettingsProvider _settingsProvider;

        /// <summary>
        /// The provider whose user settings hold the list; a default provider until one is set.
        /// </summary>
        public static IJATOSettingsProvider SettingsProvider
        {
            private get { return _settingsProvider ?? (_settingsProvider = new EVVOTIASettingsProvider()); }
            set { _settingsProvider = value; }
        }

        public static bool SettingsFileExists
        {
            get { return File.Exists(IniFile.Find(SettingsProvider.UserPath, "user.ini")); }
        }

        /// <summary>
        /// The databases listed; a group of fewer than four fields at the end is dropped.
        /// </summary>
        public static List<DatabaseConfig> Get(ICountryManager countryManager)
        {
            var databases = new List<DatabaseConfig>();
            string[] fields = SettingsProvider.Query(SourceSettings.User, "User", "DatabaseList", string.Empty).Split(',');
            for (int i = 0; fields.Length - i >= 4; i += 4)
            {
                DatabaseConfig database = DatabaseInfo.Parse<DatabaseConfig>(fields[i], countryManager);
                int subjectGroupId;
                int.TryParse(fields[i + 1], out subjectGroupId);
                database.SubjectGroupId = subjectGroupId;
                database.Description = fields[i + 2];
                database.Server = fields[i + 3];
                DateTime date;
                if (DateTime.TryParseExact(SettingsProvider.Query<string>(SourceSettings.User, "Databases", database.Code),
                    new[] { "yyyyMMdd", "yyyyMM" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    database.Date = date;
                }
                databases.Add(database);
            }
            return databases;
        }

        /// <summary>
        /// Replaces the list, and the dates, with these databases.
        /// </summary>
        public static void Set(List<DatabaseConfig> databases)
        {
            IJATOSettingsProvider provider = SettingsProvider;
            foreach (string code in provider.QueryList(SourceSettings.User, "Databases").Keys)
            {
                provider.Set<string>(SourceSettings.User, "Databases", code, null);
            }
            provider.Set(SourceSettings.User, "User", "DatabaseList",
                string.Join(",", databases.Select(d => string.Join(",", d.Code, d.SubjectGroupId, d.Description, d.Server))));
            foreach (DatabaseConfig database in databases.Where(d => d.Date.HasValue))
            {
                provider.Set(SourceSettings.User, "Databases", database.Code, database.Date.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            }
        }
    }
}
