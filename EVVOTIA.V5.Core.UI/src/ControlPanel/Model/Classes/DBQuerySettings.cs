/*
 * Lists each database with its stored default query, builds the choice of saved queries for one
 * database, and writes the chosen defaults back to user settings. GetDBQueryList creates the rows
 * that SaveSettings later iterates, so it has to run first. When GetQueryList reads queries for a
 * database or subject group other than the current one, it disposes the held session, uses a
 * temporary session for that database, and then restores a session for the current database in its
 * finally block. The localized DefaultSelect text stands for "no stored default" in both
 * directions.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface.Interface;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using log4net;
using IQueryInfo = EVVOTIA.V5.Core.Api.Interface.IQueryInfo;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class DBQuerySettings : SettingsBase, IDBQuerySettings
    {
        readonly List<IDatabase> _databaseList;
        readonly ISessionManager _sessionMgr;
        readonly IDatabase _currentDatabase;
        /// <summary>
        /// Not readonly: GetQueryList may dispose this session and replace it with one fetched or
        /// created for the current database and subject group.
        /// </summary>
        private ISession _session;
        private bool _isTabEnabled = true;
        private BindingList<DBQueryDetails> _dbQueryDetails;
        /// <summary>
        /// Shown when a database has no stored default, and turned back into an empty string by
        /// SaveSettings, so the placeholder text is never persisted.
        /// </summary>
        public string DefaultSelect = LanguageManager.GetLanguageString("KeyDefSelect");

        protected static readonly ILog _Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public DBQuerySettings(IJATOSettingsProvider provider, bool excelRunning, List<IDatabase> databaseList, ISessionManager sessionMgr, ISession session)
      : base(provider, excelRunning)
        {
            _databaseList = databaseList;
            _sessionMgr = sessionMgr;
            _session = session;
            if (session != null)
                _currentDatabase = session.Database;
            // Overwrites the field's initial true, so the tab is enabled only while Excel is
            // running.
            _isTabEnabled = excelRunning;
        }

        public bool IsEnabled
        {
            get { return _isTabEnabled; }
        }

        public BindingList<DBQueryDetails> GetDBQueryList()
        {
            // Rebuilt on every call and kept for SaveSettings. Until this runs the field is null,
            // and SaveSettings then fails inside its try and returns false.
            _dbQueryDetails = new BindingList<DBQueryDetails>();
            if (_databaseList != null)
            {
                foreach (var database in _databaseList)
                {
                    var evvotiaSettingsNew = new EVVOTIASettingsProvider();

                    // Reads from the user source of a fresh provider instance, not from the
                    // injected _settings. The section is "DatabaseDefaultQuery" and the key is the
                    // database code, so each database has its own entry, with empty as the
                    // fallback.
                    var defaultQuery = evvotiaSettingsNew.Query<string>(SourceSettings.User, "DatabaseDefaultQuery", database.Code, "");
                    var query = new Query { Database = database.Description, QueryName = string.IsNullOrEmpty(defaultQuery) ? DefaultSelect : defaultQuery };
                    var queries = new ObservableCollection<Query>();
                    queries.Add(query);

                    // Each row starts with a single option, its current default. The full option
                    // list comes from GetQueryList for that row's DatabaseCode.
                    _dbQueryDetails.Add(new DBQueryDetails { DatabaseCode = database.Code, DatabaseDescription = database.Description, Country = database.Country.Name, DefaultQuery = query.QueryName, Queries = queries, SelectedQuery = query });


                }
            }
            return _dbQueryDetails;
        }

        public ObservableCollection<Query> GetQueryList(string databaseCode)
        {
            var queries = new ObservableCollection<Query>();
            if (_databaseList != null)
            {
                var database = _databaseList.FirstOrDefault(x => x.Code == databaseCode);

                // The placeholder is added first, so a failure later in the try still returns a
                // list with at least this one entry.
                queries.Add(new Query { Database = database.Description, QueryName = DefaultSelect });
                int subjectgroupId = 0;
                try
                {
                    ISession session = null;
                    IEnumerable<IQueryInfo> queryinfoList = null;

                    var subjectGroups = database.GetSubjectGroups();
                    // Chooses the database's SubjectGroupId, or DefaultSubjectGroupId when that is
                    // 0, if the chosen id is among the subject groups; otherwise the first group's
                    // key. Example: SubjectGroupId 0, default 5, group keys {3,5} gives 5, while
                    // keys {3,4} gives 3.
                    if (subjectGroups.Any(s => s.Key == (database.SubjectGroupId == 0 ? database.DefaultSubjectGroupId : database.SubjectGroupId)))
                    {
                        subjectgroupId = database.SubjectGroupId == 0 ? database.DefaultSubjectGroupId : database.SubjectGroupId;
                    }
                    else
                    {
                        subjectgroupId = subjectGroups.FirstOrDefault().Key;
                    }                    
                       

                    // Same database and subject group as the held session, so its saved queries
                    // are read without opening a new session.
                    if ((database.Code == _currentDatabase.Code) && (subjectgroupId == _currentDatabase.SubjectGroupId))
                    {
                        session = _session;
                        queryinfoList = session.GetSavedQueries();

                    }
                    else
                    {
                        // The held session is disposed before a temporary one is opened, and the
                        // temporary one is disposed once its queries are read. The finally block
                        // puts a usable session back into _session.
                        _session.Dispose();
                        session = _sessionMgr.CreateSession(database, subjectgroupId);
                        queryinfoList = session.GetSavedQueries();
                        session.Dispose();

                      
                    }
                    foreach (var queryInfo in queryinfoList)
                    {
                        queries.Add(new Query { Database = database.Description, QueryName = queryInfo.Name });
                    }


                    
                   
                }
                catch (Exception ex)
                {
                    // Any failure is only logged, and the entries gathered so far are returned.
                    _Log.Error("Failed to get Queries", ex);
                }

                finally
                {
                    
                    // This checks subjectgroupId from above.
                    // When it differs from the current one, the current session is looked up again
                    // and created if none exists.
                    if (_currentDatabase != null && ((database.Code != _currentDatabase.Code) || (subjectgroupId != _currentDatabase.SubjectGroupId)))
                    {
                        // Runs after a failure as well, replacing the reference disposed in the
                        // else branch. An existing session for the current database and group is
                        // preferred over creating a new one.
                        _session = _sessionMgr.GetCurrentSession(_currentDatabase.Code, _currentDatabase.SubjectGroupId);
                        if(_session==null)
                            _session = _sessionMgr.CreateSession(_currentDatabase, _currentDatabase.SubjectGroupId);
                    }
                }
            }
            return queries;
        }

        public bool LoadSettings()
        {
            // Nothing to load here, because GetDBQueryList reads the stored defaults itself.
            return true;
        }

        public bool SaveSettings()
        {
            try
            {
                foreach (DBQueryDetails queryDetail in _dbQueryDetails)
                {
                    var databaseCode = queryDetail.DatabaseCode;
                    var databaseQuery = queryDetail.DefaultQuery;
                    // Reverses the mapping made in GetDBQueryList: choosing the placeholder clears
                    // the stored default.
                    if (databaseQuery == DefaultSelect)
                        databaseQuery = string.Empty;

                    // Always writes to the user source of the injected provider, unlike
                    // SaveUserSetting, which picks the workbook when Excel is running.
                    _settings.Set(SourceSettings.User, "DatabaseDefaultQuery", databaseCode, databaseQuery);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The first exception stops the loop, and entries written before it stay saved.
                _Log.Error("Error Saving Price Settings Data", ex);
                return false;
            }
        }
    }
}
