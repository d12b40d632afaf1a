/*
 * Holds one selectable named entry with an int date. Only the name setter notifies listeners, so
 * changes to lDate or bSelected are not announced through PropertyChanged.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    [ComVisibleAttribute(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DradeRioVolumesReportsVolumes : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        /// <summary>
        /// The setter raises no notification, so bound views do not refresh when the date changes.
        /// </summary>
        public int lDate
        {
            get { return _lDate; }
            set { _lDate = value; }
        }

        public string sName
        {
            get { return _sName; }
            // Raises "Name" rather than "sName", so listeners must match that string.
            set { _sName = value; NotifyPropertyChanged("Name"); }
        }

        /// <summary>
        /// Like lDate, changing the selection flag notifies no one.
        /// </summary>
        public bool bSelected
        {
            get { return _bSelected; }
            set { _bSelected = value; }
        }

        private int _lDate;
        private string _sName;
        private bool _bSelected;

    }

}
