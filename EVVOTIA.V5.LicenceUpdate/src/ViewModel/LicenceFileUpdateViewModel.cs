/*
 * Backs the licence update window: each assignment to FilePath starts a two-stage check. A pool
 * task checks the .enc suffix and whether the file exists. If both pass, a dedicated STA thread
 * installs and validates the licence through LicenceManager, adjusts settings, sends usage
 * statistics and, when valid, the licence code. Both stages write the shared _isInProgress,
 * _isInError, _isFirstInstall and _isValid flags and Message, then raise change notifications for
 * the bound view. Instances are created only through Get.
 */
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Settings.Manager;
using EVVOTIA.V5.Shared.Settings.Model;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.Common;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using EVVOTIA.V5.V5Monitor.Shared;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.LicenceUpdate.ViewModel
{
    public class LicenceFileUpdateViewModel : ViewBaseModel<LicenceFileUpdateViewModel>
    {
        /// <summary>
        /// Static, so App uses the same instance to translate silent-mode results.
        /// </summary>
        public static NotificationManager NotificationManager = new NotificationManager(null);
        private bool _isValid;
        private bool _isInProgress;
        private bool _isInError;
        private string _filePath = string.Empty;
        private string _message = string.Empty;
        private bool _filePathIsValid;
        /// <summary>
        /// Set when the path fails the .enc check. An empty path reads as placeholder text 61032,
        /// so a start without a file lands here unless that text ends in .enc.
        /// </summary>
        private bool _isFirstInstall;

        public string FilePath
        {
            // Empty is replaced by translated text, so FileName and IsWellformed see that text
            // rather than an empty string.
            get => _filePath.Equals(string.Empty) 
                ? Tools.GetNotificationTranslation(NotificationManager, 61032) 
                : _filePath;
            set
            {
                _filePath = value;
                NotifyPropertyChanged("FilePath");
                NotifyPropertyChanged("FileName");
                // Every assignment restarts validation, including one with the same value.
                InstallAndValidate();
            }
        }

        public string FileName => Path.GetFileName(FilePath);

        public RelayCommand OpenFileDialogCommand { get; private set; }

        public bool IsValid => _isValid;

        public bool IsFirstInstall => _isFirstInstall;

        public bool IsInProgress => _isInProgress;

        public bool IsInError => _isInError;

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Constant false, so its change notifications never alter the view.
        /// </summary>
        public bool CanManuallyValidate => false;

        public RelayCommand ManualValidationCommand { get; private set; }

        private IFileExplorer _fileExplorer;

        private LicenceFileUpdateViewModel()
        {
        }

        private LicenceFileUpdateViewModel(string filePath, IFileExplorer fileExplorer)
            : this()
        {
            OpenFileDialogCommand = new RelayCommand(OpenFileDialog);
            ManualValidationCommand = new RelayCommand(ManualValidation);
            // Assigning FilePath here starts the first validation while the view model is being
            // built.
            FilePath = filePath;
            _fileExplorer = fileExplorer;
        }

        /// <summary>
        /// Runs func on a new STA thread rather than the pool; the TaskCompletionSource carries its
        /// result, or its exception, into the returned task.
        /// </summary>
        public static Task<T> StartSTATask<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            Thread thread = new Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            return tcs.Task;
        }

        /// <summary>
        /// The OK command stays disabled unless the path ends in .enc.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            return IsWellformed();
        }

        public static LicenceFileUpdateViewModel Get(string filePath, IFileExplorer fileExplorer)
        {
            return new LicenceFileUpdateViewModel(filePath, fileExplorer);
        }

        /// <summary>
        /// Installs and validates the current licence file agains the server.
        /// </summary>
        private void InstallAndValidate()
        {
            // Flags are cleared before the check; IsInError and IsFirstInstall are only announced
            // in the continuation.
            _isInError = _filePathIsValid = _isFirstInstall = false;
            _isInProgress = true;
            NotifyPropertyChanged("IsInProgress");

            Task.Factory.StartNew(() =>
               {
                   // "lic.txt" gives message 61033 and first-install state; a missing "C:\x.enc"
                   // gives 61034 and the error state.
                   if (!IsWellformed())
                   {
                       Message = Tools.GetNotificationTranslation(NotificationManager, 61033);
                       _isFirstInstall = true;
                   }
                   else if (!File.Exists(FilePath))
                   {
                       Message = Tools.GetNotificationTranslation(NotificationManager, 61034);
                       _isInError = true;
                   }
                   _filePathIsValid = !IsInError;

               }).ContinueWith(t =>
               {
                   // ContinueWith runs whatever the outcome of the check task.
                   NotifyPropertyChanged("IsInError");
                   NotifyPropertyChanged("IsFirstInstall");

                   // Only a well-formed, existing file goes on. Otherwise progress ends here; on
                   // success it ends after the install.
                   if (!IsFirstInstall && !IsInError)
                   {
                       ProceedWithInstallationAndValidation();
                   }
                   else
                   {
                       _isInProgress = false;
                       NotifyPropertyChanged("IsInProgress");
                   }
               });
        }

        private bool IsWellformed()
        {
            // Case-insensitive, so "A.ENC" passes.
            return FilePath.ToLower().EndsWith(".enc");
        }

        private void OpenFileDialog()
        {
            string enteredFilePath = _fileExplorer.SelectOneFile(".ENC");

            // A null or empty result leaves the current path and state unchanged.
            if (string.IsNullOrEmpty(enteredFilePath))
            {
                return;
            }

            // State is reset before the new path is assigned, which starts a fresh validation.
            _isValid = _isInError = _isInProgress = _filePathIsValid = false;
            NotifyPropertyChanged("IsValid");
            NotifyPropertyChanged("IsInError");
            NotifyPropertyChanged("IsInProgress");
            NotifyPropertyChanged("IsInError");
            NotifyPropertyChanged("CanManuallyValidate");
            FilePath = enteredFilePath;
        }
 
        private void ProceedWithInstallationAndValidation()
        {
            Message = Tools.GetNotificationTranslation(NotificationManager, 61039);
            
            StartSTATask(() =>
            {
                // Reads _filePath directly, so the placeholder text never reaches the installer.
                var response = new LicenceManager().InstallAndValidate(_filePath);
                IJATOSettingsProvider settingsProvider = new EVVOTIASettingsProvider();

                if (string.IsNullOrEmpty(settingsProvider.V5ClientPath))
                {
                    settingsProvider.Set<bool>(SourceSettings.User, "DU", "ShowSystemLicence", true);
                }

                // Refresh the ProxyURI if any proxy setting has changed
                ProxyHelper.ValidateUrl(settingsProvider.Query<string>(SourceSettings.Default, "EVVOTIADocService", "Address",
                        "https://documents.vendor.example/DocService/DocService.svc"), true);

                // Send statistics after licence upload - IDS-731
                UsageStats stats = UsageStatsManager.Collect(null, "Licence installation", null);
                // Statistics are sent whether or not the licence turned out valid.
                UsageStatsManager.SendStatistic(stats, null);

                if (response.IsValid)
                {
                    LicenceManager licenceManager = new LicenceManager();
                    UserLicence licence = licenceManager.GetLicence();

                    Client.SendLicenceCode(licence.LicenceNo, licence.LicenceCode);
                }
                return response;
            }).ContinueWith(r =>
            {
                // A failed STA task leaves the licence invalid and shows its error.
                _isValid = !r.IsFaulted && r.Result.IsValid;
                _isInError = !_isValid;
                // On failure the innermost exception's message is shown instead of a translated
                // result.
                Message = r.IsFaulted
                    ? r.Exception.GetBaseException().Message
                    : Tools.GetNotificationTranslation(NotificationManager, r.Result.MessageCode, r.Result.MessageInformation);
                _isInProgress = false;
                NotifyPropertyChanged("IsValid");
                NotifyPropertyChanged("IsInError");
                NotifyPropertyChanged("IsInProgress");
                NotifyPropertyChanged("CanManuallyValidate");
            });
        }

        private void ManualValidation()
        {
            // The web address is opened by the shell's default handler.
            Process.Start("https://code.vendor.example/licence-code/");
        }
    }
}
