/*
 * Holds one selectable weight qualifier description, with a full text and a local text under an
 * int Id, as an item for a bound UI list. Every setter stores its value and then raises
 * PropertyChanged with the matching property name, whether or not the value changed. Nothing is
 * validated, and the texts may be null.
 */
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    /// <summary>
    /// Used to select Local or Full Weight Qualifier Descriptions
    /// </summary>
    public class VolumeWeightQD : INotifyPropertyChanged
    {
        private bool _bSelected;
        private string _sFullText;
        private string _sLocal;
        private int _id;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires only when a handler is subscribed. The name passed in must match a property
        /// exactly, as each setter below does, or the bound view will not refresh.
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

        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                NotifyPropertyChanged("Id");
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

        public string Local
        {
            get { return _sLocal; }
            set
            {
                _sLocal = value;
                NotifyPropertyChanged("Local");
            }
        }
    }
}
