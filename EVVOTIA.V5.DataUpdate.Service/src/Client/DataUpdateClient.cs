using EVVOTIA.V5.DataUpdate.Database.Utilities;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Settings.Manager;
using EVVOTIA.V5.Shared.Settings.Model;
using EVVOTIA.V5.Shared.Licencing.Settings;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace EVVOTIA.V5.DataUpdate.Service.Client
{
    /// <summary>
    /// Data Update client WCF service
    /// </summary>
    public class DataUpdateClient : IDataUpdateServiceContract, IDatabaseConfigurationService, IDataUpdateServiceFileTransferContract, IDataUpdateClient, IDataUpdateGetLicence, IDataUpdateGetProxy
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(DataUpdateClient));

        private readonly object _callbackLock = new object();
        private readonly List<IDataUpdateServiceCallback> _clientCallbacks = new List<IDataUpdateServiceCallback>();

        private readonly IWcfInstanceProvider _wcfInstanceProvider;
        private readonly IConfigurationManager _configManager;
        private readonly ILicenceManager _licenceManager;
        private readonly IServiceJobController _serviceJobController;
        private readonly IDatabaseJobController _databaseJobController;
        private readonly IDatabaseManager _databaseManager;
        private ServiceHost _serviceHost;
        private IStatisticsSettings _statisticsSettings;
        private const string _Application = "DU";
        private const string _ReportUpgrade = "ReportUpgrade";
        private const string _DUUpgrade = "EVVOTIA Data Update Upgrade";
        private List<DatabaseUserDataItem> _importItems;
        private List<DatabaseUserDataItem> _exportItems;
        private List<DatabaseUserDataItem> _deleteItems;

        public bool _fromService = false;

        public bool FromService
        {
            get { return _fromService; }
            set { _fromService = value; }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="wcfInstanceProvider">Wcf instance provider</param>
        public DataUpdateClient(IWcfInstanceProvider wcfInstanceProvider, IConfigurationManager configManager, ILicenceManager licenceManager, IServiceJobController serviceJobController, IDatabaseJobController databaseJobController, IDatabaseManager databaseManager)
        {
            _log.Debug("Constructor called");
            Throw.IfNull(wcfInstanceProvider, "wcfInstanceProvider");
            Throw.IfNull(configManager, "configManager");
            Throw.IfNull(licenceManager, "licenceManager");
            Throw.IfNull(serviceJobController, "serviceJobController");
            Throw.IfNull(databaseJobController, "databaseJobController");
            Throw.IfNull(databaseManager, "databaseManager");
            _wcfInstanceProvider = wcfInstanceProvider;
            _configManager = configManager;
            _licenceManager = licenceManager;
            _serviceJobController = serviceJobController;
            _serviceJobController.RemoteStatusUpdate += OnRemoteStatusUpdate;
            _serviceJobController.ServiceStatusUpdate += OnServiceStatusUpdate;
            _databaseJobController = databaseJobController;
            _databaseJobController.StatusUpdate += OnDatabaseStatusUpdate;
            _databaseManager = databaseManager;
        }

        /// <summary>
        /// Start the client interface
        /// </summary>
        public void Start()
        {
            _fromService = true;
            var evvotiaSettings = new EVVOTIASettingsProvider(System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), null);
            _statisticsSettings = new StatisticsSettings(evvotiaSettings);
            EVVOTIA.V5.V5Monitor.Shared.Client.SettingProvider = evvotiaSettings;

            if (ReportUpgrade(evvotiaSettings))
            {
                _log.Info("Sending statistics after upgrade...");
                var sendSatus = SendStatistic(evvotiaSettings, _DUUpgrade);
                if (sendSatus)
                {
                     ResetReportUpgrade(evvotiaSettings);
                }
            }

            if (_serviceHost == null)
            {
                try
                {
                    _serviceHost = _wcfInstanceProvider.GetServiceHostInstance<DataUpdateClient>();
                    _serviceHost.Open();
                    _log.InfoFormat("Started client interface, listening on: {0}", _serviceHost.Description.Endpoints.Where(e => e.Contract.ContractType == typeof(IDataUpdateServiceContract)).Select(e => e.Address).First());
                }
                catch (CommunicationException c)
                {
                    _log.Fatal("Unable to start client interface", c);
                }
            }
        }

        /// <summary>
        /// Stop the client interface
        /// </summary>
        public void Stop()
        {
            _fromService = true;
            if (_serviceHost != null)
            {
                _log.InfoFormat("Stopping client interface, current state={0}", _serviceHost.State);
                if (_serviceHost.State == CommunicationState.Faulted)
                {
                    _serviceHost.Abort();
                }
                else
                {
                    _serviceHost.Close();
                }
                _serviceHost = null;
                lock (_callbackLock)
                {
                    _clientCallbacks.Clear();
                }
            }
        }

        /// <summary>
        /// Service callback for status change in controller
        /// </summary>
        private void OnRemoteStatusUpdate()
        {
            _log.Debug("Received remote status update");
            // Only pass the status if there is a client callback registered
            bool haveCallbacks = false;
            lock (_callbackLock)
            {
                haveCallbacks = _clientCallbacks.Any();
            }
            if (haveCallbacks)
            {
                var availableDbs = GetAvailableDatabases();
                InvokeClientCallback(c => c.AvailableDatabasesUpdate(availableDbs));
            }
        }

        /// <summary>
        /// Service callback for status change in database controller
        /// </summary>
        /// <param name="dbStatus"></param>
        private void OnDatabaseStatusUpdate(DatabaseStatus dbStatus)
        {
            _log.DebugFormat("Received database status update for {0}. State={1}. Error={2}", dbStatus.Database.DatabaseInfo.Code, dbStatus.State, dbStatus.Error);
            InvokeClientCallback(c => c.DatabaseStatusUpdate(dbStatus));
        }

        /// <summary>
        /// Service callback for service status change in controller
        /// </summary>
        /// <param name="serviceStatus"></param>
        private void OnServiceStatusUpdate(ServiceStatus serviceStatus)
        {
            _log.DebugFormat("Received service status update. State={0}. Error={1}", serviceStatus.State, serviceStatus.Error);

            serviceStatus.FromService = this.FromService;

            InvokeClientCallback(c => c.ServiceStatusUpdate(serviceStatus));
        }

        private void SendConfigurationUpdated()
        {
            // Callback will originate from client that saved the configuration
            var clientCallback = _wcfInstanceProvider.GetCurrentCallbackInstance<IDataUpdateServiceCallback>();
            // Send configuration updated to other active clients
            InvokeClientCallback(c => { if (c != clientCallback) c.ConfigurationUpdated(); });
        }

        private void InvokeClientCallback(Action<IDataUpdateServiceCallback> callbackAction)
        {
            List<IDataUpdateServiceCallback> callbacks;
            lock (_callbackLock)
            {
                callbacks = _clientCallbacks.ToList();
            }
            callbacks.ForEach(c =>
            {
                try
                {
                    callbackAction(c);
                }
                catch (Exception e)
                {
                    _log.Error("Client callback failed", e);
                    RemoveClientCallback(c);
                }
            });
        }
        #region IDataUpdateServiceContract

        /// <summary>
        /// Subscribe to status updates for service, databases and configuration changes
        /// </summary>
        /// <param name="initialCallback">Whether to send initial status update</param>
        public void Subscribe(bool initialCallback)
        {
            _log.Debug("Subscribe called");
            var clientCallback = _wcfInstanceProvider.GetCurrentCallbackInstance<IDataUpdateServiceCallback>();
            lock (_callbackLock)
            {
                _clientCallbacks.Add(clientCallback);
            }
            //sends configSettings refresh message to calling client
            _configManager.Refresh();

            if (initialCallback)
            {
                clientCallback.ServiceStatusUpdate(GetServiceStatus());
                clientCallback.AvailableDatabasesUpdate(GetAvailableDatabases());
                GetDatabaseStatus().ForEach(clientCallback.DatabaseStatusUpdate);
            }
        }

        /// <summary>
        /// Unsubscribe to status updates
        /// </summary>
        public void Unsubscribe()
        {
            _log.Debug("Unsubscribe called");
            var clientCallback = _wcfInstanceProvider.GetCurrentCallbackInstance<IDataUpdateServiceCallback>();
            RemoveClientCallback(clientCallback);
        }

        private void RemoveClientCallback(IDataUpdateServiceCallback clientCallback)
        {
            // Remove current callback registration
            if (clientCallback != null)
            {
                bool removeSuccessful = false;
                lock (_callbackLock)
                {
                    // By reference: Mono's callback channel hands Equals to the channel behind it.
                    removeSuccessful = _clientCallbacks.RemoveAll(c => c == clientCallback) > 0;
                }
                if (removeSuccessful)
                {
                    _log.Debug("Removed client callback instance");
                    return;
                }
            }
            _log.Error("Failed to remove client callback instance");
        }

        /// <summary>
        /// Get the current user configuration
        /// </summary>
        /// <returns>Current user configuration</returns>
        public UserConfiguration GetUserConfiguration()
        {
            _log.Debug("GetUserConfiguration called");
            // Only return configuration for licensed databases
            var databases = _configManager.UserConfiguration.Databases.Where(d => _licenceManager.IsDatabaseLicensed(d.Id)).ToList();

            return new UserConfiguration { Databases = databases };
        }

        /// <summary>
        /// Get the current system configuration
        /// </summary>
        /// <returns>Current system configuration</returns>
        public SystemConfiguration GetSystemConfiguration()
        {
            _log.Debug("GetSystemConfiguration called");
            return _configManager.SystemConfiguration;
        }

        /// <summary>
        /// Get the stats setting
        /// </summary>
        /// <returns>Current Stats  setting</returns>
        public bool? GetStatsSetting()
        {
            _log.Debug("GetStatsSetting called");
            return _statisticsSettings.Get();
        }

        /// <summary>
        /// Set statistics setting
        /// </summary>
        /// <param name="canSendStats">Setting to send stats</param>
        public void SaveStatsSetting(bool canSendStats)
        {
            _log.Debug("SetStatsSetting called");
            _statisticsSettings.Set(canSendStats);
        }

        /// <summary>
        /// Get all available databases
        /// </summary>
        /// <returns>All available databases</returns>
        public List<Shared.Database> GetAvailableDatabases()
        {
            _log.Debug("GetAvailableDatabases called");
            // Refresh licence in case database has just been licenced
            _licenceManager.Refresh();
            if (_licenceManager.IsLicenceValid() && _serviceJobController.Started)
            {
                // Refresh database manager cache of database info
                _databaseManager.Refresh();
                var dbSettings = DatabaseSettings.Get(_configManager.CountryManager);
                // Loop through licensed databases
                var dbUpdates = _serviceJobController.HasUpdates ? _serviceJobController.Updates.Where(u => u.IsDatabaseUpdate).ToList() : Enumerable.Empty<IUpdateItem>().ToList(); ;
                var dbs = _licenceManager.GetLicensedDatabases().Select(db =>
                {

                    var dbInfo = DatabaseInfo.Parse(db, _configManager.CountryManager);
                    var dbSetting = dbSettings.FirstOrDefault(cfg => cfg.Code.Equals(dbInfo.Code, StringComparison.OrdinalIgnoreCase));
                    dbInfo.Description = dbSetting?.Description;

                    return new Shared.Database
                    {
                        DatabaseInfo = dbInfo,
                        IsInstalled = _databaseManager.IsInstalled(dbInfo.Code),
                        DatabaseDate = _databaseManager.GetDatabaseDate(dbInfo.Code),
                        DatabaseCutOffDate = _databaseManager.GetCutOffDate(dbInfo.Code),
                        LastInstalledUpdateDate = _databaseManager.GetLastUpdateDate(dbInfo.Code),
                        UpdatesAvailable = dbUpdates.Any(u => u.IsDatabaseUpdateFor(dbInfo))
                    };
                }).ToList();
                _log.InfoFormat("Number of available databases={0}", dbs.Count);
                return dbs;
            }
            _log.InfoFormat("No databases are available.{0}{1}", _licenceManager.IsLicenceValid() ? string.Empty : " Licence is invalid.", _serviceJobController.Started ? string.Empty : " Service is not started");
            return Enumerable.Empty<Shared.Database>().ToList();
        }

        /// <summary>
        /// Get the current status of all databases
        /// </summary>
        /// <returns>Collection of current database status</returns>
        public List<DatabaseStatus> GetDatabaseStatus()
        {
            _log.Debug("GetDatabaseStatus called");
            if (_databaseJobController.Started)
            {
                return _databaseJobController.GetStatus().ToList();
            }
            return Enumerable.Empty<DatabaseStatus>().ToList();
        }

        /// <summary>
        /// Get the current service status
        /// </summary>
        /// <returns>Current service status</returns>
        public ServiceStatus GetServiceStatus()
        {
            _log.Debug("GetServiceStatus called");
            return _serviceJobController.Status;
        }

        /// <summary>
        /// Save a system configuration
        /// </summary>
        /// <param name="systemConfiguration">System configuration to save</param>
        public void SaveSystemConfiguration(SystemConfiguration systemConfiguration)
        {
            if (systemConfiguration == null)
            {
                RaiseError("SaveSystemConfiguration called with invalid configuration");
            }

            try
            {
                _log.Debug("SaveSystemConfiguration called");
                _configManager.SaveSystemConfiguration(systemConfiguration);
                SendConfigurationUpdated();

                // Re-start the service if the licence is valid
                // and the service was not stopped
                if (_serviceJobController.Status.State != ServiceState.ServiceStopped)
                {
                    _log.Info("System configuration has been updated attempting restart");
                    _serviceJobController.Stop(false);
                    _serviceJobController.Start();
                }
            }
            catch (Exception e)
            {
                RaiseError("Failed to save system configuration", e);
            }
            finally
            {
                _serviceJobController.SkipStatusChange = false;
            }
        }

        /// <summary>
        /// Save a database configuration
        /// </summary>
        /// <param name="databaseConfiguration">Database configuration to save</param>
        public void SaveDatabaseConfiguration(DatabaseConfiguration databaseConfiguration)
        {
            if (databaseConfiguration == null || string.IsNullOrEmpty(databaseConfiguration.Id))
            {
                RaiseError("SaveDatabaseConfiguration called with invalid configuration");
            }

            try
            {
                string dbConfigId = databaseConfiguration.Id;
                _log.DebugFormat("SaveDatabaseConfiguration called with id {0}. Install Schedule={1}. Download Schedule={2}",
                   dbConfigId,
                   databaseConfiguration.InstallSchedule != null ?
                      databaseConfiguration.InstallSchedule.Type.ToString() : "Null",
                   databaseConfiguration.DownloadSchedule != null ?
                      databaseConfiguration.DownloadSchedule.Type.ToString() : "Null");

                _configManager.SaveDatabaseConfiguration(databaseConfiguration);
                // Update database job controller
                if (_databaseJobController.Started)
                {
                    var dbConfig = _configManager.UserConfiguration.Databases.FirstOrDefault(db => db.Id == dbConfigId);
                    if (_databaseJobController.Exists(dbConfigId))
                    {
                        _databaseJobController.Update(dbConfig);
                    }
                    else
                    {
                        _databaseJobController.Add(dbConfig);
                    }
                }
                // Send configuration updated callback
                SendConfigurationUpdated();
            }
            catch (Exception e)
            {
                RaiseError(string.Format("Failed to save database configuration for id {0}", databaseConfiguration.Id), e);
            }
        }

        /// <summary>
        /// Delete a database configuration
        /// </summary>
        /// <param name="databaseConfigurationId">Id of database configuration to delete</param>
        public void DeleteDatabaseConfiguration(string databaseConfigurationId)
        {
            if (string.IsNullOrEmpty(databaseConfigurationId))
            {
                RaiseError("DeleteDatabaseConfiguration called with invalid configuration id");
            }

            try
            {
                _log.DebugFormat("DeleteDatabaseConfiguration called with id {0}", databaseConfigurationId);
                _databaseJobController.Remove(databaseConfigurationId);
                _configManager.DeleteDatabaseConfiguration(databaseConfigurationId);
                // Send configuration updated callback
                SendConfigurationUpdated();
            }
            catch (Exception e)
            {
                RaiseError(string.Format("Failed to delete database configuration for id {0}", databaseConfigurationId), e);
            }
        }

        /// <summary>
        /// Get all the updates available for a database
        /// </summary>
        /// <param name="databaseInfo">Info for database to check for updates</param>
        /// <returns>A collection of updates available for the database</returns>
        public List<DatabaseUpdate> GetDatabaseUpdates(DatabaseInfo databaseInfo)
        {
            if (databaseInfo != null && !string.IsNullOrEmpty(databaseInfo.Code))
            {
                _log.DebugFormat("GetDatabaseUpdates called for database {0}", databaseInfo.Code);
                if (_serviceJobController.Started && _serviceJobController.HasUpdates)
                {
                    bool includeVolumeUpdates = false;

                    var databaseConfig = _configManager.UserConfiguration.Databases.FirstOrDefault(d => d.Id == databaseInfo.Code);
                    if (databaseConfig != null)
                    {
                        includeVolumeUpdates = databaseConfig.ApplyVolumesUpdates;
                    }

                    var cutOffDate = _databaseManager.GetCutOffDate(databaseInfo.Code);
                    if (cutOffDate != null)
                    {
                        var installedUpdates = _databaseManager.GetUpdates(databaseInfo.Code, InstallType.Manual | InstallType.Automatic).ToList();
                        // Find all updates newer than cut off date
                        // and which are for the database
                        return _serviceJobController.Updates.
                            Where(u => u.IsDatabaseQuickUpdate(databaseInfo, includeVolumeUpdates)).
                            Where(u => u.Timestamp > cutOffDate).
                            Where(u => !databaseInfo.Country.MultiCountry || (_licenceManager.IsLicencedCountry(databaseInfo.Type, u.CountryCode) &&
                                        _configManager.IsCountryConfiguredForDatabase(u.CountryCode, databaseInfo.Code))).
                            Select(u =>
                            {
                                var dbUpdate = u.ToDatabaseUpdate(databaseInfo.Code, _configManager.CountryManager);
                                dbUpdate.IsInstalled = installedUpdates.Any(i => i.Compare(dbUpdate.FileInfo));
                                return dbUpdate;

                            }).ToList();
                    }
                }
            }
            else
            {
                RaiseError("GetDatabaseUpdates called with invalid database info");
            }
            return Enumerable.Empty<DatabaseUpdate>().ToList();
        }

        /// <summary>
        /// Start the service
        /// </summary>
        public void StartService()
        {
            _log.Debug("StartService called");
            _fromService = false;
            UpdateEnableServiceConfiguration(true);
            _serviceJobController.Start();
            _databaseJobController.Start();
        }

        /// <summary>
        /// Stop the service
        /// </summary>
        public void StopService()
        {
            _log.Debug("StopService called");
            _fromService = false;
            _databaseJobController.Stop();
            _serviceJobController.Stop(false);
            UpdateEnableServiceConfiguration(false);
        }

        private void UpdateEnableServiceConfiguration(bool enabled)
        {
            // Currently only used to update the Service Enabled configuration
            var systemConfiguratioon = _configManager.SystemConfiguration;
            if (systemConfiguratioon.ServiceEnabled != enabled)
            {
                systemConfiguratioon.ServiceEnabled = enabled;
                _configManager.SaveSystemConfiguration(systemConfiguratioon);
            }
        }

        /// <summary>
        /// Pause the service
        /// </summary>
        public void PauseService()
        {
            _log.Debug("PauseService called");
            _fromService = false;
            _serviceJobController.Pause();
        }

        /// <summary>
        /// Resume the service
        /// </summary>
        public void ResumeService()
        {
            _log.Debug("ResumeService called");
            _fromService = false;
            _serviceJobController.Resume();
        }

        /// <summary>
        /// Start install of a database
        /// </summary>
        /// <param name="databaseConfigurationId">Id of database configuration to start installer for</param>
        public void StartDatabaseInstall(string databaseConfigurationId)
        {
            if (string.IsNullOrEmpty(databaseConfigurationId))
            {
                RaiseError("StartDatabaseInstall called with an invalid configuration id");
            }
            _log.DebugFormat("StartDatabaseInstall called with id {0}", databaseConfigurationId);
            if (_databaseJobController.Started)
            {
                // Database jobs are only automatically added at service start
                // Add database to job controller if not already present
                AddDatabaseToDatabaseJobController(databaseConfigurationId);
                _databaseJobController.StartInstall(databaseConfigurationId);
            }
        }

        /// <summary>
        /// Stop a current installed database installer
        /// </summary>
        /// <param name="databaseConfigurationId">Id of the database configuration to stop the installer for</param>
        public void StopDatabaseInstall(string databaseConfigurationId)
        {
            if (string.IsNullOrEmpty(databaseConfigurationId))
            {
                RaiseError("StopDatabaseInstall called with an invalid configuration id");
            }
            _log.DebugFormat("StopDatabaseInstall called with id {0}", databaseConfigurationId);
            if (_databaseJobController.Started)
            {
                // Database jobs are only automatically added at service start
                // Add database to job controller if not already present
                AddDatabaseToDatabaseJobController(databaseConfigurationId);
                _databaseJobController.StopInstall(databaseConfigurationId);
            }
        }

        /// <summary>
        /// Install a collection of database updates
        /// </summary>
        /// <param name="databaseConfigurationId">Id of database configuration to install updates for</param>
        /// <param name="updateFiles">Collection of updates to install</param>
        public void InstallDatabaseUpdates(string databaseConfigurationId, List<DatabaseUpdateFileInfo> updateFiles)
        {
            if (string.IsNullOrEmpty(databaseConfigurationId))
            {
                RaiseError("InstallDatabaseUpdates called with an invalid configuration id");
            }
            if (updateFiles == null || !updateFiles.Any())
            {
                RaiseError("InstallDatabaseUpdates called with an invalid list of updates");
            }
            _log.DebugFormat("InstallDatabaseUpdates called with id {0}", databaseConfigurationId);
            if (_databaseJobController.Started)
            {
                // Database jobs are only automatically added at service start
                // Add database to job controller if not already present
                AddDatabaseToDatabaseJobController(databaseConfigurationId);
                _databaseJobController.InstallUpdates(databaseConfigurationId, updateFiles.OrderBy(f => f.Timestamp));
            }
        }

        public void InstallDatabase(DatabaseInfo databaseInfo, string databaseFilePath = null)
        {
            if (databaseInfo == null || string.IsNullOrEmpty(databaseInfo.Code))
            {
                RaiseError("InstallDatabase called with an invalid database info");
            }
            _log.DebugFormat("InstallDatabase called with id {0}", databaseInfo.Code);
            if (_databaseJobController.Started)
            {
                // Database jobs are only automatically added at service start
                // Add database to job controller if not already present
                if (!_databaseJobController.Exists(databaseInfo.Code))
                {
                    DatabaseConfiguration dbConfiguration = CreateDefaultDatabaseConfiguration(databaseInfo.Code);
                    dbConfiguration.DatabaseInfo = databaseInfo;
                    // Save database configuration and job in UI, so user can edit later if required
                    SaveDatabaseConfiguration(dbConfiguration);
                }
                // Set database file path to upload directory if none specified
                if (string.IsNullOrEmpty(databaseFilePath) || !Directory.Exists(databaseFilePath))
                {
                    databaseFilePath = GetDatabaseFileUploadDirectory(databaseInfo.Code);
                }
                _databaseJobController.InstallDatabase(databaseInfo.Code, databaseFilePath);
            }

        }

        /// <summary>
        /// Uninstall a database
        /// </summary>
        /// <param name="databaseConfigurationId">Id of database configuration to uninstall database for</param>
        /// <param name="backupUserData">Whether to backup user data before uninstalling</param>
        public void UninstallDatabase(string databaseConfigurationId, bool backupUserData)
        {
            if (string.IsNullOrEmpty(databaseConfigurationId))
            {
                RaiseError("UninstallDatabase called with an invalid configuration id");
            }
            _log.DebugFormat("UninstallDatabase called with id {0} and {1}backup", databaseConfigurationId, backupUserData ? string.Empty : "no ");
            if (_databaseJobController.Started)
            {
                // Database jobs are only automatically added at service start
                // Add database to job controller if not already present
                AddDatabaseToDatabaseJobController(databaseConfigurationId);
                _databaseJobController.UninstallDatabase(databaseConfigurationId, backupUserData);
            }
        }

        /// <summary>
        /// Pre-mark the data in a database
        /// </summary>
        /// <param name="databaseConfigurationId">Id of database configuration to premark data for</param>
        public void PremarkDatabase(string databaseConfigurationId)
        {
            if (string.IsNullOrEmpty(databaseConfigurationId))
            {
                RaiseError("PremarkDatabase called with an invalid configuration id");
            }
            _log.DebugFormat("PremarkDatabase called with id {0}", databaseConfigurationId);
            if (_databaseJobController.Started)
            {
                // Database jobs are only automatically added at service start
                // Add database to job controller if not already present
                AddDatabaseToDatabaseJobController(databaseConfigurationId);
                _databaseJobController.PremarkDatabase(databaseConfigurationId);
            }
        }

        /// <summary>
        /// Get user data items from the database file
        /// </summary>
        /// <param name="databaseInfo">Info for the database to get user data from</param>
        /// <param name="dataType">The type of user data to get</param>
        /// <returns>List of user data items</returns>
        public List<DatabaseUserDataItem> GetUserDataFromDatabase(DatabaseInfo databaseInfo, UserDataType dataType)
        {
            if (databaseInfo == null || string.IsNullOrEmpty(databaseInfo.Code))
            {
                RaiseError("GetDatabaseUserData called with invalid database information");
            }
            try
            {
                _log.DebugFormat("GetDatabaseUserData called with type {0} on database {1}", dataType.ToString(), databaseInfo.Code);
                switch (dataType)
                {
                    case UserDataType.UserDefinedVehicles:
                        return _databaseManager.GetUserDefinedVehicles(databaseInfo.Code).ToList();
                    case UserDataType.QueryRecords:
                        return _databaseManager.GetUserQueries(databaseInfo.Code).ToList();
                    case UserDataType.RetentionSegments:
                        return _databaseManager.GetUserSegments(databaseInfo.Code).ToList();
                }
            }
            catch (Exception e)
            {
                RaiseError(string.Format("Failed to get user data from database {0}", databaseInfo.Code), e);
            }
            return Enumerable.Empty<DatabaseUserDataItem>().ToList();
        }

        /// <summary>
        /// get unique names from selected dbid table
        /// </summary>
        /// <param name="databaseInfo">current db id.</param>
        /// <returns></returns>
        public List<string> GetUDVItemNames(DatabaseInfo databaseInfo)
        {
            if (databaseInfo == null || string.IsNullOrEmpty(databaseInfo.Code))
            {
                RaiseError("GetUDVItemNames called with invalid database information");
            }
            try
            {
                _log.DebugFormat("GetUDVItemNames called with on database {0}", databaseInfo.Code);
                return _databaseManager.GetUDVItemNames(databaseInfo.Code).ToList();
            }
            catch (Exception e)
            {
                RaiseError(string.Format("Failed to get UDV item names from database {0}", databaseInfo.Code), e);
            }
            return Enumerable.Empty<string>().ToList();
        }

        /// <summary>
        /// get unique names from selected dbid table
        /// </summary>
        /// <param name="databaseInfo">current db id.</param>
        /// <returns></returns>
        public List<string> GetUDVImportItemNames(DatabaseInfo databaseInfo)
        {
            if (databaseInfo == null || string.IsNullOrEmpty(databaseInfo.Code))
            {
                RaiseError("GetUDVImportItemNames called with invalid database information");
            }
            try
            {
                _log.DebugFormat("GetUDVImportItemNames called with on database {0}", databaseInfo.Code);
                //Return item names from UDV Table except marked for deletion.
                return _databaseManager.GetUDVImportItemNames(databaseInfo.Code).ToList();
            }
            catch (Exception e)
            {
                RaiseError(string.Format("Failed to get UDV Import item names from database {0}", databaseInfo.Code), e);
            }
            return Enumerable.Empty<string>().ToList();
        }

        /// <summary>
        /// Get user data items from a file
        /// </summary>
        /// <param name="filename">Name of the file to get user data from</param>
        /// <param name="dataType">Type of user data to get</param>
        /// <param name="databaseInfo">Info for database that the user data is for</param>
        /// <returns>List of user data items</returns>
        public List<DatabaseUserDataItem> GetUserDataFromFile(string filename, UserDataType dataType, DatabaseInfo databaseInfo)
        {
            if (string.IsNullOrEmpty(filename))
            {
                RaiseError("GetUserDataFromFile called with invalid filename");
            }
            try
            {
                if (!File.Exists(filename))
                {
                    filename = Path.Combine(_configManager.SystemConfiguration.DatabaseUserDataDirectory, Path.GetFileName(filename));
                    if (!File.Exists(filename))
                    {
                        RaiseError(string.Format("User data file {0} does not exist", filename));
                    }
                }
                if (dataType == UserDataType.UserDefinedVehicles)
                {
                    if (databaseInfo == null || string.IsNullOrEmpty(databaseInfo.Code))
                    {
                        RaiseError("GetUserDataFromFile called with invalid database information");
                    }
                }
                _log.DebugFormat("GetUserDataFromFile called with type {0} on file {1}", dataType.ToString(), filename);
                switch (dataType)
                {
                    case UserDataType.UserDefinedVehicles:
                        return UserDefinedVehicleManager.GetVehiclesFromFile(filename, databaseInfo.Code).ToList();
                    case UserDataType.QueryRecords:
                        return UserQuerySegmentManager.GetQueriesFromFile(filename, databaseInfo?.Code).ToList();
                    case UserDataType.RetentionSegments:
                        return UserQuerySegmentManager.GetSegmentsFromFile(filename, databaseInfo?.Code).ToList();
                }
            }
            catch (Exception e)
            {
                RaiseError(string.Format("Failed to get user data from file {0}", filename), e);
            }
            return Enumerable.Empty<DatabaseUserDataItem>().ToList();
        }

        /// <summary>
        /// Get all list of user data files with the specified extension
        /// </summary>
        /// <returns>List of all available files with the matching extension</returns>
        public List<string> GetUserDataFiles(UserDataType dataType, DatabaseInfo databaseInfo)
        {
            _log.DebugFormat("GetDatabaseUserDataFiles called with type {0} for {1}", dataType.ToString(), databaseInfo == null ? "all databases" : databaseInfo.Code);
            var directoryPath = _configManager.SystemConfiguration.DatabaseUserDataDirectory;
            if (Directory.Exists(directoryPath))
            {
                return Directory.EnumerateFiles(directoryPath).
                    Where(f => databaseInfo == null || Path.GetFileName(f).StartsWith(databaseInfo.Code, StringComparison.OrdinalIgnoreCase)).
                    Where(f => dataType == UserDataType.UserDefinedVehicles ?
                                     Path.GetExtension(f).Equals(@".TFF", StringComparison.OrdinalIgnoreCase) :
                                     Path.GetExtension(f).Equals(@".EXP", StringComparison.OrdinalIgnoreCase)).
                    ToList();
            }
            return Enumerable.Empty<string>().ToList();
        }

        /// <summary>
        /// Import user data from a file to the database
        /// </summary>
        /// <param name="databaseInfo">Database to import user data to</param>
        /// <param name="dataType">The type of user data being imported</param>
        /// <param name="importFilename">The name of file to import</param>
        /// <param name="overwriteExisting">Whether to overwrite any existing items or just add them</param>
        /// <param name="batchNumber">The current batch number</param>
        /// <param name="batchCount">The total number of batches to import</param>
        /// <param name="importItems">Optional list of specific items to import</param>
        public void ImportDatabaseUserData(DatabaseInfo databaseInfo, UserDataType dataType, string importFilename, bool overwriteExisting, int batchNumber, int batchCount, List<DatabaseUserDataItem> importItems)
        {
            // Accumulate batches into temporary store
            if (importItems == null)
            {
                _importItems = null;
            }
            else
            {
                if (batchNumber == 1)
                {
                    _importItems = new List<DatabaseUserDataItem>();
                }
                _importItems.AddRange(importItems);
            }
            if (batchNumber == batchCount)
            {
                if (databaseInfo == null || string.IsNullOrEmpty(databaseInfo.Code))
                {
                    RaiseError("ImportDatabaseUserData called with invalid database information");
                }
                if (string.IsNullOrEmpty(importFilename))
                {
                    RaiseError("ImportDatabaseUserData called with invalid import file");
                }
                if (!File.Exists(importFilename))
                {
                    importFilename = Path.Combine(_configManager.SystemConfiguration.DatabaseUserDataDirectory, Path.GetFileName(importFilename));
                    if (!File.Exists(importFilename))
                    {
                        RaiseError(string.Format("Import file {0} does not exist", importFilename));
                    }
                }
                _log.DebugFormat("ImportDatabaseUserData called with database {0} and {1} {2} item(s) in file {3}", databaseInfo.Code, _importItems == null ? "all" : _importItems.Count.ToString(), dataType.ToString(), importFilename);

                if (_databaseJobController.Started)
                {
                    // Database jobs are only automatically added at service start
                    // Add database to job controller if not already present
                    AddDatabaseToDatabaseJobController(databaseInfo.Code);
                    _databaseJobController.ImportUserData(databaseInfo.Code, dataType, importFilename, overwriteExisting, _importItems);
                }
            }
        }

        /// <summary>
        /// Export user data from the database to a file
        /// </summary>
        /// <param name="databaseInfo">Database to export user data from</param>
        /// <param name="dataType">The type of user data being exported</param>
        /// <param name="batchNumber">The current batch number</param>
        /// <param name="batchCount">The total number of batches to export</param>
        /// <param name="exportItems">Optional list of specific items to export</param>
        public void ExportDatabaseUserData(DatabaseInfo databaseInfo, UserDataType dataType, int batchNumber, int batchCount, List<DatabaseUserDataItem> exportItems)
        {
            // Accumulate batches into temporary store
            if (exportItems == null)
            {
                _exportItems = null;
            }
            else
            {
                if (batchNumber == 1)
                {
                    _exportItems = new List<DatabaseUserDataItem>();
                }
                _exportItems.AddRange(exportItems);
            }
            if (batchNumber == batchCount)
            {
                if (databaseInfo == null || string.IsNullOrEmpty(databaseInfo.Code))
                {
                    RaiseError("ExportDatabaseUserData called with invalid database information");
                }
                _log.DebugFormat("ExportDatabaseUserData called with database {0} and {1} {2} item(s)", databaseInfo.Code, _exportItems == null ? "all" : _exportItems.Count.ToString(), dataType.ToString());

                if (_databaseJobController.Started)
                {
                    // Database jobs are only automatically added at service start
                    // Add database to job controller if not already present
                    AddDatabaseToDatabaseJobController(databaseInfo.Code);
                    _databaseJobController.ExportUserData(databaseInfo.Code, dataType, null, _exportItems);
                }
            }
        }

        /// <summary>
        /// Delete user data from the database
        /// </summary>
        /// <param name="databaseInfo">Database to delete user data from</param>
        /// <param name="dataType">The type of user data being deleted</param>
        /// <param name="batchNumber">The current batch number</param>
        /// <param name="batchCount">The total number of batches to delete</param>
        /// <param name="deleteItems">Optional list of specific items to delete</param>
        public void DeleteDatabaseUserData(DatabaseInfo databaseInfo, UserDataType dataType, int batchNumber, int batchCount, List<DatabaseUserDataItem> deleteItems)
        {
            // Accumulate batches into temporary store
            if (deleteItems == null)
            {
                _deleteItems = null;
            }
            else
            {
                if (batchNumber == 1)
                {
                    _deleteItems = new List<DatabaseUserDataItem>();
                }
                _deleteItems.AddRange(deleteItems);
            }
            if (batchNumber == batchCount)
            {
                if (databaseInfo == null || string.IsNullOrEmpty(databaseInfo.Code))
                {
                    RaiseError("DeleteDatabaseUserData called with invalid database information");
                }
                _log.DebugFormat("DeleteDatabaseUserData called with database {0} and {1} {2} item(s)", databaseInfo.Code, _deleteItems == null ? "all" : _deleteItems.Count.ToString(), dataType.ToString());

                if (_databaseJobController.Started)
                {
                    // Database jobs are only automatically added at service start
                    // Add database to job controller if not already present
                    AddDatabaseToDatabaseJobController(databaseInfo.Code);
                    _databaseJobController.DeleteUserData(databaseInfo.Code, dataType, _deleteItems);
                }
            }
        }

        #endregion

        #region

        /// <summary>
        /// Upload a file as a stream
        /// </summary>
        /// <param name="uploadFile">Information about file to upload including file stream</param>
        public void FileUpload(UploadFile uploadFile)
        {
            if (uploadFile == null)
            {
                RaiseError("Upload file request is invalid");
            }

            _log.DebugFormat("FileUpload called with file {0} ", uploadFile.Filename);
            string uploadDirectory = string.Empty;
            switch (uploadFile.Type)
            {
                case FileType.DatabaseUserData:
                case FileType.DatabaseUserDataImport:
                case FileType.LicenceFile:
                    uploadDirectory = _configManager.SystemConfiguration.DatabaseUserDataDirectory;
                    break;
                case FileType.DatabaseUpdateFile:
                    uploadDirectory = _configManager.SystemConfiguration.UpdatesDownloadDirectory;
                    break;
                case FileType.DatabaseFile:
                    if (string.IsNullOrEmpty(uploadFile.DatabaseCode))
                    {
                        RaiseError("Database code is invalid");
                    }
                    uploadDirectory = GetDatabaseFileUploadDirectory(uploadFile.DatabaseCode);
                    break;
            }
            if (string.IsNullOrEmpty(uploadDirectory))
            {
                RaiseError("Upload directory is invalid");
            }

            try
            {
                // check for same location
                if (uploadFile.Path != uploadDirectory)
                {
                    // Create directory to upload file if required
                    Directory.CreateDirectory(uploadDirectory);
                    var file = Path.Combine(uploadDirectory, Path.GetFileName(uploadFile.Filename));
                    using (var outfile = new FileStream(file, FileMode.Create, FileAccess.Write))
                    {
                        uploadFile.FileStream.CopyTo(outfile);
                    }
                    // check if date time is valid
                    if (uploadFile.LastWriteTimeUtc != null && uploadFile.LastWriteTimeUtc.Value != DateTime.MinValue)
                    {
                        File.SetLastWriteTimeUtc(file, uploadFile.LastWriteTimeUtc.Value);
                    }
                }
                else
                {
                    _log.DebugFormat("FileUpload skipped because source and destination are the same {0} ", uploadDirectory);
                }
            }
            catch (Exception e)
            {
                RaiseError(string.Format("Failed to upload file {0}", uploadFile.Filename), e);
            }
        }

        /// <summary>
        /// Download a file as a stream
        /// </summary>
        /// <param name="filename">Name of file to download</param>
        /// <returns>Download file stream</returns>
        public Stream FileDownload(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                RaiseError("Download filename is invalid");
            }
            try
            {
                _log.DebugFormat("FileDownload called with file {0} ", filename);
                var userDataDirectory = _configManager.SystemConfiguration.DatabaseUserDataDirectory;
                if (!File.Exists(filename) || !IsInDirectory(filename, userDataDirectory))
                {
                    filename = Path.Combine(userDataDirectory ?? string.Empty, Path.GetFileName(filename));
                }
                return File.OpenRead(filename);
            }
            catch (Exception e)
            {
                RaiseError(string.Format("Failed to download file {0}", filename), e);
            }
            return null;
        }

        /// <summary>
        /// Check if the file exists and matches a checksum if provided
        /// </summary>
        /// <param name="filename">Name of file to check</param>
        /// <param name="fileChecksum">Checksum of file contents</param>
        /// <returns>Whether the file exists and matches the checksum if provided</returns>
        public bool FileExists(string filename, string fileChecksum)
        {
            try
            {
                _log.DebugFormat("FileExists called with file {0}, checksum {1}", filename ?? "Null", fileChecksum ?? "Null");
                if (File.Exists(filename))
                {
                    // Return true if no checksum supplied
                    if (string.IsNullOrEmpty(fileChecksum))
                    {
                        return true;
                    }
                    return UploadFile.GenerateFileChecksum(filename) == fileChecksum;
                }
                else
                {
                    _log.InfoFormat("File {0} does not exist", filename ?? "Null");
                }
            }
            catch (Exception e)
            {
                RaiseError(string.Format("Failed to check if file {0} exists", filename ?? "Null"), e);
            }
            return false;
        }

        #endregion

        #region IDatabaseConfigurationService

        ///<summary>
        ///Get databases information for main UI
        ///</summary>
        ///<param name="licenceNumber">Currently logged licence number</param>
        ///<returns>List of Database Info</returns>
        public List<DatabaseConfig> GetDatabases(int licenceNumber)
        {
            return DatabaseSettings.Get(_configManager.CountryManager);

        }
        #endregion

        #region IDataUpdateGetLicence

        /// <summary>
        /// Get licence from licence helper
        /// </summary>
        /// <returns>licence details</returns>
        public UserLicence GetLicence()
        {
            UserLicence userLicence = null;
            try
            {
                userLicence = _licenceManager.GetLicence();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get licence", ex);
            }
   
            return userLicence;
        }

        #endregion

        #region IDataUpdateGetProxy

        /// <summary>
        /// Get Proxy details from ConfigurationManager and return to calling client
        /// </summary>
        /// <returns>UserProxyDTO</returns>
        public UserProxyDTO GetProxy() {
            try 
            {
                _log.Info("Loading Data Update proxy settings..");
                var systemConfiguration = _configManager.SystemConfiguration;
                        
                return new UserProxyDTO
                {
                    ProxyConfigurationPath = systemConfiguration.ProxyConfigurationPath,
                    ProxyType = systemConfiguration.ProxyType,
                    ProxyHost = systemConfiguration.ProxyHost,
                    ProxyPort = systemConfiguration.ProxyPort,
                    ProxyUserName = systemConfiguration.ProxyUserName,
                    ProxyPassword = systemConfiguration.ProxyPassword,
                    ProxyAuthenticationScheme = systemConfiguration.ProxyAuthenticationScheme
                };
            } catch (Exception ex) 
            {
                _log.Error("Failed to get proxy", ex);
            }
            return null;
        }

        #endregion

        #region IDataUpdateClient

        /// <summary>
        /// Install or validate licence. For validating an existing licence this method should be called with either a
        /// licenceFilename or userName (but not both).
        /// </summary>
        /// <param name="licenceFilename">Path to licence file to install</param>
        /// <param name="userName">user name of the currently logged in user</param>
        /// <returns>Licence validation result</returns>
        public LicenceValidationResult InstallLicence(string licenceFilename, string userName)
        {
            LicenceValidationResult result = null;
            bool hasLicenceFilename = !string.IsNullOrEmpty(licenceFilename);
            bool hasUserName = !string.IsNullOrEmpty(userName);
            if (!hasLicenceFilename && !hasUserName)
            {
                RaiseError("InstallLicence called with invalid licence filename and username");
            }
            _log.DebugFormat("InstallLicence called with {0} and {1}", hasLicenceFilename ? licenceFilename : "no filename", hasUserName ? userName : "no username");
            try
            {
                if (hasLicenceFilename)
                {
                    if (!File.Exists(licenceFilename))
                    {
                        licenceFilename = Path.Combine(_configManager.SystemConfiguration.DatabaseUserDataDirectory, Path.GetFileName(licenceFilename));
                        if (!File.Exists(licenceFilename))
                        {
                            RaiseError(string.Format("Unable to find licence file {0}", Path.GetFileName(licenceFilename)));
                        }
                    }

                    var settingProvider = new EVVOTIASettingsProvider(null, UserProfileManager.GetUserProfilePath(userName));
                    if (string.IsNullOrEmpty(settingProvider.V5ClientPath))
                    {
                        settingProvider.Set(SourceSettings.User, _Application, "ShowSystemLicence", true);
                    }

                    if (hasUserName && _licenceManager.SetLicencePath(settingProvider.GetLicencePath()))
                    {
                        _log.InfoFormat("Set licence path to use user profile {0}", userName);
                    }

                    result = _licenceManager.InstallAndValidate(licenceFilename);
                    
                    //Update stats to server, when a new  licence file is Installed
                    SendStatistic(settingProvider);
                    
                }
                else if (hasUserName)
                {
                    var settingProvider = new EVVOTIASettingsProvider(null, UserProfileManager.GetUserProfilePath(userName));
                    if(_licenceManager.SetLicencePath(settingProvider.GetLicencePath()))
                    {
                        _log.InfoFormat("Set licence path to use user profile {0}", userName);
                    }

                    result = _licenceManager.Validate("");
                }
                if (result != null)
                {
                    if (result.IsValid)
                    {                        
                        _licenceManager.Refresh();
                        _log.Info("Install licence succeeded");
                        // Re-start the service if it was not stopped
                        if (_serviceJobController.Status.State != ServiceState.ServiceStopped)
                        {
                            _log.Info("Licence has been updated attempting restart");
                            _serviceJobController.SkipStatusChange = true;
                            _serviceJobController.Stop(false);
                            _serviceJobController.Start();
                            _serviceJobController.SkipStatusChange = false;
                        }
                    }
                    else
                    {
                        _log.ErrorFormat("Install licence failed with error code {0}", result.MessageCode);
                    }
                }


            }
            catch (Exception e)
            {
                RaiseError("Failed to install licence", e);
            }
            return result;
        }

        private bool SendStatistic(IJATOSettingsProvider evvotiaSettings,  string operation = "Licence installation")
        {
            ApplyProxySettings();
            var usageStats = UsageStatsManager.Collect(evvotiaSettings, operation);
            return UsageStatsManager.SendStatistic(usageStats, evvotiaSettings);
        }

        private bool  ReportUpgrade(IJATOSettingsProvider evvotiaSettings)
        {
             return evvotiaSettings.Query<bool>(SourceSettings.User, _Application, _ReportUpgrade, false);
        }
        private void ResetReportUpgrade(IJATOSettingsProvider evvotiaSettings)
        {
            evvotiaSettings.Set(SourceSettings.User, _Application, _ReportUpgrade, false);
        }

        private void ApplyProxySettings()
        {
            if (!String.IsNullOrEmpty(_configManager.SystemConfiguration.ProxyUserName))
            {
                WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(_configManager.SystemConfiguration.ProxyUserName, _configManager.SystemConfiguration.ProxyPassword);
            }
        }

        #endregion

        /// <summary>
        /// Get the directory containing uploaded databases for a specific database code
        /// </summary>
        /// <param name="databaseCode">Code of the database to get files for</param>
        /// <returns>Path to the directory</returns>
        private string GetDatabaseFileUploadDirectory(string databaseCode)
        {
            return Path.Combine(_configManager.SystemConfiguration.DatabaseDownloadDirectory, databaseCode, "Upload");
        }

        /// <summary>
        /// Add a database to the job controller if not already present
        /// </summary>
        /// <param name="databaseCode">Code of database to add job to job controller for</param>
        private void AddDatabaseToDatabaseJobController(string databaseCode)
        {
            // Database jobs are only automatically added at service start
            // Add database to job controller if not already present
            if (!_databaseJobController.Exists(databaseCode))
            {
                DatabaseConfiguration dbConfiguration = _configManager.UserConfiguration.Databases.FirstOrDefault(d => d.Id.Equals(databaseCode, StringComparison.OrdinalIgnoreCase)) ??
                    CreateDefaultDatabaseConfiguration(databaseCode);
                _databaseJobController.Add(dbConfiguration);
            }

        }

        /// <summary>
        /// Create a default database configuration
        /// </summary>
        /// <param name="databaseConfigurationId">Id to us for the configuration</param>
        /// <returns>Database configuration with default settings</returns>
        private DatabaseConfiguration CreateDefaultDatabaseConfiguration(string databaseConfigurationId)
        {
            return new DatabaseConfiguration
                   {
                       Id = databaseConfigurationId,
                       Priority = DatabaseConfiguration.InstallPriority.Medium,
                       DatabaseInfo = DatabaseInfo.Parse(databaseConfigurationId, _configManager.CountryManager),
                       DownloadSchedule = new ScheduleConfiguration { Type = ScheduleConfiguration.ScheduleType.Manual },
                       InstallSchedule = new ScheduleConfiguration { Type = ScheduleConfiguration.ScheduleType.Manual }
                   };
        }

        private static bool IsInDirectory(string path, string directory)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static void RaiseError(string message, Exception exception = null)
        {
            _log.Error(message, exception);
            throw new FaultException<DataUpdateServiceFault>(new DataUpdateServiceFault { Message = exception != null ? exception.Message : message });
        }
    }
}
