/*
 * Backs a dialog for picking one of the session's saved queries. The constructor loads every saved
 * query into Queries as a QueryItem, and choosing one copies its description into
 * QueryDescription. OK is enabled only for a query that includes selections or conditions. Before
 * closing, OK consults the verifyPriorOkaying callback, which may route the user through a
 * Yes/No/Cancel notification. Merge and Override are flags with change notices, and only
 * IsChooseByMakeModel changes Merge.
 */
namespace EVVOTIA.V5.Core.UI
{
    using EVVOTIA.V5.Shared.UI.Styles;
    using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
    using log4net;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;

    public class OpenQueryViewModel : ViewBaseModel<OpenQueryViewModel>
    {
        /// <summary>
        /// Returns the id of the notification to show before OK, or -1 when there is nothing to
        /// confirm.
        /// </summary>
        public delegate int VerifyPriorOkaying();

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private QueryItem _selectedQuery;

        private bool _merge;
        private bool _override;
        private bool _isChooseByMakeModel;

        public IList<string> PropertiesToSearch
        {
            get { return new List<string> { "Name" }; }
        }

        #region Public Members

        public bool IsChooseByMakeModel
        {
            get { return _isChooseByMakeModel; }
            set
            {
                _isChooseByMakeModel = value;
                NotifyPropertyChanged("IsChooseByMakeModel");
                // Also sets Merge to the same value, so turning make/model choice on or off turns
                // merging on or off with it.
                Merge = value;
            }
        }

        public VerifyPriorOkaying verifyPriorOkaying;


        public bool Merge
        {
            get { return _merge; }
            set
            {
                if (value == _merge)
                {
                    return;
                }

                _merge = value;

                NotifyPropertyChanged("Merge");
            }
        }

        public bool Override
        {
            get { return _override; }
            set
            {
                if (value == _override)
                {
                    return;
                }

                _override = value;

                NotifyPropertyChanged("Override");
            }
        }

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

        public ObservableCollection<QueryItem> Queries { get; private set; }

        public QueryItem SelectedQuery
        {
            get
            {
                return _selectedQuery;
            }
            set
            {
                if (value != _selectedQuery)
                {
                    _selectedQuery = value;
                    // Setting the selection to null keeps the previous description text.
                    if (value != null)
                        QueryDescription = value.Description;

                    NotifyPropertyChanged("SelectedQuery");
                }
            }
        }

        #endregion Public Members

        #region View Commands

        public override void ExecuteOKCommand(object parameter)
        {
            if (verifyPriorOkaying != null)
            {
                int messageId = verifyPriorOkaying();

                // Any id of 0 or more shows the notification: No cancels the dialog, Yes closes it
                // as OK, and Cancel leaves it open. In all three cases the method returns without
                // reaching the OK call below.
                if (messageId > -1) //-1 == no change, means just load it...
                {
                    switch (StylesManager.ShowNotification<System.Windows.Window>(null, messageId))
                    {
                        case System.Windows.MessageBoxResult.No:
                            base.ExecuteCancelCommand(parameter);
                            break;

                        case System.Windows.MessageBoxResult.Yes:
                            base.ExecuteOKCommand(parameter);
                            break;

                        case System.Windows.MessageBoxResult.Cancel:
                            break;
                    }

                    return;
                }
            }

            // Reached when no callback is set or it returns -1 or less.
            base.ExecuteOKCommand(parameter);

        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            return (SelectedQuery != null && (SelectedQuery.IncludeSelections || SelectedQuery.IncludeConditions));
        }

        #endregion View Commands

        #region Construction
        public OpenQueryViewModel(EVVOTIA.V5.Core.Api.Interface.ISession session)
        {
            Queries = new ObservableCollection<QueryItem>();
            // Runs before loading, so Merge also starts false through this setter.
            IsChooseByMakeModel = false;

            LoadQueries(session);
        }

        #endregion Construction

        #region Private Members

        private void LoadQueries(EVVOTIA.V5.Core.Api.Interface.ISession session)
        {
            var queries = session.GetSavedQueries();

            // When the session returns null, Queries stays the empty collection created in the
            // constructor.
            if (queries != null)
            {
                Queries = new ObservableCollection<QueryItem>(
                    queries.Select(q => InstantiateQueryItem(q)));
            }
        }

        private QueryItem InstantiateQueryItem(EVVOTIA.V5.Core.Api.Interface.IQueryInfo q)
        {
            var result = new QueryItem(q);
            return result;
        }

        #endregion Private Members

    }
}
