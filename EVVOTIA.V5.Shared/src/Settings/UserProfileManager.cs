using System;
using System.IO;

namespace EVVOTIA.V5.Shared.Settings
{
    /// <summary>
    /// The user's profile folder, which holds user.ini and the LICENCE folder (the settings'
    /// UserPath). A new profile starts as a copy of the template profile's UserProfileFolder when
    /// evvotia.ini's [User] UserTemplate names one.
    /// </summary>
    public static class UserProfileManager
    {
        /// <summary>
        /// Creates the current user's profile folder unless it exists.
        /// </summary>
        public static void CreateUserProfile()
        {
            var settings = new EVVOTIASettingsProvider();
            if (Directory.Exists(settings.UserPath))
            {
                return;
            }
            Directory.CreateDirectory(settings.UserPath);
            string template = settings.TemplateProfilePath;
            if (template != null && Directory.Exists(template))
            {
                Copy(template, settings.UserPath);
            }
        }

        public static string GetUserProfilePath()
        {
            return new EVVOTIASettingsProvider().UserPath;
        }

        /// <summary>
        /// The named user's profile: the current user's, with the home folder replaced by the
        /// named user's, which lies beside the public profile (%PUBLIC%), or else beside the
        /// current user's home.
        /// </summary>
        public static string GetUserProfilePath(string userName)
        {
            string path = GetUserProfilePath();
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (string.Equals(userName, Environment.UserName, StringComparison.OrdinalIgnoreCase)
                || !path.StartsWith(home, StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }
            string users = Path.GetDirectoryName(Environment.GetEnvironmentVariable("PUBLIC") ?? home);
            return Path.Combine(users, userName) + path.Substring(home.Length);
        }

        public static bool UserProfileExists(string userName)
        {
            return Directory.Exists(GetUserProfilePath(userName));
        }

        private static void Copy(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                Copy(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }
    }
}
