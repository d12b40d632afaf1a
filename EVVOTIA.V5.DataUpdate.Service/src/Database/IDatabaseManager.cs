/*
 * Declares operations for managing named databases and their update files. These cover listing
 * databases and reading their dates, and listing, checking and installing updates. They also cover
 * installing and uninstalling whole databases and handling user-defined vehicles, user queries and
 * segments. Every member except Refresh requires the database name as its key. InstallType is a
 * flags enum, so callers can combine Manual and Automatic.
 */
using System;
using System.Collections.Generic;
using EVVOTIA.V5.DataUpdate.Shared;

namespace EVVOTIA.V5.DataUpdate.Service.Database
{
    public interface IDatabaseManager
    {
        IEnumerable<String> GetDatabases();
        /// <summary>
        /// Each date lookup returns a nullable DateTime, so callers must handle a missing date.
        /// </summary>
        DateTime? GetDatabaseDate(String databaseName);
        DateTime? GetLastUpdateDate(String databaseName);
        DateTime? GetCutOffDate(String databaseName);
        IEnumerable<DatabaseUpdateFileInfo> GetUpdates(String databaseName, InstallType installType);
        DatabaseUpdateFileInfo GetLastUpdateFile(String databaseName, InstallType installType);
        Boolean IsInstalled(String databaseName);
        Boolean IsUpdateInstalled(String databaseName, DatabaseUpdateFileInfo updateFile, InstallType installType);
        /// <summary>
        /// databaseDescription is optional and defaults to null when callers omit it.
        /// </summary>
        void InstallDatabase(String databaseName, String directory, Boolean disconnectUsers, Int32 timeOutSeconds, String databaseDescription = null);
        void UninstallDatabase(String databaseName, Boolean disconnectUsers);
        /// <summary>
        /// Unlike InstallDatabase, PremarkDatabase and InstallUpdate return a Boolean result that
        /// callers should check.
        /// </summary>
        Boolean PremarkDatabase(String databaseName, Int32 timeOutSeconds);
        Boolean InstallUpdate(String databaseName, String updateFilename, Int32 timeOutSeconds, Boolean isAutoInstall);
        /// <summary>
        /// The name defaults to null, so Refresh can be called without naming a database.
        /// </summary>
        void Refresh(String databaseName = null);
        IEnumerable<DatabaseUserDataItem> GetUserDefinedVehicles(String databaseName);
        IEnumerable<String> GetUDVItemNames(String databaseName);
        IEnumerable<String> GetUDVImportItemNames(String databaseName);
        void ExportUserDefinedVehicles(String databaseName, String filename, IEnumerable<DatabaseUserDataItem> items);
        void ImportUserDefinedVehicles(String databaseName, String filename, IEnumerable<DatabaseUserDataItem> items);
        void DeleteUserDefinedVehicles(String databaseName, IEnumerable<DatabaseUserDataItem> items);
        IEnumerable<DatabaseUserDataItem> GetUserQueries(String databaseName);
        IEnumerable<DatabaseUserDataItem> GetUserSegments(String databaseName);
        void ExportUserQueriesSegments(String databaseName, String filename, IEnumerable<DatabaseUserDataItem> items);
        void ImportUserQueriesSegments(String databaseName, String filename, bool overwriteExisting, IEnumerable<DatabaseUserDataItem> items);
        void DeleteUserQueriesSegments(String databaseName, IEnumerable<DatabaseUserDataItem> items);
    }

    /// <summary>
    /// Because Manual is 1 and Automatic is 2, Manual | Automatic equals 3, so one InstallType
    /// argument can request both kinds.
    /// </summary>
    [Flags]
    public enum InstallType
    {
        Manual = 1,
        Automatic = 2
    }
}
