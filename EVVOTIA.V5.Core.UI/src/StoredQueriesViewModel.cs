/*
 * Holds the state of a stored-query picker. The caller supplies the key/value pairs to list, and
 * the view sets SelectedStoredQuery and three option flags. The OK command is enabled only once a
 * pair with a non-null key is selected. Each setter raises its change notification on every
 * assignment, even of an unchanged value.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Core.UI
{
    public class StoredQueriesViewModel : ViewBaseModel<StoredQueriesViewModel>
    {
        private bool _includeOptionsIncentives;
        private bool _buildOption;
        private KeyValuePair<string, string> _selectedStoredQuery;
        /// <summary>
        /// Append starts switched on; the other two flags start false.
        /// </summary>
        private bool _isAppend = true;

        public StoredQueriesViewModel(ObservableCollection<KeyValuePair<string, string>> queries)
        {
            StoredQueries = queries;
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // A default KeyValuePair has a null Key, so with nothing selected OK stays disabled.
            return (SelectedStoredQuery.Key != null);
        }
        /// <summary>
        /// Adds nothing to the base OK handling.
        /// </summary>
        public override void ExecuteOKCommand(object parameter)
        {
            base.ExecuteOKCommand(parameter);
        }
        public ObservableCollection<KeyValuePair<string, string>> StoredQueries { get; set; }
        public KeyValuePair<string, string> SelectedStoredQuery
        {
            get { return _selectedStoredQuery; }
            set
            {
                _selectedStoredQuery = value;
                NotifyPropertyChanged("SelectedStoredQuery");
                
            }
        }

        public bool IncludeOptionsIncentives
        {
            get { return _includeOptionsIncentives; }
            set
            {
                _includeOptionsIncentives = value;
                NotifyPropertyChanged("IncludeOptionsIncentives");
            }
        }
        public bool BuildOption
        {
            get { return _buildOption; }
            set
            {
                
                _buildOption = value;
                NotifyPropertyChanged("BuildOption");
            }
        }
        public bool IsAppend
        {
            get { return _isAppend; }
            set
            {
                _isAppend = value;
                NotifyPropertyChanged("IsAppend");
            }
        }
    }
}
