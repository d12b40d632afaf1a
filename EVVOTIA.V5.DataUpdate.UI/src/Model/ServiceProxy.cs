/*
 * Client-side proxy for a duplex WCF data-update service. It opens one duplex channel at
 * construction and forwards UI requests to it: configuration reads and saves, service control,
 * database install and updates, user-data import, export and delete, file transfer and licence
 * install. Most failures become a log entry plus a null, false or empty result rather than an
 * exception. The channel and its factory are shared by all calls. Most calls first check that the
 * channel is Opened, and several serialize on _lockObject, which Connect also takes while
 * replacing the channel. When the channel faults, a timer polls every five seconds, reconnects and
 * broadcasts channel-state messages through the controller's messenger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Timers;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Model.Proxy;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Settings.Proxy;
using VMMessenger = EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;
using log4net;

namespace EVVOTIA.V5.DataUpdate.UI.Model
{
    /// <summary>
    /// Implements IDataUpdateServiceProxy over a single duplex channel held in _contractDuplex.
    /// Connect rebuilds the channel from the same factory whenever the retry timer finds it not
    /// Opened, so callers never hold the channel themselves and always go through the methods here.
    /// </summary>
    public class ServiceProxy : IDataUpdateServiceProxy
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServiceProxy));
        /// <summary>
        /// Resolved from DependencyFactory when the field initializer runs, before the constructor
        /// body. It is used only by RaiseNotification, to reach the controller's Messenger.
        /// </summary>
        private IDataUpdateController _controller = DependencyFactory.Resolve<IDataUpdateController>();
        /// <summary>
        /// Receives server-to-client callbacks. It is wrapped in the InstanceContext given to the
        /// factory, so this one callback object serves every channel the factory creates, including
        /// those created on reconnect.
        /// </summary>
        private DataUpdateCallback _duCallback;
        /// <summary>
        /// The live duplex channel. Each Connect replaces it, and it is null until the first
        /// CreateChannel succeeds, which is why IsChannelStateOK checks for null before reading
        /// State.
        /// </summary>
        private IDataUpdateServiceChannel _contractDuplex;
        /// <summary>
        /// Built once in the constructor and reused by every Connect; ShutDown closes it.
        /// </summary>
        private DuplexChannelFactory<IDataUpdateServiceChannel> _dataChannelFactoryDuplex;

        #region Unsaved configuration

        /// <summary>
        /// Pending database configurations. SaveUnsavedConfig sends each one through
        /// SaveDatabaseConfiguration and then empties the list.
        /// </summary>
        private readonly List<DatabaseConfiguration> _unSavedConfig = new List<DatabaseConfiguration>();

        #endregion

        /// <summary>
        /// Reports the state copied from the channel during the last Connect, not a live reading;
        /// IsChannelStateOK reads the channel itself instead.
        /// </summary>
        public CommunicationState ChannelState { get { return _channelState; } }
        /// <summary>
        /// Starts as Faulted, so the property reports a non-open state before Connect has recorded
        /// anything.
        /// </summary>
        private CommunicationState _channelState = CommunicationState.Faulted;

        /// <summary>
        /// A value of TimeSpan.FromSeconds(5) might not be much, but before recently, "0" was used, and this will
        /// not wait at all before throwing an exception
        /// </summary>
        private readonly TimeSpan TimeoutMaxWait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// A thread sync object used to temporarily lock resources
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Is the timer object used for channel retry attempt running?
        /// </summary>
        private bool _isTimerStarted;

		#region Constructors

		/// <summary>
		/// Initialize new instance
		/// </summary>
		public ServiceProxy()
        {
            // The order here is fixed: the callback must exist before the InstanceContext, and the
            // factory needs the InstanceContext before any channel can be created. Connect runs
            // last and logs its failures rather than throwing them.
            _duCallback = new DataUpdateCallback();
            InstanceContext instanceContext = new InstanceContext(_duCallback);

			// The string is the endpoint name looked up in the application's WCF configuration.
			_dataChannelFactoryDuplex = new DuplexChannelFactory<IDataUpdateServiceChannel>(instanceContext, "DataUpdateServer");

			// If this first connection does not open, nothing retries until the channel raises
			// Faulted, through the ReConnect handler that Connect attaches.
			Connect();
        }

        /// <summary>
        /// Shutdown service
        /// </summary>
        ~ServiceProxy()
        {
            // Runs on the finalizer thread when the instance is collected; ShutDown catches and
            // logs its own exceptions.
            ShutDown();
        }

		#endregion

		/// <summary>
		/// Get user configuration
		/// </summary>
		/// <returns></returns>
		public UserConfiguration GetUserConfiguration()
        {
            // Stays null unless the service call returns, so every catch below yields a null
            // result. There is no IsChannelStateOK check here, so a missing or closed channel
            // shows up as an exception caught below.
            UserConfiguration userConfiguration = null;
            Logger.Info("Entering GetUserConfiguration()...");

            // Takes _lockObject through TimedLock with TimeoutMaxWait, sharing it with Connect and
            // the other locked calls. The using sits outside the try, so anything thrown while
            // taking the lock leaves this method uncaught.
            using (TimedLock.Lock(_lockObject, TimeoutMaxWait))
            {
                try
                {
                    userConfiguration = _contractDuplex.GetUserConfiguration();
                }
                catch (TimeoutException ex)
                {
                    // The message and, when present, the inner exception's message are joined into
                    // one Fatal log line, and the exception is not rethrown.
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetUserConfiguration() has timed out. " + exceptionMsg);
                }
                catch (FaultException<DataUpdateServiceFault> dufe)
                {
                    // FaultException<DataUpdateServiceFault> derives from FaultException, which
                    // derives from CommunicationException, so the catches must run from most to
                    // least specific; reordering them does not compile. Detail carries the
                    // service's own message.
                    string exceptionMsg = "Error message: " + dufe.Detail.Message;
                    if (dufe.InnerException != null) exceptionMsg += ". Inner exception - " + dufe.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetUserConfiguration() has thrown Application exception. " + exceptionMsg);

                }
                catch (FaultException ex)
                {
                    // A non-generic FaultException is a SOAP fault without DataUpdateServiceFault
                    // detail, so only its Message is logged.
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetUserConfiguration() has thrown Application exception. " + exceptionMsg);

                }
                catch (CommunicationException ex)
                {
                    // Connection-level failures such as a faulted or closed channel end up here.
                    // The Faulted handler, not this catch, is what starts reconnection.
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetUserConfiguration() has thrown Communication exception. " + exceptionMsg);
                }
                catch (Exception ex)
                {
                    // Anything else ends up here, including a NullReferenceException when no
                    // channel was ever created.
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetUserConfiguration() has thrown exception. " + exceptionMsg);
                }
            }
            Logger.Info("Exiting GetUserConfiguration()...");
            return userConfiguration;
        }

        /// <summary>
        /// Get user configuration async
        /// </summary>
        /// <returns></returns>
        public async Task<UserConfiguration> GetUserConfigurationAsync()
        {
            Logger.Info("Entering GetUserConfigurationAsync()...");

            try
            {
                // GetUserConfiguration runs synchronously on the calling thread before
                // Task.FromResult wraps its value, so awaiting adds no concurrency. The result is
                // null whenever the synchronous call failed.
                return await Task.FromResult(GetUserConfiguration());
            }
            catch (AggregateException ex)
            {
                // Process async exception. 
                Logger.Fatal("GetUserConfigurationAsync() has thrown exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets all configured databases and their configuration parameters
        /// </summary>
        /// <returns></returns>
        public List<Database> GetAvailableDatabases()
        {

            // Follows the GetUserConfiguration pattern: null on any caught failure, the service's
            // list otherwise, and no channel-state check beforehand.
            List<Database> availableDatabase = null;
            Logger.Info("Entering GetAvailableDatabases()...");

            using (TimedLock.Lock(_lockObject, TimeoutMaxWait))
            {
                try
                {
                    availableDatabase = _contractDuplex.GetAvailableDatabases();
                }
                catch (TimeoutException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetAvailableDatabases() has timed out. " + exceptionMsg);
                }
                catch (FaultException<DataUpdateServiceFault> dufe)
                {
                    string exceptionMsg = "Error message: " + dufe.Detail.Message;
                    if (dufe.InnerException != null) exceptionMsg += ". Inner exception - " + dufe.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetAvailableDatabases() has thrown Application exception. " + exceptionMsg);

                }
                catch (FaultException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetAvailableDatabases() has thrown Application exception. " + exceptionMsg);

                }
                catch (CommunicationException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetAvailableDatabases() has thrown Communication exception. " + exceptionMsg);
                }
                catch (Exception ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetAvailableDatabases() has thrown exception. " + exceptionMsg);
                }
            }
            Logger.Info("Exiting GetAvailableDatabases()...");
            return availableDatabase;
        }

        /// <summary>
        /// Gets a list of countries and the parameters tailored to that country
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DatabaseInfo> FetchCountries()
        {

            // Returns null and does not call the channel.
            return null;
        }

        /// <summary>
        /// Returns the system settings from the database
        /// </summary>
        public SystemConfiguration GetSystemSettings()
        {
            // Null unless the service returns a configuration. The service operation is
            // GetSystemConfiguration; each failure is logged at Fatal level and not rethrown.
            SystemConfiguration systemConfiguration = null;
            Logger.Info("Entering GetSystemSettings()...");

            using (TimedLock.Lock(_lockObject, TimeoutMaxWait))
            {
                try
                {
                    systemConfiguration = _contractDuplex.GetSystemConfiguration();
                }
                catch (TimeoutException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetSystemSettings()() has timed out. " + exceptionMsg);
                }
                catch (FaultException<DataUpdateServiceFault> dufe)
                {
                    string exceptionMsg = "Error message: " + dufe.Detail.Message;
                    if (dufe.InnerException != null) exceptionMsg += ". Inner exception - " + dufe.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetSystemSettings() has thrown Application exception. " + exceptionMsg);

                }
                catch (FaultException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetSystemSettings() has thrown Application exception. " + exceptionMsg);

                }
                catch (CommunicationException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetSystemSettings() has thrown Communication exception. " + exceptionMsg);
                }
                catch (Exception ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetSystemSettings()() has thrown exception. " + exceptionMsg);
                }
            }
            Logger.Info("Exiting GetSystemSettings()...");
            return systemConfiguration;

        }

        /// <summary>
        /// Determine whether the channel is OK
        /// </summary>
        public bool IsChannelStateOK()
        {
            //channel down - return
            if (_contractDuplex == null)
                return false;

            //if the channel is not open - return
            if (_contractDuplex.State != CommunicationState.Opened)
                return false;

            // Only Opened counts. Created, Opening, Closing, Closed and Faulted all make the
            // guarded methods return early without contacting the service.
            return true;
        }
        
        /// <summary>
        /// Saves the database configuration data from the PreferenceTab screen
        /// </summary>
        public void SaveDatabaseConfiguration(DatabaseConfiguration databaseConfiguration)
        {
            // The entry log comes before the channel check, so a skipped save logs entering but
            // not exiting.
            Logger.Info("SaveDatabaseConfiguration() entering...");

            //channel down - return
            if (!IsChannelStateOK())
                return;

            using (TimedLock.Lock(_lockObject, TimeoutMaxWait))
            {
                // databaseConfiguration and its DatabaseInfo must be non-null. This line runs
                // before the try, so a null here throws out of the method instead of being logged.
                Logger.Info("SaveDatabaseConfiguration() entering...with DBCode = " + databaseConfiguration.DatabaseInfo.Code);
                try
                {
                    // Nothing is returned to the caller; a failed save is visible only in the log.
                    _contractDuplex.SaveDatabaseConfiguration(databaseConfiguration);
                }
                catch (TimeoutException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("SaveDatabaseConfiguration() has timed out. " + exceptionMsg);
                }
                catch (FaultException<DataUpdateServiceFault> dufe)
                {
                    string exceptionMsg = "Error message: " + dufe.Detail.Message;
                    if (dufe.InnerException != null) exceptionMsg += ". Inner exception - " + dufe.InnerException.Message;
                    Logger.Fatal("SaveDatabaseConfiguration() has thrown Application exception. " + exceptionMsg);

                }
                catch (FaultException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("SaveDatabaseConfiguration() has thrown Application exception. " + exceptionMsg);

                }
                catch (CommunicationException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("SaveDatabaseConfiguration() has thrown Communication exception. " + exceptionMsg);
                }
                catch (Exception ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("SaveDatabaseConfiguration() has thrown exception. " + exceptionMsg);
                }
            }

            Logger.Info("SaveDatabaseConfiguration() exiting...");

        }

        /// <summary>
        /// Async saving of database config
        /// </summary>
        public async Task SaveDatabaseConfigurationAsync(DatabaseConfiguration databaseConfiguration)
        {
            Logger.Info("Entering SaveDatabaseConfigurationAsync()...");
            try
            {
                // The 100 ms delay makes the method yield to its caller before the save. The save
                // then runs synchronously on whatever thread resumes after the delay, and it takes
                // the lock there.
                await Task.Delay(100);
                SaveDatabaseConfiguration(databaseConfiguration);
                Logger.Info("Exiting SaveDatabaseConfigurationAsync()...");
            }
            catch (AggregateException ex)
            {
                // Process async exception. 
                Logger.Fatal("SaveDatabaseConfigurationAsync() has thrown exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Saves the system configuration data from the PreferenceTab screen
        /// </summary>
        public void SaveSystemConfiguration(SystemConfiguration systemConfiguration)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // The channel check comes before the entry log, so a skipped save leaves no log line
            // at all.
            Logger.Info("SaveSystemConfiguration() entering...");

            using (TimedLock.Lock(_lockObject, TimeoutMaxWait))
            {
                try
                {
                    //Get path to the user profile directory for saving proxy configuration (will be synced to system profile directory before saving systemConfiguration)
                    string userProfilePath = UserProfileManager.GetUserProfilePath();

                    // With no user profile path, neither the proxy settings file nor
                    // ProxyConfigurationPath is touched, and the configuration is sent as given.
                    if (!string.IsNullOrEmpty(userProfilePath))
                    {
                        //If using a user network proxy, save proxy settings to user profile for later syncing to system profile
                        if (systemConfiguration.ProxyType == ProxyType.User)
                        {
                            // The settings provider is rooted at the user profile path; its first
                            // argument is passed as null.
                            IJATOSettingsProvider userSettings = new EVVOTIASettingsProvider(null, userProfilePath);
                            UserProxySettings userProxySettings = new UserProxySettings(userSettings, true, false);
                            {
                                // Each proxy field of systemConfiguration is copied across, so the
                                // saved settings match what is sent to the service.
                                userProxySettings.ProxyType = systemConfiguration.ProxyType;
                                userProxySettings.ProxyHost = systemConfiguration.ProxyHost;
                                userProxySettings.ProxyPort = systemConfiguration.ProxyPort;
                                // The proxy authentication scheme and password are taken from the
                                // proxy fields of the system configuration.
                                userProxySettings.ProxyAuthenticationScheme = systemConfiguration.ProxyAuthenticationScheme;
                                userProxySettings.ProxyUserName = systemConfiguration.ProxyUserName;
                                userProxySettings.ProxyPassword = systemConfiguration.ProxyPassword;
                            }

                            //Save proxy configuration to profile info settings.config file
                            userProxySettings.Save();
                        }

                        //Set system configuration proxy configuration location to user profile path to match with VM during sync
                        systemConfiguration.ProxyConfigurationPath = userProfilePath;
                    }

                    //Transfer system configuration to System Service for syncing with the VerityMaster systemConfiguration
                    _contractDuplex.SaveSystemConfiguration(systemConfiguration);
                }
				//timeout
				catch (TimeoutException ex)
                {
					// From here the catches match the other locked calls. The caller's
					// systemConfiguration keeps the ProxyConfigurationPath set above even when the
					// send fails.
					string exceptionMsg = ex.Message;
					if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
					Logger.Fatal("SaveSystemConfiguration() has timed out. " + exceptionMsg);
				}
				catch (FaultException<DataUpdateServiceFault> dufe)
				{
					string exceptionMsg = "Error message: " + dufe.Detail.Message;
					if (dufe.InnerException != null) exceptionMsg += ". Inner exception - " + dufe.InnerException.Message;
					Logger.Fatal("SaveSystemConfiguration() has thrown Application exception. " + exceptionMsg);

				}
				catch (FaultException ex)
				{
					string exceptionMsg = ex.Message;
					if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
					Logger.Fatal("SaveSystemConfiguration() has thrown Application exception. " + exceptionMsg);

				}
				catch (CommunicationException ex)
				{
					string exceptionMsg = ex.Message;
					if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
					Logger.Fatal("SaveSystemConfiguration() has thrown Communication exception. " + exceptionMsg);
				}
				catch (Exception ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null)
                        exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("SaveSystemConfiguration() has thrown exception. " +
                                                      exceptionMsg);
                }
            }

            Logger.Info("SaveSystemConfiguration() exiting...");

        }

        /// <summary>
        /// Async saving of system Config
        /// </summary>
        /// <param name="systemConfiguration"></param>
        /// <returns></returns>
        public async Task SaveSystemConfigurationAsync(SystemConfiguration systemConfiguration)
        {
            Logger.Info("Entering SaveSystemConfigurationAsync()...");
            try
            {
                // Same shape as SaveDatabaseConfigurationAsync: yield for 100 ms, then save
                // synchronously.
                await Task.Delay(100);
                SaveSystemConfiguration(systemConfiguration);
                Logger.Info("Exiting SaveSystemConfigurationAsync()...");
            }
            catch (AggregateException ex)
            {
                // Process async exception. 
                Logger.Fatal("SaveSystemConfigurationAsync() has thrown exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the current updates on the server that are pending, updated or failed
        /// </summary>
        public List<DatabaseUpdate> GetDatabaseUpdates(DatabaseInfo databaseInfo)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return null;

            // Unlike the other getters, this call does not take _lockObject. It still returns null
            // early when the channel is not Opened.
            List<DatabaseUpdate> databaseUpdates = null;

            // databaseInfo must be non-null, because Code is read here, outside the try.
            Logger.Info("Entering GetDatabaseUpdates()...with DBCode = " + databaseInfo.Code);

            try
            {
                // A null result means either a caught failure or a null returned by the service
                // itself; the two are not told apart.
                databaseUpdates = _contractDuplex.GetDatabaseUpdates(databaseInfo);
            }
            catch (TimeoutException ex)
            {
                string exceptionMsg = ex.Message;
                if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                Logger.Fatal("GetDatabaseUpdates() has timed out. " + exceptionMsg);
            }
            catch (FaultException<DataUpdateServiceFault> dufe)
            {
                string exceptionMsg = "Error message: " + dufe.Detail.Message;
                if (dufe.InnerException != null) exceptionMsg += ". Inner exception - " + dufe.InnerException.Message;
                Logger.Fatal("GetDatabaseUpdates() has thrown Application exception. " + exceptionMsg);

            }
            catch (FaultException ex)
            {
                string exceptionMsg = ex.Message;
                if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                Logger.Fatal("GetDatabaseUpdates() has thrown Application exception. " + exceptionMsg);

            }
            catch (CommunicationException ex)
            {
                string exceptionMsg = ex.Message;
                if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                Logger.Fatal("GetDatabaseUpdates() has thrown Communication exception. " + exceptionMsg);
            }
            catch (Exception ex)
            {
                string exceptionMsg = ex.Message;
                if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                Logger.Fatal("GetDatabaseUpdates() has thrown exception. " + exceptionMsg);
            }
            Logger.Info("Exiting GetDatabaseUpdates()...");
            return databaseUpdates;
        }

        /// <summary>
        /// Async getting database updates
        /// </summary>
        /// <param name="databaseInfo"></param>
        /// <returns></returns>
        public async Task<List<DatabaseUpdate>> GetDatabaseUpdatesAsync(DatabaseInfo databaseInfo)
        {
            // Code is read before the try, so a null databaseInfo throws from this method rather
            // than being logged.
            Logger.Info("Entering GetDatabaseUpdatesAsync()... with DBCode = " + databaseInfo.Code);
            try
            {
                // As in GetUserConfigurationAsync, the work is done synchronously before the task
                // is created.
                return await Task.FromResult(GetDatabaseUpdates(databaseInfo));
            }
            catch (AggregateException ex)
            {
                // Process async exception. 
                Logger.Fatal("GetUserConfigurationAsync() has thrown exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Unsubscribes first, then closes the shared factory. The first exception stops the
        /// sequence and is logged at Error level, so Close is skipped if Unsubscribe throws.
        /// </summary>
        public void ShutDown()
        {
            // The log line names the current Windows account, taken from WindowsIdentity.
            Logger.Info("Bye bye " + System.Security.Principal.WindowsIdentity.GetCurrent().Name + ", channel shutting down...");
			try
			{
				_contractDuplex.Unsubscribe();
				_dataChannelFactoryDuplex.Close();
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message);
			}
        }

        /// <summary>
        /// Starts the service that is checking for server updates
        /// </summary>
        public void StartDataUpdateService()
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // No result is returned, and the exit line is logged whether or not the service call
            // threw.
            Logger.Info("Entering StartDataUpdateService()...");
            try
            {
                _contractDuplex.StartService();
            }
            catch (Exception)
            {
            }

            Logger.Info("Leaving StartDataUpdateService()...");
        }

        /// <summary>
        /// Stops the service that is checking for server updates
        /// </summary>
        public void StopDataUpdateService()
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // Behaves like StartDataUpdateService: guarded by the channel check, no result, and
            // exit logged either way.
            Logger.Info("Entering StopDataUpdateService()...");
            try
            {
                _contractDuplex.StopService();
            }
            catch (Exception)
            {
            }

            Logger.Info("Leaving StopDataUpdateService()...");
        }

        /// <summary>
        /// Pause or resume the service
        /// </summary>
        /// <param name="action">Valid values are 'p' for Pause and 'r' for Resume</param>
        public void PauseResumeDataUpdateService(char action)
        {
            // There is no channel-state check here. Matching is case-sensitive: 'p' pauses and 'r'
            // resumes, while 'P' or any other character logs an error and sends nothing.
            Logger.Info("Entering PauseResumeDataUpdateService()...");
            if('p' == action)
            {
                try
                {
                    _contractDuplex.PauseService();
                }
                catch(Exception) { }
            }
            else if('r' == action)
            {
                try
                {
                    _contractDuplex.ResumeService();
                }
                catch (Exception) { }
            }
            else
            {
                Logger.Error("PauseResumeDataUpdateService - Invalid action");
            }

            Logger.Info("Leaving PauseResumeDataUpdateService()...");
        }

        public ServiceStatus GetServiceStatus()
        {
            // Null when the channel is not Opened or the call throws; exceptions here are logged
            // at Info level rather than Fatal.
            ServiceStatus status = null;

            //channel down - return
            if (!IsChannelStateOK())
                return status;

            Logger.Info("Entering GetServiceStatus()...");
            try
            {
                status = _contractDuplex.GetServiceStatus();

            }
            catch (Exception ex)
            {
                Logger.Info("GetServiceStatus() has thrown exception, " + ex.Message);

            }

            Logger.Info("Leaving GetServiceStatus()...");
            return status;
        }

        /// <summary>
        /// Starts a database installation for the specified database configuration
        /// </summary>
        /// <param name="databaseConfigurationId">The database configuration for which to start install</param>
        public void StartDatabaseInstall(string databaseConfigurationId)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // Returns nothing; a failure is logged at Info level with the exception message only.
            Logger.Info("Entering StartDatabaseInstall()...");
            try
            {
                _contractDuplex.StartDatabaseInstall(databaseConfigurationId);
            }
            catch (Exception ex)
            {
                Logger.Info("StartDatabaseInstall() has thrown exception, " + ex.Message);

            }

            Logger.Info("Exiting StartDatabaseInstall()...");
        }

        /// <summary>
        /// Stops a database installation for the specified database configuration
        /// </summary>
        /// <param name="databaseConfigurationId">The database configuration for which to stop install</param>
        public void StopDatabaseInstall(string databaseConfigurationId)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // Mirrors StartDatabaseInstall with the stop operation and the same id.
            Logger.Info("Entering StopDatabaseInstall()...");
            try
            {
                _contractDuplex.StopDatabaseInstall(databaseConfigurationId);
            }
            catch (Exception ex)
            {
                Logger.Info("StopDatabaseInstall() has thrown exception, " + ex.Message);

            }

            Logger.Info("Exiting StopDatabaseInstall()...");
        }

        public void UninstallDatabase(string databaseConfigurationId, bool backupUserData)
        {

            //channel down - return
            if (!IsChannelStateOK())
                return;

            // Both arguments are forwarded unchanged. backupUserData is logged beside the id, so
            // the log shows which mode was requested.
            Logger.InfoFormat("Entering UninstallDatabase() for {0}, backup={1}...", databaseConfigurationId, backupUserData);
            try
            {
                _contractDuplex.UninstallDatabase(databaseConfigurationId, backupUserData);
            }
            catch (Exception ex)
            {
                Logger.Info("UninstallDatabase() has thrown exception, " + ex.Message);

            }
            Logger.Info("Exiting UninstallDatabase()");
        }
        /// <summary>
        /// Download and install database updates.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="updates"></param>
        public void InstallDatabaseUpdates(string databaseId, List<DatabaseUpdateFileInfo> updates)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // The second delegate given to ExecuteSafely.Catch is the failure path. It only logs
            // the database id, so the caller cannot tell whether the updates were handed over.
            Logger.InfoFormat("InstallDatabaseUpdates() for DBID = {0}", databaseId);

            ExecuteSafely.Catch(
                () =>
                {
                    _contractDuplex.InstallDatabaseUpdates(databaseId, updates);
                },
                () =>
                {
                    Logger.ErrorFormat("InstallDatabaseUpdates() has thrown exception for DBID = {0}", databaseId);
                });

        }

        public List<DatabaseUserDataItem> GetDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return null;

            // Null means the channel was not Opened or the failure delegate ran. A null from the
            // service is passed on as null but logged as 0 occurrences.
            return ExecuteSafely.Catch(
                () =>
                {
                    List<DatabaseUserDataItem> dataItems = _contractDuplex.GetUserDataFromDatabase(databaseInfo, userDataType);
                    Logger.InfoFormat("{0} - ServiceProxy.GetDatabaseUserData() Type = {1}: {2} occurrences.", databaseInfo.Code, userDataType, dataItems == null ? "0" : dataItems.Count.ToString());
                    return dataItems;
                },
                () =>
                {
                    Logger.ErrorFormat("ServiceProxy.GetDatabaseUserData() has thrown exception for type = {0}",
                        userDataType);
                    return null;
                }
            );
        }

        public List<string> GetUDVItemNames(DatabaseInfo databaseInfo)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return null;

            // The logged count is the string "0" for a null list and the list's Count otherwise;
            // the list itself is returned unchanged.
            return ExecuteSafely.Catch(
                () =>
                {
                    List<string> names = _contractDuplex.GetUDVItemNames(databaseInfo);

                    Logger.InfoFormat("{0} - ServiceProxy.GetUDVItemNames() {1} occurrences.",
                        databaseInfo.Code, names == null ? "0" : names.Count.ToString());
                    return names;
                },
                () =>
                {
                    Logger.ErrorFormat("ServiceProxy.GetUDVItemNames() has thrown exception for database = {0}",
                        databaseInfo.Code);
                    return null;
                }
            );
        }

        public List<string> GetUDVImportItemNames(DatabaseInfo databaseInfo)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return null;

            // Mirrors GetUDVItemNames but asks for import item names. Here too, null covers both a
            // closed channel and a failure.
            return ExecuteSafely.Catch(
                () =>
                {
                    List<string> names = _contractDuplex.GetUDVImportItemNames(databaseInfo);

                    Logger.InfoFormat("{0} - ServiceProxy.GetUDVImportItemNames() {1} occurrences.",
                        databaseInfo.Code, names == null ? "0" : names.Count.ToString());
                    return names;
                },
                () =>
                {
                    Logger.ErrorFormat("ServiceProxy.GetUDVImportItemNames() has thrown exception for database = {0}",
                        databaseInfo.Code);
                    return null;
                }
            );
        }

        public List<DatabaseUserDataItem> GetUserDataFromFile(string filename, UserDataType userDataType, DatabaseInfo databaseInfo)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return null;

            return ExecuteSafely.Catch(
                () =>
                {
                    // A null from the service is replaced by an empty list, so a successful call
                    // never returns null. Null from this method therefore means the channel was
                    // not Opened or the call threw.
                    List<DatabaseUserDataItem> dataItems = _contractDuplex.GetUserDataFromFile(filename, userDataType, databaseInfo) ??
                                                           new List<DatabaseUserDataItem>();

                    Logger.InfoFormat("{0} - ServiceProxy.GetUserDataFromFile() Type = {1}, Database = {2}: {3} occurrences.", filename, userDataType, databaseInfo.Code, dataItems.Count.ToString());
                    return dataItems;
                },
                () =>
                {
                    Logger.ErrorFormat("ServiceProxy.GetUserDataFromFile() has thrown exception for file = {0} - Type = {1}, Database = {2}",
                        filename, userDataType, databaseInfo.Code);
                    return null;
                }
            );
        }

        public void ExportDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType, List<DatabaseUserDataItem> databaseUserDataItems = null)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // This log line runs only after the channel check passes.
            Logger.InfoFormat("ExportDatabaseUserData() for type = {0}", userDataType);

            // A null item list makes one call marked batch 1 of 1 with no items. A non-null list,
            // even an empty one, goes through CreateBatches instead, and an empty list yields no
            // batches and no service call at all.
            if (databaseUserDataItems == null)
            {
                ExecuteSafely.Catch(
                    () =>
                    {
                        _contractDuplex.ExportDatabaseUserData(databaseInfo, userDataType, 1, 1);
                    },
                    () =>
                    {
                        Logger.ErrorFormat("ExportDatabaseUserData() has thrown exception for type = {0}",
                        userDataType);
                    }
                );
            }
            else
            {
                // CreateBatches empties databaseUserDataItems, so the caller's list is empty once
                // this returns. For 600 items, the service gets batches 1 and 2 of 3 with 250
                // items each, then batch 3 of 3 with 100.
                var batches = CreateBatches(databaseUserDataItems);
                var batchNumber = 0;
                // The foreach casts each batch back to List<DatabaseUserDataItem>. This holds
                // because CreateBatches stores the List returned by GetRange.
                foreach (List<DatabaseUserDataItem> batch in batches)
                {
                    // Numbers are 1-based and are sent with batches.Count as the total. A batch
                    // whose call fails is logged by its fallback, and the loop goes on to the next
                    // batch.
                    batchNumber++;
                    ExecuteSafely.Catch(
                        () =>
                        {
                            _contractDuplex.ExportDatabaseUserData(databaseInfo, userDataType, batchNumber, batches.Count, batch);
                        },
                        () =>
                        {
                            Logger.ErrorFormat("ExportDatabaseUserData() has thrown exception for type = {0}",
                            userDataType);
                        }
                    );

                }
            }
        }

        public void DeleteDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType, List<DatabaseUserDataItem> databaseUserDataItems = null)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // Follows the batching rules of ExportDatabaseUserData. Null items make one call as
            // batch 1 of 1; otherwise the items go in 250-item batches from CreateBatches, which
            // also empties the caller's list.
            Logger.InfoFormat("DeleteDatabaseUserData() for type = {0}", userDataType);
            if (databaseUserDataItems == null)
            {
                ExecuteSafely.Catch(
                    () =>
                    {
                        _contractDuplex.DeleteDatabaseUserData(databaseInfo, userDataType, 1, 1);
                    },
                    () =>
                    {
                        Logger.ErrorFormat("DeleteDatabaseUserData() has thrown exception for type = {0}",
                        userDataType);
                    }
                );
            }
            else
            {
                var batches = CreateBatches(databaseUserDataItems);
                var batchNumber = 0;
                foreach (List<DatabaseUserDataItem> batch in batches)
                {
                    // Each batch carries its 1-based number and the total count; a failing batch
                    // is logged and the remaining batches are still sent.
                    batchNumber++;
                    ExecuteSafely.Catch(
                        () =>
                        {
                            _contractDuplex.DeleteDatabaseUserData(databaseInfo, userDataType, batchNumber, batches.Count, batch);
                        },
                        () =>
                        {
                            Logger.ErrorFormat("DeleteDatabaseUserData() has thrown exception for type = {0}",
                            userDataType);
                        }
                    );

                }
            }
        }

        public Stream DownloadFile(string fileName)
        {
            // Does not use the duplex channel or check its state. A separate ChannelFactory is
            // built on each call from the DataUpdateServerFileTransfer endpoint configuration and
            // disposed at the end of the using block.
            Logger.InfoFormat("ServiceProxy.DownloadFile() {0}", fileName);

            return ExecuteSafely.Catch(
                () =>
                {
                    using (ChannelFactory<IDataUpdateServiceFileTransferContract> channelFactory = new ChannelFactory<IDataUpdateServiceFileTransferContract>("DataUpdateServerFileTransfer"))
                    {
                        IDataUpdateServiceFileTransferContract proxy = channelFactory.CreateChannel();
                        // Null is returned if creating the channel or the download throws.
                        return proxy.FileDownload(fileName);
                    }
                },
                () =>
                {
                    Logger.ErrorFormat("ServiceProxy.DownloadFile() {0} has thrown exception.", fileName);
                    return null;
                }
            );
        }

        public bool FileUpload(UploadFile file)
        {
            // file must be non-null, because Filename is read before the wrapped delegate runs.
            Logger.InfoFormat("ServiceProxy.FileUpload() {0}", file.Filename);

            return ExecuteSafely.Catch(
                () =>
                {
                    using (ChannelFactory<IDataUpdateServiceFileTransferContract> channelFactory = new ChannelFactory<IDataUpdateServiceFileTransferContract>("DataUpdateServerFileTransfer"))
                    {
                        IDataUpdateServiceFileTransferContract proxy = channelFactory.CreateChannel();
                        // True only when FileUpload returns without throwing; any exception makes
                        // the fallback return false.
                        proxy.FileUpload(file);
                        return true;
                    }
                },
                () =>
                {
                    Logger.ErrorFormat("ServiceProxy.FileUpload() {0} has thrown exception.", file.Filename);
                    return false;
                }
            );
        }

        public void ImportDatabaseUserData(DatabaseInfo databaseInfo, UserDataType userDataType, string importFilename, bool overwriteExisting, List<DatabaseUserDataItem> databaseUserDataItems = null)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // Uses the same batching rules as export and delete. importFilename and
            // overwriteExisting are sent unchanged with every batch.
            Logger.InfoFormat("ImportDatabaseUserData() for type = {0} - File {1}.", userDataType, importFilename);

            if (databaseUserDataItems == null)
            {
                ExecuteSafely.Catch(
                    () =>
                    {
                        _contractDuplex.ImportDatabaseUserData(databaseInfo, userDataType, importFilename, overwriteExisting, 1, 1);
                    },
                    () =>
                    {
                        Logger.ErrorFormat("ImportDatabaseUserData() has thrown exception for type = {0} - File {1}.",
                            userDataType, importFilename);
                    }
                );
            }
            else
            {
                var batches = CreateBatches(databaseUserDataItems);
                var batchNumber = 0;
                foreach (List<DatabaseUserDataItem> batch in batches)
                {
                    batchNumber++;
                    ExecuteSafely.Catch(
                        () =>
                        {
                            _contractDuplex.ImportDatabaseUserData(databaseInfo, userDataType, importFilename, overwriteExisting, batchNumber, batches.Count, batch);
                        },
                        () =>
                        {
                            Logger.ErrorFormat("ImportDatabaseUserData() has thrown exception for type = {0} - File {1}.",
                            userDataType, importFilename);
                        }
                    );

                }
            }
        }

        /// <summary>
        /// Splits the list, in original order, into consecutive chunks of at most 250 by repeatedly
        /// copying the front and removing it, so the input list is empty afterwards. For 251 items
        /// the chunks are 250, then 1. An empty list returns no batches.
        /// </summary>
        private static List<IEnumerable<DatabaseUserDataItem>> CreateBatches(List<DatabaseUserDataItem> databaseUserDataItems)
        {
            var batches = new List<IEnumerable<DatabaseUserDataItem>>();

            while (databaseUserDataItems.Count > 0)
            {
                // Takes 250 while more than 250 remain, otherwise whatever is left, so the last
                // batch holds between 1 and 250 items.
                var batchCount = databaseUserDataItems.Count > 250 ? 250 : databaseUserDataItems.Count;
                batches.Add(databaseUserDataItems.GetRange(0, batchCount));
                // Removing from the front shifts the remaining items down, which lets the next
                // pass always read from index 0.
                databaseUserDataItems.RemoveRange(0, batchCount);
            }

            return batches;
        }

        public List<string> GetUserDataFiles(UserDataType userDataType, DatabaseInfo databaseInfo)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return null;

            // Null means a closed channel or a failure; the service's list, possibly null, is
            // returned as it is.
            return ExecuteSafely.Catch(
                () =>
                {
                    List<string> dbUserDataFiles = _contractDuplex.GetUserDataFiles(userDataType, databaseInfo);
                    Logger.InfoFormat("ServiceProxy.GetUserDataFiles() for {0} of {1}.", userDataType, databaseInfo.Code);
                    return dbUserDataFiles;
                },
                () =>
                {
                    Logger.ErrorFormat("ServiceProxy.GetUserDataFiles() has thrown exception for {0} of {1}.",
                        userDataType, databaseInfo.Code);
                    return null;
                }
            );
        }

        public bool FileExist(string path)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return false;

            Logger.InfoFormat("FileExist() Path {0}.", path);

            return ExecuteSafely.Catch(
                () =>
                {
                    // The checksum is computed from path on this side and sent with it. An
                    // exception while computing it also runs the fallback, since it happens inside
                    // the wrapped delegate.
                    bool getResult =_contractDuplex.FileExists(path, UploadFile.GenerateFileChecksum(path));
					return getResult;
                },
                () =>
                {
                    Logger.ErrorFormat("FileExist() has thrown exception for path {0}.",
                        path);
                    return false;
                }
            );
        }

        public void InstallDatabase(DatabaseInfo databaseInfo, string directory, bool isRemoteInstall)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // databaseInfo must be non-null, because Code is logged before the wrapper.
            Logger.InfoFormat("InstallDatabase() for DBID = {0} - Path {1}.", databaseInfo.Code, directory);

            ExecuteSafely.Catch(
                () =>
                {
                    // For a remote install the directory is replaced by null; the log above still
                    // shows the directory the caller passed.
                    _contractDuplex.InstallDatabase(databaseInfo, isRemoteInstall ? null : directory);
                },
                () =>
                {
                    Logger.ErrorFormat("InstallDatabase() has thrown exception for DBID = {0} - Directory {1}.", databaseInfo.Code, directory);
                });

        }

        public void PremarkDatabase(string databaseID)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // The id is forwarded unchanged, and a failure is only logged.
            Logger.InfoFormat("PremarkDatabase() for DBID = {0}", databaseID);

            ExecuteSafely.Catch(
                () =>
                {
                    _contractDuplex.PremarkDatabase(databaseID);
                },
                () =>
                {
                    Logger.ErrorFormat("PremarkDatabase() has thrown exception for DBID = {0}", databaseID);
                });
        }

        public LicenceValidationResult InstallLicence(string licenceFilename)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return null;

            // Null means the channel was not Opened or the call threw; otherwise the service's
            // validation result is returned.
            Logger.InfoFormat("InstallLicence() with file {0}", licenceFilename);

    

            return ExecuteSafely.Catch(() => 
                {
                    // Environment.UserName sends the name of the account running this process
                    // along with the licence file name.
                    LicenceValidationResult validationResult = _contractDuplex.InstallLicence(licenceFilename, Environment.UserName);
                    return validationResult;
                },
                () =>
                {
                    Logger.ErrorFormat("InstallLicence() has thrown exception with file {0}", licenceFilename);
                    return null;
                });
        }

        #region private methods

        /// <summary>
        /// Connects to the server
        /// </summary>
        /// <returns></returns>
        private bool Connect()
        {
            // Creates a fresh channel from the shared factory, hooks Faulted, then subscribes for
            // callbacks, all while holding _lockObject. Returns false only when subscribing
            // throws, and refreshes ChannelState before and after Subscribe.
            Logger.Info("Connecting...");
            bool status = true;

            using (TimedLock.Lock(_lockObject, TimeoutMaxWait))
            {
                try
                {
                    // CreateChannel only builds the proxy; a WCF channel opens on first use, which
                    // here is the Subscribe call below.
                    _contractDuplex = _dataChannelFactoryDuplex.CreateChannel();

                    //CommunicationException may occur while subscribing if the service is down
                    _contractDuplex.Faulted -= ReConnect;
                    // Removing the handler before adding it keeps exactly one ReConnect handler on
                    // this channel, even if this code runs more than once against it.
                    _contractDuplex.Faulted += ReConnect;
                }
                catch (CommunicationException commEx)
                {
                    Logger.Error(commEx.Message);
                    _contractDuplex.Abort();
                }
                catch (Exception comEx)
                {
                    Logger.Error(comEx.Message);
                    _contractDuplex.Abort();
                }

                //Subscribe / connect to the Service Host
                try
                {
                    // Recorded before Subscribe so that ChannelState has a value even if Subscribe
                    // throws; the catch below logs this earlier state.
                    _channelState = _contractDuplex.State;
                    Logger.Info("Subscribing...");
                    // The true argument is passed to the service as it is.
                    _contractDuplex.Subscribe(true);
                    Logger.Info("Subscribe successfully...");
                    _channelState = _contractDuplex.State;
                }
                catch (Exception)
                {
					Logger.Info("Execption while opening channel. Channel state is " + _channelState);
					// Only a failed Subscribe makes Connect return false; failures in the first
					// block are logged but leave status true.
					status = false;
                }

                if (CommunicationState.Opened == _contractDuplex.State) Logger.Info("Channel Opened successfully...");
            }
            return status;
        }

        /// <summary>
        /// Reconnect after abnormal failure
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReConnect(object sender, EventArgs e)
        {
            // Runs when the channel raises Faulted. Only the first call creates a timer; later
            // faults rely on that timer already running.
            if (_isTimerStarted)
                return;

            //Retry connection every 5 seconds
            Timer dataChannelCheckTimer = new Timer(2000);
            dataChannelCheckTimer.Elapsed += CheckConnection;
            // Setting Interval after the constructor replaces its 2000 ms value, so the first
            // check comes 5 seconds after Enabled is set. Ticks then repeat every 5 seconds on
            // thread-pool threads, because AutoReset keeps its default of true.
            dataChannelCheckTimer.Interval = 5000;
            dataChannelCheckTimer.Enabled = true;

            _isTimerStarted = true;
        }

        /// <summary>
        /// Check if the connection is still available
        /// </summary>
        private void CheckConnection(Object source, ElapsedEventArgs e)
        {
            // Does nothing while the channel is Opened. Otherwise it announces "Connecting...",
            // calls Connect, and reports "Connected" plus a reconnect message on success or a
            // plain disconnect on failure; a channel that stays down for three ticks gets three
            // connect attempts.
            if (CommunicationState.Opened != _contractDuplex.State)
            {
                HandleDisconnect("Connecting...");
                // Success here means Subscribe returned without throwing.
                if (Connect())
                {
                    RaiseNotification(VMMessenger.MessageTypes.CHANNEL_STATE_CHANGED, "Connected");
                    HandleReconnect();
                }
                else
                {
                    HandleDisconnect();
                }
            }
        }

        /// <summary>
        /// Notifies subscribers that a dis-connection has occurred
        /// </summary>
        private void HandleDisconnect(string data = null)
        {
            // Sends the state text first and the disconnect message second. On a failed reconnect
            // data is null, so subscribers see CHANNEL_STATE_CHANGED with no text.
            RaiseNotification(VMMessenger.MessageTypes.CHANNEL_STATE_CHANGED, data);
            RaiseNotification(VMMessenger.MessageTypes.MSG_DISCONNECTED, null);
        }

        /// <summary>
        /// Notifies subscribers that a re-connection has occurred
        /// </summary>
        private void HandleReconnect()
        {
            Logger.Info("entering HandleReconnectDuringInitialization()...");

            // Only MSG_RECONNECTED is sent; CheckConnection raises the "Connected" state message
            // just before this.
            RaiseNotification(VMMessenger.MessageTypes.MSG_RECONNECTED, null);

            Logger.Info("exiting HandleReconnectDuringInitialization()...");

        }

        /// <summary>
        /// save all unsaved config
        /// </summary>
        private void SaveUnsavedConfig()
        {
            // Each entry goes through SaveDatabaseConfiguration, which returns early if the
            // channel is not Opened. The list is cleared afterwards either way, so entries skipped
            // that way are not kept.
            foreach (var config in _unSavedConfig)
                SaveDatabaseConfiguration(config);

            _unSavedConfig.Clear();

        }

        /// <summary>
        /// This will notify subscribers of this message type
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool RaiseNotification(VMMessenger.MessageTypes msgType, object data)
        {
            // Starts as MessageTypeNotRegistered, so if NotifyColleagues throws, the method logs
            // both the failure and "not registered" and returns false. It returns true only when
            // the messenger gives a result other than MessageTypeNotRegistered or UnknownMessage.
            VMMessenger.NotificationResult result = VMMessenger.NotificationResult.MessageTypeNotRegistered;

            try
            {
                result = _controller.Messenger.NotifyColleagues(msgType, data);
            }
            catch (Exception ex)
            {
                Logger.Fatal(string.Format("Failed to notify subscribers of message type {0}", msgType.ToString()), ex);
            }

            if ((result == VMMessenger.NotificationResult.MessageTypeNotRegistered) || (result == VMMessenger.NotificationResult.UnknownMessage))
            {
                Logger.ErrorFormat("Message type {0} is not registered", msgType.ToString());
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Saves the statistics collection setting from the PreferenceTab screen
        /// </summary>
        public void SaveStatsSetting(bool canSendStats)
        {
            //channel down - return
            if (!IsChannelStateOK())
                return;

            // The flag is sent under _lockObject with the same catch chain as the other locked
            // saves. Nothing is returned, so failures appear only in the log.
            Logger.Info("SaveStatsSetting() entering...");

            using (TimedLock.Lock(_lockObject, TimeoutMaxWait))
            {
                try
                {
                    _contractDuplex.SaveStatsSetting(canSendStats);
                }
                catch (TimeoutException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("SaveStatsSetting() has timed out. " + exceptionMsg);
                }
                catch (FaultException<DataUpdateServiceFault> dufe)
                {
                    string exceptionMsg = "Error message: " + dufe.Detail.Message;
                    if (dufe.InnerException != null) exceptionMsg += ". Inner exception - " + dufe.InnerException.Message;
                    Logger.Fatal("SaveStatsSetting() has thrown Application exception. " + exceptionMsg);

                }
                catch (FaultException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("SaveStatsSetting() has thrown Application exception. " + exceptionMsg);

                }
                catch (CommunicationException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("SaveStatsSetting() has thrown Communication exception. " + exceptionMsg);
                }
                catch (Exception ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("SaveStatsSetting() has thrown exception. " + exceptionMsg);
                }
            }

            Logger.Info("SaveStatsSetting() exiting...");

        }

        /// <summary>
        /// Returns the StatsCollection setting from the database
        /// </summary>
        /// <returns>Returns the StatsCollection setting from the database</returns>
        public bool? GetStatsSetting()    //Added return type as bool? instead of just bool so that caller can distinguish that connection or GetStatsSetting service call failed
        {
            // Stays null when any catch runs, so null means the call failed, while true or false
            // is the service's answer. No channel-state check comes before the call.
            bool? statsCollection = null;
            Logger.Info("Entering GetStatsSetting()...");

            using (TimedLock.Lock(_lockObject, TimeoutMaxWait))
            {
                try
                {
                    statsCollection = _contractDuplex.GetStatsSetting();
                }
                catch (TimeoutException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetStatsSetting()() has timed out. " + exceptionMsg);
                }
                catch (FaultException<DataUpdateServiceFault> dufe)
                {
                    string exceptionMsg = "Error message: " + dufe.Detail.Message;
                    if (dufe.InnerException != null) exceptionMsg += ". Inner exception - " + dufe.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetStatsSetting() has thrown Application exception. " + exceptionMsg);

                }
                catch (FaultException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetStatsSetting() has thrown Application exception. " + exceptionMsg);

                }
                catch (CommunicationException ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetStatsSetting() has thrown Communication exception. " + exceptionMsg);
                }
                catch (Exception ex)
                {
                    string exceptionMsg = ex.Message;
                    if (ex.InnerException != null) exceptionMsg += ". Inner exception - " + ex.InnerException.Message;
                    Logger.Fatal("_contractDuplex.GetStatsSetting()() has thrown exception. " + exceptionMsg);
                }
            }
            Logger.Info("Exiting GetStatsSetting()...");
            return statsCollection;

        }
    }
}
