/*
 * Describes one value-sheet entry for binding and COM: file name, description, timestamp, currency
 * data, a selection flag and an index. Each setter stores its value and raises PropertyChanged
 * with the property's name, and no field is derived from or checked against another.
 */
using System;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    /**
    * Class that contains the details of the value sheets in the config file
    */
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BMWFVAAValueSheetNames : INotifyPropertyChanged
    {
        #region
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        /// <summary>
        /// Holds a reference to a CurrencyNames item. Replacing it raises SelectCurrencyItem, but
        /// this class does not listen to the item, so changes inside it raise nothing here.
        /// </summary>
        private CurrencyNames _SelectCurrencyItem;
        /// <summary>
        /// DateTime is a value type, so an entry that was never given a time reads
        /// DateTime.MinValue rather than null.
        /// </summary>
        private DateTime _dtFileDateTime;
        private string _sFilename;
        private string _sDescription;
        /// <summary>
        /// sCurrencyCode and sCurrencyCountryAndCode are set separately and are not kept in step
        /// with SelectCurrencyItem.
        /// </summary>
        private string _sCurrencyCode;
        private string _sCurrencyCountryAndCode;
        /// <summary>
        /// This is a per-entry flag; nothing here clears it on other entries, so several entries
        /// can be selected at once.
        /// </summary>
        private bool _BSelected;
        /// <summary>
        /// Any int is stored, and the value is 0 until set.
        /// </summary>
        private int _PiValueSetIndex;

        #region get and set data
        public CurrencyNames SelectCurrencyItem {
            get { return _SelectCurrencyItem; }
            set
            {
                _SelectCurrencyItem = value;
                NotifyPropertyChanged("SelectCurrencyItem");
            }
        }
        public DateTime dtFileDateTime {
            get { return _dtFileDateTime; }
            set
            {
                _dtFileDateTime = value;
                NotifyPropertyChanged("dtFileDateTime");
            }
        
        }
        public string sFilename {
            get { return _sFilename; }
            set {
                _sFilename = value;
                NotifyPropertyChanged("sFilename");
            }
        }
        public string sDescription {
            get { return  _sDescription; }
            set
            {
                _sDescription = value;
                NotifyPropertyChanged("sDescription");
            }
        }
        public string sCurrencyCode {
            get { return   _sCurrencyCode; }
            set
            {
                _sCurrencyCode = value;
                NotifyPropertyChanged("sCurrencyCode");
            }
        }
        public string sCurrencyCountryAndCode {
            get { return   _sCurrencyCountryAndCode; }
            set
            {
                _sCurrencyCountryAndCode = value;
                NotifyPropertyChanged("sCurrencyCountryAndCode");
            
            }
        }
        public bool BSelected {
            get { return   _BSelected; } 
            set
            {
                _BSelected =value;
                NotifyPropertyChanged("BSelected"); 
            }
        }
        public int PiValueSetIndex {
             get { return   _PiValueSetIndex; }
             set
            {
                _PiValueSetIndex = value;
                NotifyPropertyChanged("PiValueSetIndex"); 
            }
        }
        #endregion
       }

}
