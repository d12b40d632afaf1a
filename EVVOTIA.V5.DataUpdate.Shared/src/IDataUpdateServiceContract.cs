using System.Collections.Generic;
using System.ServiceModel;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// The Data Update service's operations for its clients (endpoint "DataUpdateServer"). A
    /// client that subscribes gets the status changes through IDataUpdateServiceCallback. Failed
    /// operations return a DataUpdateServiceFault.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IDataUpdateServiceCallback))]
    public interface IDataUpdateServiceContract
    {
        /// <summary>Registers the caller for status callbacks, and sends it the current state first if asked.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void Subscribe(bool initialCallback);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void Unsubscribe();

        /// <summary>The configuration of the licensed databases.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        UserConfiguration GetUserConfiguration();

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        SystemConfiguration GetSystemConfiguration();

        /// <summary>Whether usage statistics may be sent; null when the user has not said.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        bool? GetStatsSetting();

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void SaveStatsSetting(bool canSendStats);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        List<Database> GetAvailableDatabases();

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        List<DatabaseStatus> GetDatabaseStatus();

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        ServiceStatus GetServiceStatus();

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void SaveSystemConfiguration(SystemConfiguration systemConfiguration);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void SaveDatabaseConfiguration(DatabaseConfiguration databaseConfiguration);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void DeleteDatabaseConfiguration(string databaseConfigurationId);

        /// <summary>The quick updates published after the database's cut-off date.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        List<DatabaseUpdate> GetDatabaseUpdates(DatabaseInfo databaseInfo);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void StartService();

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void StopService();

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void PauseService();

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void ResumeService();

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void StartDatabaseInstall(string databaseConfigurationId);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void StopDatabaseInstall(string databaseConfigurationId);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void InstallDatabaseUpdates(string databaseConfigurationId, List<DatabaseUpdateFileInfo> updateFiles);

        /// <summary>Installs the database from the folder, or from its upload folder when the path is null.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void InstallDatabase(DatabaseInfo databaseInfo, string databaseFilePath = null);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void UninstallDatabase(string databaseConfigurationId, bool backupUserData);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void PremarkDatabase(string databaseConfigurationId);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        List<DatabaseUserDataItem> GetUserDataFromDatabase(DatabaseInfo databaseInfo, UserDataType dataType);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        List<string> GetUDVItemNames(DatabaseInfo databaseInfo);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        List<string> GetUDVImportItemNames(DatabaseInfo databaseInfo);

        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        List<DatabaseUserDataItem> GetUserDataFromFile(string filename, UserDataType dataType, DatabaseInfo databaseInfo);

        /// <summary>The export files (.TFF for vehicles, .EXP for queries and segments) of the user data folder.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        List<string> GetUserDataFiles(UserDataType dataType, DatabaseInfo databaseInfo);

        /// <summary>
        /// Imports the items from the file; the item list comes in batches numbered from 1, and
        /// the work starts with the last batch. No list imports every item of the type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void ImportDatabaseUserData(DatabaseInfo databaseInfo, UserDataType dataType, string importFilename, bool overwriteExisting, int batchNumber, int batchCount, List<DatabaseUserDataItem> importItems = null);

        /// <summary>Exports the items, in batches as for the import; no list exports every item of the type.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void ExportDatabaseUserData(DatabaseInfo databaseInfo, UserDataType dataType, int batchNumber, int batchCount, List<DatabaseUserDataItem> exportItems = null);

        /// <summary>Deletes the items, in batches as for the import; no list deletes every item of the type.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void DeleteDatabaseUserData(DatabaseInfo databaseInfo, UserDataType dataType, int batchNumber, int batchCount, List<DatabaseUserDataItem> deleteItems = null);

        /// <summary>Whether the service sees the file, with that checksum when one is given.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        bool FileExists(string filename, string fileChecksum);

        /// <summary>
        /// Installs and validates a licence file, or validates the user's installed licence when
        /// only the user name is given.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        LicenceValidationResult InstallLicence(string licenceFilename, string userName);
    }

    /// <summary>
    /// What the service tells its subscribed clients. The calls are one-way, so the service can
    /// call back while it is still serving the client's own call.
    /// </summary>
    public interface IDataUpdateServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void AvailableDatabasesUpdate(List<Database> availableDatabases);

        [OperationContract(IsOneWay = true)]
        void DatabaseStatusUpdate(DatabaseStatus databaseStatus);

        [OperationContract(IsOneWay = true)]
        void ServiceStatusUpdate(ServiceStatus serviceStatus);

        [OperationContract(IsOneWay = true)]
        void ConfigurationUpdated();
    }

    /// <summary>
    /// File transfer with the service (endpoint "DataUpdateServerFileTransfer", streamed).
    /// </summary>
    [ServiceContract]
    public interface IDataUpdateServiceFileTransferContract
    {
        /// <summary>Stores the file in the folder its type belongs in.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        void FileUpload(UploadFile uploadFile);

        /// <summary>The file, looked for in the user data folder when the path is not there.</summary>
        [OperationContract]
        [FaultContract(typeof(DataUpdateServiceFault))]
        System.IO.Stream FileDownload(string filename);
    }
}
