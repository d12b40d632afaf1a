namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    using System;
    using System.Collections.Generic;
    using log4net;
    using EVVOTIA.V5.DataUpdate.Shared;

    /// <summary>
    /// Controller handling database related operations.
    /// </summary>
    public interface IDatabaseJobController
    {
        #region Events

        /// <summary>
        /// Event that is triggered when status updates occur.
        /// </summary>
        event Action<DatabaseStatus> StatusUpdate;

        #endregion

        #region Member methods

        /// <summary>
        /// Starts the database job controller.
        /// </summary>
        /// <remarks>Might yield an exception on startup as well.</remarks>
        void Start();

        /// <summary>
        /// Stops the database job controller.
        /// </summary>
        void Stop();

        /// <summary>
        /// Determines whether the database job controller started successfully.
        /// </summary>
        /// <value><c>true</c> if the database job controller started successfully, otherwise <c>false</c></value>
        bool Started { get; }

        /// <summary>
        /// Adds a new configuration for a database.
        /// </summary>
        /// <param name="userDbConfig">The configuration to add.</param>
        /// <returns><c>true</c> if the configuration was added, otherwise <c>false</c>.</returns>
        bool Add(DatabaseConfiguration userDbConfig);

        /// <summary>
        /// Updates a database configuration based on the specified configuration.
        /// </summary>
        /// <param name="userDbConfig">The configuration to update.</param>
        /// <returns><c>true</c> if the configuration was updated, otherwise <c>false</c>.</returns>
        bool Update(DatabaseConfiguration userDbConfig);

        /// <summary>
        /// Removes a database configuration for the database with the specified code.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <returns><c>true</c> if the configuration was removed, otherwise <c>false</c>.</returns>
        bool Remove(string databaseCode);

        /// <summary>
        /// Determines whether the configuration for the specified database exists.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <returns><c>true</c> if the configuration for the specified database exists, otherwise <c>false</c>.</returns>
        bool Exists(string databaseCode);

        /// <summary>
        /// Manually starts the download of a database and any updates that are neccessary.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <returns><c>true</c> if the download process started, otherwise <c>false</c>.</returns>
        bool StartDownload(string databaseCode);

        /// <summary>
        /// Manually stops the download of a database and any updates that are neccessary.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <returns><c>true</c> if the download process stopped, otherwise <c>false</c>.</returns>
        bool StopDownload(string databaseCode);

        /// <summary>
        /// Manually starts the installation of a database and any updates that are neccessary.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <returns><c>true</c> if the installation process started, otherwise <c>false</c>.</returns>
        bool StartInstall(string databaseCode);
        
        /// <summary>
        /// Manually stops the installation of a database and any updates that are neccessary.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <returns><c>true</c> if the installation process stopped, otherwise <c>false</c></returns>
        bool StopInstall(string databaseCode);

        /// <summary>
        /// Applies a set of updates for the specified database.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <param name="updateFiles">The update files to apply.</param>
        /// <returns><c>true</c> if the database update process started, otherwise <c>false</c>.</returns>
        /// <remarks>
        /// The updates must be related to the mentioned database, otherwise the update will fail.
        /// </remarks>
        bool InstallUpdates(string databaseCode, IEnumerable<DatabaseUpdateFileInfo> updateFiles);

        /// <summary>
        /// Installs database from installation file.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <param name="databaseFilePath">The file containing the installation files for the database. This can be a zip or a rar (64MBperFile.zip.00x or 64MBperFile.rar.00x) file the user must decompress manually.</param>
        /// <returns>
        ///   <c>true</c> if the database install from installation file started, otherwise <c>false</c>.
        /// </returns>
        bool InstallDatabase(string databaseCode, string databaseFilePath); 

        /// <summary>
        /// Removes the specified database from the system.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <param name="backupUserData">if set to <c>true</c> user data will be gathered and backup (before database removal) and later restored on new database install.</param>
        /// <returns><c>true</c> if the database was removed, otherwise <c>false</c>.</returns>
        bool UninstallDatabase(string databaseCode, bool backupUserData);

        /// <summary>
        /// Pre-Marks the specified database.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <returns><c>true</c> if the database was premarked, otherwise <c>false</c>.</returns>
        bool PremarkDatabase(string databaseCode);


        /// <summary>
        /// Imports the user data for a specific datatype.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="importFilename">The name of the file to import from.</param>
        /// <param name="overwriteExisting">if if is <c>true</c> existing items will be overwritten, otherwise they will be skipped.</param>
        /// <param name="importItems">The items to import, or <c>null</c> for all items.</param>
        /// <returns>
        /// <c>true</c> if the import process started, otherwise <c>false</c>.
        /// </returns>
        bool ImportUserData(string databaseCode, UserDataType dataType, string importFilename, bool overwriteExisting, IEnumerable<DatabaseUserDataItem> importItems);

        /// <summary>
        /// Exports the specified user data type.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="exportFilename">The name of the file to export to.</param>
        /// <param name="exportItems">The items to export, or <c>null</c> for all items.</param>
        /// <returns><c>true</c> if the export process started, otherwise <c>false</c>.</returns>
        bool ExportUserData(string databaseCode, UserDataType dataType, string exportFilename, IEnumerable<DatabaseUserDataItem> exportItems);

        /// <summary>
        /// Deletes the user data corresponding to the spesified user data type.
        /// </summary>
        /// <param name="databaseCode">The database code.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="deleteItems">The items.</param>
        /// <returns><c>true</c> if the delete process started, otherwise <c>false</c>.</returns>
        bool DeleteUserData(string databaseCode, UserDataType dataType, IEnumerable<DatabaseUserDataItem> deleteItems);

        /// <summary>
        /// Gives the current status of each database the controller knows about.
        /// </summary>
        IEnumerable<DatabaseStatus> GetStatus();

        #endregion
    }
}
