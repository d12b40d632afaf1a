using System.Runtime.Serialization;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// Where a database stands in the service's flow, with the update it is busy with and the
    /// error of its last step.
    /// </summary>
    [DataContract]
    public class DatabaseStatus
    {
        [DataMember]
        public Database Database { get; set; }

        [DataMember]
        public DatabaseUpdateState State { get; set; }

        [DataMember]
        public ErrorCode Error { get; set; }

        public bool HasError
        {
            get { return Error != ErrorCode.NoError; }
        }

        [DataMember]
        public bool HasWarning { get; set; }

        /// <summary>The update being downloaded or installed, if any.</summary>
        [DataMember]
        public DatabaseUpdate Update { get; set; }

        [DataMember]
        public int UpdatesToInstall { get; set; }

        /// <summary>The file the last user-data export wrote.</summary>
        [DataMember]
        public string DatabaseUserDataFile { get; set; }

        public bool IsExport()
        {
            return State >= DatabaseUpdateState.ExportingUDVs && State <= DatabaseUpdateState.ExportedAssetSubscription;
        }

        public bool IsImport()
        {
            return State >= DatabaseUpdateState.ImportingUdvs && State <= DatabaseUpdateState.ImportedAssetSubscription;
        }

        public bool IsDelete()
        {
            return State >= DatabaseUpdateState.DeletingUDVs && State <= DatabaseUpdateState.DeletedAssetSubscription;
        }

        /// <summary>Whether the state is one of a user-data export, import or delete.</summary>
        public bool IsUserData()
        {
            return IsExport() || IsImport() || IsDelete();
        }
    }
}
