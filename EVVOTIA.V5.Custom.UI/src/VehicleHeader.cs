/*
 * Carries one vehicle header entry (a type number, a schema identifier, and abbreviated and full
 * header text) as a COM-visible object whose setters each raise PropertyChanged with the
 * property's name.
 */
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class VehicleHeader
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires only when a handler is attached. The event is declared directly on the class, so
        /// listeners subscribe to this class's PropertyChanged rather than reaching it through
        /// INotifyPropertyChanged.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private int _iDBIType;
        public int iDBIType
        {
            get
            {
                return _iDBIType;
            }
            set
            {
                _iDBIType = value;
                NotifyPropertyChanged("iDBIType");
            }
        }

        private int _lSchemaID;
        public int lSchemaID
        {
            get
            {
                return _lSchemaID;
            }
            set
            {
                _lSchemaID = value;
                NotifyPropertyChanged("lSchemaID");
            }
        }

        /// <summary>
        /// Both header strings accept null or any text, with no trimming or length checks. Each
        /// assignment raises the event, even when the value is unchanged.
        /// </summary>
        private string _sAbbrHeader;
        public string sAbbrHeader
        {
            get
            {
                return _sAbbrHeader;
            }
            set
            {
                _sAbbrHeader = value;
                NotifyPropertyChanged("sAbbrHeader");
            }
        }

        private string _sFullHeader;
        public string sFullHeader
        {
            get
            {
                return _sFullHeader;
            }
            set
            {
                _sFullHeader = value;
                NotifyPropertyChanged("sFullHeader");
            }
        }
    }
}
