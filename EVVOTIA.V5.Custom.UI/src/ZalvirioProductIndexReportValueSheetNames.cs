/*
 * Describes one bindable entry carrying a selected currency object, database and file names, a
 * description, two currency strings, two timestamps, a selection flag and an index. It is also
 * exposed to COM. Every setter stores its value and raises PropertyChanged under the property's
 * exact name. The properties are independent of one another: setting one never updates another.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Uses the same COM exposure as the settings class: an auto-dual class interface visible to
    /// COM callers.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisibleAttribute(true)]
    public class ZalvirioProductIndexReportValueSheetNames : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no handler is attached, nothing is raised, so assignments made before binding cost
        /// nothing beyond the store.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Assigning a CurrencyNames object here leaves sCurrencyCode and sCurrencyCountryAndCode
        /// unchanged. Callers must set those separately if they need to match.
        /// </summary>
        private CurrencyNames _SelectCurrencyItem;
        public CurrencyNames SelectCurrencyItem
        {
            get { return _SelectCurrencyItem; }
            set { _SelectCurrencyItem = value; NotifyPropertyChanged("SelectCurrencyItem"); }
        }

        private string _sDatabase;
        public string sDatabase
        {
            get { return _sDatabase; }
            set { _sDatabase = value; NotifyPropertyChanged("sDatabase"); }
        }

        /// <summary>
        /// DateTime is a value type, so this and dtFileDateTime hold DateTime.MinValue until they
        /// are assigned.
        /// </summary>
        private DateTime _dtDate;
        public DateTime dtDate
        {
            get { return _dtDate; }
            set { _dtDate = value; NotifyPropertyChanged("dtDate"); }
        }

        private DateTime _dtFileDateTime;
        public DateTime dtFileDateTime
        {
            get { return _dtFileDateTime; }
            set { _dtFileDateTime = value; NotifyPropertyChanged("dtFileDateTime"); }
        }

        private string _sFilename;
        public string sFilename
        {
            get { return _sFilename; }
            set { _sFilename = value; NotifyPropertyChanged("sFilename"); }
        }

        private string _sDescription;
        public string sDescription
        {
            get { return _sDescription; }
            set { _sDescription = value; NotifyPropertyChanged("sDescription"); }
        }

        private string _sCurrencyCode;
        public string sCurrencyCode
        {
            get { return _sCurrencyCode; }
            set { _sCurrencyCode = value; NotifyPropertyChanged("sCurrencyCode"); }
        }

        private string _sCurrencyCountryAndCode;
        public string sCurrencyCountryAndCode
        {
            get { return _sCurrencyCountryAndCode; }
            set { _sCurrencyCountryAndCode = value; NotifyPropertyChanged("sCurrencyCountryAndCode"); }
        }

        /// <summary>
        /// Raises the event on every set, including repeated assignments of the same bool.
        /// </summary>
        private bool _BSelected;
        public bool BSelected
        {
            get { return _BSelected; }
            set { _BSelected = value; NotifyPropertyChanged("BSelected"); }
        }

        /// <summary>
        /// Plain int storage with no range check: negative or out-of-range values are accepted and
        /// reported as they are.
        /// </summary>
        private int _PiValueSetIndex;
        public int PiValueSetIndex
        {
            get { return _PiValueSetIndex; }
            set { _PiValueSetIndex = value; NotifyPropertyChanged("PiValueSetIndex"); }
        }
    }
}
