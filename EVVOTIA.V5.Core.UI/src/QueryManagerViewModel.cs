/*
 * Loads a session's saved queries into a name-sorted list and drives a dialog that can save the
 * current query, save it under a new name, rename a saved query or delete checked ones. The
 * current query's name and description are edited in separate properties and written back to the
 * query only when a save runs. Name clashes are found by a case-insensitive comparison against the
 * loaded list. Confirming an overwrite deletes the clashing saved query and then saves. A
 * successful save or rename closes the dialog through ExecuteOKCommand. A delete reloads the list
 * and leaves the dialog open.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.Core.Wrapper.AddIn;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
    public class QueryManagerViewModel : ViewBaseModel<SelectDatabaseViewModel>
    {
        /// <summary>
        /// The new modifier hides the base class logger with one named after this class.
        /// </summary>
        protected static new readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IQuery _query;
        private ISession _session;
        private QueryItem _selectedQuery;
        private string _QueryName;
        private string _QueryDescription;
        /// <summary>
        /// Stays null until Queries is first read, which triggers LoadQueries.
        /// </summary>
        private ObservableCollection<QueryItem> _queries = null;

        /// <summary>
        /// Copies the query's name and description into the editable properties so the Save and
        /// Save As conditions can compare the edited name with the stored one.
        /// </summary>
        public QueryManagerViewModel(IQuery query, ISession session)
        {
            this._query = query;
            this._session = session;

            this.QueryName = query.Name;
            this.QueryDescription = query.Description;

            InitializeCommands();
        }

        /// <summary>
        /// Lazily filtered from Queries, so reading it can trigger the first load.
        /// </summary>
        protected IEnumerable<QueryItem> SelectedItems
        {
            get
            {
                return Queries.Where(x => x.IsSelected);
            }
        }

        /// <summary>
        /// Builds a new list on every read, and the only searchable property is Name.
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<string>
                {
                    "Name",
                };
            }

        }
        public string QueryName
        {
            get { return _QueryName; }
            // Raises the change event only when the value actually differs.
            set { if (_QueryName != value) { _QueryName = value; NotifyPropertyChanged("QueryName"); } }
        }

        public string QueryDescription
        {
            get { return _QueryDescription; }
            set { if (_QueryDescription != value) { _QueryDescription = value; NotifyPropertyChanged("QueryDescription"); } }
        }

        public ObservableCollection<QueryItem> Queries
        {
            get
            {
                if (_queries == null)
                {
                    LoadQueries();
                }
                return _queries;
            }
            set
            {
                _queries = value;
                NotifyPropertyChanged("Queries");
            }
        }

        /// <summary>
        /// Refills the existing collection instance rather than replacing it, so views bound to
        /// Queries keep their binding. Every path returns true, including when the session is null
        /// or loading throws.
        /// </summary>
        private bool LoadQueries()
        {
            if (this._session != null)
            {
                try
                {
                    if (_queries == null)
                    {
                        _queries = new ObservableCollection<QueryItem>();
                    }

                    // Clearing first keeps repeated reloads from duplicating entries.
                    _queries.Clear();
                    var queriesInfo = _session.GetSavedQueries();
                    if (queriesInfo != null)
                    {
                        foreach (var query in queriesInfo)
                        {
                            _queries.Add(new QueryItem(query));
                        }
                    }

                    // ObservableCollection has no in-place sort, so the items are sorted into a
                    // list and added back. For example, "b","a" comes back as "a","b". ToList
                    // takes the snapshot before Clear; without it the deferred OrderBy would read
                    // the emptied collection.
                    var orderedQueries = _queries.OrderBy(i => i.Name).ToList();
                    _queries.Clear();
                    foreach (var item in orderedQueries)
                    {
                        _queries.Add(item);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // The error is only logged, so the list may be left empty or partly filled.
                    Log.Error("Failed to load queries", ex);
                }
            }
            return true;
        }

        /// <summary>
        /// Also raises the two derived properties so fields bound to the selected name and
        /// description refresh.
        /// </summary>
        public QueryItem SelectedQuery
        {
            get
            {
                return _selectedQuery;
            }
            set
            {
                _selectedQuery = value;
                NotifyPropertyChanged("SelectedQuery");
                NotifyPropertyChanged("SelectedQueryName");
                NotifyPropertyChanged("SelectedQueryDescription");
            }
        }

        public string SelectedQueryName
        {
            get
            {
                if (this.SelectedQuery != null)
                {
                    return this.SelectedQuery.Name;
                }
                else
                {
                    return null;
                }
            }
            // Writes straight into the selected list item. Nothing reaches the session until
            // RenameCommand runs.
            set
            {
                if (this.SelectedQuery != null)
                {
                    this.SelectedQuery.Name = value;
                    NotifyPropertyChanged("SelectedQueryName");
                }
            }
        }

        public string SelectedQueryDescription
        {
            get
            {
                if (this.SelectedQuery != null)
                {
                    return this.SelectedQuery.Description;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (this.SelectedQuery != null)
                {
                    this.SelectedQuery.Description = value;
                    NotifyPropertyChanged("SelectedQueryDescription");
                }
            }
        }

        /// <summary>
        /// True when the wrapped query has any conditions or any selections.
        /// </summary>
        public bool IsSelectionsOrConditionsExist
        {
            get
            {
                return this._query.HasConditions || this._query.HasSelections;
            }
        }

        public RelayCommand<Window> SaveCommand { get; private set; }
        public RelayCommand<Window> SaveAsCommand { get; private set; }

        public RelayCommand<Window> RenameCommand { get; private set; }

        public RelayCommand<Window> DeleteCommand { get; private set; }

        #region IOkCancelViewModel

        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }

        #endregion IOkCancelViewModel

        private void InitializeCommands()
        {
            // Save is enabled for an unsaved query (Id 0) with any non-empty name, or for a saved
            // query whose edited name still equals its stored name exactly. For example, with Id 5
            // and name "Sales", Save stays enabled while QueryName is "Sales" and is disabled once
            // it becomes "Sales2".
            this.SaveCommand = new RelayCommand<Window>(parentWindow =>
                {
                    if (SaveOrSaveAs(parentWindow))
                    {
                        ExecuteOKCommand(parentWindow);
                    }
                },
                o => ((_query.Id > 0 && !String.IsNullOrEmpty(this.QueryName)) && _query.Name == this.QueryName) || (_query.Id == 0 && !String.IsNullOrEmpty(this.QueryName))
            );

            // Save As is enabled only for an already saved query whose edited name differs from
            // the stored name. This is the reverse of the Save condition for a saved query, so for
            // a saved query with a non-empty edited name exactly one of the two is enabled.
            this.SaveAsCommand = new RelayCommand<Window>(parentWindow =>
            {
                if (SaveOrSaveAs(parentWindow, true))
                {
                    ExecuteOKCommand(parentWindow);
                }
            },
            o => _query.Id != 0 && !String.IsNullOrEmpty(_query.Name) && !String.IsNullOrEmpty(this.QueryName) && _query.Name != this.QueryName
            );

            // Rename loads the full saved query, copies in the edited name and description, and
            // saves it. Its enable check compares names case-sensitively, while the clash check
            // below is case-insensitive. For example, renaming to "sales" while "Sales" exists
            // leaves the command enabled, and the overwrite prompt then appears.
            this.RenameCommand = new RelayCommand<Window>((parentWindow) =>
            {
                if (this.SelectedQuery != null && !String.IsNullOrEmpty(this.SelectedQueryName))
                {
                    try
                    {
                        // Passed by ref to LoadQuery, which may set it; the value is not read
                        // afterwards.
                        bool pLocked = false;
                        //Load query with metadata
                        IQuery tempQuery = this._session.LoadQuery(this.SelectedQuery.Value, ref pLocked);

                        //Update name and description
                        tempQuery.Name = this.SelectedQuery.Name;
                        tempQuery.Description = this.SelectedQuery.Description;

                        //Check if another query exists with the same name
                        QueryItem q2 = this.Queries.FirstOrDefault(q => q.Name.ToUpper() == tempQuery.Name.ToUpper() && q.Id != this.SelectedQuery.Id);
                        if (q2 != null)
                        {
                            // Yes deletes the other query with that name before saving the renamed
                            // one. No reloads the list, which drops the name and description edits
                            // made directly on the selected item.
                            if (StylesManager.ShowNotification<Window>(null, (int)MessageContent.Queries_AlreadyContainsQueryWithTheName, null, "") == MessageBoxResult.Yes)
                            {
                                //Delete the existing record
                                this._session.DeleteQuery(q2.Id);
                                //Save the updated query
                                this._session.SaveQuery(tempQuery);
                                ExecuteOKCommand(parentWindow);
                            }
                            else
                            {
                                //cancel the saving
                                LoadQueries();
                            }
                        }
                        else
                        {
                            //Save the updated query
                            this._session.SaveQuery(tempQuery);
                            ExecuteOKCommand(parentWindow);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to save a query", ex);
                        // Any failure in loading, deleting or saving is logged and shown, and the
                        // dialog stays open.
                        StylesManager.ShowNotification(parentWindow, (int)MessageContent.Analytics_FailedToManipulateQuery);
                    }
                }
            },
            o => (this.SelectedQuery != null && this.SelectedQuery.Id > 0 && !String.IsNullOrEmpty(this.SelectedQueryName) && (this._queries != null && !this._queries.Any(q=>q.Name== this.SelectedQueryName && q.Id != this.SelectedQuery.Id))));

            // Deletes every checked saved query after one confirmation. The command is enabled
            // only when at least one checked item has an Id above zero.
            this.DeleteCommand = new RelayCommand<Window>((parentWindow) =>
            {
                if (this.SelectedItems == null)
                {
                    return;
                }
                try
                {
                    if (StylesManager.ShowNotification(parentWindow, (int)MessageContent.Queries_ConfirmDelete) == MessageBoxResult.Yes)
                    {
                        // Items with Id 0 are skipped. Each remaining item is deleted by Id from
                        // the session, not from the local collection.
                        this.SelectedItems.Where(i => i.IsSelected && i.Id > 0).ToList().ForEach(q => this._session.DeleteQuery(q.Id));
                        // Reloading is what removes the deleted entries from the displayed list.
                        LoadQueries();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to delete a query", ex);
                    StylesManager.ShowNotification(parentWindow, (int)MessageContent.Analytics_FailedToManipulateQuery);
                }
            },
            parentWindow => this.SelectedItems.Any(i => i.IsSelected && i.Id > 0)
            );
        }

        /// <summary>
        /// Returns true only when a save happened, which the command uses to close the dialog. An
        /// empty name returns false without any message.
        /// </summary>
        private bool SaveOrSaveAs(Window parentWindow, bool saveAs = false)
        {
            //Check if current query has been set name.
            if (String.IsNullOrEmpty(this.QueryName))
            {
                return false;
            }

            // The second delegate shows the failure notification and returns false.
            return ExecuteSafely.Catch(() =>
            {
                // The match can be the current query itself, since it is not excluded by Id.
                QueryItem q2 = this.Queries.FirstOrDefault(q => q.Name.ToUpper().Equals(this.QueryName.ToUpper()));
                // The current query's name as stored in the list, or "" when its Id is not in the
                // list.
                string queryname = this.Queries.Count(q => q.Id == this._query.Id) == 0 ? "" : this.Queries.FirstOrDefault(q => q.Id == this._query.Id).Name;
                // Saves directly when there is no clash, when the clash is the current query and
                // the edited name differs only in case, or on a plain Save where the clash is the
                // current query. For example, Id 5 stored as "Sales" and edited to "SALES" saves
                // directly. Save As to "report" while Id 7 holds "Report" reaches the prompt.
                if (q2 == null ||
                    (this._query.Id == q2.Id && this.QueryName.ToUpper() == queryname.ToUpper()) ||
                    (saveAs == false && this._query.Id == q2.Id))
                {
                    //No any other queries exist with the same name                            
                    this._query.Name = this.QueryName;
                    this._query.Description = this.QueryDescription;
                    if (saveAs)
                    {
                        this._session.SaveAs_Query(this._query);
                    }
                    else
                    {
                        this._session.SaveQuery(this._query);
                    }
                    return true;
                }
                else
                {
                    // After confirmation this branch calls SaveQuery, not SaveAs_Query, even when
                    // saveAs is true.
                    if (StylesManager.ShowNotification<Window>(null, (int)MessageContent.Queries_AlreadyContainsQueryWithTheName) == MessageBoxResult.Yes)
                    {
                        this._query.Name = this.QueryName;
                        this._query.Description = this.QueryDescription;

                        //Delete the existing record
                        this._session.DeleteQuery(q2.Id);

                        this._session.SaveQuery(this._query);
                        
                        return true;
                    }
                    // Declining returns false, so the dialog stays open.
                    return false;
                }
            },
            () =>
            {
                StylesManager.ShowNotification(parentWindow, (int)MessageContent.Analytics_FailedToManipulateQuery);
                return false;
            });
        }
    }
}
