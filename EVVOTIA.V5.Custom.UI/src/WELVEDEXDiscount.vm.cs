/*
 * Holds one vehicle's discount and incentive entry for data binding, and each property setter
 * raises PropertyChanged. The discount and incentive setters parse text that may end in the
 * current culture's percent symbol, then store the parsed number as text with the symbol put back.
 * A bit mask records which of the two values parsed: 0x1 for discount and 0x2 for incentive. A
 * failed parse clears that bit and throws FormatException. The constructor routes discount and
 * incentive through these setters, so non-numeric text makes construction throw.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace EVVOTIA.V5.Custom.UI
{
    public class WELVEDEXDiscountVehicleDetails : INotifyPropertyChanged
    {
        /// <summary>
        /// Bit mask of parsed values: 1 means discount only, 2 means incentive only, 3 means both.
        /// </summary>
        private int _iValidVehicle;
        private string _sDiscount;
        private string _sIncentive;
        private string _sUID;
        private string _sModel;
        private string _sMake;
        private string _sVersionName;
        private float _price;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips raising the event when nothing is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public WELVEDEXDiscountVehicleDetails(string sDiscount, string sIncentive, string sUID, string sMake, string sModel, string sVersionName, float price)
        {
            // Going through the setters runs parsing and sets the mask bits. The remaining fields
            // are assigned directly, so no notifications are raised for them.
            SDiscount = sDiscount;
            SIncentive = sIncentive;
            _sUID = sUID;
            _sMake = sMake;
            _sModel = sModel;
            _sVersionName = sVersionName;
            _price = price;
        }
        /// <summary>
        /// The setter replaces the whole mask, so both bits change together.
        /// </summary>
        public int iValidVehicle
        {
            get
            {
                return _iValidVehicle;
            }
            set
            {
                _iValidVehicle = value;
                NotifyPropertyChanged("iValidVehicle");
            }
        }
        public string UID
        {
            get
            {
                return _sUID;
            }
            set
            {
                _sUID = value;
                NotifyPropertyChanged("UID");
            }
        }
        public string Make
        {
            get
            {
                return _sMake;
            }
            set
            {
                _sMake = value;
                NotifyPropertyChanged("Make");
            }
        }
        public string Model
        {
            get
            {
                return _sModel;
            }
            set
            {
                _sModel = value;
                NotifyPropertyChanged("Model");
            }
        }
        public string VersionName
        {
            get
            {
                return _sVersionName;
            }
            set
            {
                _sVersionName = value;
                NotifyPropertyChanged("VersionName");
            }
        }
        public float Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                NotifyPropertyChanged("Price");
            }
        }
        public string SDiscount
        {
            get
            {
                return _sDiscount;
            }
            set
            {
                bool bSuccess = false;
                string sValueWithoutPerc = "";
                string sPerc = CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;

                // Only the last character is compared. For example, "15%" yields "15" and marks
                // the percent as present, while "%" alone leaves "", which fails to parse.
                if (value.Length > 0 && value.Substring(value.Length - 1, 1) == sPerc)
                {
                    bSuccess = true;
                    sValueWithoutPerc = value.Substring(0, value.Length - 1);
                }
                else
                {
                    sValueWithoutPerc = value;
                }

                float fValue = 0;
                // TryParse uses the current culture, matching the culture the percent symbol comes
                // from.
                if (!float.TryParse(sValueWithoutPerc, out fValue))
                {
                    // The bit is cleared only when it is set, so the subtraction never affects bit
                    // 0x2. For example, a mask of 3 becomes 2.
                    if ((iValidVehicle & 0x1) == 0x1)
                        iValidVehicle -= 1;

                    throw new FormatException();
                }
                
                // Reformatting normalizes the text. For example, "015.50%" is stored as "15.5%" in
                // a culture that uses "." as the decimal separator.
                _sDiscount = fValue.ToString();

                if (bSuccess)
                    _sDiscount = _sDiscount + sPerc;

                // Listeners are notified before the bit is set, so a handler reading iValidVehicle
                // here still sees the old mask.
                NotifyPropertyChanged("SDiscount");
                
                // The bit is added only when clear, so a repeat success cannot carry into bit 0x2.
                if ((iValidVehicle & 0x1) == 0)                
                    iValidVehicle += 1;
                
            }
        }
        public string SIncentive
        {
            get
            {
                return _sIncentive;
            }
            set
            {
                bool bSuccess = false;
                string sValueWithoutPerc = "";
                string sPerc = CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;

                if (value.Length > 0 && value.Substring(value.Length - 1, 1) == sPerc)
                {
                    bSuccess = true;
                    sValueWithoutPerc = value.Substring(0, value.Length - 1);
                }
                else
                {
                    sValueWithoutPerc = value;
                }

                float fValue = 0;
                
                if(!float.TryParse(sValueWithoutPerc, out fValue))
                {
                    // The same rule applies as for the discount, here for bit 0x2. For example, a
                    // mask of 3 becomes 1.
                    if ((iValidVehicle & 0x2) == 0x2)                    
                        iValidVehicle -= 2;
                    
                    throw new FormatException();
                }

                _sIncentive = fValue.ToString();

                if (bSuccess)
                    _sIncentive = _sIncentive + sPerc;

                NotifyPropertyChanged("SIncentive");
                
                // Adding 2 only when the bit is clear keeps the mask within 0 to 3.
                if ((iValidVehicle & 0x2) == 0)                
                    iValidVehicle += 2;
                
                
            }
        }
    }  
}
