namespace EVVOTIA.V5.DataUpdate.Service.Database
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using EVVOTIA.V5.DataUpdate.Shared;
    using EVVOTIA.V5.Shared.Model;
    using log4net;
    using EvvotiaDataUpdateDbInstaller = EVVOTIA.V5.DataUpdate.Database.Utilities.DatabaseInstallManager;
    using EvvotiaUserDefinedVehicleManager = EVVOTIA.V5.DataUpdate.Database.Utilities.UserDefinedVehicleManager;
    using EvvotiaUserQuerySegmentManager = EVVOTIA.V5.DataUpdate.Database.Utilities.UserQuerySegmentManager;

    /// <summary>
    /// Provides database and update management functions.
    /// </summary>
    public class DatabaseManager : IDatabaseManager, IDisposable
    {
        #region Fields

        /// <summary>
        /// The EVVOTIA db dll.
        /// </summary>
        private const string EvvotiaDatabaseDll = "EVVOTIA.V5.DB.dll";

        /// <summary>
        /// The EVVOTIA quick update dll.
        /// </summary>
        private const string EvvotiaQuickUpdateDll = "EVVOTIA.V5.QU.core.dll";

        /// <summary>
        /// Database cache.
        /// </summary>
        private readonly ConcurrentDictionary<string, Database> _databaseCache = new ConcurrentDictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Assists with thread safety.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(DatabaseManager));

        /// <summary>
        /// Indicates whether cache needs to be repopulated.
        /// </summary>
        private volatile bool _initialiseCache = true;

        /// <summary>
        /// Indicates whether the class has been disposed.
        /// </summary>
        private bool _disposed;

        #endregion Fields

        #region Native Methods

        /// <summary>
        /// Gets the dates of the specified database.
        /// </summary>
        [DllImport(EvvotiaDatabaseDll, EntryPoint = "DB_GetDatabaseDates", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string DB_GetDatabaseDates(string DbName, bool bLastUpdateTime, bool bEarliestUpdateTime, bool bDatabaseFileTime);

        /// <summary>
        /// Gets the list of databases with their dates.
        /// </summary>
        [DllImport(EvvotiaDatabaseDll, EntryPoint = "DB_GetDatabaseList", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string DB_GetDatabaseList(bool bLastUpdateTime, bool bEarliestUpdateTime, bool bDatabaseFileTime);

        /// <summary>
        /// Gets the long list of updates into the supplied buffer.
        /// </summary>
        [DllImport(EvvotiaDatabaseDll, EntryPoint = "DB_GetUpdatesLongList", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DB_GetUpdatesLongList(string szDbName, IntPtr lpszResult, int iBufLen);

        /// <summary>
        /// Gets the list of updates.
        /// </summary>
        [DllImport(EvvotiaDatabaseDll, EntryPoint = "DB_GetUpdatesList", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string DB_GetUpdatesList(string szDbName);

        /// <summary>
        /// Premarks the database.
        /// </summary>
        [DllImport(EvvotiaDatabaseDll, EntryPoint = "DB_PreMarkDatabase", CallingConvention = CallingConvention.Cdecl)]
        private static extern ushort DB_PreMarkDatabase(string dbName);

        /// <summary>
        /// Connects the update engine to a database.
        /// </summary>
        [DllImport(EvvotiaQuickUpdateDll, EntryPoint = "Update_ConnectDatabase", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint Update_ConnectDatabase(string dbName);

        /// <summary>
        /// Processes an update file.
        /// </summary>
        [DllImport(EvvotiaQuickUpdateDll, EntryPoint = "Update_ProcessFile", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint Update_ProcessFile(string fileName, bool priority);

        /// <summary>
        /// Cancels the running update.
        /// </summary>
        [DllImport(EvvotiaQuickUpdateDll, EntryPoint = "Update_CancelUpdate", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Update_CancelUpdate();

        /// <summary>
        /// Disconnects the update engine from the database.
        /// </summary>
        [DllImport(EvvotiaQuickUpdateDll, EntryPoint = "Update_DisconnectDatabase", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Update_DisconnectDatabase();

        #endregion Native Methods

        #region Methods

        /// <summary>
        /// Gets the <see cref="DateTime" /> that <paramref name="databaseName" /> was created for whole database packages only.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>The <see cref="DateTime" /> that <paramref name="databaseName" /> was created.</returns>
        public DateTime? GetDatabaseDate(string databaseName)
        {
            // This returns the third native field, the package timestamp, not the last update
            // time.
            var database = this.GetDatabase(databaseName);

            if (database == null)
            {
                return null;
            }

            return database.Timestamp;
        }

        /// <summary>
        /// Gets the <see cref="DateTime" /> of last update applied to <paramref name="databaseName" />.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>The <see cref="DateTime" /> of last update applied to <paramref name="databaseName" />.</returns>
        public DateTime? GetLastUpdateDate(string databaseName)
        {
            var database = this.GetDatabase(databaseName);

            if (database == null)
            {
                return null;
            }

            return database.LastUpdate;
        }

        /// <summary>
        /// Gets the cut off <see cref="DateTime" /> of the <paramref name="databaseName" />.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>The cut off <see cref="DateTime" /> of the <paramref name="databaseName" />.</returns>
        public DateTime? GetCutOffDate(string databaseName)
        {
            var database = GetDatabase(databaseName);

            if (database == null)
            {
                return null;
            }

            // The cut off is the second native field and is null when it is absent or unparsable.
            return database.CutOff;
        }

        /// <summary>
        /// Refreshes the cache for the database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        public void Refresh(string databaseName = null)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                // This does not reload anything now. It only marks the whole cache for rebuilding
                // on the next read through InitialiseCache.
                this._initialiseCache = true;
            }
            else
            {
                lock (_lockObject)
                {
                    Database db = null;
                    if (!this._databaseCache.TryGetValue(databaseName, out db))
                    {
                        // This placeholder has no dates and IsInstalled false. Because Refresh is
                        // set, the next GetDatabase fills it from the native dates. This is how a
                        // database installed after the cache was built becomes visible.
                        db = new Database() { Code = databaseName };
                        this._databaseCache.TryAdd(databaseName, db);
                    }

                    // The flag belongs to this object. GetDatabase replaces the object with a
                    // fresh one whose flag is false, so each request causes one re-read.
                    db.Refresh = true;
                }
            }
        }

        /// <summary>
        /// Initialises the cache.
        /// </summary>
        private void InitialiseCache()
        {
            // The flag is checked once without the lock and again inside it. The first check keeps
            // the fast path lock-free. The second stops two threads that both saw true from
            // rebuilding the cache twice. The field is volatile so the unlocked read sees the
            // latest write.
            if (this._initialiseCache)
            {
                lock (_lockObject)
                {
                    if (this._initialiseCache)
                    {
                        try
                        {
                            _log.Debug("Initialising cache...");

                            // Clearing discards every entry, including placeholders added by
                            // Refresh(name). The reload below recreates only the databases the
                            // native list reports, all with Refresh false.
                            this._databaseCache.Clear();

                            var dates = DB_GetDatabaseList(true, true, true);

                            // The native list is comma-separated, one entry per database.
                            var databases = dates.Split(new[] { ',' });

                            foreach (string db in databases)
                            {
                                // Each list entry is "name=dates". Entries without '=' are
                                // skipped. Only the text between the first and second '=' is used
                                // as the dates.
                                var generatedDates = db.Split(new[] { '=' });
                                if (generatedDates.Length > 1)
                                {
                                    var database = this.ConstructDatabase(generatedDates[0], generatedDates[1]);
                                    if (database != null)
                                    {
                                        this._databaseCache.TryAdd(generatedDates[0], database);
                                    }
                                }
                            }

                            // The flag is cleared only after the whole list parsed. If anything
                            // throws, it stays true, so the next caller retries. The cache has
                            // already been cleared by then, so it stays empty until a retry
                            // succeeds.
                            this._initialiseCache = false;

                            _log.Debug("Initialised cache");
                        }
                        catch (Exception ex)
                        {
                            _log.Error("Failed to initialise cache", ex);
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the list of databases from the client install.
        /// </summary>
        /// <returns>An enumerable of database names.</returns>
        public IEnumerable<string> GetDatabases()
        {
            this.InitialiseCache();

            // The keys are copied to a list so callers get a snapshot. Placeholders added by
            // Refresh(name) are included even if that database is not installed.
            return this._databaseCache.Keys.ToList();
        }

        /// <summary>
        /// Returns a value indicating whether the specified database is installed.
        /// </summary>
        /// <param name="databaseName">Name of the new database.</param>
        /// <returns>True if the database specified is installed.</returns>
        public bool IsInstalled(string databaseName)
        {
            var db = this.GetDatabase(databaseName);

            if (db == null)
            {
                return false;
            }

            // A cache entry can exist for a database that is not installed, whether from
            // DB_DOES_NOT_EXIST or a placeholder. So a hit alone is not enough.
            return db.IsInstalled;
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>An instance of <see cref="Database"/> if an entry was found, otherwise null.</returns>
        private Database GetDatabase(string databaseName)
        {
            this.InitialiseCache();

            Database db = null;

            // ConcurrentDictionary throws ArgumentNullException for a null key, so databaseName
            // must not be null. The comparer is OrdinalIgnoreCase, so lookups ignore case.
            if (this._databaseCache.TryGetValue(databaseName, out db))
            {
                if (db.Refresh)
                {
                    try
                    {
                        _log.DebugFormat("Refreshing {0}", databaseName);

                        string dates;

                        // Native reads in this class are made under the static _lockObject. That
                        // serializes them with each other and with the cache rebuild and the
                        // uninstall call, across all instances.
                        lock (_lockObject)
                        {
                            dates = DB_GetDatabaseDates(databaseName, true, true, true);
                        }

                        var database = ConstructDatabase(databaseName, dates);

                        // A null result means the native call reported DB_FAILED_TO_CONNECT. The
                        // stale entry then stays cached with Refresh still set, and it is returned
                        // as it stands.
                        if (database != null)
                        {
                            // TryUpdate only swaps if the entry is still the same object that was
                            // read above. If another thread replaced it in the meantime, the swap
                            // fails and the old object, with Refresh still true, is returned
                            // below, so the next call reads the dates again.
                            if (this._databaseCache.TryUpdate(databaseName, database, db))
                            {
                                return database;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(string.Format("Failed to refresh database {0}", databaseName), ex);
                        throw;
                    }
                }
            }

            // Null means the name is not in the cache. Public callers treat that as not installed
            // or as no dates.
            return db;
        }

        /// <summary>
        /// Constructs the database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="dates">The dates.</param>
        /// <returns>An instance of <see cref="Database"/> if the dates are valid, otherwise null.</returns>
        private Database ConstructDatabase(string databaseName, string dates)
        {
            // The sentinel is compared ignoring case. A null dates string is not handled and
            // throws here.
            if (dates.Equals("DB_FAILED_TO_CONNECT", StringComparison.OrdinalIgnoreCase))
            {
                _log.ErrorFormat("Failed to get dates for database {0}", databaseName);
                return null;
            }

            // The native answer has up to three '~'-separated fields: last update, cut off, then
            // database timestamp. Missing trailing fields leave CutOff and Timestamp null.
            var splitDates = dates.Split(new[] { '~' });

            // A first field starting with DB_DOES_NOT_EXIST marks the database as not installed.
            // That same field then fails to parse, so LastUpdate is null and a warning is logged.
            var database = new Database
            {
                Code = databaseName,
                IsInstalled = !splitDates[0].StartsWith("DB_DOES_NOT_EXIST", StringComparison.OrdinalIgnoreCase),
                LastUpdate = this.ParseDateString(splitDates[0]),
                CutOff = splitDates.Length > 1 ? this.ParseDateString(splitDates[1]) : null,
                Timestamp = splitDates.Length > 2 ? this.ParseDateString(splitDates[2]) : null,
                Refresh = false
            };

            return database;
        }

        /// <summary>
        /// Tries to parse the date string returned from the API.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>An instance of <see cref="DateTime"/> if successful, otherwise null.</returns>
        private DateTime? ParseDateString(string date)
        {
            DateTime dateTime;

            // Strings starting with DB_ are status codes from the native library, not dates. They
            // skip parsing but are still logged as unparsable.
            if (!date.StartsWith("DB_", StringComparison.OrdinalIgnoreCase))
            {
                // The format must match exactly, for example year-month-day-hour.minute.second
                // with dashes and dots as shown. The time is taken as UTC and returned with Kind
                // Utc.
                if (DateTime.TryParseExact(date, "yyyy-MM-dd-HH.mm.ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dateTime))
                {
                    return dateTime;
                }
            }

            _log.WarnFormat("Failed to parse date string '{0}'", date);

            return null;
        }

        /// <summary>
        /// Gets a list of all installed updates in a database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="installType">Type of the install.</param>
        /// <returns>A instance of <see cref="IEnumerable{T}"/> list of <see cref="string"/> file names.</returns>
        public IEnumerable<DatabaseUpdateFileInfo> GetUpdates(string databaseName, InstallType installType)
        {
            var database = this.GetDatabase(databaseName);

            if (database != null && database.IsInstalled)
            {
                // The update list is loaded once per cached Database object. A refresh replaces
                // the object, so the list is read again after a refresh. If the native list is
                // empty, Updates stays null and is queried again on each call.
                if (database.Updates == null)
                {
                    database.Updates = this.GetUpdatesList(databaseName);
                }

                if (database.Updates != null)
                {
                    // An update matches when all of its InstallType bits are contained in
                    // installType. Asking for both Automatic and Manual returns every update,
                    // while asking for Manual alone leaves out Automatic ones. The query is
                    // deferred and runs over the cached list when enumerated.
                    return database.Updates
                        .Where(u => (u.InstallType & installType) == u.InstallType)
                        .Select(u => u.FileInfo);
                }
            }

            return Enumerable.Empty<DatabaseUpdateFileInfo>();
        }

        /// <summary>
        /// Gets the list of updates for the specified database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>An instance of List of <see cref="DatabaseUpdate"/>.</returns>
        private List<DatabaseUpdate> GetUpdatesList(string databaseName)
        {
            string data;

            lock (_lockObject)
            {
                data = DB_GetUpdatesList(databaseName);
            }

            if (!string.IsNullOrEmpty(data))
            {
                // Updates are comma-separated "file~timestamp" items. A leading '*' marks an
                // automatic install. '*' is trimmed from both ends of the stored file name. Items
                // without a parsable timestamp are logged and dropped, not returned as null.
                var updates = data.Split(new[] { ',' });

                return updates
                    .Select(f =>
                        {
                            var s = f.Split(new[] { '~' });

                            if (s.Length > 1)
                            {
                                var ts = this.ParseDateString(s[1]);

                                if (ts.HasValue)
                                {
                                    return new DatabaseUpdate 
                                    { 
                                        FileInfo = new DatabaseUpdateFileInfo { Filename = s[0].Trim('*'), Timestamp = ts.Value }, 
                                        InstallType = s[0].StartsWith("*") ? InstallType.Automatic : InstallType.Manual 
                                    };
                                }
                            }

                            _log.ErrorFormat("Failed to parse update item '{0}' in {1}", f, databaseName);

                            return null;
                        })
                    .Where(u => u != null)
                    .ToList();
            }

            return null;
        }

        /// <summary>
        /// Returns a value indicating whether the specified update has been installed.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="updateFile">The update file.</param>
        /// <param name="installType">Type of the install.</param>
        /// <returns>True if the update has been installed on <paramref name="databaseName"/> matching the <paramref name="installType"/>.</returns>
        public bool IsUpdateInstalled(string databaseName, DatabaseUpdateFileInfo updateFile, InstallType installType)
        {
            return this.GetUpdates(databaseName, installType).Any(u => u.Compare(updateFile));
        }

        /// <summary>
        /// Gets the last update.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="installType">Type of the install.</param>
        /// <returns>An instane of <see cref="DatabaseUpdateFileInfo"/> if an update exists, otherwise null.</returns>
        public DatabaseUpdateFileInfo GetLastUpdateFile(string databaseName, InstallType installType)
        {
            // This is the last entry in the order the native list returned. It is not chosen by
            // timestamp.
            return this.GetUpdates(databaseName, installType).LastOrDefault();
        }

        /// <summary>
        /// Installs the database.
        /// </summary>
        /// <param name="databaseName">Name of the new database.</param>
        /// <param name="directory">The directory.</param>
        /// <param name="disconnectUsers">if set to <c>true</c> users will be disconnected.</param>
        /// <param name="timeOutSeconds">Number of seconds to wait.</param>
        /// <param name="databaseDescription">The database description.</param>
        public void InstallDatabase(string databaseName, string directory, bool disconnectUsers, int timeOutSeconds, string databaseDescription = null)
        {
            _log.DebugFormat("Installing database {0}", databaseName);

            // Check no install is currently running
            WaitForRunningProcess("EVVOTIA.V5.DataUpdate.Database.Installer.exe", timeOutSeconds);

            using (var p = new Process())
            {
                p.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EVVOTIA.V5.DataUpdate.Database.Installer.exe"); // beside the service; Mono runs it through mono
                // A directory ending in a backslash gets a second one. Under the standard Windows
                // argument parsing, a lone backslash before the closing quote would escape that
                // quote. For example, `C:\db\` is passed as `"C:\db\\"`. Quotes in the description
                // are escaped the same way. disconnectUsers is passed as True or False.
                p.StartInfo.Arguments = string.Format(
                    "{0} \"{1}\" {2} \"{3}\"",
                    databaseName,
                    directory.EndsWith("\\") ? directory + "\\" : directory,
                    disconnectUsers,
                    (databaseDescription ?? string.Empty).Replace("\"", "\\\""));
                p.StartInfo.CreateNoWindow = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // If Start reports that no process was started, the method returns without error
                // and without refreshing.
                if (p.Start())
                {
                    // The timeout in milliseconds is computed with int arithmetic, so
                    // timeOutSeconds above 2147483 overflows. The same timeout was already spent
                    // waiting for an earlier installer, so the total wait can reach twice this
                    // value.
                    if (p.WaitForExit(timeOutSeconds * 1000))
                    {
                        if (p.ExitCode != 0)
                        {
                            throw new ExternalException(
                                string.Format("Failed to install database {0}. {1} exited with error code {2}", databaseName, p.StartInfo.FileName, p.ExitCode),
                                p.ExitCode);
                        }
                    }
                    else
                    {
                        // The installer is left running after a timeout. A later call will find it
                        // in WaitForRunningProcess and wait for it.
                        throw new Exception(string.Format("Timed out installing database {0}. Waited for {1} second(s)", databaseName, timeOutSeconds));
                    }

                    // The entry is marked for refresh so the following checks read fresh dates
                    // from the native library. Success requires both the installed state and a
                    // database timestamp.
                    this.Refresh(databaseName);

                    if (this.IsInstalled(databaseName) && this.GetDatabaseDate(databaseName) != null)
                    {
                        _log.InfoFormat("Installed database {0}. Timestamp is {1}", databaseName, this.GetDatabaseDate(databaseName).ToString());
                    }
                    else
                    {
                        throw new Exception(string.Format("Failed to install database {0}", databaseName));
                    }
                }
            }
        }

        /// <summary>
        /// Uninstalls the database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="disconnectUsers">if set to <c>true</c> users are disconnected from the database.</param>
        public void UninstallDatabase(string databaseName, bool disconnectUsers)
        {
            _log.DebugFormat("Uninstalling database {0}", databaseName);

            // Uninstall is skipped silently for databases that are unknown or not installed. The
            // installer call holds the static lock so it cannot overlap native date reads.
            if (this.IsInstalled(databaseName))
            {
                lock (_lockObject)
                {
                    EvvotiaDataUpdateDbInstaller.Uninstall(databaseName, disconnectUsers);
                }

                // The refresh makes the next read fetch the dates again, so the removed database
                // is reported as not installed.
                this.Refresh(databaseName);
            }
        }

        /// <summary>
        /// Installs the update.
        /// </summary>
        /// <param name="databaseName">Name of the new database.</param>
        /// <param name="updateFileName">Name of the update.</param>
        /// <param name="timeOutSeconds">Number of seconds to wait.</param>
        /// <param name="isAutoInstall">if set to <c>true</c> update is an Automatic update.</param>
        public bool InstallUpdate(string databaseName, string updateFileName, int timeOutSeconds, bool isAutoInstall)
        {
            _log.DebugFormat("Installing update {0} on database {1}", updateFileName, databaseName);

            // Check no install is currently running
            WaitForRunningProcess("EVVOTIA.V5.DataUpdate.QuickUpdate.Installer.exe", timeOutSeconds);

            using (var p = new Process())
            {
                p.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EVVOTIA.V5.DataUpdate.QuickUpdate.Installer.exe"); // beside the service; Mono runs it through mono
                p.StartInfo.Arguments = string.Format("{0} \"{1}\" {2}", databaseName, updateFileName, isAutoInstall);
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                if (p.Start())
                {
                    if (p.WaitForExit(timeOutSeconds * 1000))
                    {
                        // Exit code 43210 also counts as success. It is logged as a licence
                        // warning, and the update is still added to the cache.
                        if (p.ExitCode == 0 || p.ExitCode == 43210)
                        {
                            // fake cache state
                            this.AddInstalledUpdateToCache(databaseName, updateFileName, isAutoInstall);

                            _log.InfoFormat("Installed update {0} on database {1}{2}", updateFileName, databaseName, p.ExitCode == 43210 ? " with licence warning" : string.Empty);
                            return true;
                        }
                        else
                        {
                            _log.ErrorFormat(
                                "Failed to install database update {0} on {1}. {2} exited with error code {3}",
                                updateFileName,
                                databaseName,
                                p.StartInfo.FileName,
                                p.ExitCode);
                        }
                    }
                    else
                    {
                        _log.ErrorFormat(
                            "Timed out installing database update {0} on {1}. Waited for {2} second(s)", updateFileName, databaseName, timeOutSeconds);
                    }
                }
            }

            // Failure, timeout and a process that did not start all return false here, where
            // InstallDatabase throws instead.
            return false;
        }

        /// <summary>
        /// Premarks the database.
        /// </summary>
        /// <param name="databaseName">Name of the new database.</param>
        /// <param name="timeOutSeconds">Number of seconds to wait.</param>
        public bool PremarkDatabase(string databaseName, int timeOutSeconds)
        {
            _log.DebugFormat("Starting premark for database {0} ", databaseName);

            // Check no install is currently running
            WaitForRunningProcess("EVVOTIA.V5.DataUpdate.Premark.Database.exe", timeOutSeconds);

            using (var p = new Process())
            {
                p.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EVVOTIA.V5.DataUpdate.Premark.Database.exe"); // beside the service; Mono runs it through mono
                p.StartInfo.Arguments = databaseName;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                if (p.Start())
                {
                    if (p.WaitForExit(timeOutSeconds * 1000))
                    {
                        if (p.ExitCode == 0)
                        {
                            _log.InfoFormat("Finished premark for database {0} ", databaseName);
                            return true;
                        }
                        else
                        {
                            _log.ErrorFormat(
                                "Premarking failed for database {0}. {1} exited with error code {2}",
                                databaseName,
                                p.StartInfo.FileName,
                                p.ExitCode);
                        }
                    }
                    else
                    {
                        _log.ErrorFormat("Timed out premarking database {0}. Waited for {1} second(s)", databaseName, timeOutSeconds);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Waits for running process to exit.
        /// </summary>
        /// <param name="processName">Name of the process.</param>
        /// <param name="timeOutSeconds">Number of seconds to wait for the process to exit.</param>
        /// <exception cref="System.Exception">Timed out waiting for the process to exit.</exception>
        private static void WaitForRunningProcess(string processName, int timeOutSeconds)
        {
            // GetProcessesByName expects the name without ".exe". Only the first matching process
            // is waited for. Any others are not checked.
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName));

            if (processes.Any())
            {
                var p = processes.FirstOrDefault();
                if (p != null)
                {
                    _log.WarnFormat("{0} is currently running waiting {1} second(s) for process id {2} to exit", processName, timeOutSeconds, p.Id);

                    // A timeout here throws before a new installer is started, so two installers
                    // of the same kind are not run at once by this method.
                    if (!p.WaitForExit(timeOutSeconds * 1000))
                    {
                        throw new Exception(string.Format("Timed out waiting for process id {0} to exit", p.Id));
                    }
                }
            }
        }

        /// <summary>
        /// Adds an installed update to cache.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="updateFileName">Name of the update file.</param>
        /// <param name="isAutoInstall">if set to <c>true</c> [is automatic installed update].</param>
        private void AddInstalledUpdateToCache(string databaseName, string updateFileName, bool isAutoInstall)
        {
            var database = this.GetDatabase(databaseName);

            if (database != null)
            {
                // An unloaded list is read in full from the native library, which already includes
                // the new update. A loaded list is replaced by a copy with a local entry appended,
                // so queries already running over the old list are not disturbed. Its file name
                // is stripped of its path and its timestamp is the file's last write time in UTC,
                // which is what Compare will later see.
                if (database.Updates == null)
                {
                    database.Updates = this.GetUpdatesList(databaseName);
                }
                else
                {
                    var update = new DatabaseUpdate
                    {
                        FileInfo = new DatabaseUpdateFileInfo { Filename = Path.GetFileName(updateFileName), Timestamp = File.GetLastWriteTimeUtc(updateFileName) },
                        InstallType = isAutoInstall ? InstallType.Automatic : InstallType.Manual
                    };

                    lock (_lockObject)
                    {
                        database.Updates = new List<DatabaseUpdate>(database.Updates) { update };
                    }
                }

                // refresh last update date
                string dates;

                lock (_lockObject)
                {
                    // Only the last update time is requested, so the answer is a single date and
                    // is parsed without splitting on '~'. If it does not parse, the previous
                    // LastUpdate is kept.
                    dates = DB_GetDatabaseDates(databaseName, true, false, false);
                }

                var ts = this.ParseDateString(dates);

                if (ts.HasValue)
                {
                    database.LastUpdate = ts;
                }
            }
        }

        /// <summary>
        /// Installs the database in the current process. This could take a while.
        /// </summary>
        /// <param name="databaseName">Name of the new database.</param>
        /// <param name="directory">The directory.</param>
        /// <param name="disconnectUsers">if set to <c>true</c> users will be disconnected.</param>
        /// <returns>An instance of <see cref="DatabaseConfig"/>.</returns>
        public DatabaseConfig InstallDatabaseInProc(string databaseName, string directory, bool disconnectUsers)
        {
            _log.DebugFormat("Installing database {0}", databaseName);

            // This runs in this process with no timeout and without _lockObject. The call blocks
            // until the installer returns.
            var databaseConfig = EvvotiaDataUpdateDbInstaller.Install(databaseName, directory, disconnectUsers);

            // The result is checked the same way as the out-of-process install: a fresh read must
            // show the database as installed with a timestamp.
            this.Refresh(databaseName);

            if (this.IsInstalled(databaseName) && this.GetDatabaseDate(databaseName) != null)
            {
                _log.InfoFormat("Installed database {0}. Timestamp is {1}", databaseName, this.GetDatabaseDate(databaseName).ToString());
            }
            else
            {
                throw new Exception(string.Format("Failed to install database {0}", databaseName));
            }

            return databaseConfig;
        }

        /// <summary>
        /// Installs the update in the current process. This could take a while.
        /// </summary>
        /// <param name="databaseName">Name of the new database.</param>
        /// <param name="updateFilename">The update.</param>
        private void InstallUpdateInProc(string databaseName, string updateFilename)
        {
            try
            {
                // Any non-zero code from the update engine counts as a failure.
                var result = Update_ConnectDatabase(databaseName);

                if (result != 0)
                {
                    throw new Exception(string.Format("Failed to connect to database {0}. Error code={1}", databaseName, result));
                }

                result = Update_ProcessFile(updateFilename, true);

                if (result != 0)
                {
                    throw new Exception(string.Format("Failed to install update {0} on database {1}. Error code={2}", updateFilename, databaseName, result));
                }

                _log.InfoFormat("Installed update {0} on database {1}", updateFilename, databaseName);
            }
            finally
            {
                // Disconnect runs even when connecting or processing failed, so the engine is
                // never left attached to the database.
                Update_DisconnectDatabase();
            }
        }

        /// <summary>
        /// Premarks the database in the current process.
        /// </summary>
        /// <param name="databaseName">Name of the new database.</param>
        private bool PremarkDatabaseInProc(string databaseName)
        {
            _log.DebugFormat("Starting Premark for database {0} ", databaseName);

            var result = DB_PreMarkDatabase(databaseName);

            // Zero means success. Any positive code is logged and reported as false, not thrown.
            if (result > 0)
            {
                _log.ErrorFormat("Premark failed for database {0}. Error code={1}", databaseName, result);
                return false;
            }

            _log.InfoFormat("Finished Premark for database {0} ", databaseName);
            return true;
        }

        /// <summary>
        /// Gets the user defined vehicles from the specified database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>An instance of <see cref="IEnumerable{T}"/> List of <see cref="DatabaseUserDataItem"/> instances.</returns>
        public IEnumerable<DatabaseUserDataItem> GetUserDefinedVehicles(string databaseName)
        {
            // Unknown or uninstalled databases give an empty result instead of calling the vehicle
            // manager.
            if (!this.IsInstalled(databaseName))
            {
                return Enumerable.Empty<DatabaseUserDataItem>();
            }

            return EvvotiaUserDefinedVehicleManager.GetVehiclesFromDatabase(databaseName);
        }

        /// <summary>
        /// Gets the user defined vehicle names from the specified database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>An instance of <see cref="IEnumerable{T}"/> List of UDV names.</returns>
        public IEnumerable<string> GetUDVItemNames(string databaseName)
        {
            if (!this.IsInstalled(databaseName))
            {
                return Enumerable.Empty<string>();
            }

            return EvvotiaUserDefinedVehicleManager.GetUDVItemNames(databaseName);
        }

        /// <summary>
        /// Gets the UDV item names from the export file.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>An instance of <see cref="IEnumerable{T}" /> List of UDV names.</returns>
        public IEnumerable<string> GetUDVImportItemNames(string databaseName)
        {
            if (!this.IsInstalled(databaseName))
            {
                return Enumerable.Empty<string>();
            }

            return EvvotiaUserDefinedVehicleManager.GetUDVImportItemNames(databaseName);
        }

        /// <summary>
        /// Exports the specified user defined vehicles.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="filename">Name of the file.</param>
        /// <param name="udvs">The udvs.</param>
        public void ExportUserDefinedVehicles(string databaseName, string filename, IEnumerable<DatabaseUserDataItem> udvs)
        {
            if (this.IsInstalled(databaseName))
            {
                // The items are copied to a list before the call. A null sequence is passed on as
                // null. Nothing happens when the database is not installed.
                EvvotiaUserDefinedVehicleManager.Export(databaseName, filename, udvs != null ? udvs.ToList() : null);
            }
        }

        /// <summary>
        /// Imports the specified user defined vehicles.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="filename">Name of the file.</param>
        /// <param name="items">The user defined vehicles.</param>
        public void ImportUserDefinedVehicles(string databaseName, string filename, IEnumerable<DatabaseUserDataItem> items)
        {
            if (this.IsInstalled(databaseName))
            {
                EvvotiaUserDefinedVehicleManager.Import(databaseName, filename, items != null ? items.ToList() : null);
            }
        }

        /// <summary>
        /// Deletes the specified user defined vehicles from the database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="udvs">The user defined vehicles.</param>
        public void DeleteUserDefinedVehicles(string databaseName, IEnumerable<DatabaseUserDataItem> udvs)
        {
            if (this.IsInstalled(databaseName))
            {
                EvvotiaUserDefinedVehicleManager.Delete(databaseName, udvs != null ? udvs.ToList() : null);
            }
        }

        /// <summary>
        /// Gets the user queries from the specified database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>An instance of <see cref="IEnumerable{T}"/> List of <see cref="DatabaseUserDataItem"/> instances.</returns>
        public IEnumerable<DatabaseUserDataItem> GetUserQueries(string databaseName)
        {
            if (!this.IsInstalled(databaseName))
            {
                return Enumerable.Empty<DatabaseUserDataItem>();
            }

            return EvvotiaUserQuerySegmentManager.GetQueriesFromDatabase(databaseName);
        }

        /// <summary>
        /// Gets the user segments from the specified database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns>An instance of <see cref="IEnumerable{T}"/> List of <see cref="DatabaseUserDataItem"/> instances.</returns>
        public IEnumerable<DatabaseUserDataItem> GetUserSegments(string databaseName)
        {
            if (!this.IsInstalled(databaseName))
            {
                return Enumerable.Empty<DatabaseUserDataItem>();
            }

            return EvvotiaUserQuerySegmentManager.GetSegmentsFromDatabase(databaseName);
        }

        /// <summary>
        /// Exports the specified user queries or segments.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="filename">Name of the file.</param>
        /// <param name="items">The items.</param>
        public void ExportUserQueriesSegments(string databaseName, string filename, IEnumerable<DatabaseUserDataItem> items)
        {
            if (this.IsInstalled(databaseName))
            {
                EvvotiaUserQuerySegmentManager.Export(databaseName, filename, items != null ? items.ToList() : null);
            }
        }

        /// <summary>
        /// Imports the specified user queries or segments.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="filename">Name of the file.</param>
        /// <param name="overwriteExisting">if set to <c>true</c> any existing items will be overwritten.</param>
        /// <param name="items">The items.</param>
        public void ImportUserQueriesSegments(string databaseName, string filename, bool overwriteExisting, IEnumerable<DatabaseUserDataItem> items)
        {
            if (this.IsInstalled(databaseName))
            {
                // overwriteExisting is passed straight through. As with the other user data calls,
                // nothing happens for a database that is not installed.
                EvvotiaUserQuerySegmentManager.Import(databaseName, filename, overwriteExisting, items != null ? items.ToList() : null);
            }
        }

        /// <summary>
        /// Deletes the specified user queries or segments from the database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="items">The user queries or segments.</param>
        public void DeleteUserQueriesSegments(string databaseName, IEnumerable<DatabaseUserDataItem> items)
        {
            if (this.IsInstalled(databaseName))
            {
                EvvotiaUserQuerySegmentManager.Delete(databaseName, items != null ? items.ToList() : null);
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            // Dispose only records the state. No cache or native resource is released, and later
            // calls still work.
            this._disposed = true;
        }

        #endregion Methods

        /// <summary>
        /// Represents a database.
        /// </summary>
        private class Database
        {
            /// <summary>
            /// Gets or sets the code.
            /// </summary>
            /// <value>
            /// The code.
            /// </value>
            public string Code { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is installed.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is installed; otherwise, <c>false</c>.
            /// </value>
            public bool IsInstalled { get; set; }

            /// <summary>
            /// Gets or sets the timestamp.
            /// </summary>
            /// <value>
            /// The timestamp.
            /// </value>
            public DateTime? Timestamp { get; set; }

            /// <summary>
            /// Gets or sets the cut off.
            /// </summary>
            /// <value>
            /// The cut off.
            /// </value>
            public DateTime? CutOff { get; set; }

            /// <summary>
            /// Gets or sets the last update.
            /// </summary>
            /// <value>
            /// The last update.
            /// </value>
            public DateTime? LastUpdate { get; set; }

            /// <summary>
            /// Gets or sets the updates.
            /// </summary>
            /// <value>
            /// The updates.
            /// </value>
            public List<DatabaseUpdate> Updates { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="Database"/> should refresh its cached values.
            /// </summary>
            /// <value>
            ///   <c>true</c> if refresh; otherwise, <c>false</c>.
            /// </value>
            public bool Refresh { get; set; }
        }

        /// <summary>
        /// Represents an update.
        /// </summary>
        private class DatabaseUpdate
        {
            /// <summary>
            /// Gets or sets the file info.
            /// </summary>
            /// <value>
            /// The file info.
            /// </value>
            public DatabaseUpdateFileInfo FileInfo { get; set; }

            /// <summary>
            /// Gets or sets the type of the install.
            /// </summary>
            /// <value>
            /// The type of the install.
            /// </value>
            public InstallType InstallType { get; set; }
        }
    }
}
