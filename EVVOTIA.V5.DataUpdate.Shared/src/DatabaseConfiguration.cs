using System.Runtime.Serialization;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// How the service keeps one database up to date: what it installs, when it downloads and
    /// installs, and in which order among the databases.
    /// </summary>
    [DataContract]
    public class DatabaseConfiguration
    {
        /// <summary>
        /// The order among databases; higher runs first (it is the scheduler's trigger priority).
        /// </summary>
        public enum InstallPriority
        {
            None = 0,
            Low = 1,
            Medium = 2,
            High = 3,
            /// <summary>Installs the user starts by hand, ahead of all scheduled ones.</summary>
            Manual = 4
        }

        /// <summary>
        /// What is installed. The UI and the service spell the kinds differently; each spelling is
        /// a same-value alias.
        /// </summary>
        public enum DatabaseInstallType
        {
            /// <summary>The database packages and the quick updates.</summary>
            Online = 0,
            Full = Online,

            /// <summary>The database packages only.</summary>
            DatabaseOnly = 1,
            DBOnly = DatabaseOnly,
            InstallDatabaseOnly = DatabaseOnly,
            UseExisting = DatabaseOnly,

            /// <summary>The quick updates only, on the database already installed.</summary>
            UpdatesOnly = 2,
            InstallUpdateOnly = UpdatesOnly
        }

        /// <summary>
        /// Which releases are taken. The UI and the service spell them differently; each spelling
        /// is a same-value alias.
        /// </summary>
        public enum DatabaseUpdateType
        {
            /// <summary>The latest complete (weekly) database package.</summary>
            FullPackage = 0,
            Weekly = FullPackage,
            LatestComplete = FullPackage,

            /// <summary>The net data packages and the online (delta) updates.</summary>
            NetDataAndOnlineUpdates = 1,
            Delta_Only = NetDataAndOnlineUpdates,

            /// <summary>Packages wait in a queue until they are validated.</summary>
            Queue = 2
        }

        public enum VolumesResearchLevel
        {
            None = 0
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public DatabaseInfo DatabaseInfo { get; set; }

        [DataMember]
        public DatabaseInstallType InstallType { get; set; }

        [DataMember]
        public DatabaseUpdateType UpdateType { get; set; }

        [DataMember]
        public InstallPriority Priority { get; set; }

        [DataMember]
        public bool Premark { get; set; }

        [DataMember]
        public bool ApplyVolumesUpdates { get; set; }

        [DataMember]
        public VolumesResearchLevel MinimumVolumesResearchLevel { get; set; }

        [DataMember]
        public bool ArchiveFiles { get; set; }

        [DataMember]
        public ScheduleConfiguration InstallSchedule { get; set; }

        [DataMember]
        public ScheduleConfiguration DownloadSchedule { get; set; }
    }
}
