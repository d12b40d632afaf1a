using System.Collections.Generic;
using System.IO;
using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.Setup.Utility
{
    /// <summary>
    /// Brings the user's installed databases (user.ini [User] DatabaseList and [Databases]) into
    /// the form V5 keeps them in: four fields a database, and a date (yyyyMMdd) for each database
    /// listed and no other. The list as it was is kept in the profile's DatabaseBackup\user.ini
    /// until Rollback puts it back.
    /// </summary>
    public class DatabaseMigrator
    {
        private const string BackupFolder = "DatabaseBackup";

        /// <summary>Migrates the list of the user of the installation in evvotiaPath.</summary>
        public void Migrate(string evvotiaPath)
        {
            var settings = new EVVOTIASettingsProvider(evvotiaPath);
            string backup = Path.Combine(settings.UserPath, BackupFolder);
            // A second migration keeps the backup of the list before the first.
            if (!Directory.Exists(backup))
            {
                Directory.CreateDirectory(backup);
                CopyList(settings, new EVVOTIASettingsProvider(backup, backup));
            }
            DatabaseSettings.SettingsProvider = settings;
            DatabaseSettings.Set(DatabaseSettings.Get(null));
        }

        /// <summary>Puts back the list kept by Migrate; nothing when there is no backup.</summary>
        public void Rollback(string evvotiaPath)
        {
            var settings = new EVVOTIASettingsProvider(evvotiaPath);
            string backup = Path.Combine(settings.UserPath, BackupFolder);
            if (Directory.Exists(backup))
            {
                CopyList(new EVVOTIASettingsProvider(backup, backup), settings);
                Directory.Delete(backup, true);
            }
        }

        private static void CopyList(IJATOSettingsProvider from, IJATOSettingsProvider to)
        {
            to.Set(SourceSettings.User, "User", "DatabaseList", from.Query<string>(SourceSettings.User, "User", "DatabaseList"));
            foreach (string code in to.QueryList(SourceSettings.User, "Databases").Keys)
            {
                to.Set<string>(SourceSettings.User, "Databases", code, null);
            }
            foreach (KeyValuePair<string, string> date in from.QueryList(SourceSettings.User, "Databases"))
            {
                to.Set(SourceSettings.User, "Databases", date.Key, date.Value);
            }
        }
    }
}
