/*
 * Holds the state of a dialog that picks a saved query and chooses between overriding and merging
 * with it. The public constructor wraps the session's saved queries in QueryItem objects and puts
 * an extra item with no query info at the front. SelectedIndex drives the Override and Merge flags
 * and can drop a selected query that does not fit Merge. SelectedQuery copies its description into
 * QueryDescription, and the OK command is enabled from the selected item's flags.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI
{
    public class InsertQueryViewModel : ViewBaseModel<InsertQueryViewModel>
    {
        public delegate int VerifyPriorOkaying();

        private bool _isChooseByMakeModel;
        private QueryItem _selectedQuery;
        public VerifyPriorOkaying verifyPriorOkaying;
        private int _selectedIndex;
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Override and Merge are derived from this index, so they are notified along with
                // it; index 0 means Override and 1 means Merge.
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    NotifyPropertyChanged("SelectedIndex");
                    NotifyPropertyChanged("Merge");
                    NotifyPropertyChanged("Override");
                    // Switching to Merge (1) clears a selected query that has no selections, which
                    // leaves OK disabled until another query is chosen.
                    if (_selectedIndex == 1 && SelectedQuery != null && !SelectedQuery.HasSelections)
                        SelectedQuery = null;
                }
            }
        }

        public IList<string> PropertiesToSearch
        {
            get
            {
                // A new list is built on every read, and it holds only Name.
                var p = new List<string>();
                p.Add("Name");

                return p;
            }
        }

        public bool IsChooseByMakeModel
        {
            get { return _isChooseByMakeModel; }
            set
            {
                _isChooseByMakeModel = value;
                NotifyPropertyChanged("IsChooseByMakeModel");
            }
        }

        public bool Override { get { return SelectedIndex == 0; } }
        public bool Merge    { get { return SelectedIndex == 1; } }

        private string _QueryDescription;

        public string QueryDescription
        {
            get { return _QueryDescription; }
            set
            {
                _QueryDescription = value;
                NotifyPropertyChanged("QueryDescription");
            }
        }

        private ObservableCollection<QueryItem> _queries;

        public ObservableCollection<QueryItem> Queries
        {
            get { return _queries; }
        }

        public ObservableCollection<QueryItem> SelectionQueries
        {
            get
            {
                // The filter runs again on every read and returns a new collection, so adding to
                // or removing from the result does not change Queries.
                return new ObservableCollection<QueryItem>(_queries.Where(q => q.IncludeSelections));
            }
        }

        public QueryItem SelectedQuery
        {
            get { return _selectedQuery; }
            set
            {
                if (value != _selectedQuery)
                {
                    _selectedQuery = value;
                    // Setting null keeps the last description instead of clearing it.
                    if (value != null)
                    {
                        this.QueryDescription = value.Description;
                    }
                    NotifyPropertyChanged("SelectedQuery");
                }
            }
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // OK needs a selected query that brings selections, conditions or both.
            return SelectedQuery != null && (SelectedQuery.IncludeSelections || SelectedQuery.IncludeConditions);
        }

        private InsertQueryViewModel()
        {
            _queries = new ObservableCollection<QueryItem>();
            // _selectedIndex already defaults to 0, so the setter's equality check means this
            // raises no notifications.
            SelectedIndex = 0;
        }

        public InsertQueryViewModel(ISession session, bool isChooseByMakeModel)
            : this()
        {
            // Without a session the list stays empty and does not even get the leading item that
            // LoadQueries inserts.
            if (session == null)
                return;

            this.IsChooseByMakeModel = isChooseByMakeModel;
            LoadQueries(session);
        }

        private void LoadQueries(ISession session)
        {
            var queries = session.GetSavedQueries();

            // A null result keeps the empty collection created by the private constructor.
            if (queries != null)
                _queries = new ObservableCollection<QueryItem>(queries.Select(q => InstantiateQueryItem(q)));

            // This item has no query info and includes selections; it is inserted at index 0
            // whether or not any saved queries were found.
            Queries.Insert(0, new QueryItem(null) { IncludeSelections = true });
        }

        private QueryItem InstantiateQueryItem(IQueryInfo q)
        {
            // Loaded queries are wrapped with conditions turned off.
            return new QueryItem(q) { IncludeConditions = false };
        }
    }
}
