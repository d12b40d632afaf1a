/*
 * Keeps usage-statistics rows in a SQLite table and reads them back aggregated per licence and
 * key. Init creates the table if needed, AddUsageStatistics inserts one row per call, and
 * LoadFromDB returns one StatsInfo per (License, Key) with its row count, its Details parsed as a
 * JSON array and its highest ID. DeleteUsageStatistics then removes a licence's rows up to that
 * ID, so rows inserted after the load survive. Every failure is written to LastError and the log;
 * LoadFromDB rethrows, while the other methods return false or 0.
 */
namespace EVVOTIA.V5.V5Monitor.Service
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Reflection;
    using EVVOTIA.V5.V5Monitor.Service.Models;

    using log4net;
    using System.Data;
    using Newtonsoft.Json;

    public class UsageStatisticsStorage : IUsageStatisticsStorage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Only AddUsageStatistics takes this lock; loads, deletes and reads run without it.
        /// </summary>
        private readonly object _lockThis = new object();
        private string dbConnectionString = String.Empty;
        /// <summary>
        /// Set from the SQLite result code when Init fails; other kinds of exception leave it
        /// unchanged.
        /// </summary>
        public bool Corrupted { get; private set; }

        /// <summary>
        /// Holds the text of the most recent failure and is never cleared by a later success.
        /// </summary>
        private string _lasterror = string.Empty;
        public string LastError
        {
            get
            {
                return _lasterror;
            }
        }

        public UsageStatisticsStorage(string connectionString)
        {
            this.Corrupted = false;
            this.dbConnectionString = connectionString;
        }

        /// <summary>
        /// The other methods query UsageStatistics, which this creates when absent; returns false
        /// on any error instead of throwing.
        /// </summary>
        internal bool Init()
        {
            return InitSQLLite();
        }

        private bool InitSQLLite()
        {
            // IF NOT EXISTS makes repeated Init calls harmless; AUTOINCREMENT keeps IDs rising and
            // never reused, which the ID-range delete depends on.
            const string createTableSql = @"CREATE TABLE IF NOT EXISTS UsageStatistics
                                            (
                                                   ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                                   License INTEGER NOT NULL,
                                                   Key TEXT NOT NULL,
                                                   Details TEXT
                                            )";
            try
            {
                using (var cnn = new SQLiteConnection(dbConnectionString))
                {
                    cnn.Open();

                    using (var createTableCmd = cnn.CreateCommand())
                    {
                        createTableCmd.CommandText = createTableSql;
                        createTableCmd.ExecuteNonQuery();
                    }
                    cnn.Close();
                }

                return true;
            }
            catch (SQLiteException se)
            {
                // Marks only a Corrupt result code, so a caller can tell a damaged database file
                // from other failures such as a locked file.
                Corrupted = se.ResultCode == SQLiteErrorCode.Corrupt;
                ReportException(se, "Failed to initialise UsageStatistics database.");
                return false;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to initialise UsageStatistics database.");
                return false;
            }
        }

        private void ReportException(Exception ex, string text)
        {
            // Combines the caller's context with the exception message, e.g. "Failed to add
            // UsageStatistics to database. database is locked".
            _lasterror = text + " " + ex.Message;
            Log.Error(_lasterror, ex);
        }

        public bool AddUsageStatistics(int licenceNo, string key, string details)
        {
            lock (_lockThis)
            {
                try
                {
                    Log.Info(String.Format("Adding a UsageStatistics to {0}", dbConnectionString));
                    // the underlying SQLiteConnection can't be shared between threads (System.Data.SQLite)
                    var cnn = new SQLiteConnection(dbConnectionString);
                    cnn.Open();

                    var cmd = cnn.CreateCommand();
                    cmd.Connection = cnn;

                    // The three values are bound as parameters rather than spliced into the SQL
                    // text, so quotes in key or details are stored as they are.
                    cmd.CommandText = "INSERT INTO UsageStatistics(License,Key,Details) VALUES(:License,:Key,:Details)";
                    cmd.Parameters.Add(":License", DbType.Int32).Value = licenceNo;
                    cmd.Parameters.Add(":Key", DbType.String).Value = key;
                    cmd.Parameters.Add(":Details", DbType.String).Value = details;

                    cmd.Prepare();
                    cmd.ExecuteNonQuery();

                    Log.Info(String.Format("UsageStatistics for License {0} successfully added with Key {1}", licenceNo, key));

                    return true;
                }
                catch (Exception ex)
                {
                    ReportException(ex, "Failed to add UsageStatistics to database.");
                    return false;
                }
            }
        }

        public List<StatsInfo> LoadFromDB()
        {
            List<StatsInfo> resultList = new List<StatsInfo>();

            try
            {
                Log.Info(String.Format("Loading UsageStatistics {0}", dbConnectionString));

                var cnn = new SQLiteConnection(dbConnectionString);
                cnn.Open();

                // Example: rows (ID 1, L 5, "a", {"x":1}), (ID 3, L 5, "a", {"x":2}), (ID 2, L 5,
                // "b", NULL) give (5, "a", Counter 2, Details {"x":1},{"x":2}, Max 3) first, then
                // (5, "b", 1, NULL, 2); group_concat joins with commas and skips NULLs.
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(@"SELECT License,Key,COUNT(*)as Counter,group_concat(Details) as Details, MAX(ID) as MaxIdPerLicenseKey FROM UsageStatistics GROUP BY License, Key order by MAX(ID) DESC", cnn);

                DataSet DS = new DataSet();
                adapter.Fill(DS, "UsageStatistics");

                // An empty table yields an empty list, not null.
                if (DS != null && DS.Tables.Count > 0 && DS.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in DS.Tables[0].Rows)
                    {
                        StatsInfo info = new StatsInfo();

                        info.LicenceNo = Convert.ToInt32(dr["License"].ToString());
                        info.Key = dr["Key"].ToString();
                        // A group whose Details are all NULL arrives as DBNull, which
                        // DeserialiseDetails turns into null.
                        info.Values = DeserialiseDetails(dr["Details"]);
                        info.Count = Convert.ToInt32(dr["Counter"].ToString());
                        info.MaxId = Convert.ToInt32(dr["MaxIdPerLicenseKey"].ToString());
                        resultList.Add(info);
                    }
                }
                return resultList;
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to load notification for the database");
                // The failure is recorded in LastError before the exception reaches the caller.
                throw ex;
            }
        }

        /// <summary>
        /// group_concat output such as {"x":1},{"x":2} becomes valid JSON once wrapped as
        /// [{"x":1},{"x":2}]; without a target type Json.NET returns a JToken. Malformed JSON is
        /// logged and yields null without touching LastError.
        /// </summary>
        private object DeserialiseDetails(object details)
        {
            try
            {
                if (details != null && details is string)
                {
                    string field = "[" + details.ToString() + "]";
                    return JsonConvert.DeserializeObject(field);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to deserialise detail", ex);
            }
            return null;
        }

        /// <summary>
        /// Removes every row of the licence, whatever its key, with ID at or below maxId; passing
        /// the MaxId that LoadFromDB reported keeps rows added after that load.
        /// </summary>
        public bool DeleteUsageStatistics(int licenseNo, int maxId)
        {
            try
            {
                Log.InfoFormat("Deleting UsageStatistics with LicenseNo {0} and Max Id {1}", licenseNo.ToString(), maxId.ToString());
                SQLiteConnection cnn = new SQLiteConnection();
                cnn.ConnectionString = dbConnectionString;
                cnn.Open();
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = "DELETE FROM UsageStatistics where License=:License and ID <= :MaxId";
                cmd.Parameters.Add(":License", DbType.Int32).Value = licenseNo;
                cmd.Parameters.Add(":MaxId", DbType.Int32).Value = maxId;
                cmd.Prepare();
                cmd.ExecuteNonQuery();

                cnn.Close();
                return true;
            }
            catch(Exception e)
            {
                ReportException(e,"Failed to delete processed Usagestatistics.");
                return false;
            }
        }

        /// <summary>
        /// Returns the licence of the row with the highest ID; an empty table and an error both
        /// give 0.
        /// </summary>
        public int GetLatestLicence()
        {
            try
            {
                Log.Info("Retrieving latest licence...");
                SQLiteConnection cnn = new SQLiteConnection();
                cnn.ConnectionString = dbConnectionString;
                cnn.Open();
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = "SELECT ID, License FROM [UsageStatistics] ORDER BY Id DESC LIMIT 1";
                cmd.Prepare();
                using (SQLiteDataReader sqlite_datareader = cmd.ExecuteReader())
                {
                    if (sqlite_datareader.Read())
                    {
                        // Column 1 is License; column 0 is the ID used only for ordering.
                        return sqlite_datareader.GetInt32(1);
                    }
                }

                cnn.Close();
            }
            catch (Exception ex)
            {
                ReportException(ex, "Failed to get latest licence.");
            }
            return 0;
        }
    }
}
