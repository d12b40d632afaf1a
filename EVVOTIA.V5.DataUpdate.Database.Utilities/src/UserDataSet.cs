using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVVOTIA.V5.DataUpdate.Database.Utilities
{
    /// <summary>
    /// User data as JSON: the database's own (USERDATA.JSON in its folder) and the export files
    /// (.TFF with the vehicles, .EXP with the queries and segments), which also name the database
    /// they were exported from.
    /// </summary>
    internal class UserDataSet
    {
        private const string DatabaseFileName = "USERDATA.JSON";

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>The database an export file was made from, named as it is installed.</summary>
        public string Database { get; set; }

        public List<UserDataRecord> Vehicles { get; set; }

        public List<UserDataRecord> Queries { get; set; }

        public List<UserDataRecord> Segments { get; set; }

        /// <summary>
        /// The user data of the installed database.
        /// </summary>
        public static UserDataSet Load(string databaseCode)
        {
            string file = Path.Combine(DatabaseFolder.Installed(databaseCode), DatabaseFileName);
            var set = File.Exists(file) ? JsonConvert.DeserializeObject<UserDataSet>(File.ReadAllText(file), Settings) : new UserDataSet();
            set.Vehicles = set.Vehicles ?? new List<UserDataRecord>();
            set.Queries = set.Queries ?? new List<UserDataRecord>();
            set.Segments = set.Segments ?? new List<UserDataRecord>();
            return set;
        }

        public void Save(string databaseCode)
        {
            File.WriteAllText(Path.Combine(DatabaseFolder.Installed(databaseCode), DatabaseFileName), JsonConvert.SerializeObject(this, Settings) + "\n");
        }

        /// <summary>
        /// An export file; it must have been exported from the database given.
        /// </summary>
        public static UserDataSet Read(string file, string databaseCode)
        {
            var set = JsonConvert.DeserializeObject<UserDataSet>(File.ReadAllText(file), Settings);
            if (set == null || !string.Equals(set.Database, databaseCode, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(string.Format("{0} holds no user data of database {1}", file, databaseCode));
            }
            return set;
        }

        public void Write(string file)
        {
            File.WriteAllText(file, JsonConvert.SerializeObject(this, Settings) + "\n");
        }

        /// <summary>
        /// The records of the type, all of them when no items are given, else those the items name.
        /// </summary>
        public static List<UserDataRecord> Select(List<UserDataRecord> records, UserDataType type, List<DatabaseUserDataItem> items)
        {
            return (records ?? new List<UserDataRecord>())
                .Where(r => items == null || items.Any(i => i.DataType == type && string.Equals(i.Name, r.Name, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        /// <summary>
        /// Adds the records; one whose name is taken replaces the record there when overwrite is
        /// set, and is left out when it is not.
        /// </summary>
        public static void Merge(List<UserDataRecord> records, IEnumerable<UserDataRecord> added, bool overwrite)
        {
            foreach (var record in added)
            {
                int taken = records.FindIndex(r => string.Equals(r.Name, record.Name, StringComparison.OrdinalIgnoreCase));
                if (taken < 0)
                {
                    records.Add(record);
                }
                else if (overwrite)
                {
                    records[taken] = record;
                }
            }
        }
    }

    /// <summary>
    /// A user-defined vehicle, query or segment as it is stored: its name and description, and
    /// its definition, which the database keeps as it is given.
    /// </summary>
    internal class UserDataRecord
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string SubjectGroup { get; set; }

        /// <summary>A vehicle the user has deleted that is still to be committed.</summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool MarkedForDeletion { get; set; }

        public JToken Definition { get; set; }

        public DatabaseUserDataItem ToItem(UserDataType type)
        {
            return new DatabaseUserDataItem { DataType = type, Name = Name, Description = Description ?? string.Empty, SubjectGroup = SubjectGroup };
        }
    }
}
