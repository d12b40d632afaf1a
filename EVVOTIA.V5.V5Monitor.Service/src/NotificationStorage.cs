/*
 * Keeps monitor notifications and named settings in a local SQLite database, with some settings
 * also in the 32-bit view of the HKLM registry. Init creates or widens the SETTINGS, MESSAGES and
 * FAILEDMESSAGES tables; the other methods assume those tables exist. Each method opens its own
 * connection from the stored connection string, so no connection is shared between calls. Rows are
 * turned into Notification objects by GetNotification, which is used by every read path. Failures
 * are caught, logged and copied into LastError; most methods then return false or null, but the
 * two list loaders rethrow. Settings read with useRegistry fall back to the registry and copy any
 * value found there into the database; GetInstallationId builds on that fallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using Microsoft.Win32;
using EVVOTIA.V5.V5Monitor.Service.Configuration;
using Encryption = EVVOTIA.V5.Shared.Configuration.Encryption;

namespace EVVOTIA.V5.V5Monitor.Service
{
    /// <summary>
    /// Holds only a connection string and error state, so one instance can be built cheaply and
    /// Init called once before use; on a fresh database, calls made before Init fail on missing
    /// tables and report through LastError.
    /// </summary>
    public class NotificationStorage
    {
        /// <summary>
        /// Message prefix passed to ReportException when the installation ID cannot be read,
        /// created or decrypted.
        /// </summary>
        const string _failIntallationId = "Failed to get installation ID.";
        const string _failGetParam = "Failed to get parameter from database.";
        /// <summary>
        /// Also used by the FAILEDMESSAGES insert and delete methods and by registry writes, so
        /// LastError text alone does not tell which of these failed.
        /// </summary>
        const string _failSetParam = "Failed to set parameter to database.";
        /// <summary>
        /// Only AddNotification takes this lock, which keeps its read of MAX(id) and its insert
        /// together for callers sharing this instance; it does not cover other instances or
        /// processes using the same file.
        /// </summary>
        private readonly object _lockThis = new object();
        /// <summary>
        /// Static, so the decrypted ID found by the first GetInstallationId call on any instance is
        /// returned by every later call on every instance.
        /// </summary>
        static string _installationId = string.Empty;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string dbConnectionString = string.Empty;
        private string _lasterror = string.Empty;
        /// <summary>
        /// Set only on failure and never cleared, so after a successful call it may still hold the
        /// text of an earlier failure.
        /// </summary>
        public string LastError { get { return _lasterror; } }
        /// <summary>
        /// Becomes true when a caught SQLiteException reports the Corrupt result code; any other
        /// SQLiteException caught in those methods sets it back to false.
        /// </summary>
        public bool Corrupted { get; private set; }

        /// <summary>
        /// Does no I/O; the connection string is only stored and is opened later by each method.
        /// </summary>
        public NotificationStorage(string connectionString)
        {
            Corrupted = false;
            dbConnectionString = connectionString;
        }


        /// <summary>
        /// Returns true when all tables and columns exist afterwards, false when any step threw.
        /// </summary>
        internal bool Init()
        {
            return InitSQLLite();
        }

        /// <summary>
        /// Builds LastError as the given text, a space, then the exception message, and logs it
        /// with the full exception.
        /// </summary>
        private void ReportException(Exception ex, string text)
        {
            _lasterror = text + " " + ex.Message;
            Log.Error(_lasterror, ex);
        }

        /// <summary>
        /// Runs the CREATE TABLE IF NOT EXISTS statements and then adds missing MESSAGES columns,
        /// so both a new file and a database made by an older schema end with the same column set.
        /// </summary>
        bool InitSQLLite()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(dbConnectionString))
                {
                    conn.Open();
                    string commandText = @"CREATE TABLE IF NOT EXISTS SETTINGS (ID  integer not null PRIMARY KEY, 
                                              NAME 	VARCHAR(50) UNIQUE,
                                              VALUE  TEXT)";
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = commandText;
                        command.ExecuteNonQuery();
                    }

                    // Create FailedMessages table
                    commandText = @"CREATE TABLE IF NOT EXISTS FAILEDMESSAGES (ID  integer not null PRIMARY KEY)";

                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = commandText;
                        command.ExecuteNonQuery();
                    }
                    // Create Message table
                    commandText = @"CREATE TABLE IF NOT EXISTS MESSAGES (ID  integer not null PRIMARY KEY, 
                                      TYPE 	VARCHAR(50),
                                      SENT  NUMERIC,
                                      SENDER VARCHAR(50),
                                      USER VARCHAR(256),
                                      COMPUTER VARCHAR(256),
                                      MESSAGEID  NUMERIC,
                                      JATODATABASE VARCHAR(256),
                                      HIDDEN NUMERIC,
                                      RELAYED NUMERIC,
                                      RELAYFAIL NUMERIC,
                                      LICENCE   TEXT,
                                      VERSION VARCHAR(50),
                                      BUILD  TEXT,
                                      PARAMETERS BLOB)";

                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = commandText;
                        command.ExecuteNonQuery();
                    }

                    HashSet<string> columns = new HashSet<string>();
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = "PRAGMA table_info(MESSAGES)";
                        command.Prepare();
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader != null && reader.Read())
                            {
                                columns.Add(reader["name"].ToString());
                            }
                        }
                    }
                    // SQLite's ALTER TABLE adds one column per statement, so each missing column
                    // gets its own command; columns added this way are NULL in existing rows,
                    // which the readers treat as unset.
                    if (!columns.Contains("HIDDEN"))
                    {
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = "ALTER TABLE MESSAGES ADD COLUMN HIDDEN NUMERIC";
                            command.ExecuteNonQuery();
                        }
                    }

                    if (!columns.Contains("RELAYFAIL"))
                    {
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = "ALTER TABLE MESSAGES ADD COLUMN RELAYFAIL NUMERIC";
                            command.ExecuteNonQuery();
                        }
                    }

                    if (!columns.Contains("RELAYED"))
                    {
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = "ALTER TABLE MESSAGES ADD COLUMN RELAYED NUMERIC";
                            command.ExecuteNonQuery();
                        }
                    }

                    if (!columns.Contains("VERSION"))
                    {
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = "ALTER TABLE MESSAGES ADD COLUMN VERSION TEXT";
                            command.ExecuteNonQuery();
                        }
                    }

                    if (!columns.Contains("LICENCE"))
                    {
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = "ALTER TABLE MESSAGES ADD COLUMN LICENCE VARCHAR(50)";
                            command.ExecuteNonQuery();
                        }
                    }

                    if (!columns.Contains("BUILD"))
                    {
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = "ALTER TABLE MESSAGES ADD COLUMN BUILD TEXT";
                            command.ExecuteNonQuery();
                        }
                    }
                    if (!columns.Contains("PARAMETERS"))
                    {
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = "ALTER TABLE MESSAGES ADD COLUMN PARAMETERS BLOB";
                            command.ExecuteNonQuery();
                        }
                    }
                    conn.Close();
                }
                return true;
            }
            catch (SQLiteException sqliteEx)
            {
                // A corrupt database is flagged separately so callers can tell it apart from other
                // failures through Corrupted.
                Corrupted = sqliteEx.ResultCode == SQLiteErrorCode.Corrupt;
                ReportException(sqliteEx, "Failed to initialise Notification database.");
                return false;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to initialise Notification database.");
                return false;
            }

        }

        /// <summary>
        /// Serializes the whole array with BinaryFormatter and stores it as Base64 text; a null
        /// array is stored as NULL, and GetNotification then leaves Parameters at its default.
        /// </summary>
        private string ObjectsToString(object[] obj)
        {
            if (obj != null)
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, obj);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reverses ObjectsToString; null or empty text, bad Base64 or a payload that is not an
        /// object[] all give null after logging, so one bad row does not stop a load.
        /// </summary>
        private object[] StringToObjects(string base64String)
        {
            try
            {
                if (string.IsNullOrEmpty(base64String))
                {
                    return null;
                }
                var bytes = Convert.FromBase64String(base64String);
                // The stream wraps the decoded bytes and is then written with the same bytes from
                // position 0, leaving its content unchanged; resetting Position to 0 is what lets
                // Deserialize read from the start.
                using (var stream = new MemoryStream(bytes, 0, bytes.Length))
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Position = 0;
                    var obj = new BinaryFormatter().Deserialize(stream);
                    return (object[])obj;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to convert string to object[]", ex);
                return null;
            }
        }

        /// <summary>
        /// Reference point for the whole-second SENT values in MESSAGES.
        /// </summary>
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Converts to UTC and truncates the fractional seconds toward zero; 1970-01-01 00:01:30.9
        /// UTC gives 90.
        /// </summary>
        private static long ToUnixTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }
        /// <summary>
        /// Returns a UTC DateTime; callers convert it with ToLocalTime for display, so 90 gives
        /// 00:01:30 UTC shown in local time.
        /// </summary>
        private static DateTime FromUnixTime(long seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }

        /// <summary>
        /// Assigns the next ID, writes it back into message.ID, then inserts the row; returns false
        /// and sets LastError on any failure, in which case message.ID may already hold the ID that
        /// was not stored.
        /// </summary>
        internal bool AddNotification(Notification message)
        {
            lock (_lockThis)
            {
                try
                {
                    // The connection string is HTML-encoded and its line breaks replaced with
                    // spaces, so it is written on a single log line.
                    Log.Info(
                        $"Adding a notification to {HttpUtility.HtmlEncode(dbConnectionString.Replace('\n', ' ').Replace('\r', ' '))}");
                    SQLiteConnection dbConnection = new SQLiteConnection(dbConnectionString);
                    dbConnection.Open();
                    SQLiteCommand cmd = dbConnection.CreateCommand();

                    // On an empty table MAX returns NULL, which converts to an empty string;
                    // TryParse then fails and the first ID becomes 1, while a maximum of 41 gives
                    // 42.
                    cmd.CommandText = "SELECT MAX(id) FROM MESSAGES";
                    cmd.Prepare();
                    object val = cmd.ExecuteScalar();

                    uint id = 0;
                    if (UInt32.TryParse(val.ToString(), out id))
                        id++;
                    else
                        id = 1;

                    // IDs come from MAX(id) + 1, so after the newest row is deleted its ID can be
                    // given to the next notification.
                    message.ID = id;


                    cmd = dbConnection.CreateCommand();
                    cmd.Connection = dbConnection;
                    // RELAYFAIL is not in this insert, so new rows have NULL there and are not
                    // picked up by GetNotRelayNotification until SetRelayFailFlag sets it to 1.
                    cmd.CommandText =
                        $@"INSERT INTO MESSAGES(ID,TYPE,SENT,SENDER,USER,COMPUTER,MESSAGEID,JATODATABASE,HIDDEN,RELAYED,LICENCE,VERSION,BUILD,PARAMETERS) VALUES(:ID,:TYPE,:SENT,:SENDER,:USER,:COMPUTER,:MESSAGEID,:JATODATABASE,:HIDDEN,:RELAYED,:LICENCE,:VERSION,:BUILD,:PARAMETERS)";

                    cmd.Parameters.Add(":ID", DbType.Int32).Value = message.ID;
                    cmd.Parameters.Add(":TYPE", DbType.String).Value = message.Type.Name();
                    // The time is stored as Unix seconds; the value is converted to UTC here, and
                    // ToUnixTime converts again, which has no further effect on a UTC value.
                    cmd.Parameters.Add(":SENT", DbType.Int32).Value = ToUnixTime(message.Sent.ToUniversalTime());
                    cmd.Parameters.Add(":SENDER", DbType.String).Value = message.Sender.Name();
                    cmd.Parameters.Add(":USER", DbType.String).Value = message.User;
                    cmd.Parameters.Add(":COMPUTER", DbType.String).Value = message.Computer;
                    cmd.Parameters.Add(":MESSAGEID", DbType.Int32).Value = message.MessageId;
                    cmd.Parameters.Add(":JATODATABASE", DbType.String).Value = message.Database;
                    // Booleans are stored as 1 or 0; GetNotification reads only 1 as true.
                    cmd.Parameters.Add(":HIDDEN", DbType.Int32).Value = message.Hidden ? 1 : 0;
                    cmd.Parameters.Add(":RELAYED", DbType.Int32).Value = message.Relayed ? 1 : 0;
                    cmd.Parameters.Add(":LICENCE", DbType.String).Value = message.Licence;
                    cmd.Parameters.Add(":VERSION", DbType.String).Value = message.Version;
                    cmd.Parameters.Add(":BUILD", DbType.String).Value = message.Build;
                    // The argument array is stored as Base64 text from ObjectsToString, or NULL
                    // when there is none.
                    cmd.Parameters.Add(":PARAMETERS", DbType.Object).Value = ObjectsToString(message.Parameters);
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                    Log.Info(HttpUtility.HtmlEncode(
                        $@"Notification messages {message.ID} from {message.Sender.Name()} successfully added {dbConnectionString}"
                            .Replace('\n', ' ').Replace('\r', ' ')));
                    return true;
                }
                catch (Exception ex)
                {
                    ReportException(ex, "Failed to add a notification to database.");
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the lowest-ID row whose RELAYFAIL is 1, or null when there is none or the query
        /// fails; the row is not changed, so repeated calls return the same one until
        /// SetRelayFailFlag clears its flag.
        /// </summary>
        internal Notification GetNotRelayNotification()
        {
            try
            {
                Log.Info(
                    $"Retrieving undelivered notifications to relay {HttpUtility.HtmlEncode(dbConnectionString.Replace('\n', ' ').Replace('\r', ' '))}");
                SQLiteConnection dbConnection = new SQLiteConnection();
                dbConnection.ConnectionString = dbConnectionString;
                dbConnection.Open();
                SQLiteCommand cmd = dbConnection.CreateCommand();
                // Rows with RELAYFAIL NULL or 0 are never selected, and LIMIT 1 keeps only the
                // oldest match.
                cmd.CommandText = @"SELECT * FROM MESSAGES WHERE RELAYFAIL = 1 ORDER BY ID LIMIT 1 ";
                cmd.Prepare();
                SQLiteDataReader sqlReader = cmd.ExecuteReader();
                Notification message = null;
                if (sqlReader.Read())
                {
                    message = GetNotification(sqlReader);
                }
                sqlReader.Close();
                dbConnection.Close();
                return message;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to get a notification from database.");
                return null;
            }
        }

        /// <summary>
        /// Sets RELAYFAIL to 1 or 0 for one MESSAGES row; an ID with no row updates nothing and is
        /// not reported as an error.
        /// </summary>
        internal void SetRelayFailFlag(int id, bool fail)
        {
            try
            {
                SQLiteConnection dbConnection = new SQLiteConnection(dbConnectionString);
                dbConnection.Open();

                SQLiteCommand cmd = dbConnection.CreateCommand();
                cmd.Connection = dbConnection;
                cmd.CommandText = @"UPDATE MESSAGES SET RELAYFAIL=:RELAYFAIL WHERE ID=:ID";
                cmd.Parameters.Add(":ID", DbType.Int32).Value = id;
                cmd.Parameters.Add(":RELAYFAIL", DbType.Int32).Value = fail ? 1 : 0;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
                dbConnection.Close();
            }
            catch (SQLiteException sqliteEx)
            {
                Corrupted = sqliteEx.ResultCode == SQLiteErrorCode.Corrupt;
                ReportException(sqliteEx, "Failed to set Relay Flag.");
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to set Relay Flag.");
            }
        }

        /// <summary>
        /// Convenience overload that fills and returns a new list; exceptions from the ref overload
        /// are not caught here, so they reach the caller.
        /// </summary>
        public BindingList<Notification> LoadFromDB(string user = null, string machine = null, bool includeHidden = false)
        {
            var notifications = new BindingList<Notification>();
            LoadFromDB(ref notifications, user, machine, includeHidden);
            return notifications;
        }

        /// <summary>
        /// Removes rows sent before the given time, converted to Unix seconds and written directly
        /// into the SQL text; returns false on failure.
        /// </summary>
        internal bool DeleteOldNotifications(DateTime time)
        {
            try
            {
                Log.Info($"Deleting notifications older then {time.ToString()}");
                SQLiteConnection dbConnection = new SQLiteConnection();
                dbConnection.ConnectionString = dbConnectionString;
                dbConnection.Open();
                SQLiteCommand cmd = dbConnection.CreateCommand();
                // Rows whose MESSAGEID is in the listed set are kept whatever their age; rows with
                // NULL SENT or NULL MESSAGEID also stay, because comparisons with NULL are not
                // true in SQL.
                cmd.CommandText = $"DELETE FROM MESSAGES WHERE SENT < {ToUnixTime(time.ToUniversalTime())} AND MESSAGEID NOT IN (52600,52601,52602,52603,52604,52605)";
                cmd.Prepare();
                cmd.ExecuteNonQuery();
                dbConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to delete old notifications.");
                return false;
            }
        }

        /// <summary>
        /// Reads IsAdmin from the serviceSettings section of the system configuration; any failure,
        /// such as a missing section, is swallowed and treated as not admin.
        /// </summary>
        public static bool IsAdminMode()
        {
            try
            {
                System.Configuration.Configuration operatingConfig = ConfigurationSystem.GetSystemConfiguration();
                V5MonitorConfigurationSection section = ConfigurationSystem.GetSection<V5MonitorConfigurationSection>(operatingConfig, "serviceSettings");
                return section.IsAdmin;
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Clears the caller's list and refills it newest first; unreadable rows are skipped, and
        /// any other failure is logged, stored in LastError and rethrown after the list has been
        /// cleared.
        /// </summary>
        public void LoadFromDB(ref BindingList<Notification> notifications, string user = null, string machine = null, bool includeHidden = false)
        {
            try
            {
                notifications.Clear();
                Log.Info($"Loading notifications {dbConnectionString}");
                using (SQLiteConnection sqlConnection = new SQLiteConnection())
                {

                    sqlConnection.ConnectionString = dbConnectionString;
                    sqlConnection.Open();

                    using (SQLiteCommand sqlCmd = sqlConnection.CreateCommand())
                    {
                        // In admin mode every row is listed; otherwise only rows for the given
                        // user or the user SYSTEM, and only for the given computer. Without
                        // includeHidden, rows whose HIDDEN is NULL or 0 are shown and rows with
                        // other values are left out.
                        if (includeHidden)
                            sqlCmd.CommandText =
                                $"SELECT * FROM MESSAGES {(IsAdminMode() ? "" : "WHERE (USER='SYSTEM' OR USER=:USER) AND COMPUTER=:COMPUTER")} ORDER BY ID DESC";
                        else
                            sqlCmd.CommandText =
                                $"SELECT * FROM MESSAGES WHERE (HIDDEN IS NULL OR HIDDEN = 0) {(IsAdminMode() ? "" : "AND (USER='SYSTEM' OR USER=:USER) AND COMPUTER=:COMPUTER")} ORDER BY ID DESC";
                        // Both parameters are always bound, even when admin mode leaves them out
                        // of the SQL; null arguments fall back to the current Windows user and
                        // machine names.
                        sqlCmd.Parameters.Add(":USER", DbType.String).Value = user ?? Environment.UserName;
                        sqlCmd.Parameters.Add(":COMPUTER", DbType.String).Value = machine ?? Environment.MachineName;
                        sqlCmd.Prepare();
                        using (SQLiteDataReader reader = sqlCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Notification message = GetNotification(reader);
                                if (message != null)
                                    notifications.Add(message);
                            }
                        }
                    }
                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to load notification for the database");
                throw ex;
            }
        }

        /// <summary>
        /// Returns the MESSAGES rows whose IDs are listed in FAILEDMESSAGES, oldest first; IDs with
        /// no matching message are dropped by the inner join, and failures are stored in LastError
        /// and rethrown.
        /// </summary>
        public List<Notification> GetUnsentNotifications()
        {
            var notifications = new List<Notification>();
            try
            {
                Log.Info($"Loading unsent notifications {dbConnectionString}");
                using (var sqlConnection = new SQLiteConnection())
                {
                    sqlConnection.ConnectionString = dbConnectionString;
                    sqlConnection.Open();
                    using (var sqlCmd = sqlConnection.CreateCommand())
                    {
                        sqlCmd.CommandText = $"SELECT M.* FROM FAILEDMESSAGES F JOIN MESSAGES M ON F.ID = M.ID ORDER BY F.ID";
                        sqlCmd.Prepare();
                        using (var reader = sqlCmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var message = GetNotification(reader);
                                if (message != null)
                                    notifications.Add(message);
                            }
                        }
                    }
                    sqlConnection.Close();
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to load unsent notifications from the database");
                throw ex;
            }
            return notifications;
        }

        /// <summary>
        /// Maps the current reader row to a Notification by column name, so column order does not
        /// matter, columns not named in the switch are ignored and NULL columns keep the
        /// Notification's defaults.
        /// </summary>
        private Notification GetNotification(SQLiteDataReader sqlReader)
        {
            try
            {
                var notification = new Notification();
                for (int i = 0; i < sqlReader.FieldCount; i++)
                {
                    if (!sqlReader.IsDBNull(i))
                    {
                        switch (sqlReader.GetName(i))
                        {
                            // Any exception from a column read, such as a value of an unexpected
                            // type, makes the whole row come back as null; the list loaders skip
                            // null rows.
                            case "ID":
                                notification.ID = (uint)sqlReader.GetInt32(i);
                                break;
                            case "TYPE":
                                // Starts from Unknown and lets TryParse update it by ref, matching
                                // the stored text without regard to case.
                                NotificationType type = NotificationType.Unknown;
                                type.TryParse<NotificationType>(sqlReader.GetString(i), true, ref type);
                                notification.Type = type;
                                break;
                            // Stored Unix seconds are converted back to a local time; 90 becomes
                            // 00:01:30 UTC shown in local time.
                            case "SENT":
                                notification.Sent = FromUnixTime(sqlReader.GetInt32(i)).ToLocalTime();
                                break;
                            case "SENDER":
                                NotificationSource source = NotificationSource.Unknown;
                                source.TryParse<NotificationSource>(sqlReader.GetString(i), true, ref source);
                                notification.Sender = source;
                                break;
                            case "USER":
                                notification.User = sqlReader.GetString(i);
                                break;
                            case "COMPUTER":
                                notification.Computer = sqlReader.GetString(i);
                                break;
                            case "MESSAGEID":
                                notification.MessageId = sqlReader.GetInt32(i);
                                break;
                            case "JATODATABASE":
                                notification.Database = sqlReader.GetString(i);
                                break;
                            case "HIDDEN":
                                // Only the value 1 counts as true, so 0 or any other number reads
                                // as false.
                                notification.Hidden = (sqlReader.GetInt32(i) == 1);
                                break;
                            case "RELAYED":
                                notification.Relayed = (sqlReader.GetInt32(i) == 1);
                                break;
                            case "RELAYFAIL":
                                notification.RelayFail = (sqlReader.GetInt32(i) == 1);
                                break;
                            case "LICENCE":
                                notification.Licence = sqlReader.GetString(i);
                                break;
                            case "VERSION":
                                notification.Version = sqlReader.GetString(i);
                                break;
                            case "BUILD":
                                notification.Build = sqlReader.GetString(i);
                                break;
                            case "PARAMETERS":
                                // A Base64 payload that cannot be decoded gives null Parameters
                                // but still returns the notification, because StringToObjects
                                // catches its own errors.
                                notification.Parameters = StringToObjects(sqlReader.GetString(i));
                                break;
                        }
                    }
                }
                return notification;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to get notification from database record.");
                return null;
            }
        }

        /// <summary>
        /// Writes every MESSAGES row, newest first, to the file as comma-separated text in UTF-8,
        /// replacing any existing file; returns false and sets LastError on failure.
        /// </summary>
        public bool ExportToCSV(string filename)
        {
            try
            {
                Log.Info($"Loading notifications {dbConnectionString}");
                SQLiteConnection sqlConnection = new SQLiteConnection();
                sqlConnection.ConnectionString = dbConnectionString;
                sqlConnection.Open();
                SQLiteCommand sqlCmd = sqlConnection.CreateCommand();

                sqlCmd.CommandText = $"SELECT * FROM MESSAGES ORDER BY ID DESC";
                sqlCmd.Prepare();
                var reader = sqlCmd.ExecuteReader();
                // The header is written only when the first row is read, so an empty table leaves
                // an empty file with no header line.
                bool hasHeader = false;
                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8))
                {
                    while (reader.Read())
                    {
                        if (!hasHeader)
                        {
                            // Column names come from the keys of the collection returned by
                            // GetValues for the current row, joined with commas.
                            sw.WriteLine(string.Join(",", reader.GetValues().AllKeys));
                            hasHeader = true;
                        }
                        if (reader.FieldCount > 0)
                        {
                            // The first column is written as is and each later one is prefixed
                            // with a comma; values are not quoted or escaped, so text containing
                            // commas shifts the columns for that row.
                            string line = reader.GetValue(0).ToString();
                            for (int i = 1; i < reader.FieldCount; i++)
                            {
                                string name = reader.GetName(i);
                                // SENT is written as a local date and time instead of raw seconds.
                                if(name == "SENT")
                                    line += "," + FromUnixTime(reader.GetInt32(i)).ToLocalTime().ToString();
                                else if (name == "BODY")
                                    line += ",\"" + reader.GetValue(i).ToString().Replace("\n", " ") + "\"";//Remove new lines.
                                else
                                    line += "," + reader.GetValue(i).ToString();
                            }
                            sw.WriteLine(line);
                        }
                    }
                }
                sqlConnection.Close();
                return true;
            }
            catch (SQLiteException sqliteEx)
            {
                Corrupted = sqliteEx.ResultCode == SQLiteErrorCode.Corrupt;
                ReportException(sqliteEx, "Failed to export Notifications");
                return false;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to export Notifications");
                return false;
            }
        }

        /// <summary>
        /// Records a message ID in FAILEDMESSAGES; because ID is the primary key, adding an ID
        /// already listed fails, is logged, and returns false.
        /// </summary>
        public bool SetParameter(uint id)
        {
            try
            {
                Log.InfoFormat("Adding {0} parameter to DB...", id);

                SQLiteConnection sqlConnection = new SQLiteConnection();
                sqlConnection.ConnectionString = dbConnectionString;
                sqlConnection.Open();

                SQLiteCommand sqlCmd = sqlConnection.CreateCommand();
                sqlCmd.CommandText = @"INSERT INTO [FAILEDMESSAGES]([ID]) VALUES(:ID)";

                // Prevent SQL injection
                sqlCmd.Parameters.Add(":ID", DbType.UInt32, 50).Value = id;
                sqlCmd.Prepare();
                sqlCmd.ExecuteNonQuery();
                sqlConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                ReportException(ex, _failSetParam);
            }
            return false;
        }

        /// <summary>
        /// Deletes an unsent notification from local database.
        /// </summary>
        /// <returns></returns>
        public bool DeleteUnsentNotificationFromDB(uint id, bool isDeleteAll = false)
        {
            try
            {
                Log.InfoFormat("Deleting {0} message id from db...", id);
                SQLiteConnection sqlConnection = new SQLiteConnection();
                sqlConnection.ConnectionString = dbConnectionString;
                sqlConnection.Open();
                SQLiteCommand sqlCmd = sqlConnection.CreateCommand();

                // With isDeleteAll every row is removed and id is ignored; the :ID parameter is
                // still bound, but the statement does not use it.
                if (isDeleteAll)
                {
                    sqlCmd.CommandText = $@"DELETE FROM FAILEDMESSAGES";
                }
                else
                {
                    sqlCmd.CommandText = $@"DELETE FROM FAILEDMESSAGES WHERE [ID]=:ID";
                }
                
                                
                // Prevent SQL injection
                sqlCmd.Parameters.Add(":ID", DbType.UInt32).Value = id;
                
                sqlCmd.Prepare();
                sqlCmd.ExecuteNonQuery();
                sqlConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                ReportException(ex, _failSetParam);
            }
            return false;
        }

        /// <summary>
        /// Removes every FAILEDMESSAGES row whose ID lies between the smallest and largest given
        /// ID, inclusive, so IDs {3, 7} remove 3 through 7. An empty collection makes Min throw,
        /// which is caught and gives false.
        /// </summary>
        public bool DeleteUnsentNotificationsFromDB(IReadOnlyCollection<uint> ids)
        {
            try
            {
                Log.InfoFormat("Deleting {0} message from db...", ids);
                SQLiteConnection sqlConnection = new SQLiteConnection();
                sqlConnection.ConnectionString = dbConnectionString;
                sqlConnection.Open();
                SQLiteCommand sqlCmd = sqlConnection.CreateCommand();

                sqlCmd.CommandText = $@"DELETE FROM FAILEDMESSAGES WHERE [ID] >= :MIN AND [ID] <= :MAX";
                
                // Prevent SQL injection
                sqlCmd.Parameters.Add(":MIN", DbType.UInt32).Value = ids.Min();
                sqlCmd.Parameters.Add(":MAX", DbType.UInt32).Value = ids.Max();
                
                sqlCmd.Prepare();
                sqlCmd.ExecuteNonQuery();
                sqlConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                ReportException(ex, _failSetParam);
            }
            return false;
        }
        /// <summary>
        /// Reads NOTIFICATIONCONSENT, falling back to the registry; returns null when neither holds
        /// a value, and text bool.Parse rejects, such as "yes", is caught and also gives null.
        /// </summary>
        public bool? GetEmailNotificationConsent()
        {
            try
            {
                bool? consentToSendEmail = null;
                string consentToSendEmailString = GetParameter("NOTIFICATIONCONSENT", true);
                if (!string.IsNullOrEmpty(consentToSendEmailString))
                    consentToSendEmail = bool.Parse(consentToSendEmailString);
                return consentToSendEmail;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to save SendNotifications settings");
                return null;
            }
        }
        /// <summary>
        /// Returns the decrypted installation ID, creating one the first time; the value is stored
        /// encrypted with the LocalMachine scope in both the database and the registry, and only
        /// the decrypted form is cached in memory.
        /// </summary>
        public string GetInstallationId()
        {
            if (!string.IsNullOrEmpty(_installationId))//Return value stored in local static instance
                return _installationId;

            try
            {
                // With useRegistry, an ID found only in the registry is copied into the database
                // here, so a new GUID is made only when both stores are empty.
                string installationId = GetParameter("InstallationId", true);
                if (string.IsNullOrEmpty(installationId))
                {
                    //for stand-alone installations installation id will be stored in registry and DB.
                    var id = Guid.NewGuid();
                    // A new GUID is encrypted before storing, so later calls read the encrypted
                    // text and decrypt it the same way as an existing ID.
                    string encryptedIdString = Encryption.Encrypt(id.ToString(), Encryption.DataProtectionScope.LocalMachine);
                    SetParameter("InstallationId", encryptedIdString);
                    SetParameterToRegistry("InstallationId", encryptedIdString);
                    Log.InfoFormat("Encrypted Installation Id is : {0}", encryptedIdString);
                    installationId = encryptedIdString;
                }
                else
                {
                    // When the database has the ID but the registry does not, the registry copy is
                    // restored from the database value.
                    var registryId = GetParameterFromRegistry("InstallationId");
                    if (string.IsNullOrEmpty(registryId))
                    {
                        Log.InfoFormat("Copying Installation Id from DB to Registry....");
                        SetParameterToRegistry("InstallationId", installationId);
                    }
                }

                if (installationId != null)
                {
                    Log.InfoFormat("Encrypted Installation Id is : {0}", installationId);
                    // Decryption failure is caught below and gives null, leaving the cache empty
                    // so the next call tries again.
                    installationId = Encryption.Decrypt(installationId, Encryption.DataProtectionScope.LocalMachine);
                    _installationId = installationId;
                    return _installationId;
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, _failIntallationId);
            }
            return null;
        }

        /// <summary>
        /// Looks up one SETTINGS value by name; returns null when the row is missing, when the
        /// value is not text, or on failure.
        /// </summary>
        public string GetParameter(string name, bool useRegistry = false)
        {
            try
            {
                Log.InfoFormat("Retrieving {0} parameter...", name);
                SQLiteConnection sqlConnection = new SQLiteConnection();
                sqlConnection.ConnectionString = dbConnectionString;
                sqlConnection.Open();
                SQLiteCommand sqlCmd = sqlConnection.CreateCommand();
                sqlCmd.CommandText = @"SELECT [Value] FROM [SETTINGS] WHERE [Name]=:Name";

                // Prevent SQL injection
                sqlCmd.Parameters.Add(":Name", DbType.String).Value = name;
                sqlCmd.Prepare();
                object val = sqlCmd.ExecuteScalar();
                sqlConnection.Close();
                // With useRegistry, an empty or missing value is looked up in the registry, and a
                // value found there is written into the database so later reads find it without
                // the registry.
                if (useRegistry)
                {
                    if (val == null || string.IsNullOrEmpty(val.ToString()))
                    {
                        var regVal = GetParameterFromRegistry(name);
                        if (!string.IsNullOrEmpty(regVal))
                        {
                            Log.InfoFormat("Copying {0} from Registry to DB....", name);
                            SetParameter(name, regVal.ToString());
                            val = regVal;
                        }
                    }
                }
                // ExecuteScalar gives null when no row matches, and a NULL or non-string value
                // also ends as null through the as cast.
                return val as string;
            }
            catch (Exception ex)
            {
                ReportException(ex, _failGetParam);
            }
            return null;
        }

        /// <summary>
        /// Each setting is kept in its own subkey under the shared HKLM software key of the 32-bit
        /// registry view, in a value with the same name as the subkey; a missing key gives null.
        /// </summary>
        private string GetParameterFromRegistry(string name)
        {
            try
            {
                Log.InfoFormat("Retrieving {0} parameter from Registry...", name);
                object val = null;
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    if (localKey != null)
                    {
                        // The subkey is opened with write access even though it is only read, so a
                        // process without write rights gets an exception here, which is logged and
                        // returns null.
                        using (RegistryKey regKey = localKey.OpenSubKey(@"SOFTWARE\EVVOTIA\V5 Shared\" + name, true))
                        {
                            if(regKey!=null)
                                val = regKey.GetValue(name);
                        }
                    }
                }
                return val == null ? null : val.ToString();
            }
            catch (Exception ex)
            {
                ReportException(ex, _failGetParam);
            }
            return null;
        }

        /// <summary>
        /// Writes one setting under the same per-name subkey that GetParameterFromRegistry reads,
        /// creating parent keys as needed; returns true only when the value was written.
        /// </summary>
        public bool SetParameterToRegistry(string name, string value)
        {

            bool isSuccess = false;
            try
            {
                Log.InfoFormat("Checking registry SOFTWARE\\EVVOTIA\\V5 Shared", name);

                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    if (localKey != null)
                    {
                        // The parent keys are created only when the top-level software key is
                        // missing; otherwise CreateSubKey below creates any missing intermediate
                        // keys itself.
                        using (RegistryKey regKey = localKey.OpenSubKey(@"SOFTWARE\EVVOTIA\", true))
                        {
                            if (regKey == null)
                            {
                                using (RegistryKey evvotiaRegKey = localKey.CreateSubKey(@"SOFTWARE\EVVOTIA\"))
                                {
                                    if (evvotiaRegKey != null)
                                    {
                                        using (RegistryKey evvotiaV5RegKey = localKey.CreateSubKey(@"SOFTWARE\EVVOTIA\V5 Shared\"))
                                        {
                                            if (evvotiaV5RegKey != null)
                                            {
                                                evvotiaV5RegKey.Close();
                                            }
                                        }
                                        evvotiaRegKey.Close();
                                    }
                                }
                            }
                        }
                    }
                    Log.InfoFormat("Adding {0} parameter to Registry...", name);
                    // CreateSubKey opens the key if it exists or creates it, so repeated writes
                    // overwrite the same value.
                    using (RegistryKey key = localKey.CreateSubKey(@"SOFTWARE\EVVOTIA\V5 Shared\" + name))
                    {
                        if (key != null)
                        {
                            key.SetValue(name, value);
                            isSuccess = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportException(ex, _failSetParam);
            }
            return isSuccess;
        }

        /// <summary>
        /// Inserts a setting when it has no stored value and updates it when the stored value
        /// differs; an equal value causes no write and still returns true.
        /// </summary>
        public bool SetParameter(string name, string value)
        {
            try
            {
                // Reads without the registry fallback, so this does not call back into
                // SetParameter through GetParameter.
                string val = GetParameter(name);
                //Delete V5Updates entry in db as this is not required anymore relavant info is stored in EVVOTIA\V5 Shared.
                if (string.IsNullOrEmpty(val) && name == "V5Updates")
                {
                    Log.InfoFormat("Deleting {0} parameter from DB...", name);
                    SQLiteConnection sqlConnection1 = new SQLiteConnection();
                    sqlConnection1.ConnectionString = dbConnectionString;
                    sqlConnection1.Open();
                    SQLiteCommand sqlCmd1 = sqlConnection1.CreateCommand();
                    sqlCmd1.CommandText = @"DELETE FROM [SETTINGS] WHERE NAME = (:Name)";

                    // Prevent SQL injection
                    sqlCmd1.Parameters.Add(":Name", DbType.String, 50).Value = name;
                    sqlCmd1.Prepare();
                    sqlCmd1.ExecuteNonQuery();
                    sqlConnection1.Close();
                }

                // An empty value is handled as missing and takes the insert path; since NAME is
                // UNIQUE, an existing row with an empty value makes that insert fail unless the
                // V5Updates delete above removed it.
                if (string.IsNullOrEmpty(val))
                {
                    Log.InfoFormat("Adding {0} parameter to DB...", name);

                    SQLiteConnection sqlConnection = new SQLiteConnection();
                    sqlConnection.ConnectionString = dbConnectionString;
                    sqlConnection.Open();

                    SQLiteCommand sqlCmd = sqlConnection.CreateCommand();
                    sqlCmd.CommandText = @"INSERT INTO [SETTINGS]([Name],[Value]) VALUES(:Name,:Value)";

                    // Prevent SQL injection
                    sqlCmd.Parameters.Add(":Name", DbType.String, 50).Value = name;
                    sqlCmd.Parameters.Add(":Value", DbType.String).Value = value;
                    sqlCmd.Prepare();
                    sqlCmd.ExecuteNonQuery();
                    sqlConnection.Close();
                }
                else if (val != value)
                {
                    Log.InfoFormat("Updating {0} parameter to DB...", name);

                    SQLiteConnection sqlConnection = new SQLiteConnection();
                    sqlConnection.ConnectionString = dbConnectionString;
                    sqlConnection.Open();

                    SQLiteCommand sqlCmd = sqlConnection.CreateCommand();
                    sqlCmd.CommandText = @"UPDATE [SETTINGS] SET Value=:Value WHERE Name=:Name";

                    sqlCmd.Parameters.Add(":Name", DbType.String, 50).Value = name;
                    sqlCmd.Parameters.Add(":Value", DbType.String).Value = value;
                    sqlCmd.Prepare();
                    sqlCmd.ExecuteNonQuery();
                    sqlConnection.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                ReportException(ex, _failSetParam);
            }
            return false;
        }
    }
}
