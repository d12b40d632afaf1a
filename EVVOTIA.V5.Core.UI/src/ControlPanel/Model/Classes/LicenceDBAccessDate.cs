/*
 * Holds one row of database information as five text values (a name, a date, two incentive fields
 * and a colour-and-trim field) and raises PropertyChanged after each setter stores its value, so a
 * bound view can refresh that cell. Setters store whatever string they get, including null, with
 * no checks or conversion.
 */
using System.ComponentModel;
namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class LicenceDBAccessDate : INotifyPropertyChanged
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods

        /// <summary>
        /// Occur when Property of list item gets changed.
        /// </summary>
        /// <param name="info">property name</param>
       
        protected void NotifyPropertyChanged(string info)
        {
            // The event is null while no handler is attached, so the check skips raising it rather
            // than throwing; notification happens only after the backing field has already been
            // updated.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
               
            }
        }
        #endregion

        #region Variables
        /// <summary>
        /// These fields start as null until a setter runs, so a freshly created row shows empty
        /// values to any binding.
        /// </summary>
        string _dbName;
        string _dbDate;
        string _publicIncentives;
        string _dealerIncentives;
        string _colourAndTrim;
        #endregion

        #region Properties
        /// <summary>
        /// Setters raise the event even when the new value equals the old one, so each assignment
        /// produces exactly one notification.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                return this._dbName;
            }
            set
            {
                this._dbName = value;
                NotifyPropertyChanged("DatabaseName");
            }
        }
        public string LicDatabaseDate
        {
            get
            {
                return this._dbDate;
            }
            set
            {
                this._dbDate = value;
                NotifyPropertyChanged("DatabaseDate");
            }
        }
        public string PublicIncentives
        {
            get
            {
                return this._publicIncentives;
            }
            set
            {
                this._publicIncentives = value;
                NotifyPropertyChanged("PublicIncentives");

            }
        }
        public string DealerIncentives
        {
            get
            {
                return this._dealerIncentives;
            }
            set
            {
                this._dealerIncentives = value;
                NotifyPropertyChanged("DealerIncentives");

            }
        }
        public string ColourAndTrim
        {
            get
            {
                return this._colourAndTrim;
            }
            set
            {
                this._colourAndTrim = value;
                NotifyPropertyChanged("ColourAndTrim");

            }
        }
        #endregion
    }
}
