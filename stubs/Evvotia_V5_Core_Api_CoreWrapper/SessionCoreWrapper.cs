// Stand-in for SessionCoreWrapper of the native vehicle-data core's wrapper
// (Evvotia_V5_Core_Api_CoreWrapper), which is not shipped: the core's session and tasks, the
// stored queries of a database and the lists a session offers, from the data set.
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace Evvotia_V5_Core_Api_CoreWrapper
{
    public class SessionCoreWrapper
    {
        private DatabaseDef _database;
        private int _subjectGroupId;

        /// <summary>Starts the core's session and returns its key.</summary>
        public static byte ConstructSession()
        {
            return (byte)++CoreEngine.SessionKey;
        }

        /// <summary>Ends the core's session with this key, and with it every task.</summary>
        public static void DestructSession(byte sessionKey)
        {
            if (sessionKey == CoreEngine.SessionKey)
            {
                CoreEngine.Tasks.Clear();
                CoreEngine.CurrentTaskId = 0;
            }
        }

        /// <summary>The selected task; 0 when there is none.</summary>
        public static byte CurrentTask()
        {
            return CoreEngine.CurrentTask == null ? (byte)0 : CoreEngine.CurrentTaskId;
        }

        public static void SelectTask(byte taskId)
        {
            CoreEngine.CurrentTaskId = CoreEngine.Task(taskId).Id;
        }

        public static void DestructTask(byte taskId)
        {
            CoreEngine.Tasks.Remove(taskId);
            if (CoreEngine.CurrentTaskId == taskId)
            {
                CoreEngine.CurrentTaskId = 0;
            }
        }

        public static bool CurrentQueryExists()
        {
            return CoreEngine.CurrentTask != null && CoreEngine.CurrentTask.QueryExists;
        }

        public static void ClearCurrentTaskWLTPFlag()
        {
            CoreEngine.RequireCurrentTask().Wltp = false;
        }

        /// <summary>
        /// The countries the installed licence covers. No licence is installed for this stand-in,
        /// so none is licensed.
        /// </summary>
        public static List<string> GetLicensedCountries()
        {
            return new List<string>();
        }

        /// <summary>Links this wrapper to a database and subject group for the tasks it creates.</summary>
        public void ConstructUserLink(string user, string password, string databaseName, string language, int subjectGroupId)
        {
            DatabaseDef database = CoreData.Database(databaseName);
            if (!CoreData.Schemas.ContainsKey(subjectGroupId))
            {
                throw new CoreException("Unknown subject group " + subjectGroupId);
            }
            _database = database;
            _subjectGroupId = subjectGroupId;
        }

        /// <summary>Creates a task on the linked database and selects it.</summary>
        public byte CreateTask(int subjectGroupId)
        {
            if (_database == null)
            {
                throw new CoreException("No database is linked");
            }
            byte id = 1;
            while (CoreEngine.Tasks.ContainsKey(id))
            {
                id++;
            }
            CoreEngine.Tasks[id] = new TaskState { Id = id, Database = _database, SubjectGroup = subjectGroupId };
            CoreEngine.CurrentTaskId = id;
            return id;
        }

        /// <summary>Every task the core holds.</summary>
        public IEnumerable<sessionInfo> GetSessions()
        {
            return CoreEngine.Tasks.Values.Select(t => new sessionInfo
            {
                sessionKey = t.Id,
                databaseName = t.Database.Name,
                subjectGroupId = t.SubjectGroup,
                Task = t.Id
            }).ToList();
        }

        /// <summary>The stored queries of the linked (else the selected task's) database.</summary>
        public IDictionary<int, QueryDetails> GetQueryDetails()
        {
            return Database.Queries.ToDictionary(q => q.Id, q => new QueryDetails
            {
                szQueryName = q.Name,
                szQueryText = q.Description,
                snConditionListSize = q.Conditions.Count,
                snSelectListSize = q.Selections.Count
            });
        }

        /// <summary>Gives the selected task a new, empty query.</summary>
        public void CreateQuery()
        {
            TaskState task = CoreEngine.RequireCurrentTask();
            task.Query = new QueryDef();
            task.QueryExists = true;
            task.Results.Clear();
            task.Current = null;
        }

        public void DeleteQuery(int queryId)
        {
            Database.Queries.RemoveAll(q => q.Id == queryId);
        }

        /// <summary>
        /// Gives the selected task a copy of a stored query; queryInfoLost tells whether it names
        /// elements the task's schema lacks.
        /// </summary>
        public void LoadQuery(int queryId, ref bool queryInfoLost)
        {
            TaskState task = CoreEngine.RequireCurrentTask();
            QueryDef stored = Database.Queries.FirstOrDefault(q => q.Id == queryId);
            if (stored == null)
            {
                throw new CoreException("No query " + queryId);
            }
            task.Query = stored.Copy();
            task.QueryExists = true;
            queryInfoLost = task.Query.Selections.Concat(task.Query.Conditions.Keys).Concat(task.Query.History.Keys)
                .Any(id => CoreData.Element(id) == null || CoreData.Element(id).SchemaId != task.SubjectGroup);
        }

        /// <summary>Stores the selected task's query as a new query and returns its id.</summary>
        public int SaveQuery(string name, string description)
        {
            return SaveQuery(Database.Queries.Count == 0 ? 1 : Database.Queries.Max(q => q.Id) + 1, name, description);
        }

        /// <summary>Stores the selected task's query under the id, over the query stored there.</summary>
        public int SaveQuery(int queryId, string name, string description)
        {
            QueryDef query = CoreEngine.RequireCurrentTask().Query.Copy();
            query.Id = queryId;
            query.Name = name;
            query.Description = description;
            int position = Database.Queries.FindIndex(q => q.Id == queryId);
            if (position < 0)
            {
                Database.Queries.Add(query);
            }
            else
            {
                Database.Queries[position] = query;
            }
            return queryId;
        }

        /// <summary>The countries the database's vehicles are sold in: name to code.</summary>
        public IDictionary<string, string> GetCountries()
        {
            ElementDef country = Element(SchemaType.Country);
            return Codes(country, v => true).ToDictionary(c => Describe(country, c), c => c);
        }

        /// <summary>The makes of the country's vehicles: code to name.</summary>
        public IDictionary<string, string> GetMakesForCountry(string countryCode)
        {
            ElementDef make = Element(SchemaType.Master);
            return Codes(make, v => Holds(v, SchemaType.Country, countryCode)).ToDictionary(c => c, c => Describe(make, c));
        }

        /// <summary>The models of the country's vehicles of the make: model number (after "make:") to name.</summary>
        public IDictionary<int, string> GetModelsForMake(string countryId, string makeId)
        {
            ElementDef model = Element(SchemaType.Model);
            return Codes(model, v => Holds(v, SchemaType.Country, countryId) && Holds(v, SchemaType.Master, makeId))
                .ToDictionary(c => int.Parse(c.Substring(c.IndexOf(':') + 1)), c => Describe(model, c));
        }

        /// <summary>The elements a list of versions shows.</summary>
        public IEnumerable<int> GetVersionSelections()
        {
            return CoreData.PreferenceIds("VersionSelections");
        }

        /// <summary>The elements of a vehicle's long header.</summary>
        public IList<int> GetLongHeaderSelections()
        {
            return CoreData.PreferenceIds("LongHeaderSelections");
        }

        /// <summary>A preference of the data set; empty when it has none.</summary>
        public void LoadPreferences(string section, string key, out string value)
        {
            value = CoreData.Preference(section, key);
        }

        private DatabaseDef Database
        {
            get { return _database ?? CoreEngine.RequireCurrentTask().Database; }
        }

        private int SchemaId
        {
            get { return _database != null ? _subjectGroupId : CoreEngine.RequireCurrentTask().SubjectGroup; }
        }

        private ElementDef Element(SchemaType type)
        {
            return CoreData.ElementOfType(SchemaId, type);
        }

        private IEnumerable<string> Codes(ElementDef element, System.Func<VehicleDef, bool> filter)
        {
            return Database.Vehicles.Where(filter).Where(v => v.Values.ContainsKey(element.Id))
                .SelectMany(v => v.Values[element.Id]).Select(CoreData.Text).Distinct().OrderBy(c => c);
        }

        private bool Holds(VehicleDef vehicle, SchemaType type, string code)
        {
            ElementDef element = Element(type);
            return vehicle.Values.ContainsKey(element.Id) && vehicle.Values[element.Id].Any(v => CoreData.Text(v) == code);
        }

        private static string Describe(ElementDef element, string code)
        {
            return element.Allowed.Where(a => a.Key == code).Select(a => a.Value).DefaultIfEmpty(code).First();
        }
    }
}
