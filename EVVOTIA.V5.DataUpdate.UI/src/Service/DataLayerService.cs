/*
 * Wraps a data-update service proxy for the UI layer and forwards each call to the single proxy
 * held in _repository. Synchronous members pass straight through. The Async members run the same
 * blocking proxy calls on the thread pool through Task.Run so a caller can await them, and most of
 * them log the request first. The quick-update path fetches a database's updates and then
 * broadcasts them through the data update controller's messenger with MSG_DBQUICKUPDATE, instead
 * of returning them to the awaiting caller. DownloadFile and UploadFile start background work and
 * run their callbacks on the synchronization context of the calling thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.Shared.Model;
using VMMessenger = EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;

namespace EVVOTIA.V5.DataUpdate.UI.Service
{
    public class DataLayerService : IDataLayerService
    {
        /// <summary>
        /// Every public member forwards to this proxy. It is assigned only in the constructor, and
        /// the class keeps no other state between calls.
        /// </summary>
        private IDataUpdateServiceProxy _repository;

        /// <summary>
        /// The proxy is stored without a null check, so a null argument shows up only as a
        /// NullReferenceException at the first forwarded call.
        /// </summary>
        public DataLayerService(IDataUpdateServiceProxy repository)
        {
            _repository = repository;

            var dataUpdateController = DependencyFactory.Resolve<IDataUpdateController>();
        }

        public bool IsChannelStateOK()
        {
            return this._repository.IsChannelStateOK();
        }

        public UserConfiguration GetUserConfiguration()
        {
            return _repository.GetUserConfiguration();
        }

        public async Task<UserConfiguration> GetUserConfigurationAsync()
        {
            return await _repository.GetUserConfigurationAsync();
        }

        public IEnumerable<DatabaseInfo> FetchCountries()
        {
            return _repository.FetchCountries();
        }

        public SystemConfiguration GetSystemSettings()
        {
            return _repository.GetSystemSettings();
        }

        public bool? GetStatsSetting()
        {
            return _repository.GetStatsSetting();
        }

        public void SaveStatsSetting(bool canSendStats)
        {
            _repository.SaveStatsSetting(canSendStats);
        }

        public void SaveDatabaseConfiguration(DatabaseConfiguration databaseConfiguration)
        {
            _repository.SaveDatabaseConfiguration(databaseConfiguration);
        }

        /// <summary>
        /// Task.Run moves the blocking proxy call off the caller's thread. An exception thrown by
        /// the proxy faults the task and is rethrown at the await.
        /// </summary>
        public async Task SaveDatabaseConfigurationAsync(DatabaseConfiguration databaseConfiguration)
        {
            await Task.Run(() => { this.SaveDatabaseConfiguration(databaseConfiguration); });
        }

        public void SaveSystemConfiguration(SystemConfiguration systemConfiguration)
        {
            _repository.SaveSystemConfiguration(systemConfiguration);
        }

        /// <summary>
        /// Follows the same pattern as SaveDatabaseConfigurationAsync: the synchronous save runs on
        /// the thread pool, and any proxy exception surfaces at the await.
        /// </summary>
        public async Task SaveSystemConfigurationAsync(SystemConfiguration systemConfiguration)
        {
            await Task.Run(() => { this.SaveSystemConfiguration(systemConfiguration); });
        }

        /// <summary>
        /// Unlike the plain pass-through members, this one swallows failures. A
        /// CommunicationException or any other exception is logged as fatal and an empty list is
        /// returned, so callers see the same result for a failed call as for a database with no
        /// updates.
        /// </summary>
        public List<DatabaseUpdate> GetDatabaseUpdates(DatabaseInfo databaseInfo)
        {
            try
            {
                App.Logger.InfoFormat("---------------------------> {0} - {1}", nameof(GetDatabaseUpdates),
                    databaseInfo.Code);

                return _repository.GetDatabaseUpdates(databaseInfo);
            }
            catch (CommunicationException ex)
            {
                App.Logger.Fatal($"CommunicationException {nameof(GetQuickUpdates)} for DB {databaseInfo.Code} ", ex);
                return new List<DatabaseUpdate>();
            }
            catch (Exception ex)
            {
                App.Logger.Fatal($"Exception {nameof(GetQuickUpdates)} for DB {databaseInfo.Code} ", ex);
                return new List<DatabaseUpdate>();
            }
        }

        /// <summary>
        /// Runs GetQuickUpdates on the thread pool and discards its list. The returned task only
        /// signals completion, and the updates reach listeners through the MSG_DBQUICKUPDATE
        /// message sent inside GetQuickUpdates. A failed fetch is logged there and does not fault
        /// this task.
        /// </summary>
        public async Task GetDatabaseUpdatesAsync(DatabaseInfo databaseInfo)
        {
            await Task.Run(() => { return this.GetQuickUpdates(databaseInfo); });
        }

        /// <summary>
        /// Reports true when at least one update is not installed. For example, IsInstalled values
        /// {true, false} give true, and {true, true} give false. If ExecuteSafely.Catch hands back
        /// the fallback list, that list is empty, so Any yields false.
        /// </summary>
        public bool DatabaseHasUninstalledQuickUpdates(DatabaseInfo databaseInfo)
        {
            var results = ExecuteSafely.Catch(() => { return _repository.GetDatabaseUpdates(databaseInfo); },
                () => { return new List<DatabaseUpdate>(); }, "DatabaseHasUninstalledQuickUpdates");

            return results.Any(db => db.IsInstalled == false);
        }

        /// <summary>
        /// Fetches the updates, broadcasts them to colleagues and returns them. If the fetch
        /// throws, the method returns null before any message is sent, which differs from the empty
        /// list GetDatabaseUpdates returns on failure.
        /// </summary>
        private List<DatabaseUpdate> GetQuickUpdates(DatabaseInfo databaseInfo)
        {
            List<DatabaseUpdate> dbUpdates = null;

            try
            {
                dbUpdates = _repository.GetDatabaseUpdates(databaseInfo);
            }
            catch (CommunicationException ex)
            {
                App.Logger.Fatal("Execption in GetQuickUpdates()->" + "_repository.GetDatabaseUpdates(). ", ex);
                return dbUpdates;
            }
            catch (Exception ex)
            {
                App.Logger.Fatal("Execption in GetQuickUpdates()->" + "_repository.GetDatabaseUpdates(). ", ex);
                return dbUpdates;
            }

            // Starts as Failed so that an exception in Resolve or NotifyColleagues still leads to
            // the error log entry below.
            var notificationResult = VMMessenger.NotificationResult.Failed;

            try
            {
                // The controller is resolved on each call, and dbUpdates is passed as the payload
                // of the MSG_DBQUICKUPDATE message.
                var dataUpdateController = DependencyFactory.Resolve<IDataUpdateController>();
                notificationResult = dataUpdateController
                    .Messenger
                    .NotifyColleagues(VMMessenger.MessageTypes.MSG_DBQUICKUPDATE, dbUpdates);
            }
            catch (Exception ex)
            {
                App.Logger.Fatal("GetQuickUpdates can not notify", ex);
            }

            // Failed covers both a notification that threw and one the messenger reported as
            // failed, and NoColleaguesMatched means nothing was registered for the message. In
            // every case the list is still returned to the caller.
            if ((notificationResult == VMMessenger.NotificationResult.Failed) ||
                (notificationResult == VMMessenger.NotificationResult.NoColleaguesMatched))
            {
                App.Logger.Error($"MessageTypes.{nameof(VMMessenger.MessageTypes.MSG_DBQUICKUPDATE)} not registered");
            }

            return dbUpdates;
        }

        public List<DatabaseUserDataItem> GetDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType)
        {
            App.Logger.Info("DataLayerService.GetDatabaseUserData() for type = " + userDataType);
            return _repository.GetDatabaseUserData(databaseInfo, userDataType);
        }

        public async Task<List<DatabaseUserDataItem>> GetDatabaseUserDataAsync(DatabaseInfo databaseInfo,
            UserDataType userDataType)
        {
            App.Logger.Info("DataLayerService.GetDatabaseUserDataAsync() for type = " + userDataType);
            return await Task.Run(() => { return _repository.GetDatabaseUserData(databaseInfo, userDataType); });
        }

        /// <summary>
        /// Because this is an async method, a null databaseInfo faults the returned task at the log
        /// line, before any proxy call is made.
        /// </summary>
        public async Task<List<string>> GetUDVItemNamesAsync(DatabaseInfo databaseInfo)
        {
            App.Logger.Info("DataLayerService.GetUDVItemNamesAsync() for database = " + databaseInfo.Code);
            return await Task.Run(() => { return _repository.GetUDVItemNames(databaseInfo); });
        }

        public async Task<List<string>> GetUDVImportItemNamesAsync(DatabaseInfo databaseInfo)
        {
            App.Logger.Info("DataLayerService.GetUDVImportItemNamesAsync() for database = " + databaseInfo.Code);
            return await Task.Run(() => { return _repository.GetUDVImportItemNames(databaseInfo); });
        }

        /// <summary>
        /// databaseUserDataItems defaults to null and is passed to the proxy unchanged, so what a
        /// null list selects is decided by the proxy.
        /// </summary>
        public async Task ExportDatabaseUserDataAsync(DatabaseInfo databaseInfo,
            UserDataType userDataType, List<DatabaseUserDataItem> databaseUserDataItems = null)
        {
            App.Logger.Info("DataLayerService.ExportDatabaseUserDataAsync() for type = " + userDataType);
            await Task.Run(() =>
            {
                _repository.ExportDatabaseUserData(databaseInfo, userDataType, databaseUserDataItems);
            });
        }

        public async Task DeleteDatabaseUserDataAsync(DatabaseInfo databaseInfo,
            UserDataType userDataType, List<DatabaseUserDataItem> databaseUserDataItems = null)
        {
            App.Logger.Info("DataLayerService.DeleteDatabaseUserDataAsync() for type = " + userDataType);
            await Task.Run(() =>
            {
                _repository.DeleteDatabaseUserData(databaseInfo, userDataType, databaseUserDataItems);
            });
        }

        /// <summary>
        /// Returns at once while the download runs as a separate task. saveAfterDownload receives
        /// that task itself, not its stream, so the callback must check for a fault before reading
        /// Result, which would rethrow the download's exception as an AggregateException.
        /// </summary>
        public void DownloadFile(string fileNameToDownload, Action<Task<Stream>> saveAfterDownload)
        {
            App.Logger.InfoFormat("DataLayerService.DownloadFile() download {0}.", fileNameToDownload);
            // FromCurrentSynchronizationContext is evaluated on the calling thread after the
            // download has started. Without a current synchronization context, such as on a
            // thread-pool thread, it throws InvalidOperationException and no callback is
            // scheduled.
            Task.Factory.StartNew(() => _repository.DownloadFile(fileNameToDownload))
                .ContinueWith(task =>
                    {
                        App.Logger.InfoFormat("DataLayerService.DownloadFile() {0} is downloaded.", fileNameToDownload);
                        // A null callback is allowed; the download still runs and its stream is
                        // dropped.
                        if (saveAfterDownload != null)
                        {
                            saveAfterDownload(task);
                        }
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Reports the outcome through fileUploaded with the original full path. Like DownloadFile,
        /// it needs a synchronization context on the calling thread, because the callback is
        /// scheduled back onto it.
        /// </summary>
        public void UploadFile(FileType fileType, string fileToUpload, string databaseCode, Action<string, bool> fileUploaded)
        {
            App.Logger.InfoFormat("DataLayerService.UploadFile() upload {0}.", fileToUpload);
            // The UploadFile object is built inside the background task, so a missing or locked
            // file surfaces there as an exception. In that case the continuation logs it and
            // calls the callback with false as the upload result. The stream opened here is
            // handed to the proxy and is not disposed in this method.
            Task.Factory.StartNew(() => _repository.FileUpload(new UploadFile
                {
                    Filename = Path.GetFileName(fileToUpload),
                    Path = Path.GetDirectoryName(fileToUpload),
                    Type = fileType,
                    DatabaseCode = databaseCode,
                    LastWriteTimeUtc = File.GetLastWriteTimeUtc(fileToUpload),
                    FileStream = File.OpenRead(fileToUpload)
                }))
                .ContinueWith(task =>
                    {
                        App.Logger.InfoFormat("DataLayerService.UploadFile() {0} is uploaded.", fileToUpload);
                        if (task.IsFaulted)
                        {
                            App.Logger.Fatal($"DataLayerService.UploadFile() failed for {fileToUpload} ", task.Exception);
                        }
                        if (fileUploaded != null)
                        {
                            // The && short-circuits, so task.Result is read only after
                            // RanToCompletion, and a faulted or cancelled task gives false without
                            // rethrowing. For example, a proxy that returns true gives true, while
                            // a proxy that returns false or throws gives false.
                            fileUploaded(fileToUpload, task.Status == TaskStatus.RanToCompletion && task.Result);
                        }
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Forwards all arguments unchanged on the thread pool. No file check is made here, so a
        /// missing import file is left for the proxy to report.
        /// </summary>
        public async Task ImportDatabaseUserDataAsync(DatabaseInfo databaseInfo,
            UserDataType userDataType, string importFilename, bool overwriteExisting, List<DatabaseUserDataItem> databaseUserDataItems = null)
        {
            App.Logger.InfoFormat("DataLayerService.ImportDatabaseUserDataAsync() for type = {0} - File {1}.",
                userDataType, importFilename);
            await Task.Run(() =>
            {
                _repository.ImportDatabaseUserData(databaseInfo, userDataType, importFilename, overwriteExisting, databaseUserDataItems);
            });
        }

        public async Task<List<string>> GetUserDataFilesAsync(UserDataType userDataType, DatabaseInfo databaseInfo)
        {
            App.Logger.InfoFormat("DataLayerService.GetUserDataFilesAsync() for {0} of {1}.", userDataType, databaseInfo.Code);
            return await Task.Run(() => { return _repository.GetUserDataFiles(userDataType, databaseInfo); });
        }

        public async Task<List<DatabaseUserDataItem>> GetUserDataFromFileAsync(
            string fileName, UserDataType dataType, DatabaseInfo databaseInfo)
        {
            App.Logger.InfoFormat("DataLayerService.GetUserDataFromFile() for file {0}, type {1}, database {2}", 
                fileName, dataType, databaseInfo.Code);
            return await Task.Run(() => { return _repository.GetUserDataFromFile(fileName, dataType, databaseInfo);});
        }

        /// <summary>
        /// The existence check goes through the proxy's FileExist rather than File.Exists in this
        /// process, so the answer reflects the path as seen on the proxy's side.
        /// </summary>
        public bool CanTheServiceReachThisPath(string path)
        {
            App.Logger.InfoFormat("{0}.{1}() for Path {2}.", nameof(DataLayerService), nameof(CanTheServiceReachThisPath), path);
            return _repository.FileExist(path);
        }

        public async Task InstallDatabaseAsync(DatabaseInfo databaseInfo, string directory, bool isRemoteInstall)
        {
            App.Logger.InfoFormat("DataLayerService.InstallDatabaseAsync() for DBID = {0} - Directory {1}.",
                databaseInfo.Code, directory);
            await Task.Run(() => { _repository.InstallDatabase(databaseInfo, directory, isRemoteInstall); });
        }

        public async Task PremarkDatabaseAsync(string databaseID)
        {
            App.Logger.InfoFormat("DataLayerService.PremarkDatabaseAsync() for DBID = {0}",
                databaseID);
            await Task.Run(() => { _repository.PremarkDatabase(databaseID); });
        }

        /// <summary>
        /// This and the lifecycle and install members below are synchronous pass-throughs with no
        /// logging or error handling. They block the calling thread for as long as the proxy call
        /// takes, and proxy exceptions reach the caller directly.
        /// </summary>
        public void ShutDown()
        {
            _repository.ShutDown();
        }

        public void StartDataUpdateService()
        {
            _repository.StartDataUpdateService();
        }

        public void StopDataUpdateService()
        {
            _repository.StopDataUpdateService();
        }

        public void PauseResumeDataUpdateService(char action)
        {
            _repository.PauseResumeDataUpdateService(action);
        }

        public ServiceStatus GetServiceStatus()
        {
            return _repository.GetServiceStatus();
        }

        public List<Database> GetAvailableDatabases()
        {
            return _repository.GetAvailableDatabases();
        }

        public void StartDatabaseInstall(string databaseConfigurationId)
        {
            _repository.StartDatabaseInstall(databaseConfigurationId);
        }

        public void StopDatabaseInstall(string databaseConfigurationId)
        {
            _repository.StopDatabaseInstall(databaseConfigurationId);
        }

        public void UninstallDatabase(string databaseConfigurationId, bool backupUserData)
        {
            _repository.UninstallDatabase(databaseConfigurationId, backupUserData);
        }

        public async Task InstallDatabaseUpdatesAsync(string databaseId, List<DatabaseUpdateFileInfo> updates)
        {
            App.Logger.InfoFormat("DataLayerService.InstallDatabaseUpdates() for DBID = {0}",
                databaseId);
            await Task.Run(() => { _repository.InstallDatabaseUpdates(databaseId, updates); });
        }

        /// <summary>
        /// There is no logging here; the LicenceValidationResult from the proxy is returned
        /// unchanged once the background call completes.
        /// </summary>
        public async Task<LicenceValidationResult> InstallLicenceAsync(string licenceFilename)
        {
            return await Task.Run(() => { return _repository.InstallLicence(licenceFilename); });
        }

        /// <summary>
        /// This is the awaitable counterpart of UploadFile. The file is opened and its timestamp
        /// read inside Task.Run, so a missing or locked file faults the returned task and is
        /// rethrown at the await instead of producing false. The opened stream is handed to the
        /// proxy and not disposed here.
        /// </summary>
        public async Task<bool> UploadFileAsync(FileType fileType, string filename, string databaseCode)
        {
            App.Logger.DebugFormat("DataLayerService.UploadFileAsync() - Filename {0}", filename);
            return await Task.Run(() => _repository.FileUpload(new UploadFile
                {
                    Filename = Path.GetFileName(filename),
                    Path = Path.GetDirectoryName(filename),
                    Type = fileType,
                    DatabaseCode = databaseCode,
                    LastWriteTimeUtc = File.GetLastWriteTimeUtc(filename),
                    FileStream = File.OpenRead(filename)
                }));
        }

        /// <summary>
        /// The stream from the proxy is returned to the caller as is; this method neither reads nor
        /// disposes it.
        /// </summary>
        public async Task<Stream> DownloadFileAysnc(string filename)
        {
            App.Logger.DebugFormat("DataLayerService.DownloadFileAysnc() - Filename {0}", filename);
            return await Task.Run(() =>
            {
                return _repository.DownloadFile(filename);
            });
        }
    }
}
