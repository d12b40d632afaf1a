/*
 * Holds one database date as text and raises PropertyChanged on every assignment, so a bound view
 * refreshes whenever DatabaseDate is set, even to the same value.
 */
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class AllowDatabaseDate : INotifyPropertyChanged
    {
        private string _dbDate;
        public string DatabaseDate
        {
            get => _dbDate;
            set
            {
                _dbDate = value;
                NotifyPropertyChanged("DatabaseDate");
            }
        }

        #region Notification Event

		protected void NotifyPropertyChanged(string info)
		{
			// The event is null while nothing has subscribed.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
