namespace EVVOTIA.V5.DataUpdate.Service.Listener
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using log4net;
    using EVVOTIA.V5.DataUpdate.Service.Controller;
    using EVVOTIA.V5.DataUpdate.Service.Helpers;
    using EVVOTIA.V5.DataUpdate.Service.Model;
    using EVVOTIA.V5.DataUpdate.Shared;
    using EVVOTIA.V5.Shared.Model;
    using EVVOTIA.V5.V5Monitor.Shared;

    /// <summary>
    /// Class for notifying the V5Monitor about DataUpdate events
    /// </summary>
    public class V5MonitorNotifier : IStatusListener
    {
        #region Member Variables

        /// <summary>
        /// The dictionary and the state fields below are unsynchronised and are changed from both
        /// event handlers, so status events are assumed to arrive one at a time.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(V5MonitorNotifier));
        private readonly ILicenceManager _licenceManager;
        public string Hostname { get; set; }
        public int Port { get; set; }
        public int[] V5MessageFilter { get; set; }

        /// <summary>
        /// Read once in the constructor, while SendMessage asks the licence manager again for each
        /// message.
        /// </summary>
        private int licenseNo;
       
        /// <summary>
        /// Keyed by database code, with at most one pending statistics record per database, which
        /// is removed once it has been sent.
        /// </summary>
        private Dictionary<string, StatsInfo> StatsList = new Dictionary<string, StatsInfo>();

        private StatsInfo statsInfo;
        private DatabaseUpdateState previousDatabaseUpdateState;
        private DatabaseUpdateState databaseUpdateState;

        /// <summary>
        /// Shared by all databases, so the installation key set by the last Downloaded or uninstall
        /// event is the one sent at Installed.
        /// </summary>
        private string key;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="V5MonitorNotifier" /> class.
        /// </summary>
        /// <param name="licenceManager">The licence manager.</param>
        public V5MonitorNotifier(IServiceJobController serviceJobController, IDatabaseJobController databaseJobController, ILicenceManager licenceManager)
        {
            Throw.IfNull(serviceJobController, "serviceJobController");
            Throw.IfNull(databaseJobController, "databaseJobController");
            Throw.IfNull(licenceManager, "licenceManager");

            _licenceManager = licenceManager;

            Hostname = "localhost";
            Port = Runtime.PortNumber;

            // The handlers are attached last, after every field they use has been set.
            licenseNo = this._licenceManager.GetLicenceNumber();
            
            serviceJobController.ServiceStatusUpdate += OnServiceStatus;
            databaseJobController.StatusUpdate += OnDatabaseStatus;
        }

        #endregion

        #region IServiceStatusListener Members

        /// <summary>
        /// Send notification messages based on service status
        /// </summary>
        /// <param name="status">The status of DataUpdate service</param>
        public void OnServiceStatus(ServiceStatus serviceStatus)
        {
            var statusMsg = StatusMessage.Resolve(serviceStatus, _licenceManager);
            // Received service status will be "VolumeUpdate Server Connection Established" which is a trigger in the DataUpdate code
            // to start downloading files not downloaded previously.
            if (statusMsg.Id == 22090 && (serviceStatus.FromService == false))
            {
                statusMsg.Id = 61126;
            }
            // The same for OverhaulUpdate
            if (statusMsg.Id == 22092 && (serviceStatus.FromService ==false))
            {
                statusMsg.Id = 61127;
            }
            // See whether we are to suppress sending any V5 messages
            if (V5MessageFilter != null && V5MessageFilter.Any(id => id == statusMsg.Id))
                return;

            SendMessage(statusMsg, ResolveSource(serviceStatus), null, serviceStatus.HasError, serviceStatus.HasWarning);
        }

        #endregion

        #region IDatabaseStatusListener Members

        /// <summary>
        /// Send notification messages based on database status
        /// </summary>
        /// <param name="status">The status of DataUpdate service</param>
        public void OnDatabaseStatus(DatabaseStatus databaseStatus)
        {
            var v5stats = new V5DatabaseStats(databaseStatus);
            string json = null;
            bool success = false;
            
            // The previous state is kept so that Downloaded can tell an automatic flow, which
            // arrives directly after DownloadPending, from a manual one.
            previousDatabaseUpdateState = databaseUpdateState;
            databaseUpdateState = databaseStatus.State;

            var statusMsg = StatusMessage.Resolve(databaseStatus);

            // Database and DatabaseInfo are dereferenced without a null check, so a status without
            // them throws before any statistics are recorded.
            string databaseCode = databaseStatus.Database.DatabaseInfo.Code;
          
            switch (databaseUpdateState)
            {
                case DatabaseUpdateState.DownloadPending:
                    // Create new stats
                    if (!StatsList.ContainsKey(databaseCode))
                    {
                        statsInfo = new StatsInfo();
                        statsInfo.Name = databaseCode;

                        // Add to stats list
                        StatsList.Add(databaseCode, statsInfo);
                    }                    
                    break;
               
                case DatabaseUpdateState.Downloaded:
                    if (previousDatabaseUpdateState == DatabaseUpdateState.DownloadPending)
                    {
                        // Automatic only when the state immediately before was DownloadPending;
                        // any other event in between makes it count as manual.
                        key = "Database Installation - Automatic";
                    }
                    else
                    {
                        key = "Database Installation - Manual";
                    }

                    // Create new stats if it does not exist. Manual flow, the new stats object will be created at this point since the
                    // user click on the button. 
                    if (!StatsList.ContainsKey(databaseCode))
                    {
                        statsInfo = new StatsInfo();
                        statsInfo.Name = databaseCode;

                        // Add to stats list
                        StatsList.Add(databaseCode, statsInfo);
                    }

                    if (StatsList.ContainsKey(databaseCode))
                    {
                        // Download is finished
                        StatsList[databaseCode].DownloadCompletion = DateTime.Now;
                        // Process start
                        StatsList[databaseCode].ProcessStart = DateTime.Now;
                    }
                   
                    break;

                case DatabaseUpdateState.Installed:

                    // Statistics are kept for a retry when sending fails and are cleared only on
                    // success.
                    if (StatsList.ContainsKey(databaseCode))
                    {
                        StatsInfo _statsInfo = StatsList[databaseCode];

                        v5stats.PopulateStatsInfo(_statsInfo, databaseStatus);
                        json = Newtonsoft.Json.JsonConvert.SerializeObject(_statsInfo);
                        success = v5stats.SendStatistics(licenseNo, key, json);

                        // Check if it was successfully sent
                        if (success)
                        {
                            // Remove it from the list
                            StatsList.Remove(databaseCode);
                        }
                    }
                    break;

                case DatabaseUpdateState.DatabaseProcessUpdating:
                    if (!StatsList.ContainsKey(databaseCode))
                    {
                        statsInfo = new StatsInfo();
                        statsInfo.Name = databaseCode;

                        // Add to stats list
                        StatsList.Add(databaseCode, statsInfo);
                    }

                    if (StatsList.ContainsKey(databaseCode))
                    {
                        StatsList[databaseCode].ProcessStart = DateTime.Now;
                    }
                    break;
                case DatabaseUpdateState.DatabaseProcessUninstalling:
                    key = "DB Uninstallation";
                    if ((databaseCode != null) && (StatsList.ContainsKey(databaseCode)))
                    {

                        StatsInfo _statsInfo = StatsList[databaseCode];

                        v5stats.PopulateStatsInfo(_statsInfo, databaseStatus);
                        json = Newtonsoft.Json.JsonConvert.SerializeObject(StatsList[databaseCode]);
                        success = v5stats.SendStatistics(licenseNo, key, json);

                        // Check if it was successfully sent
                        if (success)
                        {
                            // Remove it from the list
                            StatsList.Remove(databaseCode);
                        }

                    }
                    break;
                case DatabaseUpdateState.ApplyQuickUpdateManual:
                    // Only manually scheduled installs are tracked, and the new record replaces
                    // any download statistics held for the same database.
                    if (databaseStatus.Database.DatabaseConfig.InstallSchedule.Type == ScheduleConfiguration.ScheduleType.Manual)
                    {
                        var stats = new StatsInfo()
                        {
                            Name = databaseCode,
                            // QUs are treated as the 'normal' db install
                            Key = "QU Installation - Manual",
                            ProcessStart = DateTime.Now,
                            QUFileName = databaseStatus.Update.FileInfo.Filename
                        };

                        if (!StatsList.ContainsKey(databaseCode))
                        {
                            // Add to stats list
                            StatsList.Add(databaseCode, stats);
                        }

                        if (StatsList.ContainsKey(databaseCode))
                        {
                            StatsList[databaseCode] = stats; // Replace existing download info with current QU info
                        }
                    }
                    break;
                case DatabaseUpdateState.QuickUpdatedManual:
                    if ((databaseCode != null) && (StatsList.ContainsKey(databaseCode)))
                    {
                        StatsInfo _statsInfo = StatsList[databaseCode];

                        // QUs are treated as the 'normal' db install
                        if (_statsInfo.Key == "QU Installation - Manual")
                        {
                            v5stats.PopulateStatsInfo(_statsInfo, databaseStatus);
                            json = Newtonsoft.Json.JsonConvert.SerializeObject(StatsList[databaseCode]);
                            success = v5stats.SendStatistics(licenseNo, _statsInfo.Key, json);

                            // Remove it always
                            StatsList.Remove(databaseCode);
                        }
                    }
                    break;
                default:
                    break;
            }

            // See whether we are to suppress sending of any V5 messages
            if (V5MessageFilter != null && V5MessageFilter.Any(id => id == statusMsg.Id))
                return;

            SendMessage(statusMsg, ResolveSource(databaseStatus), databaseStatus.Database.DatabaseInfo.Code, databaseStatus.HasError, databaseStatus.HasWarning);
        }

        #endregion

        #region Member methods

        /// <summary>
        /// Sends the message seeded by the specified <see cref="StatusMessage"/> to the V5 Monitor.
        /// </summary>
        /// <param name="statusMsg">The status message for which to send notification.</param>
        /// <param name="source">The <see cref="NotificationSource"/> of the event.</param>
        /// <param name="databaseCode">The code of the database that the message refers to, or <c>null</c> if not applicable</param>
        /// <param name="isError">Indicates whether the related eventt is an error or not.</param>
        private void SendMessage(StatusMessage statusMsg, NotificationSource source, string databaseCode, bool isError, bool hasWarning)
        {
            var notification = new Notification
            {
                Type = isError ? NotificationType.Error : hasWarning ? NotificationType.Warning : NotificationType.Info,
                Sender = source,
                Sent = DateTime.Now,
                MessageId = statusMsg.Id,
                Parameters = statusMsg.Parameters,
                User = Environment.UserName,
                Computer = Environment.MachineName,
                Version = V5Settings.DUVersion,
                Build = V5Settings.EVVOTIABuild,
                Database = string.IsNullOrEmpty(databaseCode) ? string.Empty : databaseCode,
                Licence = _licenceManager.GetLicenceNumber().ToString()
            };

            // A failed send is only logged; the notification is not queued or retried.
            if (!Client.SendWCF(notification, Hostname, Port))
            {
                _log.Error("Failed to send notification to V5 monitor");
            }
        }

        /// <summary>
        /// Resolves the source of a service status
        /// </summary>
        /// <param name="status">The status to resolve</param>
        /// <returns>A <see cref="NotificationSource"/> representing the place where the status occured.</returns>
        private NotificationSource ResolveSource(ServiceStatus serviceStatus)
        {
            // Failures to fetch or process the status file are reported as system events; every
            // other service status is reported as coming from the application.
            if (serviceStatus.Error == ErrorCode.UnableToRetrieveStatusFile ||
                serviceStatus.Error == ErrorCode.UnableToProcessUpdates)
            {
                return NotificationSource.System;
            }
            else
            {
                return NotificationSource.Application;
            }
        }

        /// <summary>
        /// Resolves the source of a database status
        /// </summary>
        /// <param name="status">The status to resolve</param>
        /// <returns>A <see cref="NotificationSource"/> representing the place where the status occured.</returns>
        private NotificationSource ResolveSource(DatabaseStatus databaseStatus)
        {
            if (databaseStatus.HasError)
            {
                switch (databaseStatus.Error)
                {
                    case DataUpdate.Shared.ErrorCode.DownloadFailedghost:
                        return NotificationSource.System;
                    case DataUpdate.Shared.ErrorCode.DownloadFailed:
                        return NotificationSource.Network;
                    default:
                        return NotificationSource.Application;
                }
            }
            else
            {
                // Without an error, retries and manual quick-update steps are reported as network
                // events.
                switch (databaseStatus.State)
                {
                    case DatabaseUpdateState.DownloadRetryPending:
                    case DatabaseUpdateState.ApplyQuickUpdateManual:
                    case DatabaseUpdateState.QuickUpdatedManual:
                        return NotificationSource.Network;
                    default:
                        return NotificationSource.Application;
                }
            }
        }

        #endregion
    }
}
