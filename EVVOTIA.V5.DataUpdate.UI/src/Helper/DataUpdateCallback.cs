/*
 * Receives the data update service's callbacks and republishes each one to the rest of the UI
 * through the controller's Messenger via NotifyColleagues, with one message type per callback. The
 * latest database list and status are also kept in fields, which DBList and DBStatus expose. Every
 * callback wraps its notification in a try/catch that logs a warning. It logs another warning when
 * the messenger reports NotRegistered or NotRequested, so a failed or unheard notification never
 * propagates back to the service.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;
using log4net;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{    
    /// <summary>
    /// Callbacks are not marshalled to the captured synchronization context, so message handlers
    /// run on the WCF callback thread rather than the UI thread; Reentrant lets a callback be
    /// entered again while it is making an outgoing call.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false,
                ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class DataUpdateCallback : IDataUpdateServiceCallback
    {
        #region variables
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataUpdateCallback));
        private IDataUpdateController _controller;
        private List<Database> _dbList;
        private DatabaseStatus _dbStatus;
        #endregion
        #region constructor;
        public DataUpdateCallback(IDataUpdateController controller)
        {
            _controller = controller;
        }
        /// <summary>
        /// Resolves the controller from the Unity container. DependencyFactory.Resolve gives null
        /// for an unregistered type; each NotifyColleagues call then throws inside its try, and
        /// only a warning is logged.
        /// </summary>
        public DataUpdateCallback()
        {
            _controller = DependencyFactory.Resolve<IDataUpdateController>();
        }
        #endregion
        public List<Database> DBList { get { return _dbList; } }
        public void AvailableDatabasesUpdate(List<Database> availableDatabases)
        {
            Logger.Info("AvailableDatabasesUpdate() entering...");
            // Runs before the null and empty check, so subscribers to
            // RETRIEVE_DATABASE_UPDATES_LIST_COMPLETED are told the list arrived even when it
            // holds nothing.
            DisplayMainGridErrorMessage(availableDatabases);
            // An empty or null list leaves the previously stored DBList unchanged and sends no
            // MSG_DATABASECHANGE.
            if (availableDatabases == null || availableDatabases.Count == 0)
            {
                Logger.Info("AvailableDatabasesUpdate() - no record received, exiting...");
                return;
            }
            _dbList = availableDatabases;
            Logger.Info("No of databases available is " + _dbList.Count.ToString());
            // Starts as NotRequested, so if NotifyColleagues throws, the not-registered warning
            // below is logged as well as the exception.
            NotificationResult notificationResult = NotificationResult.NotRequested;
            try
            {
                notificationResult = _controller.Messenger.NotifyColleagues(MessageTypes.MSG_DATABASECHANGE, _dbList);
            }
            catch (Exception ex)
            {
                Logger.Warn("AvailableDatabasesUpdate can not notify", ex);
            }
            if (notificationResult == NotificationResult.NotRegistered || notificationResult == NotificationResult.NotRequested)
            {
                Logger.Warn("MessageTypes.MSG_DATABASECHANGE not registered");
            }
            Logger.Info("AvailableDatabasesUpdate() exiting...");
        }

        public DatabaseStatus DBStatus { get { return _dbStatus; } }
        public void DatabaseStatusUpdate(DatabaseStatus databaseStatus)
        {
            // Stored before notifying, so DBStatus shows the new value, null included, even when
            // the notification fails.
            _dbStatus = databaseStatus;
            // Starts as Default, so a thrown exception leaves it there and only the exception
            // warning is logged, unlike in AvailableDatabasesUpdate.
            NotificationResult notificationResult = NotificationResult.Default;
            try
            {
                notificationResult = _controller.Messenger.NotifyColleagues(MessageTypes.MSG_DBSTATUSCHANGE, _dbStatus);

            }
            catch (Exception ex)
            {
                Logger.Warn("DatabaseStatusUpdate can not notify", ex);
            }
            if (notificationResult == NotificationResult.NotRegistered || notificationResult == NotificationResult.NotRequested)
            {
                Logger.Warn("MessageTypes.MSG_DBSTATUSCHANGE not registered");
            }
        }


        /// <summary>
        /// The service status is forwarded under MSG_SYSTEMSTATUSCHANGE but not kept, so no
        /// property exposes the last value received.
        /// </summary>
        public void ServiceStatusUpdate(ServiceStatus serverStatus)
        {
            Logger.Debug("ServiceStatusUpdate() entering...");
            NotificationResult notificationResult = NotificationResult.Default;
            try
            {
                notificationResult = _controller.Messenger.NotifyColleagues(MessageTypes.MSG_SYSTEMSTATUSCHANGE, serverStatus);
            }
            catch (Exception ex)
            {
                Logger.Warn("ServiceStatusUpdate can not notify", ex);
            }
            if (notificationResult == NotificationResult.NotRegistered || notificationResult == NotificationResult.NotRequested)
            {
                Logger.Warn("MessageTypes.MSG_SYSTEMSTATUSCHANGE not registered");
            }
            Logger.Debug("ServiceStatusUpdate() exiting...");
        }
        /// <summary>
        /// Carries no data; the empty string only fills the message payload for MSG_CONFIGSTATUSCHANGE.
        /// </summary>
        public void ConfigurationUpdated()
        {
            Logger.Info("ConfigurationUpdated() entering...");
            NotificationResult notificationResult = NotificationResult.Default;
            try
            {

                string message = string.Empty;
                notificationResult = _controller.Messenger.NotifyColleagues(MessageTypes.MSG_CONFIGSTATUSCHANGE, message);
            }
            catch (Exception ex)
            {
                Logger.Warn("ConfigurationUpdated() can not notify", ex);
            }
            if (notificationResult == NotificationResult.NotRegistered || notificationResult == NotificationResult.NotRequested)
            {
                Logger.Warn("MessageTypes.MSG_CONFIGSTATUSCHANGE not registered");
            }
            Logger.Info("ConfigurationUpdated() exiting...");
        }

        /// <summary>
        /// Sends the list unchanged, null or empty included, under
        /// RETRIEVE_DATABASE_UPDATES_LIST_COMPLETED; it stores nothing and returns no result to the
        /// caller.
        /// </summary>
        private void DisplayMainGridErrorMessage(List<Database> availableDatabases)
        {
            NotificationResult notificationResult = NotificationResult.NotRequested;
            try
            {
                notificationResult = _controller.Messenger.NotifyColleagues(MessageTypes.RETRIEVE_DATABASE_UPDATES_LIST_COMPLETED, availableDatabases);
            }
            catch (Exception ex)
            {
                Logger.Warn("DisplayMainGridErrorMessage can not notify its subscribers", ex);
            }
            if (notificationResult == NotificationResult.NotRegistered || notificationResult == NotificationResult.NotRequested)
            {
                Logger.Warn("DisplayMainGridErrorMessage - MessageTypes.RETRIEVE_DATABASE_UPDATES_LIST_COMPLETED not registered");
            }
        }
    }
}
