/*
 * Holds four header values, two integers and two strings, and raises PropertyChanged with the
 * property's name after each assignment so bound views update. Like the other classes here it is
 * exposed to COM through an AutoDual class interface, so its public member list forms part of that
 * interface.
 */
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Gap Chart Header
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MelvirixGapChartVehicleHeader : System.ComponentModel.INotifyPropertyChanged
    {
        #region Private Methods
        // Create the OnPropertyChanged method to raise the event
        /// <summary>
        /// property change method
        /// </summary>
        /// <param name="info">notify sMessage</param>
        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null and nothing is raised; the name passed must
            // match the property exactly for bindings to refresh.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Both integers default to 0 and are stored without any range check.
        /// </summary>
        private int _iDBIType;
        public int iDBIType
        {
            get
            {
                return _iDBIType;
            }
            set
            {
                this._iDBIType = value;
                this.NotifyPropertyChanged("iDBIType");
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
                this._lSchemaID = value;
                this.NotifyPropertyChanged("lSchemaID");
            }
        }
        /// <summary>
        /// sAbbrHeader and sFullHeader are independent: setting one does not fill in the other, and
        /// both start as null.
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
                this._sAbbrHeader = value;
                this.NotifyPropertyChanged("sAbbrHeader");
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
                this._sFullHeader = value;
                this.NotifyPropertyChanged("sFullHeader");
            }
        }
        /// <summary>
        /// Raised synchronously from each setter, after the new value is stored.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion Private Methods
    }
}
