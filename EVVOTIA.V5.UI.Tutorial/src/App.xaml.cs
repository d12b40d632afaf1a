/*
 * Starts the tutorial viewer. The startup handler points the settings provider at the user profile
 * path and, when "-prompt" is passed, asks before continuing. It then shows MainWindow bound to a
 * BrowserViewModel whose URL is the tutorial address for the current UI language. Exceptions are
 * logged rather than rethrown, and the application shuts down on every path.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Windows;

using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using log4net;

namespace EVVOTIA.V5.UI.Tutorial;
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private void App_Startup(object sender, StartupEventArgs e)
    {
        try
        {
            Log.Info("EVVOTIA V5 Tutorial Viewer has been started");

            //initialize the settings provider with the location of the settings file
            string settingPath = UserProfileManager.GetUserProfilePath();
            // A null or empty profile path leaves UISettings.SettingsProvider as it was.
            if (!String.IsNullOrEmpty(settingPath))
            {
                var provider = new EVVOTIASettingsProvider(null, settingPath);
                UISettings.SettingsProvider = provider;
            }

            //-prompt
            if (e.Args.Length > 0)
            {
                // Only an exact, case-sensitive "-prompt" argument triggers the prompt.
                if (e.Args.Any(a => a == "-prompt"))
                {
                    // Any answer other than Yes ends the app before the window is built.
                    if (StylesManager.ShowNotification<Window>(null, 10000, null, "", true) != MessageBoxResult.Yes)
                    {
                        this.Shutdown();
                        return;
                    }
                }
            }

            BrowserViewModel vm = new BrowserViewModel()
            {
                Url = HelpManager.GetTutorialUrl(UISettings.ISOLanguage)
            };
            StylesManager.Show<BrowserViewModel, MainWindow>(IntPtr.Zero, vm, true, false);
        }
        catch (Exception ex)
        {
            Log.Error("Exception ", ex);
        }
        finally
        {
            // Runs after the early return, after an exception and after Show returns.
            this.Shutdown();
        }
    }
}
