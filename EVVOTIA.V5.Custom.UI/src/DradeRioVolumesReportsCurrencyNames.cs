/*
 * Holds one country row (name, code, ISO abbreviation and a double rate) as a COM-visible object
 * whose setters report changes through PropertyChanged. Every setter stores the value and then
 * raises the event, even when the new value equals the old one.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// AutoDual makes COM generate a class interface from the public members, so COM clients can
    /// call them both through late binding and through the interface's vtable.
    /// </summary>
    [ComVisibleAttribute(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DradeRioVolumesReportsCurrencyNames : System.ComponentModel.INotifyPropertyChanged
    {
        #region public members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The notification carries "CountryName", not the property's own name, so a listener must
        /// compare against that string; the other three setters follow the same pattern.
        /// </summary>
        public string sCountryName
        {
            get { return _sCountryName; }
            set
            {
                _sCountryName = value;
                NotifyPropertyChanged("CountryName");
            }
        }
        public string sCountryCode
        {
            get { return _sCountryCode; }
            set
            {
                _sCountryCode = value;
                NotifyPropertyChanged("CountryCode");
            }
        }
        public string sISOAbbr
        {
            get { return _sISOAbbr; }
            set
            {
                _sISOAbbr = value;
                NotifyPropertyChanged("ISOAbbr");
            }
        }
        /// <summary>
        /// Raises "Rate" after storing the value; no range check is applied, so zero or negative
        /// rates pass through unchanged.
        /// </summary>
        public double fRate
        {
            get { return _fRate; }
            set
            {
                _fRate = value;
                NotifyPropertyChanged("Rate");
            }
        }
        #endregion


        #region private members
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private string _sCountryName;
        private string _sCountryCode;
	    private string _sISOAbbr;
	    private double _fRate;

	    
	    #endregion
    }
}
