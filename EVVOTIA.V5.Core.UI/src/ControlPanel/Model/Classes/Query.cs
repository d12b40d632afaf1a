/*
 * Holds a query's database and name for data binding; each setter stores the value and then raises
 * PropertyChanged with that property's name, even when the value is unchanged.
 */
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class Query : INotifyPropertyChanged
    {
        private string _database;
        public string Database
        {
            get { return _database; }

            set
            {
                _database = value;
                // The literal must match the property name, or bound views will not refresh.
                NotifyPropertyChanged("Database");
            }
        }

        private string _queryName;
        public string QueryName
        {
            get { return _queryName; }
            set
            {
                _queryName = value; 
                NotifyPropertyChanged("QueryName");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
