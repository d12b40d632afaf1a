/*
 * Holds one selectable row of value-sheet data (a currency choice, database and file details, a
 * description, a selection flag and an index) as a COM-visible object. Every property setter
 * raises PropertyChanged through NotifyPropertyChanged, so subscribers learn of each change. No
 * setter validates or compares, so assigning the same value again still raises the event. Unset
 * fields keep their defaults: null strings, zero ints, false and DateTime.MinValue.
 */
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// ComVisible(true) with an AutoDual class interface lets COM clients reach the public
    /// properties and methods through a generated dual interface, by either early-bound or
    /// late-bound calls.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class TalvedexESVAValueSheetNames : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is attached;
        /// with none, the call does nothing. Each literal passed in must match its property name
        /// exactly for name-based listeners to match it, so renaming a property means renaming its
        /// literal too.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private CurrencyNames _SelectCurrencyItem;
        /// <summary>
        /// The selected currency is stored as a plain reference and is not checked against
        /// sCurrencyCode or sCurrencyCountryAndCode, so the code that sets these properties must
        /// keep them consistent.
        /// </summary>
        public CurrencyNames SelectCurrencyItem
        {
            get
            {
                return _SelectCurrencyItem;
            }
            set
            {
                _SelectCurrencyItem = value;
                NotifyPropertyChanged("SelectCurrencyItem");
            }
        }

        private string _sDatabase;
        public string sDatabase
        {
            get
            {
                return _sDatabase;
            }
            set
            {
                _sDatabase = value;
                NotifyPropertyChanged("sDatabase");
            }
        }

        private System.DateTime _dtDate;
        public System.DateTime dtDate
        {
            get
            {
                return _dtDate;
            }
            set
            {
                _dtDate = value;
                NotifyPropertyChanged("dtDate");
            }
        }

        private System.DateTime _dtFileDateTime;
        public System.DateTime dtFileDateTime
        {
            get
            {
                return _dtFileDateTime;
            }
            set
            {
                _dtFileDateTime = value;
                NotifyPropertyChanged("dtFileDateTime");
            }
        }

        private string _sFilename;
        public string sFilename
        {
            get
            {
                return _sFilename;
            }
            set
            {
                _sFilename = value;
                NotifyPropertyChanged("sFilename");
            }
        }

        private string _sDescription;
        public string sDescription
        {
            get
            {
                return _sDescription;
            }
            set
            {
                _sDescription = value;
                NotifyPropertyChanged("sDescription");
            }
        }

        private string _sCurrencyCode;
        public string sCurrencyCode
        {
            get
            {
                return _sCurrencyCode;
            }
            set
            {
                _sCurrencyCode = value;
                NotifyPropertyChanged("sCurrencyCode");
            }
        }

        private string _sCurrencyCountryAndCode;
        public string sCurrencyCountryAndCode
        {
            get
            {
                return _sCurrencyCountryAndCode;
            }
            set
            {
                _sCurrencyCountryAndCode = value;
                NotifyPropertyChanged("sCurrencyCountryAndCode");
            }
        }

        private bool _BSelected;
        /// <summary>
        /// The selection flag and the value-set index are plain values. PiValueSetIndex accepts any
        /// int, including negative ones, because the setter does no range check.
        /// </summary>
        public bool BSelected
        {
            get
            {
                return _BSelected;
            }
            set
            {
                _BSelected = value;
                NotifyPropertyChanged("BSelected");
            }
        }

        private int _PiValueSetIndex;
        public int PiValueSetIndex
        {
            get
            {
                return _PiValueSetIndex;
            }
            set
            {
                _PiValueSetIndex = value;
                NotifyPropertyChanged("PiValueSetIndex");
            }
        }
    }
}
