/*
 * Declares the contract the UI calls for its data and service work: reading and saving user,
 * system and database configuration, controlling the update service, installing databases, updates
 * and licences, and listing, exporting, importing and deleting user data. Many operations come in
 * both a blocking form and a Task-returning form, so a caller can choose either for the same
 * action. File transfer is offered both with completion callbacks and as awaitable tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.DataUpdate.UI.Interface
{
    public interface IDataLayerService
    {
        /// <summary>
        /// The result is nullable, so callers must handle a missing setting as well as true and
        /// false.
        /// </summary>
        bool? GetStatsSetting();

        void SaveStatsSetting(bool canSendStats);

        UserConfiguration GetUserConfiguration();

        Task<UserConfiguration> GetUserConfigurationAsync();

        List<Database> GetAvailableDatabases();

        IEnumerable<DatabaseInfo> FetchCountries();

        SystemConfiguration GetSystemSettings();

        void SaveDatabaseConfiguration(DatabaseConfiguration databaseConfiguration);

        Task SaveDatabaseConfigurationAsync(DatabaseConfiguration databaseConfiguration);

        void SaveSystemConfiguration(SystemConfiguration systemConfiguration);

        Task SaveSystemConfigurationAsync(SystemConfiguration systemConfiguration);

        List<DatabaseUpdate> GetDatabaseUpdates(DatabaseInfo databaseInfo);

        Task GetDatabaseUpdatesAsync(DatabaseInfo databaseInfo);

        bool DatabaseHasUninstalledQuickUpdates(DatabaseInfo databaseInfo);

        void StartDataUpdateService();

        void StopDataUpdateService();

        /// <summary>
        /// Pause and resume share this one method, chosen by the single character action.
        /// </summary>
        void PauseResumeDataUpdateService(char action);

        ServiceStatus GetServiceStatus();

        void StartDatabaseInstall(string databaseConfigurationId);

        void StopDatabaseInstall(string databaseConfigurationId);

        void UninstallDatabase(string databaseConfigurationId, bool backupUserData);

        /// <summary>
        /// Like the start, stop and uninstall methods above, this takes the configuration ID string
        /// rather than a DatabaseInfo.
        /// </summary>
        Task InstallDatabaseUpdatesAsync(string databaseConfigurationId, List<DatabaseUpdateFileInfo> updates);

        List<DatabaseUserDataItem> GetDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType);

        Task<List<DatabaseUserDataItem>> GetDatabaseUserDataAsync(DatabaseInfo databaseInfo, UserDataType userDataType);

        Task<List<string>> GetUDVItemNamesAsync(DatabaseInfo databaseInfo);

        Task<List<string>> GetUDVImportItemNamesAsync(DatabaseInfo databaseInfo);

        /// <summary>
        /// Export, import and delete share this optional trailing item list, which defaults to
        /// null.
        /// </summary>
        Task ExportDatabaseUserDataAsync(DatabaseInfo databaseInfo, UserDataType userDataType, List<DatabaseUserDataItem> databaseUserDataItems = null);

        /// <summary>
        /// The callback receives the download Task itself, so it must check that the task did not
        /// fail before reading the Stream.
        /// </summary>
        void DownloadFile(string fileNameToDownload, Action<Task<Stream>> saveAfterDownload);

        /// <summary>
        /// Once the upload ends, the callback receives a string and a bool.
        /// </summary>
        void UploadFile(FileType fileType, string fileToUpload, string databaseCode, Action<string, bool> fileUploaded);

        Task ImportDatabaseUserDataAsync(DatabaseInfo databaseInfo, UserDataType userDataType, string importFilename, bool overwriteExisting, List<DatabaseUserDataItem> databaseUserDataItems = null);

        Task DeleteDatabaseUserDataAsync(DatabaseInfo databaseInfo, UserDataType userDataType, List<DatabaseUserDataItem> databaseUserDataItems = null);

        Task<List<string>> GetUserDataFilesAsync(UserDataType userDataType, DatabaseInfo databaseInfo);

        Task<List<DatabaseUserDataItem>> GetUserDataFromFileAsync(string fileName, UserDataType dataType, DatabaseInfo databaseInfo);

        /// <summary>
        /// The answer comes back synchronously, so a caller on the UI thread waits until the check
        /// returns.
        /// </summary>
        bool CanTheServiceReachThisPath(string path);

        Task InstallDatabaseAsync(DatabaseInfo databaseInfo, string directory, bool isRemoteInstall);

        Task PremarkDatabaseAsync(string databaseID);

        Task<LicenceValidationResult> InstallLicenceAsync(string licenceFilename);

        void ShutDown();

        bool IsChannelStateOK();

        /// <summary>
        /// These are the awaitable counterparts of DownloadFile and UploadFile; the upload's
        /// outcome arrives as the task's bool.
        /// </summary>
        Task<Stream> DownloadFileAysnc(string filename);

        Task<bool> UploadFileAsync(FileType fileType, string filename, string databaseCode);
    }
}
