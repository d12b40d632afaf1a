/*
 * Lets the user pick a database and one of its subject groups, either directly or from a short
 * list of recently used databases. It also flags a database whose last update is older than a
 * configured number of days. SelectedDatabase and SelectedLastUsedDatabase keep each other in step
 * by writing the other's backing field directly, so the two setters never call each other.
 * Choosing a database looks up its stored default subject group through GetDefaultSubjectGroup.
 * Each non-null subject group choice is written back to the database settings by
 * SetDefaultSubjectGroup. The setters raise change notifications for the derived properties
 * (status colour, tooltip, date) that depend on the selected database.
 */
namespace EVVOTIA.V5.Core.UI
{
    #region Namespace

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using EVVOTIA.V5.Core.Api;
    using EVVOTIA.V5.Core.Api.Interface;
    using EVVOTIA.V5.Shared.Configuration.System.Country;
    using EVVOTIA.V5.Shared.Model;
    using EVVOTIA.V5.Shared.Settings;
    using EVVOTIA.V5.Shared.UI.BaseVM.Command;
    using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
    using EVVOTIA.V5.Shared.UI.Languages;
    using EVVOTIA.V5.Shared.UI.Styles.Common;
    using System.Globalization;
    using ErrorHandling;

    #endregion

    public class SelectDatabaseViewModel : ViewBaseModel<SelectDatabaseViewModel>
    {
        #region Private Fields

        private DatabaseViewModel _selectedDatabase;
        private DatabaseItem _selectedLastUsedDatabase;
        private SubjectGroup _selectedSubjectGroup;
        /// <summary>
        /// Age threshold in days, used by the status colour and the tooltip; it is only read in the
        /// constructor's last steps, so it is zero before then.
        /// </summary>
        private int DatabaseOutOfDateDays;
        #endregion

        #region Public Property

        public string IsLastUsed { get; set; }
        public DelegateCommand PrevCommand { get; set; }
        public string SelectedDatabaseName { get; set; }
        public List<DatabaseItem> LastUsedDatabases { get; set; }
        public DatabaseItem SelectedLastUsedDatabase
        {
            get
            {
                return _selectedLastUsedDatabase;
            }
            set
            {
                _selectedLastUsedDatabase = value;
                NotifyPropertyChanged("SelectedLastUsedDatabase");

                // A null choice only clears the field; the selected database and subject group
                // stay as they were.
                if (_selectedLastUsedDatabase != null && Databases != null)
                {
                    #region SETUP DATABASE ONLY ONE SUBJECT GROUP

                    // The database is matched by object, and assigned to the field rather than the
                    // property, so the SelectedDatabase setter's default subject group lookup and
                    // settings write are skipped.
                    _selectedDatabase = Databases.FirstOrDefault(d => d.Database == _selectedLastUsedDatabase.Database);
                    var subjectGroups = SubjectGroups;
                    if (subjectGroups == null)
                    {
                        _selectedSubjectGroup = null;
                    }
                    else
                    {
                        // Failures of SetDefaultSubjectGroupId are logged at debug level and
                        // ignored, so the subject group lookup below still runs.
                        try
                        {
                            _selectedLastUsedDatabase.Database.SetDefaultSubjectGroupId(_selectedLastUsedDatabase.SubjectGroupCode);
                        }
                        catch (Exception ex)
                        {
                            Log.Debug("SelectedLastUsedDatabase SeDefaultSubjectGroupId(" + _selectedLastUsedDatabase.SubjectGroupCode +") "+ ex.Message);
                        }
                        _selectedSubjectGroup = subjectGroups.FirstOrDefault(sg => sg.ID.Equals(_selectedLastUsedDatabase.SubjectGroupCode));
                    }
                    #endregion
                    // The field is written directly rather than through the HasSubjectGroups
                    // setter, so every dependent property is notified by hand below.
                    _hasSubjectGroups = subjectGroups != null;
                    NotifyPropertyChanged("SelectedDatabase");
                    NotifyPropertyChanged("SubjectGroups");
                    NotifyPropertyChanged("SelectedSubjectGroup");
                    NotifyPropertyChanged("HasSubjectGroups");
                    NotifyPropertyChanged("DatabaseStatusColour");
                    NotifyPropertyChanged("DatabaseStatusTooltip");
                    NotifyPropertyChanged("DatabaseDate");
                }
            }
        }
        public BindingList<DatabaseViewModel> Databases { get; private set; }
        public DatabaseViewModel SelectedDatabase
        {
            get
            {
                return _selectedDatabase;
            }
            set
            {
                if (_selectedDatabase == value)
                    return;
                _selectedDatabase = value;
                NotifyPropertyChanged("SelectedDatabase");

                // This is raised before the null check, so bound lists refresh to the empty list
                // that is returned when nothing is selected.
                NotifyPropertyChanged("SubjectGroups");

                if (_selectedDatabase == null)
                    return;
                if (LastUsedDatabases != null)
                {
                    // The recent entry is matched by Code, unlike the object match in
                    // SelectedLastUsedDatabase; the field becomes null when the database is not in
                    // the recent list.
                    _selectedLastUsedDatabase = LastUsedDatabases.FirstOrDefault(usedDB => usedDB.Database.Code.Equals(_selectedDatabase.Database.Code));
                    NotifyPropertyChanged("SelectedLastUsedDatabase");
                }

                // This must be set before GetDefaultSubjectGroup runs, because that method returns
                // null when HasSubjectGroups is false.
                _hasSubjectGroups = (SubjectGroups != null);
                NotifyPropertyChanged("HasSubjectGroups");

                //Get the default subjectGroup of the database
                SelectedSubjectGroup = GetDefaultSubjectGroup(_selectedDatabase.Database);

                NotifyPropertyChanged("DatabaseStatusColour");
                NotifyPropertyChanged("DatabaseStatusTooltip");
                NotifyPropertyChanged("DatabaseDate");
            }
        }
        public string DatabaseDate
        {
            get
            {
                if (SelectedDatabase != null && SelectedDatabase.LastUpdateDate != null)
                    return SelectedDatabase.LastUpdateDate.Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat);
                return "";
            }
        }
        public BindingList<SubjectGroup> SubjectGroups
        {
            get
            {
                // A new empty list is returned when nothing is selected, so callers can query it
                // without a null check; with a database selected, that database's own collection
                // is returned as is.
                if (SelectedDatabase == null)
                    return new BindingList<SubjectGroup>();
                return SelectedDatabase.SubjectGroupCollection;
            }
        }
        public SubjectGroup SelectedSubjectGroup
        {
            get
            {
                return _selectedSubjectGroup;
            }
            set
            {
                // There is no equality check: each non-null assignment reads the database
                // settings, updates the entry and saves it again, and it needs SelectedDatabase to
                // be set.
                _selectedSubjectGroup = value;

                if (value != null)
                {
                    SetDefaultSubjectGroup(SelectedDatabase.Database, _selectedSubjectGroup.ID);
                }

                NotifyPropertyChanged("SelectedSubjectGroup");
            }
        }

        /// <summary>
        /// Starts true and is recomputed whenever a database or a recent item is chosen.
        /// </summary>
        private bool _hasSubjectGroups = true;

        public bool HasDB
        {
            get
            {
                return Databases.Count > 0;
            }
        }

        public bool HasSubjectGroups
        {
            get
            {
                return _hasSubjectGroups;
            }
            set
            {
                _hasSubjectGroups = value;
                NotifyPropertyChanged("HasSubjectGroups");
            }
        }

        public string NoDatabaseInstalledMessage
        {
            get
            {
                return string.Format(Tools.GetNotificationTranslation(61046));
            }
        }

        public string DatabaseNotAvailableMessage
        {
            get
            {
                return string.Format(Tools.GetNotificationTranslation(61045));
            }
        }

        #endregion
        #region Constructor
        public SelectDatabaseViewModel(List<IDatabase> databases, String selectedDatabase, 
            List<DatabaseItem> lastUsedDatabases, int selectedSubjectGroup)
        {
            Log.Debug("SelectDatabaseViewModel start");

            Databases = new BindingList<DatabaseViewModel>(databases.Select((IDatabase db) =>
                                    new DatabaseViewModel(db)).ToList());
            // Keeps at most the first five recent entries.
            LastUsedDatabases = lastUsedDatabases != null ? lastUsedDatabases.Take(5).ToList() : null;
            // Stored as the text Collapsed or Visible; Collapsed is used when there are no recent
            // entries.
            IsLastUsed = LastUsedDatabases == null || LastUsedDatabases.Count() == 0 ? "Collapsed" : "Visible";
            Log.Debug("SelectDatabaseViewModel IsLastUsed = " + IsLastUsed);
            if (String.IsNullOrEmpty(selectedDatabase))
            {
                // SelectedDatabase is already null here, so the setter's equality check returns at
                // once and nothing is notified.
                SelectedDatabase = null;
            }
            else
            {
                var selectedDBName = selectedDatabase;
                // The database is matched by Name and assigned to the field, so the recent-list
                // sync and the default group lookup in the setter do not run.
                this._selectedDatabase = Databases.FirstOrDefault(d => d.Database.Name == selectedDBName);
                var subjectGroupID = selectedSubjectGroup;
                // The requested subject group id wins; when it is not found, the database's own
                // DefaultSubjectGroupId is tried. If no database matched, SubjectGroups is empty
                // and both lookups give null.
                SelectedSubjectGroup = SubjectGroups.FirstOrDefault(sg => sg.ID.Equals(subjectGroupID));
                if (SelectedSubjectGroup == null)
                    SelectedSubjectGroup = SubjectGroups.FirstOrDefault(sg => sg.ID.Equals(SelectedDatabase.Database.DefaultSubjectGroupId));
            }

            IJATOSettingsProvider provider = new EVVOTIASettingsProvider();
                DatabaseOutOfDateDays = provider.Query(SourceSettings.User, "User", "DatabaseOutOfDateDays", 43);

            Log.Debug("SelectDatabaseViewModel end");
        }
        #endregion
        #region Implement Base Method

        public override bool CanExecuteOkCommand(object parameter)
        {
            // OK is allowed with a database and a subject group, or with a recent entry alone.
            return (SelectedDatabase != null && SelectedSubjectGroup != null) || SelectedLastUsedDatabase != null;
        }

        public override void ExecuteOKCommand(object parameter)
        {
            // OKAction runs when one has been assigned, and nothing happens otherwise; the base
            // implementation is not called.
            if (OKAction != null)
            {
                OKAction();
            }
        }

        #endregion 
        /// <summary>
        /// This function is used to get the default subject group of database from settings
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        private SubjectGroup GetDefaultSubjectGroup(IDatabase database)
        {
            // The lookup runs through ExecuteSafely.Catch with a fallback that yields null. A
            // database missing from the settings gives null. A database whose stored
            // SubjectGroupId matches no group falls back to its first group.
            return ExecuteSafely.Catch(() =>
            {
                if (!HasSubjectGroups)
                    return null;

                SubjectGroup subjectGroup = null;
                var databasesFromConfig = DatabaseSettings.Get(new CountryManager());
                if (databasesFromConfig != null && SubjectGroups != null)
                {
                    var dbInfo = databasesFromConfig.FirstOrDefault(d => d.Code == database.Code);
                    
                    if (dbInfo != null)
                    {
                        subjectGroup = SubjectGroups.FirstOrDefault(s => s.ID == dbInfo.SubjectGroupId);
                        if (subjectGroup == null)
                            subjectGroup = SubjectGroups.FirstOrDefault();
                    }                    
                }
                return subjectGroup;
            }, () => null, "GetDefaultSubjectGroup");
        }

        /// <summary>
        /// This function is used to store the given database and subject group to persist across software execution
        /// </summary>
        /// <param name="database"></param>
        /// <param name="subjectGroupId"></param>
        private void SetDefaultSubjectGroup(IDatabase database,int subjectGroupId)
        {
            // The whole settings list is read, the entry with the same Code gets the new id, and
            // the list is saved back. When no entry matches, the list is saved unchanged.
            List<Shared.Model.DatabaseConfig> databasesFromConfig = DatabaseSettings.Get(new CountryManager());

            databasesFromConfig.FirstOrDefault(d => d.Code == database.Code).IfNotNull(d => d.SubjectGroupId = subjectGroupId);

            DatabaseSettings.Set(databasesFromConfig);
        }

        public string DatabaseStatusColour
        {
            get
            {
                if (SelectedDatabase != null && SelectedDatabase.LastUpdateDate.HasValue)
                {
                    // Stale means strictly more days than the threshold: with a threshold of 30,
                    // an update 30.5 days old gives Red, and one exactly 30 days old gives Black.
                    if ((DateTime.Now - SelectedDatabase.LastUpdateDate.Value).TotalDays > DatabaseOutOfDateDays)
                        return "Red";
                }

                return "Black";
            }
        }
        public string DatabaseStatusTooltip
        {
            get
            {
                if (SelectedDatabase != null && SelectedDatabase.LastUpdateDate.HasValue)
                {
                    if ((DateTime.Now - SelectedDatabase.LastUpdateDate.Value).TotalDays > DatabaseOutOfDateDays)
                    {
                        // The first format argument joins the database type and the country with a
                        // space; the second is the threshold in days.
                        object[] translateParameters = { SelectedDatabase.DatabaseType + " " + SelectedDatabase.Country,
                           DatabaseOutOfDateDays.ToString() };

                        return String.Format(LanguageManager.GetLanguageString("KeyDatabaseOutOfDate"),
                            translateParameters);
                    }
                }

                // Null is returned when the data is current or its date is unknown, so no tooltip
                // text is produced.
                return null;
            }
        }
    }
}
