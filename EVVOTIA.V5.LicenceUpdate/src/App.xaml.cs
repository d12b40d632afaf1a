/*
 * Handles one run of the licence update tool, choosing the path from the command-line arguments.
 * With exactly two arguments where the first is "L", it reads the installed licence and writes it
 * down an anonymous pipe whose handle is the second argument. Otherwise a named mutex decides
 * whether this is the first instance. A first instance either installs the file silently (second
 * argument "S") or shows the update window. A later instance brings the running window forward and
 * sends it the file path through WM_COPYDATA. Shutdown is passed to ExecuteSafely.WithFinally as
 * the closing delegate.
 */
using EVVOTIA.V5.LicenceUpdate.ViewModel;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.Common;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using EVVOTIA.V5.V5Monitor.Shared;
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static EVVOTIA.V5.Shared.UI.Styles.UtiHelper.Win32;
using HtmlEncode = System.Web.HttpUtility;

namespace EVVOTIA.V5.LicenceUpdate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Names the instance mutex in the Local\ namespace, so the single-instance check applies
        /// within one Windows session.
        /// </summary>
        private const string AppGuid = "66C4EF5F-6066-4AC8-824E-8975195B757B";
        private string[] _args;
        private bool _runInSilentMode;
        private LicenceFileUpdateViewModel _viewModel;
        /// <summary>
        /// Kept in a field so the mutex handle stays referenced while this instance runs; it is set
        /// to null when another process already owns it.
        /// </summary>
        private Mutex _instanceMutex;

        /// <summary>
        /// Handles the command line arguments and starts the requested licence operation.
        /// </summary>
        /// <param name="sender">Object that has sent the event.</param>
        /// <param name="e">Startup event information.</param>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // Reads the log4net section of the exe's .config, which writes LicenceUpdate.log.
            log4net.Config.XmlConfigurator.Configure();

            // Runs before any argument handling, so "L" requests create the user profile too.
            UserProfileManager.CreateUserProfile();
            ExecuteSafely.WithFinally(_Log, () =>
            {
                // The helper methods read this field rather than e.Args, so it must be set before
                // any of them is called.
                _args = e.Args;

                // An "L" request only reads the installed licence and is answered even while a
                // first instance is open; otherwise only the first instance does any licence
                // work, and a second one just brings the running window forward.
                if (IsLicInfoRequested() || !IsLicenceUpdateRunning())
                {
                    if(IsLicInfoRequested())
                    {
                        LicenceManager manager = new LicenceManager();
                        UserLicence license = manager.GetLicence();

                        // For arguments { "L", "1234" }, "1234" is the client handle of the pipe
                        // the calling process reads from.
                        SendLicence(_args[1], license);

                        return;
                    }

                    // Must run before the branch below, which reads _runInSilentMode.
                    DetectSilentMode();
                    if(_runInSilentMode)
                    {
                        ValidateInSilence();
                    }
                    else
                    {
                        Validate();
                    }
                }
                else
                {
                    // FindWindow matches the exact title, so this lookup must give the same text
                    // the running window shows.
                    Activate(LanguageManager.GetLanguageString("KeyLicenceFileUpdate"));
                }
            }, () =>
            {
                Shutdown();
            });
        }

        private void SendLicence(string clientHandle, UserLicence licence)
        {
            using (PipeStream stream = new AnonymousPipeClientStream(PipeDirection.Out, clientHandle))
            {
                try
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.AutoFlush = true;
                        // The reader gets two lines: "SYNC", then "LicenceNo:LicenceCode", e.g.
                        // "42:AB12" for licence 42 with code AB12.
                        writer.WriteLine("SYNC");
                        // Waits until the reader has taken "SYNC" before the licence line is
                        // written; Mono's pipes have no drain, and the reader reads line by line.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                            stream.WaitForPipeDrain();
                        writer.WriteLine($"{licence.LicenceNo}:{licence.LicenceCode}");
                    }
                }
                catch (IOException ex)
                {
                    // The error is only logged, so the startup handler still returns and shuts
                    // down.
                    _Log.Error("[SERVER] Error: {0}", ex);
                }
            }
        }


        /// <summary>
        /// Activates the main desktop window for this application to the top level.
        /// </summary>
        /// <param name="title">Title of the window to show.</param>
        private void Activate(string title)
        {
            // A zero handle means no window with that title exists, and nothing is sent.
            IntPtr hWnd = Win32.FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
            {
                Win32.SetForegroundWindow(hWnd);

                // The path is forwarded only if the first argument names an existing file.
                if (_args.Length > 0 && File.Exists(_args[0]))
                {
                    IntPtr copyDataBuffer = IntPtr.Zero;
                    Win32.COPYDATASTRUCT stuff = new Win32.COPYDATASTRUCT();
                    stuff.dwData = new IntPtr(2);
                    // Counts the terminating null that StringToHGlobalAnsi appends: for
                    // single-byte characters "C:\a.enc" is 8 characters, so 9 bytes.
                    stuff.cbData = _args[0].Length + 1;
                    stuff.lpData = Marshal.StringToHGlobalAnsi(_args[0]);
                    // The structure is copied to unmanaged memory because WM_COPYDATA takes a
                    // pointer to it in lParam.
                    copyDataBuffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(stuff));
                    Marshal.StructureToPtr(stuff, copyDataBuffer, false);
                    // SendMessage waits until the target window has handled the message, so the
                    // buffers are still valid while it reads them.
                    Win32.SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, copyDataBuffer); // Send the licence file path to the running instance
                }
            }
        }

        private bool IsLicenceUpdateRunning()
        {
            MutexSecurity security = new MutexSecurity();
            // Grants the built-in Users group full control of the mutex.
            security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null)
                , MutexRights.FullControl, AccessControlType.Allow));

            // initiallyOwned is true; isNewInstance comes back false when another process already
            // created a mutex with this name.
            _instanceMutex = new Mutex(true, @"Local\" + AppGuid, out var isNewInstance);
            _instanceMutex.SetAccessControl(security);

            if (!isNewInstance)
            {
                _instanceMutex = null;
                return true;
            }

            GC.Collect();
            return false;
        }

        private bool IsLicInfoRequested()
        {
            // Case-insensitive and needs exactly two arguments, so "l 99" matches and "L" alone
            // does not.
            return _args.Length == 2 && _args[0].ToUpper().Equals("L");
        }

        private void DetectSilentMode()
        {
            // The licence file path is then the first argument, e.g. { "C:\lic.enc", "s" }.
            _runInSilentMode = _args.Length == 2 && _args[1].ToUpper().Equals("S");
        }

        private void ValidateInSilence()
        {
            // Silent mode shows no window, so failures are only written to the log.
            if (_args.Length == 0)
            {
                _Log.Error("Licence file path is missing. Please rectify the parameter before executing a silent licence update.");
                return;
            }

            if (!File.Exists(_args[0]))
            {
                _Log.Error("The Licence File doesn't exist. Please rectify the parameter before executing a licence update.");
                return;
            }

            // The install runs on a pool thread; each .Result read below blocks until it finishes
            // and rethrows any failure as an AggregateException.
            Task<LicenceValidationResult> validateAndInstallTask = Task.Run(
                () => new LicenceManager().InstallAndValidate(_args[0]));

            IJATOSettingsProvider settingsProvider = new EVVOTIASettingsProvider();

            // When no client path is configured, the user setting "ShowSystemLicence" in section
            // "DU" is set to true.
            if (string.IsNullOrEmpty(settingsProvider.V5ClientPath))
            {
                settingsProvider.Set<bool>(SourceSettings.User, "DU", "ShowSystemLicence", true);
            }

            // HTML-encoded with line breaks turned into spaces, so the path and message stay on
            // one log line.
            _Log.Info(HtmlEncode.HtmlEncode($"License file {_args[0]} update result: {(validateAndInstallTask.Result.IsValid ? "Is Valid" : "Is Invalid")} - {Tools.GetNotificationTranslation(LicenceFileUpdateViewModel.NotificationManager, validateAndInstallTask.Result.MessageCode, validateAndInstallTask.Result.MessageInformation)}".Replace('\n', ' ').Replace('\r',' ')));

            if (validateAndInstallTask.Result.IsValid)
            {
                LicenceManager licenceManager = new LicenceManager();
                UserLicence licence = licenceManager.GetLicence();

                // Only after a valid install is the licence read back and its number and code
                // passed to Client.SendLicenceCode.
                Client.SendLicenceCode(licence.LicenceNo, licence.LicenceCode);
            }
        }

        private void Validate()
        {
            // Uses an empty path when there are no arguments; the view model's FilePath setter
            // starts validation straight away.
            _viewModel = LicenceFileUpdateViewModel.Get(_args.Length > 0 ? _args[0] : string.Empty, new FileExplorer());
            StylesManager.Show<LicenceFileUpdateViewModel,View.UpdateWindow>(null, _viewModel, true, false);

            // Logs FilePath after Show returns; for an empty path that property gives the
            // translated placeholder text.
            _Log.InfoFormat("Updated licence with file {0}.", HtmlEncode.HtmlEncode(_viewModel.FilePath.Replace('\n',' ').Replace('\r', ' ')));
        }
    }
}
