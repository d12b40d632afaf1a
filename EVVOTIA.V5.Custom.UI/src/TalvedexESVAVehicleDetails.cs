/*
 * Describes a vehicle (position, identifier, country, make, model, version and generation)
 * together with an array of VehicleDefaultSelect entries, each holding one value in several forms:
 * a date, a float, an int and three strings. Both classes are COM-visible and raise
 * PropertyChanged from each scalar setter, declaring the event themselves rather than implementing
 * INotifyPropertyChanged. The array is reached only through the auto-property and the Set, Get and
 * Add methods, none of which raise PropertyChanged, and it is null until first assigned.
 */
using System;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class TalvedexESVAVehicleDetails
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private helper shared by the scalar setters below; it fires only when a handler is
        /// attached.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private int _iPosition;
        public int iPosition
        {
            get
            {
                return _iPosition;
            }
            set
            {
                _iPosition = value;
                NotifyPropertyChanged("iPosition");
            }
        }

        private int _lUID;
        public int lUID
        {
            get
            {
                return _lUID;
            }
            set
            {
                _lUID = value;
                NotifyPropertyChanged("lUID");
            }
        }

        private string _sCountry;
        public string sCountry
        {
            get
            {
                return _sCountry;
            }
            set
            {
                _sCountry = value;
                NotifyPropertyChanged("sCountry");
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
                _sMake = value;
                NotifyPropertyChanged("sMake");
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
                _sModel = value;
                NotifyPropertyChanged("sModel");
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
                _sVersionName = value;
                NotifyPropertyChanged("sVersionName");
            }
        }

        private int _iModelGeneration;
        public int iModelGeneration
        {
            get
            {
                return _iModelGeneration;
            }
            set
            {
                _iModelGeneration = value;
                NotifyPropertyChanged("iModelGeneration");
            }
        }
        
        /// <summary>
        /// Holds the array by reference: GetVehicleDefaultSelect hands out this same array object,
        /// and SetVehicleDefaultSelect and AddVehicleDefaultSelect replace it wholesale.
        /// </summary>
        public VehicleDefaultSelect[] aVehicleDefaultSelect { get; set; }

        /// <summary>
        /// Stores the caller's array reference, not a copy, so later changes to elements of that
        /// array show through here. The ref parameter is never reassigned, so the caller's variable
        /// is left as it was.
        /// </summary>
        public void SetVehicleDefaultSelect(ref VehicleDefaultSelect[] _aVehicleDefaultSelect)
        {
            aVehicleDefaultSelect = _aVehicleDefaultSelect;
        }

        /// <summary>
        /// Writes the stored array reference into the caller's variable, overwriting whatever it
        /// held. If nothing has been stored yet, null is passed out.
        /// </summary>
        public void GetVehicleDefaultSelect(ref VehicleDefaultSelect[] _aVehicleDefaultSelect)
        {
            _aVehicleDefaultSelect = this.aVehicleDefaultSelect;
        }

        /// <summary>
        /// Places the item at index iCount and makes the array exactly iCount + 1 long.
        /// Array.Resize allocates a new array when the current one is null, so with nothing stored
        /// and iCount 0 the result is a one-element array. With three stored items and iCount 3 the
        /// array grows to four. With five items and iCount 1 it shrinks to two, dropping items 2 to
        /// 4 and replacing item 1. A negative iCount throws, either from Array.Resize or from the
        /// index.
        /// </summary>
        public void AddVehicleDefaultSelect(int iCount, VehicleDefaultSelect vehicledefaultselect)
        {
            VehicleDefaultSelect[] temp = this.aVehicleDefaultSelect;
            Array.Resize(ref temp, iCount + 1);
            temp[iCount] = vehicledefaultselect;
            this.SetVehicleDefaultSelect(ref temp);
        }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class VehicleDefaultSelect
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private System.DateTime _dtValue;
        public System.DateTime dtValue
        {
            get
            {
                return _dtValue;
            }
            set
            {
                _dtValue = value;
                NotifyPropertyChanged("dtValue");
            }
        }

        private float _fValue;
        public float fValue
        {
            get
            {
                return _fValue;
            }
            set
            {
                _fValue = value;
                NotifyPropertyChanged("fValue");
            }
        }

        private int _lValue;
        public int lValue
        {
            get
            {
                return _lValue;
            }
            set
            {
                _lValue = value;
                NotifyPropertyChanged("lValue");
            }
        }

        private string _sRaw;
        public string sRaw
        {
            get
            {
                return _sRaw;
            }
            set
            {
                _sRaw = value;
                NotifyPropertyChanged("sRaw");
            }
        }

        private string _sAbbr;
        public string sAbbr
        {
            get
            {
                return _sAbbr;
            }
            set
            {
                _sAbbr = value;
                NotifyPropertyChanged("sAbbr");
            }
        }

        private string _sFull;
        public string sFull
        {
            get
            {
                return _sFull;
            }
            set
            {
                _sFull = value;
                NotifyPropertyChanged("sFull");
            }
        }
    }
}
