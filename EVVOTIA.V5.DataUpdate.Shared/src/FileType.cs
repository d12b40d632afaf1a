namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// What a file uploaded to the service is, which decides the folder it lands in. The UI and
    /// the service name the types differently; each spelling is a same-value alias, so every
    /// upload of the UI is a type the service accepts.
    /// </summary>
    public enum FileType
    {
        /// <summary>A licence file, kept in the user data folder.</summary>
        LicenceFile = 0,
        BASE_LICENSE = LicenceFile,

        /// <summary>A database package, kept in the database's upload folder.</summary>
        DatabaseFile = 1,
        FullInstallFiles = DatabaseFile,

        /// <summary>A quick update, kept in the updates download folder.</summary>
        DatabaseUpdateFile = 2,
        UpdateInstallFiles = DatabaseUpdateFile,

        /// <summary>A queries and segments export (.EXP), kept in the user data folder.</summary>
        DatabaseUserData = 3,
        QueriesAndSegments = DatabaseUserData,
        ExportFile = DatabaseUserData,

        /// <summary>A user-defined vehicles export (.TFF), kept in the user data folder.</summary>
        DatabaseUserDataImport = 4,
        UDVs = DatabaseUserDataImport,
        UDVFile = DatabaseUserDataImport
    }
}
