/*
 * Holds one database's description, code, country, query list and chosen default query as a
 * bindable row. Each property setter stores the value and raises PropertyChanged with a property
 * name, so bound controls refresh. Choosing a query through SelectedQuery also copies its name
 * into DefaultQuery, which raises its own notification first.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class DBQueryDetails : INotifyPropertyChanged
    {
        private string _databaseDescription;
        public string DatabaseDescription
        {
            get { return _databaseDescription; }

            set
            {
                _databaseDescription = value;
                // The event fires on every assignment, even when the value is unchanged.
                NotifyPropertyChanged("DatabaseDescription");
            }
        }

        private string _databaseCode;
        public string DatabaseCode
        {
            get { return _databaseCode; }

            set
            {
                _databaseCode = value;
                NotifyPropertyChanged("DatabaseCode");
            }
        }

        private string _country;
        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                NotifyPropertyChanged("Country");
            }
        }

        private string _defaultQuery;
        public string DefaultQuery
        {
            get { return _defaultQuery; }
            set
            {
                _defaultQuery = value;
                NotifyPropertyChanged("DefaultQuery");
            }
        }

        private Query _selectedQuery;
        public Query SelectedQuery
        {
            get
            {
                return _selectedQuery;
            }
            set
            {
                // If the value is null, the field is cleared but DefaultQuery keeps its last name.
                _selectedQuery = value;
                if (_selectedQuery != null)
                {
                    // Going through the DefaultQuery property means listeners see DefaultQuery
                    // change before SelectedQuery.
                    DefaultQuery = _selectedQuery.QueryName;
                }
                NotifyPropertyChanged("SelectedQuery");
            }
        }

        private bool _queriesLoaded;

        public bool QueriesLoaded
        {
            get { return _queriesLoaded; }
            set
            {
                _queriesLoaded = value;
                NotifyPropertyChanged("QueryLoaded");
            }
        }

        private ObservableCollection<Query> _queries;
        public ObservableCollection<Query> Queries
        {
            get { return _queries; }
            set
            {
                _queries = value;
                NotifyPropertyChanged("Queries");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This does nothing when no handler is attached, so the setters work without a bound view.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
