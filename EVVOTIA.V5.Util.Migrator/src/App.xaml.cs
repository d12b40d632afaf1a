/*
 * A WPF application that performs one maintenance action chosen by its command-line argument and
 * then shuts down without showing a window. With "-migrateV4" it seeds the template from V4
 * settings, stores a UI language and the licence-copy flag, then moves the current user's V4
 * profile, support files and workbooks into V5. "-reset" deletes the V5 user profile, rebuilds it
 * from the template and keeps the licence files across the rebuild by parking them in the temp
 * folder. Every other argument, including none, ends by copying the template profile and support
 * files. All settings reads and writes go through one shared provider instance.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using EVVOTIA.V5.Setup.Utility;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using log4net;

namespace EVVOTIA.V5.Util.Migrator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// One logger for the class, named after the declaring type, so every message from the
        /// migrator is tagged with it.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Single settings provider used by every method, so a path assigned to it in one step is
        /// what later steps in the same run read back.
        /// </summary>
        private IJATOSettingsProvider _evvotiaSettings = new EVVOTIASettingsProvider();

        #region Private Methods


        /// <summary>
        /// Migrates V4 user settings to user profiles for V5 applications.
        /// </summary>
        private void MigrateV4Settings()
        {
            Log.Info("Migrating V4 Setting...");

            string supportFilesPath = _evvotiaSettings.SupportFilesPath;

            // When the installer reports that no V4 migration is needed, only the log line above
            // is written.
            if (Installer.ShouldMigrateV4Settings())
            {
                //// Copy  V4 user profile from {{USERLOCATION}}
                Installer.CopyV4UserProfile(_evvotiaSettings.UserPath);

                // Exact, case-sensitive comparison against the expanded default, so a V4 path that
                // differs only in case or trailing backslash is treated as customised.
                if (Installer.GetV4SupportFilesPath() !=
                    System.Environment.ExpandEnvironmentVariables("%USERPROFILE%\\EVVOTIA\\"))
                {
                    // {{SUPPORTFILESLOCATION}} has been customised change it in the V5
                    _evvotiaSettings.SupportFilesPath = Installer.GetV4SupportFilesPath();
                }
                else
                {
                    // If V4 support path is default - JV4-789 -  V5 Support Files path should be {{USERPROFILE}}\EVVOTIA
                    _evvotiaSettings.SupportFilesPath = _evvotiaSettings.DefaultSupportFilesPath;
                }

                // Runs after the support path is settled so that the copy target matches the path
                // written into the settings below.
                Installer.CopyV4SupportFiles(_evvotiaSettings.SupportFilesPath);

                // EVVOTIA_V5 - Backup V4 WorkbookFile
                Installer.CopyV4WorkbookFiles(_evvotiaSettings.WorkbookPath);

                _evvotiaSettings.Set(SourceSettings.User, "User", "SUPPORTFILESPATH", _evvotiaSettings.SupportFilesPath);

                _evvotiaSettings.Set(SourceSettings.User, "Licence Control", "LicencePath", _evvotiaSettings.UserPath);
                _evvotiaSettings.Set(SourceSettings.User, "Value Analysis", "LocationOfSupportFiles", _evvotiaSettings.SupportFilesPath);
                // Derived from the support path, e.g. a support path of D:\Support gives
                // D:\Support\VFReports.
                _evvotiaSettings.Set(SourceSettings.User, "User", "VFReportsPath", Path.Combine(_evvotiaSettings.SupportFilesPath, "VFReports"));

                // Fallback used whenever the stored language name does not have exactly four
                // dot-separated parts.
                string uiLanguage = "en-IN";

                // this is required for setup but setup don't have reference to EVVOTIA.V5.Shared.UI.Languages
                string fullLanguageName = _evvotiaSettings.Query(SourceSettings.User, "Modules32", "Language", "");

                // An empty stored value splits into one part, so the fallback stays; for a name
                // like a.b.c.d the third part "c" is upper-cased to "C" before conversion.
                var s = fullLanguageName.Split('.');
                if (s.Length == 4)
                    uiLanguage = LanguageHelper.ConvertEVVOTIALanguageToISO(s[2].ToUpper());

                _evvotiaSettings.Set(SourceSettings.User, "User", "UILanguage", uiLanguage);
            }
        }

        /// <summary>
        /// Calls the installer to copy the V5 user profile template first, then the support files
        /// template.
        /// </summary>
        private void CopyFromTemplate()
        {
            Installer.CopyV5UserProfileFromTemplate();
            Installer.CopyV5SupportFilesFromTemplate();
        }
        /// <summary>
        /// Resets V5 user settings
        /// </summary>
        private void ResetV5Settings()
        {
            // Any failure below, including a failed licence copy or move, lands in the catch,
            // which logs and shows the failure notification.
            try
            {
                string[] processes;
                // The names of the running processes come back through the out parameter and are
                // joined with commas for the notification.
                if (Installer.IsV5Running(out processes))
                {
                    Log.Info("V5 components is running. Could not reset V5 settings.");
                    StylesManager.ShowNotification<Window>(null, Messages.JATOV5UTIL0065, new object[] { string.Join(",", processes) });
                    return;
                }

                Log.Info("Resetting V5 User settings...");

                // A null result means no licence number is stored, so the backup and restore steps
                // are both skipped.
                int? licNum = _evvotiaSettings.Query<int?>(SourceSettings.User, "Licence Control", "LicenceNo", null);

                if (licNum != null)
                {
                    Log.InfoFormat("Backing up the licence {0} ...", licNum);

                    // For licence number 42 this gives "LC42.enc".
                    var licFilename = "LC" + licNum.Value + ".enc";

                    // Copies to the temp folder with overwrite enabled, so a leftover file from an
                    // earlier run does not stop the backup.
                    File.Copy(Path.Combine(_evvotiaSettings.LicencePath, licFilename),
                        Path.Combine(Path.GetTempPath() + licFilename), true);

                    var lic1Path = Path.Combine(_evvotiaSettings.LicencePath, "lic1.enc");

                    File.Copy(lic1Path,
                        Path.Combine(Path.GetTempPath() + "lic1.enc"), true);

                    Log.InfoFormat("The licence {0} has been backed up", licNum);
                }

                // Deletion is tried up to five times with a one-second pause after each failure;
                // after the fifth failure the loop ends without throwing and the template copy
                // still runs.
                var retryCount = 5;
                do
                    try
                    {
                        Log.Info("Deleting V5 User profile...");
                        Directory.Delete(_evvotiaSettings.UserPath, true);
                        Log.Info("V5 User profile deleted");
                        break;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to delete V5 User settings", e);
                        retryCount--;
                        System.Threading.Thread.Sleep(1000);
                    }
                while (retryCount > 0);


                Installer.CopyV5UserProfileFromTemplate();

                // The licence files are moved back only after the template copy has recreated the
                // profile, and LicenceNo is then written again into the recreated settings.
                if (licNum != null)
                {
                    Log.InfoFormat("Restoring the licence {0} ...", licNum);

                    var licFilename = "LC" + licNum.Value + ".enc";

                    File.Move(Path.Combine(Path.GetTempPath() + licFilename),
                        Path.Combine(_evvotiaSettings.LicencePath, licFilename));

                    File.Move(Path.Combine(Path.GetTempPath() + "lic1.enc"),
                        Path.Combine(_evvotiaSettings.LicencePath, "lic1.enc"));

                    _evvotiaSettings.Set(SourceSettings.User, "Licence Control", "LicenceNo", licNum.Value);

                    Log.InfoFormat("The licence {0} has been restored", licNum);
                }
                StylesManager.ShowNotification<Window>(null, Messages.JATOV5UTIL0067);
                Log.Info("V5 User settings has been reset successfully");
            }
            catch (Exception e)
            {
                StylesManager.ShowNotification<Window>(null, Messages.JATOV5UTIL0066);
                Log.Error("Failed to reset V5 User settings", e);
            }
        }





        #endregion  Private Methods

        /// <summary>
        /// Startup handler that picks the action from the arguments; only a single recognised
        /// argument triggers migrate, reset or the database actions.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Log.InfoFormat("Migrator tool has started. Command line arguments {0}",
                    (e.Args != null && e.Args.Count() > 0) ? string.Join(" ", e.Args) : "");

                // Migrate V4 settings case - launch from setup exe
                if (e.Args.Count() == 1 && e.Args[0] == "-migrateV4")
                {
                    // Probably executed from setup.exe - work out what user settings have been created by setup executable and copy them to
                    // template directory
                    Installer.CopyV4SettingsToTemplate();

                    //Load user setting from template
                    string uiLanguage = "en-IN";

                    // this is required for setup but setup don't have reference to EVVOTIA.V5.Shared.UI.Languages
                    string fullLanguageName = _evvotiaSettings.Query(SourceSettings.Template, "Modules32", "Language", "");

                    // Same four-part parsing as in MigrateV4Settings, but read from and written to
                    // the template settings instead of the user settings.
                    var s = fullLanguageName.Split('.');
                    if (s.Length == 4)
                        uiLanguage = LanguageHelper.ConvertEVVOTIALanguageToISO(s[2].ToUpper());

                    _evvotiaSettings.Set(SourceSettings.Template, "User", "UILanguage", uiLanguage);

                    //// allow to copy licence
                    _evvotiaSettings.Set(SourceSettings.Config, "Configuration", "AllowCopyLicence", true);

                    // The current user's V4 profile, support files and workbooks into V5.
                    MigrateV4Settings();
                }
                else
                {
                    // "-reset", "-db", "-dbrestore" and any other or missing argument all fall
                    // through to the template copy below.
                    if (e.Args.Count() == 1 && e.Args[0] == "-reset")
                    {
                        ResetV5Settings();
                    }
                    else if (e.Args.Count() == 1 && e.Args[0] == "-db")
                    {
                        // For DEBUG purposes only. DON'T document.
                        new DatabaseMigrator().Migrate(_evvotiaSettings.EvvotiaPath);
                    }
                    else if (e.Args.Count() == 1 && e.Args[0] == "-dbrestore")
                    {
                        // For DEBUG purposes only. DON'T document.
                        new DatabaseMigrator().Rollback(_evvotiaSettings.EvvotiaPath);
                    }

                    // Also runs after a reset, which has already copied the user profile template
                    // itself.
                    CopyFromTemplate();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged here; no notification is shown for this path.
                Log.Error("Exception ", ex);
            }
            finally
            {
                // Runs whether or not an action failed, so the process always exits after one
                // pass.
                this.Shutdown();
            }
        }
    }
}
