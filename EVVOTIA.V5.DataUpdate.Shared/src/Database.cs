using System;
using System.Runtime.Serialization;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// A licensed database as the service sees it: installed or not, its dates and whether
    /// updates wait for it.
    /// </summary>
    [DataContract]
    public class Database
    {
        [DataMember]
        public DatabaseInfo DatabaseInfo { get; set; }

        [DataMember]
        public bool IsInstalled { get; set; }

        /// <summary>The date of the installed database package (UTC).</summary>
        [DataMember]
        public DateTime? DatabaseDate { get; set; }

        /// <summary>The date from which quick updates apply to the installed database (UTC).</summary>
        [DataMember]
        public DateTime? DatabaseCutOffDate { get; set; }

        [DataMember]
        public DateTime? LastInstalledUpdateDate { get; set; }

        [DataMember]
        public bool UpdatesAvailable { get; set; }

        /// <summary>The database's configuration in the service, when it has one.</summary>
        [DataMember]
        public DatabaseConfiguration DatabaseConfig { get; set; }

        /// <summary>
        /// Whether the other copy of this database tells something new: its description, whether
        /// it is installed, its dates or whether updates wait for it.
        /// </summary>
        public bool HasChanged(Database other)
        {
            return other == null
                || IsInstalled != other.IsInstalled
                || UpdatesAvailable != other.UpdatesAvailable
                || DatabaseDate != other.DatabaseDate
                || DatabaseCutOffDate != other.DatabaseCutOffDate
                || LastInstalledUpdateDate != other.LastInstalledUpdateDate
                || (DatabaseInfo == null ? null : DatabaseInfo.Description) != (other.DatabaseInfo == null ? null : other.DatabaseInfo.Description);
        }
    }
}
