/*
 * Keeps one shared context for the current task, holding its database, subject group, session and
 * query. GetCurrent reads the current task ID through native calls and reuses the stored context
 * when its TaskID matches. Otherwise it reads the database name and subject group and calls
 * Create, which replaces the stored instance. The database and group are chosen eagerly, while the
 * session and query are fetched on first access and then cached.
 */
using EVVOTIA.V5.Core.Api.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using static EVVOTIA.V5.Core.Api.NativeMethods;

namespace TalriVo
{
    public class WorkbookContext : IDisposable
    {
        public const int NotATask = 33013;

        private IQuery _query = null;
        private ISession _session = null;
        private IDatabase _database = null;
        private List<IDatabase> _availableDatabases = null;
        private string _databaseName = string.Empty;
        private string _subjectGroupName = string.Empty;
        private int? _subjectGroupID = null;
        /// <summary>
        /// Create overwrites this single stored context and Reset clears it, and neither disposes
        /// the previous one.
        /// </summary>
        private static WorkbookContext _workBookContext = null;

        private static readonly ILog _Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public short TaskID { get; set; }

        private WorkbookContext(short currentTaskID)
        {
            TaskID = currentTaskID;
            SessionManager = new EVVOTIA.V5.Core.Api.SessionManager();
        }

        ~WorkbookContext()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Only a session this context made through CreateSession on task 0 is disposed; a
            // session from GetCurrentSession, or any session of a nonzero task, is left open.
            if (SessionCreated && _session != null && TaskID == 0)
            {
                _session.Dispose();
                _session = null;
            }
        }

        public ISessionManager SessionManager { get; private set; }

        public List<IDatabase> AvailableDatabases => _availableDatabases;

        public IDatabase Database => _database;

        public string DatabaseName
        {
            get
            {
                if (_database == null)
                    return string.Empty;

                return _database.Name;
            }
        }

        /// <summary>
        /// False when no database was found, or when the subject group was cleared after a failure
        /// in the private SetDatabase.
        /// </summary>
        public bool IsDatabaseUsable => _database != null && _subjectGroupID.HasValue;

        public int SubjectGroupID
        {
            get
            {
                // Returns 0 when unset, so callers cannot tell this apart from a group whose key
                // is 0.
                if (_subjectGroupID.HasValue)
                    return _subjectGroupID.Value;
                else
                    return 0;
            }
        }

        public string SubjectGroupName
        {
            get { return _subjectGroupName; }
            set { _subjectGroupName = value; }
        }

        public ISession Session
        {
            get
            {
                // If SetSession finds no database or subject group, _session stays null and each
                // later read tries again.
                if (_session == null)
                    SetSession();
                return _session;
            }
        }

        private bool SessionCreated { get; set; }

        public IQuery Query
        {
            get
            {
                // Reading Query goes through Session, so the first read may also open a session.
                if (_query == null)
                    SetQuery();

                return _query;
            }
        }

        public string QueryName
        {
            get
            {
                if (Query == null)
                    return string.Empty;
                return Query.Name;
            }
        }

        public bool HasAnActiveQuery
        {
            get
            {
                if (Query == null)
                    return false;

                return Query.GetQueryResult() != null;
            }
        }

        public bool IsQueryUnique
        {
            get
            {
                if (Query == null)
                    return false;
                return Query.IsUnique;
            }
        }

        public static WorkbookContext GetCurrent()
        {
            Int16 currentTask = 0;
            // currentTask is passed by reference and then used as the task ID both for the lookup
            // and for Create.
            g_fnCurrentTask(ref currentTask);

            WorkbookContext context = Get(currentTask);
            if (context != null)
                return context;

            // Task 0 reads the default database info and any other task reads its own; sg starts
            // at -1.
            StringBuilder databaseName = new StringBuilder(9);
            int sg = -1;
            if (currentTask == 0)
                g_fnGetDefaultDatabaseInfo(databaseName, ref sg);
            else
                g_fnGetDatabaseInfo(currentTask, databaseName, ref sg);

            return Create(currentTask, databaseName.ToString(), sg);
        }

        public static WorkbookContext Get(Int16 currentTaskID)
        {
            if (_workBookContext != null && _workBookContext.TaskID == currentTaskID)
                return _workBookContext;

            return null;
        }

        public static WorkbookContext Get()
        {
            return _workBookContext;
        }

        public static WorkbookContext Create(Int16 currentTaskID, string databaseName, int subjectGroupID)
        {
            _workBookContext = new WorkbookContext(currentTaskID);

            _workBookContext.SetDatabase(databaseName, subjectGroupID);

            return _workBookContext;
        }

        public void SetDatabase(string databaseName, int subjectGroupID)
        {
            // Skips the reload when the same database is already loaded with the same subject
            // group.
            if (_database != null && _database.Name.Equals(databaseName) && _subjectGroupID.Equals(subjectGroupID))
                return;

            _databaseName = databaseName;
            _subjectGroupID = subjectGroupID;

            SetDatabase();
        }

        private void SetDatabase()
        {
            _database = null;
            var manager = new EVVOTIA.V5.Core.Api.DatabaseManager();
            var databases = manager.GetDatabases();
            if (databases == null)
                _availableDatabases = new List<IDatabase>();
            else
                _availableDatabases = databases.ToList<IDatabase>();

            // A name with no match falls through to the first available database, and
            // _databaseName is then updated to that database's name.
            if (!string.IsNullOrEmpty(_databaseName) && _databaseName.Length > 0)
                _database = _availableDatabases.FirstOrDefault(x => x.Name == _databaseName);

            if (_database == null)
                _database = _availableDatabases.FirstOrDefault<IDatabase>();

            if (_database == null)
                return;

            _databaseName = _database.Name;

            EVVOTIA.V5.Core.UI.ErrorHandling.ExecuteSafely.Catch(delegate ()
            {
                // Only a positive ID that differs from the database default is written to the
                // database.
                if (_subjectGroupID != null && _subjectGroupID > 0 && (_subjectGroupID != _database.DefaultSubjectGroupId))
                    _database.SubjectGroupId = _subjectGroupID.Value;

                var subjectGroups = _database.GetSubjectGroups();
                // With no subject groups, the ID stays as given and the name keeps its earlier
                // value.
                if (subjectGroups == null)
                    return;

                if (_subjectGroupID != null && _subjectGroupID > 0)                 
                {
                    // When the ID is not in the dictionary, the name from TryGetValue is replaced
                    // by the first entry's.
                    if (!subjectGroups.TryGetValue(_subjectGroupID.Value, out _subjectGroupName))                    
                        SetToDefaultSubjectGroup(subjectGroups);                    
                }
                else
                    SetToDefaultSubjectGroup(subjectGroups);

            }, delegate ()
            {
                // This second delegate clears both values, which makes IsDatabaseUsable false and
                // makes SetSession return without a session.
                _subjectGroupID = null;
                _subjectGroupName = null;
            }, nameof(SetDatabase));
        }

        private void SetToDefaultSubjectGroup(IDictionary<int, string> subjectGroups)
        {
            // On an empty dictionary FirstOrDefault returns a default pair, so the ID becomes 0
            // and the name becomes null.
            var defaultSubjectGroup = subjectGroups.FirstOrDefault();
            _subjectGroupID = defaultSubjectGroup.Key;
            _subjectGroupName = defaultSubjectGroup.Value;
        }

        private void SetSession()
        {
            if (_database == null || _subjectGroupID == null)
                return;

            // Only a nonzero task tries to reuse an existing session; task 0 always creates its
            // own.
            if (TaskID != 0)
                _session = SessionManager.GetCurrentSession(DatabaseName, _subjectGroupID.Value);
            
            if (_session == null)
            {
                // Dispose checks this flag to decide whether this context owns the session.
                SessionCreated = true;
                _session = SessionManager.CreateSession(Database, _subjectGroupID.Value);
            }
        }

        private void SetQuery()
        {
            if (Session != null)
                _query = Session.GetCurrentQuery();
        }

        public static void Reset()
        {
            _workBookContext = null;
        }
    }
}
