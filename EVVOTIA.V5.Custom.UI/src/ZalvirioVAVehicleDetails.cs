/*
 * Holds data for vehicle details, default-select values, headers, settings, price types and
 * value-set sheet names, exposed to COM through ComVisible and an AutoDual class interface. Every
 * notifying setter stores the value in its backing field and then raises PropertyChanged with the
 * property name, with no equality check, so assigning an unchanged value still notifies. Each
 * class has its own NotifyPropertyChanged helper that raises the event only when a handler is
 * attached. The only logic beyond storage is in ZalvirioVAVehicleDetails, which grows its
 * aVehicleDefaultSelect array one slot at a time and passes that array in and out by reference.
 */
using System;
using System.Collections.Generic; //List
using System.Collections.ObjectModel;  //ObservableCollection
using System.ComponentModel;
using System.Windows;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.Settings;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using System.Runtime.InteropServices;
using Syncfusion.Windows.Shared;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// ComVisible makes the type visible to COM, and AutoDual generates a dual class interface for
    /// its public members. Implementing INotifyPropertyChanged lets WPF bindings subscribe to the
    /// setters' notifications.
    /// </summary>
    [ComVisible(true)]
   [ClassInterface(ClassInterfaceType.AutoDual)]

   public class ZalvirioVAVehicleDetails : INotifyPropertyChanged
   {
       #region Create 
       

       /// <summary>
       /// Sets nothing, so the ints start at 0 and the strings and the aVehicleDefaultSelect array
       /// start as null.
       /// </summary>
       public ZalvirioVAVehicleDetails()
       {

       }

       #endregion

       #region private member objects
       
       /// <summary>
       /// Backing fields; in this class they are written only by the matching property setters
       /// below.
       /// </summary>
       int    _iPosition;
        int      _lUID;
       string  _sCountry;
       string  _sMake;
       string  _sModel;
       string  _sVersionName;
       int     _iModelGeneration;
       #endregion
       #region Pubic Property Behaviors

       public event PropertyChangedEventHandler PropertyChanged;

       /// <summary>
       /// Checks for a subscriber first, because invoking a null delegate would throw
       /// NullReferenceException when nothing is listening.
       /// </summary>
       private void NotifyPropertyChanged(String info)
       {
           if (PropertyChanged != null)
           {

               PropertyChanged(this, new PropertyChangedEventArgs(info));
           }
       }
       #endregion
       #region Pubic Property 

       /// <summary>
       /// Stores and notifies unconditionally, so writing 3 over an existing 3 still raises
       /// PropertyChanged for "iPosition".
       /// </summary>
       public int iPosition
       {
           get { return _iPosition; }
           set
           {
               _iPosition = value;
               NotifyPropertyChanged("iPosition");
           }
       }

       public int lUID
       {
           get { return _lUID ; }
           set
           {
               _lUID = value;
               NotifyPropertyChanged("lUID");
           }
        }
     
       public string sCountry
       {
           get { return _sCountry; }
           set
           {
               _sCountry = value;
               NotifyPropertyChanged("sCountry");
           }
       }
       public string sMake
       {
           get { return _sMake; }
           set
           {
               _sMake = value;
               NotifyPropertyChanged("sMake");
           }
       }

       public string sModel
       {
           get { return _sModel; }
           set
           {
               _sModel = value;
               NotifyPropertyChanged("sModel");
           }
       }
       
       public string sVersionName
       {
           get { return _sVersionName; }
           set
           {
               _sVersionName = value;
               NotifyPropertyChanged("sVersionName");
           }
       }
        
       public int iModelGeneration
       {
           get { return _iModelGeneration; }
           set
           {
               _iModelGeneration = value;
               NotifyPropertyChanged("iModelGeneration");
           }
       }


        /// <summary>
        /// Plain auto-property with no notification, so listeners are not told when the array is
        /// replaced or one of its elements changes.
        /// </summary>
        public ZalvirioVAVehicleDefaultSelect[] aVehicleDefaultSelect { get; set; }

       /// <summary>
       /// Stores the caller's array reference itself, not a copy, so later element writes made
       /// through the caller's variable also show up here. The method only reads the parameter, so
       /// the caller's variable keeps its value.
       /// </summary>
       public void SetVehicleDefaultSelect( ref  ZalvirioVAVehicleDefaultSelect[] _aVehicleDefaultSelect) 
       {
           aVehicleDefaultSelect = _aVehicleDefaultSelect;
       }
       /// <summary>
       /// Writes the current array reference into the caller's variable; this is null until
       /// something has been set, and afterwards both sides share one array.
       /// </summary>
       public void GetVehicleDefaultSelect(ref ZalvirioVAVehicleDefaultSelect[] _aVehicleDefaultSelect)
       {
           _aVehicleDefaultSelect = aVehicleDefaultSelect;
       }

       /// <summary>
       /// Places the item at index iCount of an array whose length becomes iCount+1, then stores
       /// that array back. Array.Resize allocates a new array and copies the old elements when the
       /// length changes; it creates a new array when the property is null; and it keeps the same
       /// array when the length already matches. Example: with 2 elements and iCount 2, the length
       /// becomes 3 and the item lands at index 2. With iCount 1, slot 1 is overwritten in place.
       /// With iCount 0, the array shrinks to 1 and the old element 1 is dropped.
       /// </summary>
       public void AddVehicleDefaultSelect(int iCount, ZalvirioVAVehicleDefaultSelect vehicledefaultselect)
       { 
            // Copies only the reference, so Array.Resize can rebind this local without touching
            // the property until the store below.
            ZalvirioVAVehicleDefaultSelect[] aVehicleDefaultSelect_temp=aVehicleDefaultSelect;
            // If iCount is below -1, the size is negative and Array.Resize throws
            // ArgumentOutOfRangeException. If iCount is -1, the array becomes empty and the next
            // line throws IndexOutOfRangeException.
            Array.Resize(ref aVehicleDefaultSelect_temp, (iCount+1));
            aVehicleDefaultSelect_temp[iCount] = vehicledefaultselect;
            SetVehicleDefaultSelect(ref aVehicleDefaultSelect_temp);
       
       }
       
       #endregion
   }


   /// <summary>
   /// Exposed to COM the same way; instances are what ZalvirioVAVehicleDetails keeps in
   /// aVehicleDefaultSelect.
   /// </summary>
   [ComVisible(true)]
   [ClassInterface(ClassInterfaceType.AutoDual)]

    public class ZalvirioVAVehicleDefaultSelect
    {
       #region Create 
       

       /// <summary>
       /// Leaves dtValue at DateTime.MinValue, the numbers at 0 and the three strings null.
       /// </summary>
       public ZalvirioVAVehicleDefaultSelect()
       {

        }

        #endregion

       #region private member objects

        DateTime _dtValue;
        float _fValue;
        int _lValue;
        string  _sRaw;
        string  _sAbbr;
        string  _sFull;
       #endregion
       #region Pubic Property Behaviors

        /// <summary>
        /// Raised by every setter of this class with the property name as a literal string.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {

                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
       #endregion



        #region Pubic Property 
                      
        public DateTime dtValue
        {
            get { return _dtValue; }
            set
            {
                _dtValue = value;
                NotifyPropertyChanged("dtValue");
            }
        }
        public float fValue
        {
            get { return _fValue; }
            set
            {
                _fValue = value;
                NotifyPropertyChanged("fValue");
            }
        }

        public int lValue
        {
            get { return _lValue; }
            set
            {
                _lValue = value;
                NotifyPropertyChanged("lValue");
            }
        }

        public string sRaw
        {
            get { return _sRaw; }
            set
            {
                _sRaw = value;
                NotifyPropertyChanged("sRaw"); 
            }
        }
        public string sAbbr
        {
            get { return _sAbbr; }
            set
            {
                _sAbbr = value;
                NotifyPropertyChanged("sAbbr");
            }
        }
        public string sFull
        {
            get { return _sFull; }
            set
            {
                _sFull = value;
                NotifyPropertyChanged("sFull");
            }
        }
        #endregion





    }

   [ComVisible(true)]
   [ClassInterface(ClassInterfaceType.AutoDual)]

    public class ZalvirioVAVehicleHeader
    {
       #region Create 
       

       /// <summary>
       /// Leaves both ints at 0 and both header strings null.
       /// </summary>
       public ZalvirioVAVehicleHeader()
       {

        }

        #endregion

       #region private member objects

        int _iDBIType;
        int _lSchemaID;
        string  _sAbbrHeader;
        string  _sFullHeader;
       #endregion
       #region Pubic Property Behaviors

        /// <summary>
        /// Each of the four setters below raises this event after storing its value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {

                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
       #endregion



        #region Pubic Property 

        public int iDBIType
        {
            get { return _iDBIType; }
            set
            {
                _iDBIType = value;
                NotifyPropertyChanged("iDBIType");
            }
        }
        public int lSchemaID
        {
            get { return _lSchemaID; }
            set
            {
                _lSchemaID = value;
                NotifyPropertyChanged("lSchemaID");
            }
        }
 
        public string sAbbrHeader
        {
            get { return _sAbbrHeader; }
            set
            {
                _sAbbrHeader = value;
                NotifyPropertyChanged("sAbbrHeader");
            }
        }

        public string sFullHeader
        {
            get { return _sFullHeader; }
            set
            {
                _sFullHeader = value;
                NotifyPropertyChanged("sFullHeader");
            }
        }
        #endregion





    }
       
    /// <summary>
    /// Nothing is set in the constructor, so the bools start false, the ints 0 and the strings null
    /// until a caller assigns them.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ZalvirioVASettings : INotifyPropertyChanged
    {
        string _sDialogTitle;
        bool _UseBenchmarkValue;
        bool _UseZeroValue;
        bool _DiscardItemFromAnalysis;

        string _PsDefaultCurrencyCode;
        string _PsDefaultValueSet;

        int _piPriceTypeIndex;
        int _PiValueSetSheetNameIndex;
        int _PiValueSetCurrencyIndex;
       
        bool _PbUseValueSetCurrency;



        #region INotifyPropertyChanged Members 
        
        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated delegate field. Under a
        /// formatter that honours it, attached handlers are therefore not carried into serialized
        /// data.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged; 
        
        /// <summary>
        /// Protected, so a derived class can raise notifications for its own properties through the
        /// same event.
        /// </summary>
        protected void NotifyPropertyChanged(String info) 
        { 
            if (PropertyChanged != null) 
            { 
                PropertyChanged(this, new PropertyChangedEventArgs(info)); 
            } 
        }

        #endregion

        
        
        public string sDialogTitle
        {
            get { return _sDialogTitle; }
            set
            {
                _sDialogTitle = value;
                NotifyPropertyChanged("sDialogTitle");
            }
        }

        public bool UseBenchmarkValue
        {
            get { return _UseBenchmarkValue; }
            set
            {
                _UseBenchmarkValue = value;
                NotifyPropertyChanged("UseBenchmarkValue");
            }
        }

        public bool UseZeroValue
        {
            get { return _UseZeroValue; }
            set
            {
                _UseZeroValue = value;
                NotifyPropertyChanged("UseZeroValue");
            }
        }

        public bool DiscardItemFromAnalysis
        {
            get { return _DiscardItemFromAnalysis; }
            set
            {
                _DiscardItemFromAnalysis = value;
                NotifyPropertyChanged("DiscardItemFromAnalysis");
            }
        }

        public string PsDefaultCurrencyCode
        {
            get { return _PsDefaultCurrencyCode; }
            set
            {
                _PsDefaultCurrencyCode = value;
                NotifyPropertyChanged("PsDefaultCurrencyCode");
            }
        }

        /// <summary>
        /// Only stores the name and notifies. Nothing here checks it against
        /// PiValueSetSheetNameIndex or updates that index, so code that sets one must keep the
        /// other in step.
        /// </summary>
        public string PsDefaultValueSet
        {
            get { return _PsDefaultValueSet; }
            set
            {
                _PsDefaultValueSet = value;
               
                NotifyPropertyChanged("PsDefaultValueSet");
            }
        }

        public int piPriceTypeIndex
        {
            get { return _piPriceTypeIndex; }
            set
            {
                _piPriceTypeIndex = value;

                NotifyPropertyChanged("piPriceTypeIndex");
            }
        }

        public int PiValueSetSheetNameIndex
        {
            get { return _PiValueSetSheetNameIndex; }
            set
            {
                _PiValueSetSheetNameIndex = value;
                NotifyPropertyChanged("PiValueSetSheetNameIndex");
            }
        }

        /// <summary>
        /// Independent of PbUseValueSetCurrency; setting either one neither reads nor changes the
        /// other.
        /// </summary>
        public int PiValueSetCurrencyIndex
        {
            get { return _PiValueSetCurrencyIndex; }
            set
            {
                _PiValueSetCurrencyIndex = value;
                NotifyPropertyChanged("PiValueSetCurrencyIndex");
            }
        }
        
        public bool PbUseValueSetCurrency
        {
            get { return _PbUseValueSetCurrency; }
            set
            {
                _PbUseValueSetCurrency = value;
                NotifyPropertyChanged("PbUseValueSetCurrency");
            }
        }
        
        public ZalvirioVASettings()
        {
           
        }

    }

    /// <summary>
    /// Pairs the PriceType string with the PriceIndex number; both setters store their value and
    /// then notify.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ZalvirioVAPriceTypes : INotifyPropertyChanged
    {
        
        string _PriceType;
        int _PriceIndex;

       
        #region INotifyPropertyChanged Members 
        
        [field: NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged; 
        
        protected void NotifyPropertyChanged(String info) 
        { 
            if (PropertyChanged != null) 
            { 
                PropertyChanged(this, new PropertyChangedEventArgs(info)); 
            } 
        }

        #endregion

        public string PriceType
        {
            get { return _PriceType; }
            set
            {
                _PriceType = value;
                NotifyPropertyChanged("PriceType");
            }
        }
        
        public int PriceIndex
        {
            get { return _PriceIndex; }
            set
            {
                _PriceIndex = value; 
                NotifyPropertyChanged("PriceIndex");
            }
        }



    }
    
     /// <summary>
     /// Implements INotifyPropertyChanged, so every setter here, including those for BSelected and
     /// SelectCurrencyItem, reaches bound listeners.
     /// </summary>
     [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ZalvirioVAValueSheetNames : INotifyPropertyChanged
    {
       


        /// <summary>
        /// Holds whatever CurrencyNames reference is assigned. It stays null until set and is never
        /// derived from sCurrencyCode or sCurrencyCountryAndCode.
        /// </summary>
        CurrencyNames _SelectCurrencyItem;    

        public CurrencyNames SelectCurrencyItem
        {
            get { return _SelectCurrencyItem; }
            set
            {
                _SelectCurrencyItem = value;
                NotifyPropertyChanged("SelectCurrencyItem");
            }
        }


        private string _sDatabase;
        /// <summary>
        /// dtDate and dtFileDateTime are separate values that both start at DateTime.MinValue;
        /// neither setter updates the other.
        /// </summary>
        private DateTime _dtDate;
        private DateTime _dtFileDateTime;
        private string _sFilename;
        private string _sDescription;
        private string _sCurrencyCode;
        private string _sCurrencyCountryAndCode;
        /// <summary>
        /// BSelected and PiValueSetIndex are stored as given. Nothing in the class limits selection
        /// to one instance or keeps indexes unique across instances.
        /// </summary>
        private bool _BSelected;
        private int _PiValueSetIndex;
        #region Property Behaviors
        public string sDatabase {     get { return _sDatabase; }
            set
            {
                _sDatabase = value;
                NotifyPropertyChanged("sDatabase");
            }      }

        public DateTime dtDate { get { return _dtDate; } 
            set
            {
                _dtDate = value; 
                NotifyPropertyChanged("dtDate");
            }      }

        public DateTime dtFileDateTime { get { return _dtFileDateTime; } 
            set
            {
                _dtFileDateTime = value; 
                NotifyPropertyChanged("dtFileDateTime");
            }      }

        public string sFilename { get { return _sFilename; } 
            set
            {
                _sFilename = value;
                NotifyPropertyChanged("sFilename");
            }       }

        public string sDescription { get { return _sDescription; } 
            set
            {
                _sDescription = value;                
                NotifyPropertyChanged("sDescription");
            }      }

        public string sCurrencyCode { get { return _sCurrencyCode; } 
            set
            {
                _sCurrencyCode = value;
                NotifyPropertyChanged("sCurrencyCode");
            }      }

        public string sCurrencyCountryAndCode
        {
            get { return _sCurrencyCountryAndCode; }
            set
            {
                _sCurrencyCountryAndCode = value;
                NotifyPropertyChanged("sCurrencyCountryAndCode");
            }      }

        public bool BSelected { get { return _BSelected; } 
            set
            {
                _BSelected = value;
                NotifyPropertyChanged("BSelected");
            }
        }

        public int PiValueSetIndex { get { return _PiValueSetIndex; } 
            set
            {
                _PiValueSetIndex = value;
                NotifyPropertyChanged("PiValueSetIndex");
            }
        }

        #endregion



        #region INotifyPropertyChanged Members 
        
        [field: NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged; 
        
        /// <summary>
        /// Each setter passes its own name as a literal. Renaming a property without changing that
        /// string makes bindings to the new name stop updating.
        /// </summary>
        protected void NotifyPropertyChanged(String info) 
        { 
            if (PropertyChanged != null) 
            { 
                PropertyChanged(this, new PropertyChangedEventArgs(info)); 
            } 
        }

        #endregion
    }
}
