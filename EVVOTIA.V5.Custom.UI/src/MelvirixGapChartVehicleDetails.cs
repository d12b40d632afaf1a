/*
 * Holds a flat set of values for one record: two integer identifiers, twelve float price fields in
 * plain, adjusted and user variants, and ten strings. Every public property is a field-backed
 * get/set pair whose setter stores the value and then raises PropertyChanged with the property's
 * name, so bound views or COM clients listening for the event refresh. No setter validates,
 * converts or compares values, and nothing links one price to another, so any derivation happens
 * in callers. ComVisible with an AutoDual class interface exposes all public members to COM, so
 * adding, removing or reordering them changes the interface layout early-bound clients depend on.
 */
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Vehicle Details
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MelvirixGapChartVehicleDetails : System.ComponentModel.INotifyPropertyChanged
    {
        #region Private Methods
        // Create the OnPropertyChanged method to raise the event
        /// <summary>
        /// property change method
        /// </summary>
        /// <param name="info">notify information</param>
        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null and the call does nothing. The string passed
            // must equal the property name exactly, since binding targets match on it and a
            // mismatch leaves them showing the old value.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Ints default to 0 and are never checked, so an assigned 0 cannot be told apart from one
        /// never set.
        /// </summary>
        private int _lUID;
        public int lUID
        {
            get
            {
                return _lUID;
            }
            set
            {
                // The event is raised after the store, so a handler reading lUID sees the new
                // value; it fires on every assignment, even when the value is unchanged.
                this._lUID = value;
                this.NotifyPropertyChanged("lUID");
            }
        }
        private int _lDataGroupNum;
        public int lDataGroupNum
        {
            get
            {
                return _lDataGroupNum;
            }
            set
            {
                this._lDataGroupNum = value;
                this.NotifyPropertyChanged("lDataGroupNum");
            }
        }
        /// <summary>
        /// Single-precision float: near 12345.67 the step between floats is 2^-10, so 12345.67 is
        /// held as 12345.669921875, and sums of such prices can drift by small fractions.
        /// </summary>
        private float _fPrice;
        public float fPrice
        {
            get
            {
                return _fPrice;
            }
            set
            {
                this._fPrice = value;
                this.NotifyPropertyChanged("fPrice");
            }
        }
        /// <summary>
        /// Adjusted and base variants are independent fields; setting fPrice does not update
        /// fAdjustedPrice or any other price, so callers must set each one they need.
        /// </summary>
        private float _fAdjustedPrice;
        public float fAdjustedPrice
        {
            get
            {
                return _fAdjustedPrice;
            }
            set
            {
                this._fAdjustedPrice = value;
                this.NotifyPropertyChanged("fAdjustedPrice");
            }
        }
        private float _fBasePrice;
        public float fBasePrice
        {
            get
            {
                return _fBasePrice;
            }
            set
            {
                this._fBasePrice = value;
                this.NotifyPropertyChanged("fBasePrice");
            }
        }
        private float _fAdjustedBasePrice;
        public float fAdjustedBasePrice
        {
            get
            {
                return _fAdjustedBasePrice;
            }
            set
            {
                this._fAdjustedBasePrice = value;
                this.NotifyPropertyChanged("fAdjustedBasePrice");
            }
        }
        /// <summary>
        /// Wholesale values follow the same pattern: the setter stores exactly what it is given,
        /// including negative, NaN or infinite floats, with no rounding.
        /// </summary>
        private float _fWholesalePrice;
        public float fWholesalePrice
        {
            get
            {
                return _fWholesalePrice;
            }
            set
            {
                this._fWholesalePrice = value;
                this.NotifyPropertyChanged("fWholesalePrice");
            }
        }
        private float _fAdjustedWholesalePrice;
        public float fAdjustedWholesalePrice
        {
            get
            {
                return _fAdjustedWholesalePrice;
            }
            set
            {
                this._fAdjustedWholesalePrice = value;
                this.NotifyPropertyChanged("fAdjustedWholesalePrice");
            }
        }
        /// <summary>
        /// The fUser group mirrors the six price fields above one for one but is stored separately,
        /// so both sets can hold different values at once.
        /// </summary>
        private float _fUserPrice;
        public float fUserPrice
        {
            get
            {
                return _fUserPrice;
            }
            set
            {
                this._fUserPrice = value;
                this.NotifyPropertyChanged("fUserPrice");
            }
        }
        private float _fUserAdjustedPrice;
        public float fUserAdjustedPrice
        {
            get
            {
                return _fUserAdjustedPrice;
            }
            set
            {
                this._fUserAdjustedPrice = value;
                this.NotifyPropertyChanged("fUserAdjustedPrice");
            }
        }
        private float _fUserBasePrice;
        public float fUserBasePrice
        {
            get
            {
                return _fUserBasePrice;
            }
            set
            {
                this._fUserBasePrice = value;
                this.NotifyPropertyChanged("fUserBasePrice");
            }
        }
        private float _fUserAdjustedBasePrice;
        public float fUserAdjustedBasePrice
        {
            get
            {
                return _fUserAdjustedBasePrice;
            }
            set
            {
                this._fUserAdjustedBasePrice = value;
                this.NotifyPropertyChanged("fUserAdjustedBasePrice");
            }
        }
        private float _fUserWholesalePrice;
        public float fUserWholesalePrice
        {
            get
            {
                return _fUserWholesalePrice;
            }
            set
            {
                this._fUserWholesalePrice = value;
                this.NotifyPropertyChanged("fUserWholesalePrice");
            }
        }
        private float _fUserAdjustedWholesalePrice;
        public float fUserAdjustedWholesalePrice
        {
            get
            {
                return _fUserAdjustedWholesalePrice;
            }
            set
            {
                this._fUserAdjustedWholesalePrice = value;
                this.NotifyPropertyChanged("fUserAdjustedWholesalePrice");
            }
        }
        /// <summary>
        /// Strings start as null until assigned, and every string setter accepts null or empty
        /// without complaint.
        /// </summary>
        private string _sCountry;
        public string sCountry
        {
            get
            {
                return _sCountry;
            }
            set
            {
                this._sCountry = value;
                this.NotifyPropertyChanged("sCountry");
            }
        }
        private string _sMake;
        public string sMake
        {
            get
            {
                return _sMake;
            }
            set
            {
                this._sMake = value;
                this.NotifyPropertyChanged("sMake");
            }
        }
        private string _sModel;
        public string sModel
        {
            get
            {
                return _sModel;
            }
            set
            {
                this._sModel = value;
                this.NotifyPropertyChanged("sModel");
            }
        }
        private string _sVersionName;
        public string sVersionName
        {
            get
            {
                return _sVersionName;
            }
            set
            {
                this._sVersionName = value;
                this.NotifyPropertyChanged("sVersionName");
            }
        }
        /// <summary>
        /// sNoDoors and sMaxPowerHP are kept as text, so no numeric parsing or range check happens
        /// here; a caller wanting numbers must parse them.
        /// </summary>
        private string _sNoDoors;
        public string sNoDoors
        {
            get
            {
                return _sNoDoors;
            }
            set
            {
                this._sNoDoors = value;
                this.NotifyPropertyChanged("sNoDoors");
            }
        }
        private string _sBodyType;
        public string sBodyType
        {
            get
            {
                return _sBodyType;
            }
            set
            {
                this._sBodyType = value;
                this.NotifyPropertyChanged("sBodyType");
            }
        }
        private string _sFuelType;
        public string sFuelType
        {
            get
            {
                return _sFuelType;
            }
            set
            {
                this._sFuelType = value;
                this.NotifyPropertyChanged("sFuelType");
            }
        }
        private string _sMaxPowerHP;
        public string sMaxPowerHP
        {
            get
            {
                return _sMaxPowerHP;
            }
            set
            {
                this._sMaxPowerHP = value;
                this.NotifyPropertyChanged("sMaxPowerHP");
            }
        }
        /// <summary>
        /// sPriceCurrency is a plain string stored apart from the price fields; nothing here ties
        /// it to them or converts between currencies.
        /// </summary>
        private string _sPriceCurrency;
        public string sPriceCurrency
        {
            get
            {
                return _sPriceCurrency;
            }
            set
            {
                this._sPriceCurrency = value;
                this.NotifyPropertyChanged("sPriceCurrency");
            }
        }
        private string _sVehicleDesc;
        public string sVehicleDesc
        {
            get
            {
                return _sVehicleDesc;
            }
            set
            {
                this._sVehicleDesc = value;
                this.NotifyPropertyChanged("sVehicleDesc");
            }
        }
        /// <summary>
        /// Raised by every setter through NotifyPropertyChanged; handlers run synchronously on the
        /// thread that assigned the property.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion Private Methods
    }
}
