/*
 * Holds one selectable pairing of a Specs field and a Vols field, identified by two long IDs plus
 * a display text, for a list the UI binds to. Each setter stores the new value and then raises
 * PropertyChanged with that property's name, so a bound view refreshes. Setters raise the event
 * even when the value is unchanged, and no value is validated.
 */
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    /// <summary>
    /// Used to select a pair of matching Specs and Vols fields
    /// </summary>
    public class MatchFieldsData : INotifyPropertyChanged
    {
        private bool _bSelected;
        private string _sFullText;
        private long _lSpecsID;
        private long _lVolsID;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. The info argument must equal the
        /// property name exactly, or bindings to that property will not update.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public bool Selected
        {
            get { return _bSelected; }
            set
            {
                _bSelected = value;
                NotifyPropertyChanged("Selected");
            }
        }

        public long SpecsID
        {
            get { return _lSpecsID; }
            set
            {
                _lSpecsID = value;
                NotifyPropertyChanged("SpecsID");
            }
        }

        public long VolsID
        {
            get { return _lVolsID; }
            set
            {
                _lVolsID = value;
                NotifyPropertyChanged("VolsID");
            }
        }

        public string FullText
        {
            get { return _sFullText; }
            set
            {
                _sFullText = value;
                NotifyPropertyChanged("FullText");
            }
        }
    }
}
