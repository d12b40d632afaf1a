using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.UI.Interface
{
    /// <summary>
    /// Client-side contract for calls to the background update service. Several reads and saves
    /// come in pairs, one blocking and one returning a Task. Keep the two members of each pair
    /// taking the same parameters so callers can switch between them. The optional list parameters
    /// on export, import and delete default to null.
    /// </summary>
    public interface IDataUpdateServiceProxy
    {
        /// <summary>
        /// Gets the stats setting.
        /// </summary>
        bool? GetStatsSetting();

        /// <summary>
        /// Saves the stats setting.
        /// </summary>
        /// <param name="canSendStats">if set to <c>true</c> [can send stats].</param>
        void SaveStatsSetting(bool canSendStats);

        /// <summary>
        /// Gets the user configuration.
        /// </summary>
        UserConfiguration GetUserConfiguration();

        /// <summary>
        /// Gets the user configuration asynchronous.
        /// </summary>
        Task<UserConfiguration> GetUserConfigurationAsync();

        /// <summary>
        /// Gets the available databases.
        /// </summary>
        List<Database> GetAvailableDatabases();

        /// <summary>
        /// Unlike the other queries, which return List, this returns only IEnumerable, so callers
        /// should not assume it is a list, has a count, or can be enumerated more than once; copy
        /// it to a list if it is needed again.
        /// </summary>
        IEnumerable<DatabaseInfo> FetchCountries();

        /// <summary>
        /// Gets the system settings.
        /// </summary>
        SystemConfiguration GetSystemSettings();

        /// <summary>
        /// Saves the database configuration.
        /// </summary>
        /// <param name="databaseConfiguration">The database configuration.</param>
        void SaveDatabaseConfiguration(DatabaseConfiguration databaseConfiguration);

        /// <summary>
        /// Saves the database configuration asynchronous.
        /// </summary>
        /// <param name="databaseConfiguration">The database configuration.</param>
        Task SaveDatabaseConfigurationAsync(DatabaseConfiguration databaseConfiguration);

        /// <summary>
        /// Saves the system configuration.
        /// </summary>
        /// <param name="systemConfiguration">The system configuration.</param>
        void SaveSystemConfiguration(SystemConfiguration systemConfiguration);

        /// <summary>
        /// Saves the system configuration asynchronous.
        /// </summary>
        /// <param name="systemConfiguration">The system configuration.</param>
        Task SaveSystemConfigurationAsync(SystemConfiguration systemConfiguration);

        /// <summary>
        /// Gets the database updates.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        List<DatabaseUpdate> GetDatabaseUpdates(DatabaseInfo databaseInfo);

        /// <summary>
        /// Gets the database updates asynchronous.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        Task<List<DatabaseUpdate>> GetDatabaseUpdatesAsync(DatabaseInfo databaseInfo);

        /// <summary>
        /// Starts the data update service.
        /// </summary>
        void StartDataUpdateService();

        /// <summary>
        /// Stops the data update service.
        /// </summary>
        void StopDataUpdateService();

        /// <summary>
        /// Pause or Resume UpdateService
        /// </summary>
        /// <param name="action">P to Pause or R to resume</param>
        void PauseResumeDataUpdateService(char action);

        /// <summary>
        /// Gets the service status.
        /// </summary>
        ServiceStatus GetServiceStatus();

        /// <summary>
        /// Starts the database install.
        /// </summary>
        /// <param name="databaseConfigurationId">The database configuration identifier.</param>
        void StartDatabaseInstall(string databaseConfigurationId);

        /// <summary>
        /// Stops the database install.
        /// </summary>
        /// <param name="databaseConfigurationId">The database configuration identifier.</param>
        void StopDatabaseInstall(string databaseConfigurationId);

        /// <summary>
        /// Installs the database.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        /// <param name="directory">The directory.</param>
        void InstallDatabase(DatabaseInfo databaseInfo, string directory, bool isRemoteInstall);

        /// <summary>
        /// Uninstall Database
        /// </summary>
        /// <param name="databaseId">The database identifier.</param>
        /// <param name="backupUserData">if set to <c>true</c> [backup user data].</param>
        void UninstallDatabase(string databaseId, bool backupUserData);

        /// <summary>
        /// Installs the database updates.
        /// </summary>
        /// <param name="databaseId">The database identifier.</param>
        /// <param name="updates">The updates.</param>
        void InstallDatabaseUpdates(string databaseId, List<DatabaseUpdateFileInfo> updates);

        /// <summary>
        /// Premarks the database.
        /// </summary>
        /// <param name="databaseId">The database identifier.</param>
        void PremarkDatabase(string databaseId);

        /// <summary>
        /// Gets the database user data.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        /// <param name="userDataType">Type of the user data.</param>
        List<DatabaseUserDataItem> GetDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType);

        /// <summary>
        /// Gets the UDV item names.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        List<string> GetUDVItemNames(DatabaseInfo databaseInfo);

        /// <summary>
        /// Gets the udv import item names.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        List<string> GetUDVImportItemNames(DatabaseInfo databaseInfo);

        /// <summary>
        /// Gets the user data from file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="userDataType">Type of the user data.</param>
        /// <param name="databaseInfo">The database information.</param>
        List<DatabaseUserDataItem> GetUserDataFromFile(string filename, UserDataType userDataType, DatabaseInfo databaseInfo);

        /// <summary>
        /// Exports the database user data.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        /// <param name="userDataType">Type of the user data.</param>
        /// <param name="databaseUserDataItems">The database user data items.</param>
        void ExportDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType, List<DatabaseUserDataItem> databaseUserDataItems = null);

        /// <summary>
        /// Imports the database user data.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        /// <param name="userDataType">Type of the user data.</param>
        /// <param name="importFilename">The import filename.</param>
        /// <param name="overwriteExisting">if set to <c>true</c> [overwrite existing].</param>
        /// <param name="databaseUserDataItems">The database user data items.</param>
        void ImportDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType, string importFilename, bool overwriteExisting, List<DatabaseUserDataItem> databaseUserDataItems = null);

        /// <summary>
        /// Deletes the database user data.
        /// </summary>
        /// <param name="databaseInfo">The database information.</param>
        /// <param name="userDataType">Type of the user data.</param>
        /// <param name="databaseUserDataItems">The database user data items.</param>
        void DeleteDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType, List<DatabaseUserDataItem> databaseUserDataItems = null);

        /// <summary>
        /// Gets the user data files.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="databaseInfo">The database information.</param>
        List<string> GetUserDataFiles(UserDataType dataType, DatabaseInfo databaseInfo);

        /// <summary>
        /// Downloads the file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        Stream DownloadFile(string fileName);

        /// <summary>
        /// Uploads the file.
        /// </summary>
        /// <param name="uploadFile">The file to upload.</param>
        bool FileUpload(UploadFile uploadFile);

        /// <summary>
        /// Returns whether a file exists at the given path, as a single boolean.
        /// </summary>
        bool FileExist(string path);

        /// <summary>
        /// The outcome of the licence install comes back as a LicenceValidationResult rather than
        /// through a void call, so callers must inspect the returned value to learn whether the
        /// licence was accepted.
        /// </summary>
        LicenceValidationResult InstallLicence(string licenceFilename);

        /// <summary>
        /// Shut down server...
        /// </summary>
        void ShutDown();

        /// <summary>
        /// Gets the status of server WCF comms channel
        /// </summary>
        bool IsChannelStateOK();
    }
}
