/*
 * Defines three COM-visible records that raise PropertyChanged: currency entries, incentive list
 * rows and dated volume entries. Most setters just store the value and notify. The exceptions
 * carry the logic. CurrencyNames.SDisplayName builds its text from the country name and ISO
 * abbreviation, and SISOAbbr accepts only three-character values. VolumesInfo.Date converts to and
 * from the integer LDate in yyyyMMdd form, padding a zero month or day before parsing.
 */
using System;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Currency Names
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]


    public class CurrencyNames : INotifyPropertyChanged
    {
       public event PropertyChangedEventHandler PropertyChanged;
       /// <summary>
       /// Private here, unlike the protected helpers in the other classes, so only CurrencyNames
       /// itself can raise its events.
       /// </summary>
       private void NotifyPropertyChanged(String info)
       {
           if (PropertyChanged != null)
               PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

       /// <summary>
       /// _sDisplayName
       /// </summary>
       private string _sDisplayName;
       public string SDisplayName
       {
           // Built on each read from the two other properties. For example, SCountryName "Japan"
           // and SISOAbbr "JPY" give "Japan (JPY)". A null part concatenates as empty text.
           // Changing SCountryName or SISOAbbr raises no SDisplayName notification, so a bound
           // display name refreshes only when SDisplayName itself is assigned.
           get { return SCountryName + " (" + SISOAbbr + ")"; }
           set
           {
               _sDisplayName = value;
               NotifyPropertyChanged("SDisplayName");

           }
       }

       /// <summary>
       /// Country Name
       /// </summary>
        private string _sCountryName;
        /// <summary>
        /// SCountryName
        /// </summary>
        public string SCountryName
        {
           get { return _sCountryName;  }
           set
           {
               _sCountryName = value;
               NotifyPropertyChanged("SCountryName");
           }
        }

       /// <summary>
       /// Country Code
       /// </summary>
        private string _sCountryCode;
        /// <summary>
        /// SCountryCode
        /// </summary>
        public string SCountryCode
        {
            get { return _sCountryCode; }
            set
            {
                _sCountryCode = value;
                NotifyPropertyChanged("SCountryCode");
            }
        }

        /// <summary>
        /// _sISOAbbr
        /// </summary>
        private string _sISOAbbr;
        /// <summary>
        /// SISOAbbr
        /// </summary>
        public string SISOAbbr
        {
            get 
            {
                return _sISOAbbr; 
            }
            set 
            {
                // A null value, or one whose length is not exactly 3, leaves the previous
                // abbreviation in place. "EURO", for example, is ignored. Only the length is
                // checked, so "12a" is accepted. The notification is raised either way, so bound
                // views re-read whichever value was kept.
                if (value != null)
                {
                    if (value.Length == 3)
                    {
                        _sISOAbbr = value;
                    }
                }

                NotifyPropertyChanged("SISOAbbr");
            }
        }

        /// <summary>
        /// _fRate
        /// </summary>
        private double _fRate;
        /// <summary>
        /// Conversion Rate
        /// </summary>
        public double FRate
        {
            // FRate is a double, and FRates below is a separate float. Nothing links them or
            // FRatesText, so each has to be set on its own.
            get { return _fRate; }
            set
            {
                _fRate = value;
                NotifyPropertyChanged("FRate");
            }
        }

        /// <summary>
        /// _fRates
        /// </summary>
        private float _fRates;
        /// <summary>
        /// Conversion FRates
        /// </summary>
        public float FRates
        {
            get { return _fRates; }
            set
            {
                _fRates = value;
                NotifyPropertyChanged("FRates");
            }
        }

        private string _FRatesText;
        public string FRatesText
        {
            get { return _FRatesText; }
            set
            {
                _FRatesText = value;
                NotifyPropertyChanged("FRatesText");
            }
        }

        /// <summary>
        /// KeyID
        /// </summary>
        public int KeyID;
    }

    /// <summary>
    /// Incentives List
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class IncentivesList : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        /// <summary>
        /// INotifyPropertyChanged Members
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// NotifyPropertyChanged
        /// </summary>
        /// <param name="info"></param>
        protected void NotifyPropertyChanged(String info)
        {
            // Skips raising when there are no subscribers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        #region Properties
        /// <summary>
        /// Plain stored values. Ranking, output row and schema ID take any int with no range check.
        /// </summary>
        private bool _bItem;
        public bool BItem
        {
            get { return _bItem; }
            set
            {
                _bItem = value;
                NotifyPropertyChanged("BItem");
            }
        }

        private bool _bOutput;
        public bool BOutput
        {
            get { return _bOutput; }
            set
            {
                _bOutput = value;
                NotifyPropertyChanged("BOutput");
            }
        }

        private int _iRanking;
        public int IRanking
        {
            get { return _iRanking; }
            set
            {
                _iRanking = value;
                NotifyPropertyChanged("IRanking");
            }
        }

        private int _lOutputRow;
        public int LOutputRow
        {
            get { return _lOutputRow; }
            set
            {
                _lOutputRow = value;
                NotifyPropertyChanged("LOutputRow");
            }
        }

        private int _lSchemaID;
        public int LSchemaID
        {
            get { return _lSchemaID; }
            set
            {
                _lSchemaID = value;
                NotifyPropertyChanged("LSchemaID");
            }
        }

        private string _sAllowedValue;
        public string SAllowedValue
        {
            get { return _sAllowedValue; }
            set
            {
                _sAllowedValue = value;
                NotifyPropertyChanged("SAllowedValue");
            }
        }

        private string _sTranslation;
        public string STranslation
        {
            get { return _sTranslation; }
            set
            {
                _sTranslation = value;
                NotifyPropertyChanged("STranslation");
            }
        }
        #endregion
    }

    /// <summary>
    /// Volumes Information
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class VolumesInfo : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        /// <summary>
        /// INotifyPropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// NotifyPropertyChanged
        /// </summary>
        /// <param name="info"></param>
        private void NotifyPropertyChanged(String info)
        {
            // Private, as in CurrencyNames, so only this class raises its events.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        /// <summary>
        /// DateTime instance property that holds the lDate value
        /// </summary>
        private DateTime _date;

        /// <summary>
        /// Date Property
        /// </summary>
        public DateTime Date
        {
            get
            {
                try
                {
                    // LDate holds yyyyMMdd as an int. A zero month and day is padded first, so
                    // yyyy0000 becomes yyyy0100. A zero day is then padded too, so yyyy0100
                    // becomes yyyy0101 and yyyyMM00 becomes yyyyMM01.
                    int lDate = _lDate % 10000 == 0 ? _lDate + 100 : _lDate;
                    int lDay = lDate % 100 == 0 ? lDate + 1 : lDate;

                    // ParseExact needs exactly eight digits forming a real date. LDate 0 pads to
                    // 101, which fails, and so does a month of 13. Any such failure lands in the
                    // catch and returns new DateTime(), which is DateTime.MinValue.
                    return DateTime.ParseExact(lDay.ToString(), "yyyyMMdd",
                                                        System.Globalization.CultureInfo.InvariantCulture,
                                                        System.Globalization.DateTimeStyles.None);
                }
                catch (Exception) { return new DateTime(); }
            }
            set
            {
                _date = value;
                // Packs the date as year*10000 + month*100 + day. A year below 1000 gives fewer
                // than eight digits, so the getter cannot parse it back and returns
                // DateTime.MinValue. The LDate setter raises LDate before Date is raised here.
                LDate = value.Year * 10000 + value.Month * 100 + value.Day;
                NotifyPropertyChanged("Date");
            }
        }

        /// <summary>
        /// Formatted values
        /// </summary>
        public string FormattedDate
        {
            get
            {
                // "d" is the short-date pattern of the current culture, so the text varies by
                // locale. FormattedDate raises no notification of its own.
                return this.Date.ToString("d");
            }
        }


        #region Properties
        private bool _bSelected;
        public bool BSelected
        {
            get { return _bSelected; }
            set
            {
                _bSelected = value;
                NotifyPropertyChanged("BSelected");
            }
        }

        private int _iCell;
        public int ICell
        {
            get { return _iCell; }
            set
            {
                _iCell = value;
                NotifyPropertyChanged("ICell");
            }
        }

        private int _lDate;
        public int LDate
        {
            get { return _lDate; }
            set
            {
                // Date reads LDate, so setting LDate directly changes what Date returns, but only
                // LDate is announced here and Date is not.
                _lDate = value;
                NotifyPropertyChanged("LDate");
            }
        }

        private int _lSchemaID;
        public int LSchemaID
        {
            get { return _lSchemaID; }
            set
            {
                _lSchemaID = value;
                NotifyPropertyChanged("LSchemaID");
            }
        }

        private int _iDataType;
        public int IDataType
        {
            get { return _iDataType; }
            set
            {
                _iDataType = value;
                NotifyPropertyChanged("IDataType");
            }
        }

        private int _lRCIItemIndex;
        public int LRCIItemIndex
        {
            get { return _lRCIItemIndex; }
            set
            {
                _lRCIItemIndex = value;
                NotifyPropertyChanged("LRCIItemIndex");
            }
        }

        private string _sName;
        public string SName
        {
            get { return _sName; }
            set
            {
                _sName = value;
                NotifyPropertyChanged("SName");
            }
        }
        #endregion
    }
}
