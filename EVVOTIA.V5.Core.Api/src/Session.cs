#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Configuration;
using Evvotia_V5_Core_Api_CoreWrapper;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using log4net;
using Country = EVVOTIA.V5.Shared.Model.Country;


#endregion

namespace EVVOTIA.V5.Core.Api
{
    public class Session : ISession, IDisposable
    {
        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private int _subjectGroupId;
        private Database _database;
        private SessionCoreWrapper _sessionCore;
        private bool _taskCreated = false;
        private SubjectGroup _subjectGroup;

        private int Id { get; set; }

        /// <summary>
        /// Id of the subject group that the session was instantiated with.
        /// This is so that we know the databse schema of the session.
        /// One day we hope to use multiple subject groups in a session.
        /// </summary>
        public int SubjectGroupId { get { return _subjectGroupId; } protected internal set { _subjectGroupId = value; } }
    
        /// <summary>
        /// Database that the session was instantiated with
        /// </summary>
        public IDatabase Database { get { return _database; } protected internal set { _database = (Database)value; } }

        /// <summary>
        /// Task ids are bytes throughout the session. Core failures are rethrown as Exception with
        /// the CoreException as inner exception.
        /// </summary>
        private byte CreateTask()
        {
            try
            {
                _sessionCore.ConstructUserLink("","",Database.Name, CorePreferences.GetDefaultLanguage(), SubjectGroupId);

                var taskId = _sessionCore.CreateTask(SubjectGroupId);
                return taskId;
            }
            catch (CoreException e)
            {
                throw new Exception("Could not initialise session.", e);
            }
        }

        /// <summary>
        /// Get a list of saved query information.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IQueryInfo> GetSavedQueries()
        {
            try
            {
                // GetQueryDetails runs now, but the projection runs only when the caller
                // enumerates. Errors raised during enumeration are not caught here.
                return _sessionCore.GetQueryDetails().Select(q => new QueryInfo
                    {
                        Id = q.Key,
                        Name = q.Value.szQueryName,
                        Description = q.Value.szQueryText,
                        HasConditions = (q.Value.snConditionListSize > 0),
                        HasSelections = (q.Value.snSelectListSize > 0)
                    }
                );
            }
            catch (CoreException e)
            {
                Log.Error("Could not get query names", e);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns the currently selected query.
        /// </summary>
        /// <returns>Query</returns>
        public IQuery GetCurrentQuery()
        {
            Query query = null;

            // Returns null when the core has no current query.
            if (SessionCoreWrapper.CurrentQueryExists())
            {
                var q = new QueryCoreWrapper(SessionCoreWrapper.CurrentTask());
                query = new Query(this);
                query.SubjectGroup = GetSubjectGroup();
                query.Initialise(q, true);
            }
            return query;
        }

        internal SubjectGroup LoadSubjectGroup(int sgId)
        {
            try
            {
                // The database subject group id must be set before GetSubjectGroups is read.
                Database.SubjectGroupId = sgId;
                var subjects = Database.GetSubjectGroups();

                var subjectGroup = new SubjectGroup();
                var kvpSubjectGroup =
                    subjects.FirstOrDefault(t => t.Key == sgId);

                subjectGroup.CoreId = kvpSubjectGroup.Key;
                subjectGroup.Id = kvpSubjectGroup.Key;
                subjectGroup.Code = kvpSubjectGroup.Value;
                subjectGroup.LoadSubjects(Database.Name);

                return subjectGroup;
            }
            catch (CoreException e)
            {
                Log.Error("Could not get subject group", e);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Return subject group that the session was wrapped around
        /// </summary>
        /// <returns></returns>
        public ISubjectGroup GetSubjectGroup()
        {
            try
            {
                if (_subjectGroup == null)
                {
                    // Selects the session task before loading. The subject group is loaded once
                    // and cached for the life of the session.
                    SessionCoreWrapper.SelectTask((byte) this.Id);
                    _subjectGroup = this.LoadSubjectGroup(SubjectGroupId);
                }
                return _subjectGroup;
            }
            catch (CoreException e)
            {
                Log.Error("Could not get subject group", e);
                throw new Exception(e.Message);
            }
        }

       
        /// <summary>
        /// Create a new fresh query.
        /// </summary>
        /// <returns></returns>
        public IQuery CreateQuery()
        {
            // The session task must be current before the core query is created.
            SessionCoreWrapper.SelectTask((byte) this.Id);
            var queryCore = new QueryCoreWrapper((byte)this.Id);
            var q = new Query(this);

            _sessionCore.CreateQuery();

            q.SubjectGroup = GetSubjectGroup();
            q.Initialise(queryCore, false);

            return q;
        }

        /// <summary>
        /// Uses the given task and loads a fresh subject group rather than the cached one, so
        /// temporary queries do not share the session's group.
        /// </summary>
        private Query CreateQuery(byte task)
        {
            var queryCore = new QueryCoreWrapper(task);
            var q = new Query(this);

            _sessionCore.CreateQuery();

            q.SubjectGroup = LoadSubjectGroup(SubjectGroupId);
            q.Initialise(queryCore, false);

            return q;
        }

        /// <summary>
        /// Delete a query from the database
        /// </summary>
        /// <param name="queryId">The id of the query to delete</param>
        public void DeleteQuery(int queryId)
        {
            _sessionCore.DeleteQuery(queryId);
        }

        /// <summary>
        /// return current task loaded query
        /// </summary>
        /// <returns>A query object</returns>
		 public IQuery LoadQuery()
		 {
            var queryCore = new QueryCoreWrapper(SessionCoreWrapper.CurrentTask());
            var subjects = GetSubjectGroup();
            var q = new Query(this);
            q.SubjectGroup = subjects;

            q.Initialise(queryCore, true);

		    return q;
		 }
        /// <summary>
        /// Load a query from the database and place into the session object
        /// </summary>
        /// <param name="queryId">The id of the query to load</param>
        /// <returns>A query object</returns>
        public IQuery LoadQuery(int queryId, ref bool queryInfoLost)
        {
            byte queryTask = 0;

            QueryCoreWrapper queryCore = null;
            Query query = null;
            ISubjectGroup subjects = null;

            try
            {
                // Loading happens in a separate task. The finally block switches back to the
                // session task afterwards.
                queryTask = CreateTask();
                queryCore = new QueryCoreWrapper(queryTask);

                var queries = _sessionCore.GetQueryDetails();
                var queryInfo = queries[queryId];

                 subjects = LoadSubjectGroup(SubjectGroupId);
                query =
                    new Query(this){
                        Id = queryId,
                        Name = queryInfo.szQueryName, 
                        Description = queryInfo.szQueryText,
                        SubjectGroup = subjects
                    };
                // Reset before the core call, because a ref argument otherwise keeps whatever
                // value the caller passed in.
                queryInfoLost = false;
                _sessionCore.LoadQuery(queryId, ref queryInfoLost);


                // The stored name is pushed to the core query after the load, before Initialise
                // reads the core state.
                queryCore.SetQueryName(query.Name);
                query.Initialise(queryCore, true);

                return query;
            }
            catch (CoreException e)
            {
                Log.Error("Could not load query.", e);
                throw new Exception(e.Message, e);
            }
            finally
            {
                // Destroys the temporary task and re-selects the session task, so later calls on
                // this session run on its own task. The returned query's core wrapper is repointed
                // to the session task because its own task no longer exists. If CreateTask threw,
                // queryTask is still 0 and that value is passed to DestructTask.
                SessionCoreWrapper.DestructTask(queryTask);
                SessionCoreWrapper.SelectTask((byte)this.Id);
                if (queryCore != null)
                    queryCore.id = (byte)this.Id;
            }
        }

        /// <summary>
        /// Load a query from the database and place into the session object
        /// </summary>
        /// <param name="queryInfo">The query info to load</param>
        /// <returns>A query object</returns>
        public IQuery LoadQuery(IQueryInfo queryInfo, ref bool queryInfoLost)
        {
            return LoadQuery(queryInfo.Id, ref queryInfoLost);
        }

        /// <summary>
        /// Save a query as an update
        /// </summary>
        /// <param name="query"></param>
        public void SaveQuery(IQuery query)
        {
            PrepareQueryAndSave(query, false);
        }

        /// <summary>
        /// Save a query as a new query
        /// </summary>
        /// <param name="query"></param>
        public void SaveAs_Query(IQuery query)
        {
            PrepareQueryAndSave(query, true);
        }

        private void PrepareQueryAndSave(IQuery query, bool saveAs = false)
        {
            // A null query, or an empty or whitespace-only name, returns without saving and
            // without changing Id.
            if (null == query || string.IsNullOrEmpty(query.Name) || string.IsNullOrEmpty(query.Name.Trim()))
                return;

            byte queryTask = 0;

            try
            {
                queryTask = CreateTask();
                var q = PrepareQueryForStorage(query, queryTask);
                // Id 0 means the query has never been saved. Save-as also takes this branch, so a
                // new stored query is created. In both branches Id is replaced with the value the
                // core returns.
                if (query.Id == 0 || saveAs)
                {//first save or save as
                    (query as Query).Id = _sessionCore.SaveQuery(q.Name, q.Description ?? "");
                }
                else
                {//subsequent saves as update
                    (query as Query).Id = _sessionCore.SaveQuery(q.Id, q.Name, q.Description ?? "");
                }
            }
            catch (CoreException e)
            {
                Log.Error("Could not save query.", e);
                throw new Exception(e.Message, e);
            }
            finally
            {
                // Same cleanup as in LoadQuery: the temporary storage task is destroyed and the
                // session task becomes current again.
                SessionCoreWrapper.DestructTask(queryTask);
                SessionCoreWrapper.SelectTask((byte) this.Id);
            }
        }

        /// <summary>
        /// Builds a copy on the temporary task. Name, description, id and price settings are
        /// assigned after Merge, so the copy ends up with the source query's values. The flags,
        /// price settings, selections, conditions and history are then committed in that order.
        /// </summary>
        private Query PrepareQueryForStorage(IQuery query, byte queryTask)
        {
            var q = CreateQuery(queryTask);

            q.Merge(query, true, true);

            q.Name = query.Name;
            q.Description = query.Description;
            q.Id = query.Id;
            q.PricesSettings = query.PricesSettings;

            q.SaveFlags();
            q.SavePriceSettings();
            q.CommitSelections();
            q.CommitConditions();
            q.CommitHistory();

            return q;
        }

        /// <summary>
        /// Merge a query with another one. Best to load the query first before
        /// using this method.
        /// </summary>
        /// <param name="sourceQuery">The query from which the selections will obtained from.</param>
        /// <param name="queryId">The id of the query that will have the merged in selections</param>
        /// <param name="selectionsOnly">Merge in selections only - conditions will be left unchanged</param>
        /// <returns></returns>
        public IQuery MergeQuery(IQuery sourceQuery, int queryId, bool selectionsOnly)
        {
            bool queryInfoLost = false;
            // The destination is freshly loaded from storage. The merge result is not saved here;
            // the caller must save it.
            var destinationQuery = LoadQuery(queryId, ref queryInfoLost);

            // copy across the subject selections
            foreach (var key in sourceQuery.Selections.GetKeys())
            {
                // An exact runtime type test. Only keys whose type is exactly Item take this
                // branch; every other key is cast to IAttribute.
                if (key.GetType() == typeof(Item))
                {
                    // Entries already in the destination are kept. The source only fills in keys
                    // the destination lacks.
                    if (!destinationQuery.Selections.Has((IItem)key))
                        destinationQuery.Selections.Add(key, sourceQuery.Selections.Get(key));
                }
                else
                {
                    if (!destinationQuery.Selections.Has((IAttribute)key))
                        destinationQuery.Selections.Add(key, sourceQuery.Selections.Get(key));
                }
            }

            // copy across the sales history
            foreach (var key in sourceQuery.History.GetKeys())
            {
                if (key.GetType() == typeof(Item))
                {
                    if (!destinationQuery.History.Has((IItem)key))
                        destinationQuery.History.Add(key, sourceQuery.History.Get(key));
                }
                else
                {
                    if (!destinationQuery.History.Has((IAttribute)key))
                        destinationQuery.History.Add(key, sourceQuery.History.Get(key));
                }
            }

            // History is merged in every case, while conditions are merged only when
            // selectionsOnly is false.
            if (!selectionsOnly)
            {
                // copy across the conditions
                foreach (var key in sourceQuery.Conditions.GetKeys())
                {
                    if (key.GetType() == typeof(Item))
                    {
                        if (!destinationQuery.Conditions.Has((IItem)key))
                            destinationQuery.Conditions.Add(key, sourceQuery.Conditions.Get(key));
                    }
                    else
                    {
                        if (!destinationQuery.Conditions.Has((IAttribute)key))
                            destinationQuery.Conditions.Add(key, sourceQuery.Conditions.Get(key));
                    }
                }
            }

            return destinationQuery;
        }

        /// <summary>
        /// Get all countries available in database
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Country> GetCountries()
        {
            List<Country> countries = new List<Country>();

            try
            {
                SessionCoreWrapper.SelectTask((byte)Id);

                var manager = new Shared.Configuration.System.Country.CountryManager();
                var coreCountries = _sessionCore.GetCountries();

                // The key is the display name and the value is the code passed to CountryManager.
                foreach (KeyValuePair<string, string> item in coreCountries)
                {
                    var country = manager.GetCountry(item.Value);
                    country.Name = item.Key;
                    countries.Add(country);
                }
            }
            catch (CoreException e)
            {
                Log.Error("Could not get countries.", e);
                throw new Exception(e.Message);
            }

            return countries;
        }

        /// <summary>
        /// True only when the database type, the subject group and the database's incentives data
        /// all qualify.
        /// </summary>
        public bool IsFullSpecsSupportAvailable
        {
            get
            {
                return 
                  _database.Type == DatabaseType.EVVOTIAExtendedForAutoInc &&
                  SubjectGroupCoreWrapper.IsIncentivesSubjectGroup() &&
                  DatabaseCoreWrapper.HasIncentives(this.Database.Name);
            }
        }

        /// <summary>
        /// Get the makes for given country.
        /// </summary>
        /// <param name="countryCode">Code of the country which is returned from GetCountries</param>
        /// <returns></returns>
        public IDictionary<string, string> GetMakesForCountry(string countryCode)
        {
            try
            {
                SessionCoreWrapper.SelectTask((byte)Id);
                return _sessionCore.GetMakesForCountry(countryCode);
            }
            catch (CoreException e)
            {
                Log.Error("Could not get makes for country.", e);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Get the models for given make
        /// </summary>
        /// <param name="countryId">Id of the country</param>
        /// <param name="makeId">Id of the make</param>
        /// <returns></returns>
        public IDictionary<int, string> GetModelsForMake(string countryId, string makeId)
        {
            try
            {
                SessionCoreWrapper.SelectTask((byte)Id);
                return _sessionCore.GetModelsForMake(countryId, makeId);
            }
            catch (CoreException e)
            {
                Log.Error("Could not get models for make.", e);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Get the versions for given model
        /// </summary>
        /// <param name="countryCode">Code of the country</param>
        /// <param name="makeCode">Code of the make</param>
        /// <param name="modelCode">Code of the model</param>
        /// <returns></returns>
        public IQueryResult GetVersionsForModel(string countryCode,string makeCode,string modelCode)
        {
            byte task = 0;
            try
            {
                task = CreateTask();
                // The query exists only for this call and is disposed on exit. ParentQuery is
                // cleared so the returned result holds no reference to the disposed query.
                using (var query = CreateQuery(task))
                {
                    query.Name = "VersionsForModel";
                    query.Description = "Versions For Model";
                    // Stop the listprice prices being added to the sg
                    query.EnableOptionsIncentives = false;

                    var subject = query.SubjectGroup.Subjects.First();
                    var item = subject.Items.FirstOrDefault(x => x.SchemaType == SchemaType.Manufacturer_Code_Document_Number);
                    // The make and model items are found by fixed ids. If either is missing, the
                    // cast leaves null and the Value access below throws.
                    var makeItem = subject.Items.FirstOrDefault(x => x.Id == 111) as Item;
                    var modelItem = subject.Items.FirstOrDefault(x => x.Id == 112) as Item;

                    var cnd = query.CreateCondition();
                    cnd.IsExclude = false;
                    cnd.OperatorType = OperatorType.Equals;
                    // The criterion comes from the item's allowed values. If none matches
                    // countryCode, allowValue1 is null, the next line throws
                    // NullReferenceException, and the general catch logs and rethrows it.
                    var allowValue1 = item.AllowValues.ValuesForQuery.FirstOrDefault(x => x.Value.ToString() == countryCode);
                    (cnd.Criteria as List<string>).Add(allowValue1.Value.ToString());
                    query.Conditions.Add(item, cnd);


                    cnd = query.CreateCondition();
                    cnd.IsExclude = false;
                    cnd.OperatorType = OperatorType.Equals;
                    var allowValue0 = makeItem.AllowValues.ValuesForQuery.FirstOrDefault(x => x.Value.ToString() == makeCode);
                    (cnd.Criteria as List<string>).Add(allowValue0.Value.ToString());
                    query.Conditions.Add(makeItem, cnd);

                    cnd = query.CreateCondition();
                    cnd.IsExclude = false;
                    cnd.OperatorType = OperatorType.Equals;
                    // Model allowed values are keyed as "make:model". For example, make "AB" and
                    // model "12" must match "AB:12".
                    var allowValue = modelItem.AllowValues.ValuesForQuery.FirstOrDefault(x => x.Value.ToString() == makeCode + ":" + modelCode);
                    (cnd.Criteria as List<string>).Add(allowValue.Value.ToString());
                    query.Conditions.Add(modelItem, cnd);

                    /////////////////////////////////////////////////////////////////////////////////
                    // Selections must go on after conditions as conditions change on save to merge
                    // equals on allow vlaues for subsequent conditions on same item
                    /////////////////////////////////////////////////////////////////////////////////
                    GetDefaultSelections(query, query.SubjectGroup);

                    var result = query.Run(false, null);
                    (result as QueryResult).Refresh();
                    (result as QueryResult).ParentQuery = null;

                    return result;
                }
            }
            catch (CoreException e)
            {
                Log.Error("Could not get versions for model.", e);
                throw new Exception(e.Message);
            }
            catch (Exception ex)
            {
                Log.Error("Could not get versions for model.", ex);
                throw new Exception(ex.Message);
            }
            finally
            {
                SessionCoreWrapper.DestructTask(task);
                SessionCoreWrapper.SelectTask((byte)Id);
            }
        }

        /// <summary>
        /// Get the versions for given uid
        /// </summary>
        /// <param name="uids">A list of uids to query</param>
        /// <returns>The query result</returns>
        public IQueryResult GetVersionsForUID(IEnumerable<string> uids)
        {           
            byte task = 0;
            try
            {
                task = CreateTask();
                using (var query = CreateQuery(task))
                {
                    query.Name = "VersionsByUid";
                    query.Description = "VersionsByUid";
                    // Stop the listprice prices being added to the sg
                    query.EnableOptionsIncentives = false;

                    // Takes the first item with the unique-reference schema type across all
                    // subjects.
                    var subject = query.SubjectGroup.Subjects.SelectMany(s => s.Items.Where(i => i.SchemaType == SchemaType.Vehicle_Unique_Reference_Number)).FirstOrDefault();
                    var cnd = query.CreateCondition();
                    cnd.IsExclude = false;
                    // Any with the full uid list matches versions whose reference equals any of
                    // the uids. An empty list adds the condition with no criteria.
                    cnd.OperatorType = OperatorType.Any;
                    (cnd.Criteria as List<string>).AddRange(uids);
                    
                    query.Conditions.Add(subject, cnd);

                    // add in the default selections for this subject group
                    GetDefaultSelections(query, query.SubjectGroup);

                    var result = query.Run(false, null);
                    (result as QueryResult).Refresh();
                    (result as QueryResult).ParentQuery = null;

                    return result;
                }
            }
            catch (CoreException e)
            {
                Log.Error("Could not get versions for UID.", e);
                throw new Exception(e.Message);
            }
            catch (Exception ex)
            {
                Log.Error("Could not get versions for UID.", ex);
                throw new Exception(ex.Message);
            }
            finally
            {
                SessionCoreWrapper.DestructTask(task);
                SessionCoreWrapper.SelectTask((byte)Id);
            }
        }

        private void GetDefaultSelections(IQuery query, ISubjectGroup subjectGroup)
        {            
            var incentives = _sessionCore.GetVersionSelections();

            foreach (var selId in incentives)
            {
                ISelection sel = query.CreateSelection();
                sel.SortOrder = SortOrder.None;

                // Same lookup order as for sort selections: subject items, then subject
                // attributes, then item attributes. Ids with no schema element are skipped.
                ISchemaElement se = subjectGroup.Subjects.SelectMany(s => s.Items.Where(i => i.Id == selId)).FirstOrDefault();
                if (se == null)
                {
                    se = subjectGroup.Subjects.SelectMany(s => s.Attributes.Where(a => a.Id == selId)).FirstOrDefault();
                    if (se == null)
                    {
                        se = subjectGroup.Subjects.SelectMany(s => s.Items.SelectMany(i => i.Attributes.Where(a => a.Id == selId))).FirstOrDefault();
                    }
                }
                if (se != null)
                {
                    query.Selections.Add(se, sel);
                }
            }
        }

        public IQueryProperty<ISelection> GetDefaultSortOrderSelections(IQuery query, ISubjectGroup subjectGroup, bool volumes = false)
        {
            // Built on whatever task is current, not necessarily this session's task.
            var querycore = new QueryCoreWrapper(SessionCoreWrapper.CurrentTask());
            IQueryProperty<ISelection> sortSelections = new QueryPropertySelection(querycore);
            string sortOrderPreference = "";
            string vehicleShortHeader;
            if (volumes)
            {
                // Get volume sort order selection
                _sessionCore.LoadPreferences("Output", "VOLUMESDEFAULTSORTORDER", out sortOrderPreference);
                _sessionCore.LoadPreferences("Volumes Vehicle Headers", "LongHeader", out vehicleShortHeader);
            }
            else
            {
                // Get default sort order selection
                _sessionCore.LoadPreferences("Output", "SPECSDEFAULTSORTORDER", out sortOrderPreference);
                _sessionCore.LoadPreferences("Specification Vehicle Headers", "LongHeader", out vehicleShortHeader);
            }
            var vehicleSchema = vehicleShortHeader.Split(',');
            // The header list is read in groups of three, and only the first entry of each group
            // is used as a schema id. Ids not yet in the preference are appended as four-field
            // groups "id,0,0,0,". For example, header "45,a,b,46,c,d" with preference "45,1,1,0"
            // appends "46,0,0,0,", giving "45,1,1,0,46,0,0,0,".
            for (var i = 0; i < vehicleSchema.Count(); i += 3)
            {
                if (sortOrderPreference.Split(',').Where((f, k) => k % 4 == 0).Contains(vehicleSchema[i]))
                    continue;
                if (sortOrderPreference.Length > 0 && !sortOrderPreference.EndsWith(","))
                    sortOrderPreference = sortOrderPreference + ",";
                sortOrderPreference = sortOrderPreference + vehicleSchema[i] + ",0,0,0,";
            }
            // Drops the trailing comma so the split below yields no empty last field and the field
            // count stays a multiple of four.
            if (sortOrderPreference.Length > 0 && sortOrderPreference[sortOrderPreference.Length - 1] == ',')
                sortOrderPreference = sortOrderPreference.Substring(0, sortOrderPreference.Length - 1);
            var sortOrderKeys = sortOrderPreference.Length > 0 ? sortOrderPreference.Split(',') : new string[0];
            // Each group of four is id, sort order, priority and a fourth field that is never
            // read. For example, "46,2,1,0" gives schema id 46, SortOrder 2 and priority 1.
            for (var i = 0; i < sortOrderKeys.Count(); i += 4)
            {
                var schemaID = -1;
                ISelection sel = query.CreateSelection();
                // Sort order and priority use int.Parse, so a non-numeric value there throws. The
                // id below uses TryParse instead.
                sel.SortOrder = (SortOrder)int.Parse(sortOrderKeys[i + 1]);
                sel.SortOrderPriority = int.Parse(sortOrderKeys[i + 2]);
                // TryParse always writes its out value, so a non-numeric id sets schemaID to 0,
                // not -1.
                int.TryParse(sortOrderKeys[i], out schemaID);

                // The lookup goes through subject items, then subject attributes, then attributes
                // of items, and the first match wins. An id that matches nothing is dropped
                // without error.
                ISchemaElement se = subjectGroup.Subjects.SelectMany(s => s.Items.Where(j => j.Id == schemaID)).FirstOrDefault();
                if (se == null)
                {
                    se = subjectGroup.Subjects.SelectMany(s => s.Attributes.Where(a => a.Id == schemaID)).FirstOrDefault();
                    if (se == null)
                    {
                        se = subjectGroup.Subjects.SelectMany(s => s.Items.SelectMany(j => j.Attributes.Where(a => a.Id == schemaID))).FirstOrDefault();
                    }
                }
                if (se != null)
                {
                    sortSelections.Add(se, sel);
                }
            }
            return sortSelections;
        }
        

        /// <summary>
        /// Turns OFF wltp for the current task
        /// </summary>
        public void ClearCurrentTaskWLTPFlag()
        {
            SessionCoreWrapper.ClearCurrentTaskWLTPFlag();
        }

        #region Segments

        /// <summary>
        /// Get an object which allows for management of segments
        /// </summary>
        public ISegmentManager SegmentManager
        {
            get { return new SegmentManager(this); }
        } 

        #endregion

        /// <summary>
        /// This session creates its own task, so _taskCreated lets Dispose destroy it.
        /// </summary>
        public Session(IDatabase database, int subjectGroupId)
        {
            Log.Debug("Session constructor");
            Database = database;
            SubjectGroupId = subjectGroupId;
            _sessionCore = new SessionCoreWrapper();
            Id = CreateTask();
            _taskCreated = true;
        }

        /// <summary>
        /// Attaches to an existing task. _taskCreated stays false, so Dispose never destroys that
        /// task. Database is null if no database has the given name.
        /// </summary>
        internal Session(sessionInfo sessInfo)
        {
            Log.Debug("Session internal constructor");
            var manager = new DatabaseManager();
            this.Database = manager.GetDatabases().FirstOrDefault(x => x.Name == sessInfo.databaseName);
            SubjectGroupId = sessInfo.subjectGroupId;
            Id = sessInfo.Task;
            _sessionCore = new SessionCoreWrapper();
        }

        ~Session()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Log.DebugFormat("Disposing session Id {0}", Id);
            // Id is set to 0 after destruction, so a second Dispose or the finalizer does nothing
            // more.
            if (_sessionCore != null && Id > 0 && _taskCreated)
            {
                SessionCoreWrapper.DestructTask((byte)Id);
                Id = 0;
            }
        }
    }
}
