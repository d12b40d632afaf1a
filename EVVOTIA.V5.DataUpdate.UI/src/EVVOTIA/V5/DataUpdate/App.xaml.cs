/*
 * Starts the data update desktop app and handles its shutdown. OnStartup sets the UI language,
 * hooks the dispatcher exception handler, configures logging and prepares the user profile. It
 * then launches the tutorial unless told not to and checks the licence, waiting on the licence
 * update tool when the licence is invalid. After that it starts the controller with a new
 * MainViewModel, shows the main window bound to it and asks for stats consent. Both the unhandled
 * exception handler and App_Exit shut down the data layer service.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using EVVOTIA.V5.DataUpdate.UI;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.ViewModel;
using log4net;
using System.Windows.Threading;
using System.Reflection;
using System.Globalization;
using System.Windows.Markup;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.DataUpdate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A single static logger shared by the whole app; it is keyed to the MainWindow type
        /// rather than App.
        /// </summary>
        public static readonly ILog Logger = LogManager.GetLogger(typeof(MainWindow));
        /// <summary>
        /// Read once, when the type is first used, and only appears in the welcome log line.
        /// </summary>
        public static readonly string UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;   

        /// <summary>
        /// The steps run strictly in order, so the main window can appear only after any licence
        /// update run has finished.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            //This must be set in your app otherwise the language strings will not be set properly.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            // Hooked first, so exceptions on the UI thread in the later startup steps reach the
            // handler.
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // Logging is configured before the first log call below; without it, the welcome line
            // is not written anywhere.
            log4net.Config.XmlConfigurator.Configure();
            Logger.Info("Welcome " + UserName + " to Data Update UI.");

            //Create default user profile path on current User Application path.
            UserProfileManager.CreateUserProfile();

            // Matching ignores case, so args {"-SystemSettings"} gives true. This skips the
            // tutorial launch and is passed on to MainViewModel.
            bool startedFromTutorial = e.Args.Length > 0 && e.Args.Any(p => p.Equals("-systemsettings", StringComparison.OrdinalIgnoreCase));

            //Path to the tutorial.
            string path = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "EVVOTIA.V5.UI.Tutorial.exe");

            // The tutorial starts with "-prompt" and is not waited for. If it fails to start, the
            // error is only logged.
            if (!startedFromTutorial)
            {
                //TFS442786 - Start the tutorial if not yet called elsewhere (e.g. Licence Update)
                StartProcessWithArguments(path, "-prompt");
            }
            //TFS 480638 - Ensure user settings file exists in "userprofile" while creates element of type "LicenceManager"
            LicenceManager _licenceManger;
            EVVOTIASettingsProvider userSettingsProvider;
            // When the profile path is null or empty, the settings provider setup and the licence
            // check are both skipped.
            string userProfilePath = UserProfileManager.GetUserProfilePath();
            if (!string.IsNullOrEmpty(userProfilePath))
            {
                // This provider becomes the global UISettings provider and also supplies
                // V5ClientPath for the licence update tool.
                userSettingsProvider = new EVVOTIASettingsProvider(null, userProfilePath);
                UISettings.SettingsProvider = userSettingsProvider;
                _licenceManger = new LicenceManager(userSettingsProvider);

                // With an invalid licence, the licence update tool runs with a visible window and
                // startup blocks until it exits. The licence is not checked again afterwards.
                if (!_licenceManger.IsLicenceNumberValid())
                {
                    //TFS 480638 : Invalid Licence-Start LU
                    StartV5Process(Path.Combine(userSettingsProvider.V5ClientPath, "EVVOTIA.V5.LicenceUpdate.exe"), true);
                }
            }

            MainViewModel MainVM = new MainViewModel(startedFromTutorial);
            // The controller is started with the view model before any window exists.
            DependencyFactory.Resolve<EVVOTIA.V5.DataUpdate.UI.Interface.IDataUpdateController>().Start(MainVM);


//This must be set in your app otherwise the language strings will not be set properly.
LanguageManager.SetLanguage(UISettings.ISOLanguage);

// The window is bound to the same view model that the controller was given.
var mw = new MainWindow
            {
                DataContext = MainVM
            };
            StylesManager.Show(mw, MainVM, false, false);

            //TFS403254:
            StatsUserAcceptance();
            // The base startup runs last, after the window is shown and consent has been asked.
            base.OnStartup(e);
        }

        /// <summary>
        /// Ask usage stats accetance if needed
        /// </summary>
        private void StatsUserAcceptance()
        {
            UI.Interface.IDataLayerService helper = UI.Helper.DependencyFactory.Resolve<UI.Interface.IDataLayerService>();
            bool channelState = helper.IsChannelStateOK();
            Logger.Info("isDUServiceRunning " + channelState.ToString());
            // If the channel is not OK, nothing is asked or saved, so an unset setting stays unset
            // for a later start.
            if (channelState)
            {
                bool? statsSetting = helper.GetStatsSetting();
                // Null means no answer has been stored yet; a saved true or false skips the
                // dialog.
                if (!statsSetting.HasValue)
                {
                    bool statsAccepted = false;
                    statsAccepted = StylesManager.ShowStatsConsentDialog(true);
                    helper.SaveStatsSetting(statsAccepted);
                }
            }
        }

        /// <summary>
        /// This method will do the actual execution of an executable. 
        /// </summary>
        /// <param name="fileName">File name with path of the executable.</param>
        /// <param name="hasWindow">whether needs window to be displayed or not.</param>
        private void StartV5Process(string fileName, bool hasWindow)
        {
            // hasWindow selects a Normal or a Hidden window style.
            var importer = new System.Diagnostics.ProcessStartInfo { FileName = fileName, WindowStyle = hasWindow ? System.Diagnostics.ProcessWindowStyle.Normal : System.Diagnostics.ProcessWindowStyle.Hidden };
            try
            {
                Logger.DebugFormat("Starting {0}", fileName);
                using (var process = System.Diagnostics.Process.Start(importer))
                {
                    // Blocks the calling thread, which is the UI thread during startup, until the
                    // process exits.
                    process.WaitForExit();
                    Logger.DebugFormat("{0} exited with code {1}", importer.FileName, process.ExitCode);
                }
            }
            catch (Exception ex)
            {
                // Start failures, such as a missing file, are logged at Info level and swallowed,
                // so startup continues.
                Logger.InfoFormat("Unable to start {0}. {1}", importer.FileName, ex.Message);
            }
        }

        private void StartProcessWithArguments(string fileName, string arguments)
        {
            var importer = new System.Diagnostics.ProcessStartInfo { FileName = fileName, Arguments = arguments };
            try
            {
                // Fire and forget: the started process is neither awaited nor monitored.
                System.Diagnostics.Process.Start(importer);
            }
            catch (Exception ex)
            {
                Logger.InfoFormat("Unable to start {0}. {1}", importer.FileName, ex.Message);
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The exception is logged first, then the user is notified, then the data layer
            // service is shut down.
            Logger.Error("Unhandled exception occurred", e.Exception);
            StylesManager.ShowNotification(IntPtr.Zero, UI.Properties.Message_en.Message_EVVOTIAError, null, LanguageManager.GetLanguageString("KeyJATOV5DataUpdate"), false);
            DependencyFactory.Resolve<EVVOTIA.V5.DataUpdate.UI.Interface.IDataLayerService>().ShutDown();

        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            // Shuts the data layer service down on a normal exit as well.
            DependencyFactory.Resolve<EVVOTIA.V5.DataUpdate.UI.Interface.IDataLayerService>().ShutDown();
        }
    }
}
