/*
 * Starts the viewer from the command line. The first argument becomes the URL of a
 * BrowserViewModel, which StylesManager.Show displays in MainWindow. The application shuts down
 * once that call returns or throws.
 */
using EVVOTIA.V5.Shared.UI.Styles;
using log4net;
using System;
using System.Windows;

namespace EVVOTIA.V5.UI.DefOfSpecs
{
    public partial class App : Application
    {
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Only the first argument is used, and any others are ignored. With no arguments
                // nothing is shown and only an error is logged.
                if (e.Args.Length > 0)
                {
                    Log.InfoFormat("Definition of Specifications Viewer has been started URL={0}", e.Args[0]);
                    var enviromentParameters = new BrowserViewModel() { Url = e.Args[0] };
                    StylesManager.Show<BrowserViewModel, MainWindow>(IntPtr.Zero, enviromentParameters, true);
                }
                else
                {
                    Log.Error("Definition of Specifications Viewer not started. No URL specified");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception ", ex);
            }
            finally
            {
                // Close the app
                Shutdown();
            }
        }
    }
}
