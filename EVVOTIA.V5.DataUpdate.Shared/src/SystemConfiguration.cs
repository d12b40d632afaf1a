/*
 * Holds the service's settings as a data contract that DataContractSerializer writes and reads by
 * member name. No member has logic or validation, so any range, path or credential check is up to
 * the code that uses these values. DataContractSerializer does not run constructors or property
 * initializers, so a member missing from the incoming data keeps its type's default: null for
 * strings, 0 for ints, false for bools, and the zero value for the enums.
 */
using System.Runtime.Serialization;
using EVVOTIA.V5.Shared.Model.Proxy;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// The service's settings: the remote update server, its folders, timeouts and schedules,
    /// user-data backups and the proxy.
    /// </summary>
    [DataContract]
    public class SystemConfiguration
    {
        [DataMember]
        public string RemoteStatusFileName { get; set; }

        [DataMember]
        public string RemoteStatusPath { get; set; }

        [DataMember]
        public string RemoteServerUserName { get; set; }

        [DataMember]
        public string RemoteServerPassword { get; set; }

        /// <summary>Minutes between two polls of the remote status file.</summary>
        [DataMember]
        public int RemoteServerPollingInterval { get; set; }

        /// <summary>
        /// Uses the same AuthenticationScheme type as ProxyAuthenticationScheme, so the remote
        /// server and the proxy choose from one set of schemes.
        /// </summary>
        [DataMember]
        public AuthenticationScheme RemoteServerAuthenticationScheme { get; set; }

        [DataMember]
        public string DatabaseDownloadDirectory { get; set; }

        [DataMember]
        public string UpdatesDownloadDirectory { get; set; }

        [DataMember]
        public string UpdatesInstallDirectory { get; set; }

        [DataMember]
        public string ReplaceRemoteStatusUpdatePath { get; set; }

        /// <summary>
        /// Nothing here limits this to a positive number; 0 or a negative value reaches the reader
        /// unchanged, as with DatabasePremarkTimeoutSeconds and ArchiveDeleteDayThreshold.
        /// </summary>
        [DataMember]
        public int DatabaseInstallTimeoutSeconds { get; set; }

        [DataMember]
        public int DatabasePremarkTimeoutSeconds { get; set; }

        [DataMember]
        public string ArchiveMaintenanceJobSchedule { get; set; }

        [DataMember]
        public string LicenceJobSchedule { get; set; }

        [DataMember]
        public int ArchiveDeleteDayThreshold { get; set; }

        /// <summary>
        /// If this member is missing from the data, it reads as false.
        /// </summary>
        [DataMember]
        public bool ServiceEnabled { get; set; }

        [DataMember]
        public string DatabaseUserDataDirectory { get; set; }

        [DataMember]
        public string DatabaseUserDataBackUpDirectory { get; set; }

        [DataMember]
        public bool BackUpQueries { get; set; }

        [DataMember]
        public bool BackUpSegments { get; set; }

        [DataMember]
        public bool BackUpUDVs { get; set; }

        [DataMember]
        public bool OfflineMode { get; set; }

        [DataMember]
        public string ProxyConfigurationPath { get; set; }

        /// <summary>
        /// The member names of ProxyType live in EVVOTIA.V5.Shared.Model.Proxy; if this member is
        /// missing from the data, it takes the enum's zero value.
        /// </summary>
        [DataMember]
        public ProxyType ProxyType { get; set; }

        [DataMember]
        public string ProxyHost { get; set; }

        /// <summary>
        /// This is a plain int with no bound to the 1–65535 port range; a missing value gives 0.
        /// </summary>
        [DataMember]
        public int ProxyPort { get; set; }

        [DataMember]
        public string ProxyUserName { get; set; }

        [DataMember]
        public string ProxyPassword { get; set; }

        [DataMember]
        public AuthenticationScheme ProxyAuthenticationScheme { get; set; }
    }
}
