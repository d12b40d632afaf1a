/*
 * Holds seven values for one header entry on top of the inherited dialog settings, for COM clients
 * through an AutoDual interface and for .NET data binding. Each setter stores its value and then
 * calls the private NotifyPropertyChanged, which raises the event declared here and then the base
 * event, so listeners on either event see each change. Inherited setters call the base method, so
 * they reach only the base event.
 */
using System;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    /**
    * Contains the definition of the BMWFVAAHeaderInformation Class.
    */
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class BMWFVAAHeaderInformation : BMWFVAASettings
    {
        #region
        /// <summary>
        /// This hides the base event rather than overriding it. Handlers attached through
        /// INotifyPropertyChanged or a BMWFVAASettings reference sit on the base event, which only
        /// the inherited properties raise. The properties below raise both this event, which is
        /// reached through a BMWFVAAHeaderInformation reference, and the base event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Marked private new, so it replaces the protected base method only for calls made inside
        /// this class. The local event fires before the base one, so a handler attached to both
        /// sees the same name twice, the local one first.
        /// </summary>
        private new void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
            base.NotifyPropertyChanged(info);
        }
        #endregion
        /// <summary>
        /// Backing fields start as false, null and 0 until a setter runs. Nothing here validates
        /// them, so negative indexes or widths are stored as given.
        /// </summary>
        private bool _bSelected;
        private string _sText;
        private int _lMainItemIndex;
        private int _lRCIItemIndex;
        private int _lColumnWidth;
        private int _iDataType;
        private int _lSchemaID;

        #region    //get and set data character
        public bool BSelected
        {
            get { return _bSelected; }
            set
            {
                // No equality check is made, so assigning the current value again still produces
                // both notifications.
                _bSelected=value;
                NotifyPropertyChanged("BSelected");
            }
        }
        public string SText
        {
            get { return _sText; }
            set
            {
                _sText=value;
                NotifyPropertyChanged("SText");
            }
        }
        public int LMainItemIndex
        {
            get { return _lMainItemIndex; }
            set
            {
                _lMainItemIndex =value;
                NotifyPropertyChanged("LMainItemIndex");
            }
        }
        public int LRCIItemIndex
        {
            get { return _lRCIItemIndex; }
            set
            {
                _lRCIItemIndex = value;
                NotifyPropertyChanged("LRCIItemIndex");
            }
        }
        public int LColumnWidth
        {
            get { return _lColumnWidth; }
            set
            {
                _lColumnWidth = value;
                NotifyPropertyChanged("LColumnWidth");
            }
        }
        public int IDataType
        {
            get { return _iDataType; }
            set
            {
                _iDataType =value;
                NotifyPropertyChanged("IDataType");
            }
        }
        public int LSchemaID
        {
            get { return _lSchemaID; }
            set
            {
                _lSchemaID = value;
                NotifyPropertyChanged("LSchemaID");
            }
        }
        #endregion
        }

  

}
