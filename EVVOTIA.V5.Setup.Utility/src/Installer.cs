using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.Setup.Utility
{
    /// <summary>
    /// The setup's file work on the user's profile. V4 kept the user's profile (USER.INI, LICENCE)
    /// in %APPDATA%\EVVOTIA\V4, the support files in the folder its [User] SUPPORTFILESPATH names
    /// (by default %USERPROFILE%\EVVOTIA\) and the workbooks in [User] EvvotiaWorkbookPath (by
    /// default the support files' Workbooks folder). The V5 template, evvotia.ini [User]
    /// UserTemplate, holds UserProfileFolder and SupportFilesFolder.
    /// What is copied from V4 replaces the files of the same name; what is copied from the template
    /// only adds the files missing, so the user's own stay as they are.
    /// </summary>
    public static class Installer
    {
        /// <summary>The V5 client's processes: Excel, which hosts the add-in, and the client.</summary>
        private static readonly string[] V5Processes = { "EXCEL", "EVVOTIA.V5" };

        private static string V4UserProfilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EVVOTIA", "V4"); }
        }

        /// <summary>The V4 profile's USER.INI alone, without the fallback on an installation's settings.</summary>
        private static IJATOSettingsProvider V4Settings
        {
            get { return new EVVOTIASettingsProvider(V4UserProfilePath, V4UserProfilePath); }
        }

        /// <summary>Whether there is a V4 profile, that is its USER.INI.</summary>
        public static bool ShouldMigrateV4Settings()
        {
            return Directory.Exists(V4UserProfilePath) && Directory.GetFiles(V4UserProfilePath)
                .Any(f => string.Equals(Path.GetFileName(f), "user.ini", StringComparison.OrdinalIgnoreCase));
        }

        public static void CopyV4UserProfile(string userPath)
        {
            Copy(V4UserProfilePath, userPath, true);
        }

        /// <summary>The V4 support files' folder, environment variables expanded.</summary>
        public static string GetV4SupportFilesPath()
        {
            string path = V4Settings.Query<string>(SourceSettings.User, "User", "SUPPORTFILESPATH");
            return Environment.ExpandEnvironmentVariables(string.IsNullOrEmpty(path) ? "%USERPROFILE%\\EVVOTIA\\" : path);
        }

        public static void CopyV4SupportFiles(string supportFilesPath)
        {
            Copy(GetV4SupportFilesPath(), supportFilesPath, true);
        }

        public static void CopyV4WorkbookFiles(string workbookPath)
        {
            string workbooks = V4Settings.Query<string>(SourceSettings.User, "User", "EvvotiaWorkbookPath");
            Copy(string.IsNullOrEmpty(workbooks) ? Path.Combine(LocalPath(GetV4SupportFilesPath()), "Workbooks") : workbooks,
                workbookPath, true);
        }

        /// <summary>
        /// Copies the V4 profile into the template's UserProfileFolder, from which the users'
        /// profiles are filled; nothing when there is no V4 profile or no template.
        /// </summary>
        public static void CopyV4SettingsToTemplate()
        {
            string template = new EVVOTIASettingsProvider().TemplateProfilePath;
            if (template != null && ShouldMigrateV4Settings())
            {
                Copy(V4UserProfilePath, template, true);
            }
        }

        public static void CopyV5UserProfileFromTemplate()
        {
            var settings = new EVVOTIASettingsProvider();
            if (settings.TemplateProfilePath != null)
            {
                Copy(settings.TemplateProfilePath, settings.UserPath, false);
            }
        }

        public static void CopyV5SupportFilesFromTemplate()
        {
            var settings = new EVVOTIASettingsProvider();
            if (settings.TemplateProfilePath != null)
            {
                Copy(Path.Combine(Path.GetDirectoryName(settings.TemplateProfilePath), "SupportFilesFolder"),
                    settings.SupportFilesPath, false);
            }
        }

        /// <summary>Whether a V5 client process runs; processes names those running.</summary>
        public static bool IsV5Running(out string[] processes)
        {
            processes = V5Processes.Where(IsRunning).ToArray();
            return processes.Length > 0;
        }

        private static bool IsRunning(string processName)
        {
            Process[] running = Process.GetProcessesByName(processName);
            foreach (Process process in running)
            {
                process.Dispose();
            }
            return running.Length > 0;
        }

        /// <summary>
        /// Copies the folder's tree into the target, creating its folders; a file already there is
        /// replaced only when overwrite is set. Nothing is copied when the source is missing or is
        /// the target, and a target inside the source is not copied into itself.
        /// </summary>
        private static void Copy(string source, string target, bool overwrite)
        {
            string from = FullPath(source);
            string to = FullPath(target);
            if (!Directory.Exists(from) || string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            Directory.CreateDirectory(to);
            foreach (string folder in Directory.GetDirectories(from, "*", SearchOption.AllDirectories).Where(f => !IsIn(f, to)))
            {
                Directory.CreateDirectory(Path.Combine(to, folder.Substring(from.Length + 1)));
            }
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories).Where(f => !IsIn(f, to)))
            {
                string copy = Path.Combine(to, file.Substring(from.Length + 1));
                // The file names match without regard to case, as on Windows.
                copy = Directory.GetFiles(Path.GetDirectoryName(copy))
                    .FirstOrDefault(f => string.Equals(f, copy, StringComparison.OrdinalIgnoreCase)) ?? copy;
                if (overwrite || !File.Exists(copy))
                {
                    File.Copy(file, copy, true);
                }
            }
        }

        private static bool IsIn(string path, string folder)
        {
            return path.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private static string FullPath(string path)
        {
            return Path.GetFullPath(LocalPath(path)).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>A Windows path as the settings hold it, for this system.</summary>
        private static string LocalPath(string path)
        {
            return Environment.ExpandEnvironmentVariables(path).Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
