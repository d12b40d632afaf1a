/*
 * Holds the state shared by the steps of a query dialog: the chosen data type, database type,
 * country, database and subject group, the option flags, and a lazily created session and query.
 * The selection setters cascade: a new data type clears the database type, which clears the
 * country, which looks up the database again in Databases. Reading CurrentSession compares the
 * open session with the selected database and subject group and, if they differ, drops it through
 * CleanUp and opens a new one from the session manager. CurrentQuery builds its query from that
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Model;
using log4net;
using EVVOTIA.V5.Shared.Settings;
using DataType = EVVOTIA.V5.Core.UI.ChooseQueryWizard.ViewModel.DataType;

namespace EVVOTIA.V5.Core.UI
{
    public class QuerySharedData
    {
        /// <summary>
        /// Shared by all instances and named after this class in log output.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public List<IVehicle> VehiclesToDelete
        {
            get;
            set;
        }

        /// <summary>
        /// Optional; without it no session is created here.
        /// </summary>
        private ISessionManager _sessionManager;

        private ISession _currentSession;

        private IQuery _currentQuery;

        private bool _isQueryChanged;
        
        private DataType? _selectedDataType;
        
        private Country _selectedCountry;
        
        private IDatabase _selectedDatabase;
        
        private KeyValuePair<int, string>? _selectedSubjectGroup;

        /// <summary>
        /// Set when this class created the session; CleanUp disposes the session only when it is
        /// set.
        /// </summary>
        private bool _isSessionNew;

        private string[] _versionItems;

        public ISession CurrentSession
        {
            get
            {
                // Every read may close and reopen the session to follow the current database and
                // subject group selection, so reading this property has side effects.
                ChangeSessionOnDatabaseChanged();

                return _currentSession;
            }

            set
            {
                _currentSession = value;
            }
        }

        public IQuery CurrentQuery
        {
            get
            {
                try
                {
                    // Created on first read once a session exists, then given the default
                    // selection.
                    if (_currentQuery == null && CurrentSession != null)
                    {
                        Log.Info("Creating new query...");
                        _currentQuery = CurrentSession.CreateQuery();
                        _currentQuery.OverrideSelectionWithDefault();
                    }
                    return _currentQuery;
                }
                catch (Exception ex)
                {
                    // Errors are logged rather than thrown, so the caller gets whatever query was
                    // stored, possibly null.
                    Log.Error("Failed to create query", ex);
                    return _currentQuery;
                }
            }
            set
            {
                if (_currentQuery == value)
                {
                    return;
                }
                _currentQuery = value;

                // A query with no selections receives the default selection, matching what the
                // getter does for a newly created query.
                if (_currentQuery.Selections.ToEnumerable().Count() == 0)
                {
                    _currentQuery.OverrideSelectionWithDefault();
                }
            }
        }

        public QueryDialogType DialogType
        {
            get;
            set;
        }

        public IEnumerable<IDatabase> Databases
        {
            get;
            set;
        }

        public bool IsChooseByMakeModel
        {
            get;
            set;
        }

        public bool IsOrganiseOnly
        {
            get;
            set;
        }

        public DataType? SelectedDataType
        {
            get
            {
                return _selectedDataType;
            }

            set
            {
                var selectedDataType = _selectedDataType;

                // Any change clears the database type, which, if it was set, also clears the
                // country and repeats the database lookup.
                if (value != selectedDataType || value.GetValueOrDefault() != selectedDataType.GetValueOrDefault())
                {
                    _selectedDataType = value;
                    SelectedDbType = null;
                }
            }
        }

        public DatabaseType? _selectedDbType;

        public DatabaseType? SelectedDbType
        {
            get
            {
                return _selectedDbType;
            }

            set
            {
                var selectedDbType = _selectedDbType;

                // An unchanged value returns early and leaves the country as it is.
                if (value == selectedDbType && value.GetValueOrDefault() == selectedDbType.GetValueOrDefault())
                {
                    return;
                }
                _selectedDbType = value;
                // Clearing the country makes its setter look up SelectedDatabase again for the new
                // type.
                SelectedCountry = null;

                if (_selectedDbType == null)
                {
                    SelectedDataType = _selectedDataType;
                }
            }
        }

        public IDatabase SelectedDatabase
        {
            get
            {
                return _selectedDatabase;
            }
            set
            {
                // A null database is ignored and the previous selection stays, as happens when
                // SelectedCountry finds no match or Databases is unset.
                if (value == null)
                {
                    return;
                }

                _selectedDatabase = value;

                // Options and incentives stay on only for non-volume databases: a volumes database
                // forces the flag false, any other keeps its value.
                IncludeOptionsIncentives = !_selectedDatabase.IsVolumes && IncludeOptionsIncentives;

                // Reading CurrentQuery goes through CurrentSession, which may open a session for
                // this database and create its query; the layout below is chosen only when no
                // query results.
                if (CurrentQuery == null)
                {
                    if (_selectedDatabase.Type == DatabaseType.JATOUS15Million || _selectedDatabase.Type == DatabaseType.JATOUSRental || _selectedDatabase.Type == DatabaseType.JATOUSFleet)
                    {

                        // These three database types use the horizontal layout.
                        IsVertical = false;

                    }
                    else
                    {

                        IJATOSettingsProvider settingsProvider = new EVVOTIASettingsProvider();
                       
                        string presentation = settingsProvider.Query<string>(SourceSettings.User, "Output", "Vertical", "PREF_VERTICAL");
                    
                        // Other types follow the user's Output/Vertical setting, turning vertical
                        // on only when it reads PREF_VERTICAL.
                        IsVertical = presentation == "PREF_VERTICAL" ? true : false;

                    }
                   
                }
            }
        }

        public QueryType? SelectedQueryType
        {
            get;
            set;
        }

        public ManagerType? SelectedManagerType
        {
            get;
            set;
        }

        public List<DatabaseItem> LastUsedDatabases
        {
            get;
            set;
        }

        public Country SelectedCountry
        {
            get
            {
                return _selectedCountry;
            }
            set
            {
                _selectedCountry = value;
                if (Databases != null)
                {
                    // Picks the first database whose type equals SelectedDbType and whose country
                    // equals the new country; with no match the result is null, which
                    // SelectedDatabase ignores.
                    SelectedDatabase = Databases.FirstOrDefault(d => d.Type == SelectedDbType && d.Country == SelectedCountry);
                }
                else
                {
                    SelectedDatabase = null;
                }
            }
        }

        public KeyValuePair<int, string>? SelectedSubjectGroup
        {
            get
            {
                return _selectedSubjectGroup;
            }
            set
            {
                _selectedSubjectGroup = value;
            }
        }

        public bool IncludeOptionsIncentives
        {
            get;
            set;
        }

        public bool IncludeUserDefinedVehicles
        {
            get;
            set;
        }

        public bool IncludeOutgoingVehicles
        {
            get;
            set;
        }

        public bool IncludeAdvancedVehicles
        {
            get;
            set;
        }

        public bool IncludeEmbargoVehicles
        {
            get;
            set;
        }

        public bool RetrievePreviousModelYear
        {
            get;
            set;
        }

        public bool IsAppendQuery
        {
            get;
            set;
        }

        public bool IsVertical
        {
            get;
            set;
        }

        public bool IsFullSpecsFilter
        {
            get;
            set;
        }

        public bool IsNewQuery
        {
            get;
            set;
        }

        /// <summary>
        /// Stored without any change notification.
        /// </summary>
        public bool IsQueryChanged
        {
            get
            {
                return _isQueryChanged;
            }
            set
            {
                if (value != _isQueryChanged)
                {
                    _isQueryChanged = value;
                }
            }
        }

        public bool CanUseFullSpecsFilter
        {
            get
            {
                // Goes through CurrentSession, so reading it may open or replace the session.
                return CurrentSession.IsFullSpecsSupportAvailable;
            }
        }

        public string[] VersionItems
        {
            get
            {
                return _versionItems;
            }
            set
            {
                _versionItems = value;
            }
        }

        public ILicenceManager LicenceManager
        {
            get;
            set;
        }

        public QuerySharedData(ISessionManager sessionManager = null)
        {
            _sessionManager = sessionManager;

            // Defaults: wizard dialog, all vehicle groups included, and queries appended.
            DialogType = QueryDialogType.Wizard;
            IncludeUserDefinedVehicles = true;
            IncludeOutgoingVehicles = true;
            IncludeAdvancedVehicles = true;
            IncludeEmbargoVehicles = true;
            IsAppendQuery = true;
            // SelectedDbType is already null, so this returns early; SelectedCountry then finds
            // Databases unset and passes null to SelectedDatabase, which ignores it.
            SelectedDbType = null;
            SelectedCountry = null;
            SelectedSubjectGroup = null;
            SelectedDatabase = null;
            SelectedQueryType = null;
            SelectedManagerType = null;
            IsQueryChanged = false;
            IsChooseByMakeModel = false;
            IsNewQuery = false;
            IsOrganiseOnly = false;
        }

        public void CleanUp()
        {
            // Only sessions opened by this class are disposed; the query is dropped either way, so
            // the next read of CurrentQuery builds one from the next session.
            if (_isSessionNew && _currentSession != null)
            {
                ((IDisposable)_currentSession).Dispose();
            }

            _currentQuery = null;
            _currentSession = null;
        }

        private void ChangeSessionOnDatabaseChanged()
        {
            if (_currentSession != null)
            {
                // A session opened for another database code or subject group key is released so
                // that a fresh one can be opened below.
                if (_currentSession.Database.Code != SelectedDatabase.Code
                    || _currentSession.SubjectGroupId != SelectedSubjectGroup.Value.Key)
                {
                    CleanUp();
                }
            }

            // Example: with a database and a subject group both chosen and a session manager
            // supplied, the first read creates the session; if any of them is missing,
            // CurrentSession stays null.
            if (_currentSession == null
                && _sessionManager != null
                && SelectedDatabase != null
                && SelectedSubjectGroup != null)
            {
                try
                {
                    Log.InfoFormat("Creating new session for {0} - {1} ", SelectedDatabase.Code, SelectedSubjectGroup.Value.Key);
                    _currentSession = _sessionManager.CreateSession(SelectedDatabase, SelectedSubjectGroup.Value.Key);
                    _isSessionNew = true;
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and _currentSession stays null, so the next
                    // read tries again.
                    Log.Error(string.Format("Failed to create a session for {0} - {1} ", SelectedDatabase.Code, SelectedSubjectGroup.Value.Key), ex);
                }

            }
        }
    }
}
