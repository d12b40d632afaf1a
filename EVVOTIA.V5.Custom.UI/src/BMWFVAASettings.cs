/*
 * Holds the options and captions that a settings dialog binds to, as a COM-visible AutoDual class
 * that also implements INotifyPropertyChanged. Each public property wraps one private field, and
 * its setter stores the value and calls NotifyPropertyChanged with the property's own name. The
 * class has no logic between properties: enable flags, price options and selection flags are all
 * independent fields, and consumers must read them together. A subclass can add properties and
 * raise the same event through the protected method.
 */
using System;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    /**
    * Class that conatins the settings requried to define the GUI.
    */
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BMWFVAASettings : INotifyPropertyChanged
    {
        #region
        /// <summary>
        /// Raised by NotifyPropertyChanged with the changed property's name. When no handler is
        /// attached, setters still store their values but nothing is raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Protected so that derived classes raise the same event. The name passed must match the
        /// property name exactly, because binding engines compare
        /// PropertyChangedEventArgs.PropertyName with the bound path.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        /// <summary>
        /// Caption and price-label strings start as null and are never given defaults here, so code
        /// that reads them must handle null.
        /// </summary>
        private string _sDialogTitle;
        /// <summary>
        /// Single switch for the price-type group. Setting it does not change the per-type
        /// IsOpt...Enabled flags further down.
        /// </summary>
        private bool _bIsPriceTypesEnabled;
        private string _sRetailPrice;
        private string _sBasePrice;
        private string _sCountrySpecificPrice;
        /// <summary>
        /// The three Opt price flags are separate booleans with no exclusion between them. Setting
        /// one to true leaves the others unchanged, so any one-of-three rule must be enforced by
        /// the caller.
        /// </summary>
        private bool _OptRetailPrice;
        private bool _OptCountrySpecificPrice;
        private bool _OptBasePrice;
        private bool _DisplayValueSetDetails;
        /// <summary>
        /// Most options from here on come as an Is...Enable flag paired with a value flag. The two
        /// are stored separately, so disabling an option leaves its value as last set.
        /// </summary>
        private bool _IsCompareToBenchmarkEnable;
        private bool _CompareToBenchmark;
        private bool _IsPbCompareToAverageExcludingBenchmarkEnable;
        private bool _PbCompareToAverageExcludingBenchmark;
        private bool _PbCompareToAverage;
        private bool _IsPbCompareToAverageEnable;
        private bool _PbIndexBasedOn100Set;
        private bool _IsPbIndexBasedOn100SetEnable;
        private bool _PbIncludeIncentives;
        private bool _IsOptUseBenchmarkValueEnable;
        private bool _UseBenchmarkValue;
        private bool _IsUseZeroValueEnable;
        private bool _UseZeroValue;
        private bool _IsDiscardItemFromAnalysisEnable;
        private bool _DiscardItemFromAnalysis;
        private bool _IsIncludeIncentivesEnable;
        private bool _IncludeIncentives;
        /// <summary>
        /// Same pairing of value and enable flag as above, but with the Enabled suffix instead of
        /// Enable.
        /// </summary>
        private bool _TakeRateAdjusted;
        private bool _TakeRateAdjustedEnabled;
        private bool _OutputIncentiveCalculations;
        private bool _OutputIncentiveExclusions;
        /// <summary>
        /// Each price type has three flags: this enabled flag, the Opt value above and a Select
        /// flag below. None of them is set from another.
        /// </summary>
        private bool _IsOptRetailPriceEnabled;
        private bool _IsOptBasePriceEnabled;
        private bool _IsOptCountrySpecificPriceEnabled;
        private bool _SelectOptRetailPrice;
        private bool _SelectOptBasePrice;
        private bool _SelectOptCountrySpecificPrice;
        /// <summary>
        /// The default currency code and value-set name are plain strings, and no check ties them
        /// to any sheet or currency list.
        /// </summary>
        private string _PsDefaultCurrencyCode;
        private string _PsDefaultValueSet;

        /// <summary>
        /// An unset index reads 0, the same as an index set to 0, so the two cases can't be told
        /// apart.
        /// </summary>
        private int _PiValueSetSheetNameIndex;

        /// <summary>
        /// Same rules as the sheet-name index: any int is stored, and the value is 0 until set.
        /// </summary>
        private int _PiValueSetCurrencyIndex;

        /// <summary>
        /// A second title string kept next to sDialogTitle; both are held on the same instance.
        /// </summary>
        private string _sIncentivesDialogTitle;
        private string _sIncentivesAllCategoriesTypes;

        /// <summary>
        /// Declared as String rather than string, but both name System.String, so its type matches
        /// the other text fields.
        /// </summary>
        private String _psDiscounts;

        #region  get and set data
        /// <summary>
        /// Public members are exposed to COM through the AutoDual class interface, whose layout
        /// follows member order, so reordering or inserting public members can break early-bound
        /// COM clients. These property names start with a lowercase s, and the notification string
        /// keeps that case; renaming a property means renaming its string too.
        /// </summary>
        public string sDialogTitle
        {
            get{return _sDialogTitle;}
            set
            {
                // The value is assigned before the notification, so a handler that reads the
                // property back gets the new value.
                _sDialogTitle = value;
                NotifyPropertyChanged("sDialogTitle");
            }
        }
        public bool bIsPriceTypesEnabled
        {
            get { return _bIsPriceTypesEnabled; }
            set
            {
                // Like every setter here, this one has no equality check, so assigning the same
                // value again still raises PropertyChanged.
                _bIsPriceTypesEnabled = value;
                NotifyPropertyChanged("bIsPriceTypesEnabled");
            }
        }
        public string sRetailPrice
        {
            get { return  _sRetailPrice; }
            set
            {
                _sRetailPrice = value;
                NotifyPropertyChanged("sRetailPrice");
            }
        }
        public string sBasePrice
        {
            get { return  _sBasePrice; }
            set
            {
                _sBasePrice = value;
                NotifyPropertyChanged("sBasePrice");
            }
        }
        public string sCountrySpecificPrice
        {
            get { return _sCountrySpecificPrice; }
            set
            {
                _sCountrySpecificPrice = value;
                NotifyPropertyChanged("sCountrySpecificPrice");
            }
        }
        public bool OptRetailPrice
        {
            get { return _OptRetailPrice; }
            set
            {
                _OptRetailPrice = value;
                NotifyPropertyChanged("OptRetailPrice");
            }
        }
        public bool OptCountrySpecificPrice
        {
            get { return _OptCountrySpecificPrice; }
            set
            {
                _OptCountrySpecificPrice = value;
                NotifyPropertyChanged("OptCountrySpecificPrice");
            }
        }
        public bool OptBasePrice
        {
            get { return _OptBasePrice; }
            set
            {
                _OptBasePrice = value;
                NotifyPropertyChanged("OptBasePrice");
            }
        }
        public bool DisplayValueSetDetails
        {
            get { return _DisplayValueSetDetails; }
            set
            {
                _DisplayValueSetDetails = value;
                NotifyPropertyChanged("DisplayValueSetDetails");
            }
        }
        /// <summary>
        /// Neither this flag nor CompareToBenchmark changes the other, so changing both raises two
        /// separate notifications.
        /// </summary>
        public bool IsCompareToBenchmarkEnable
        {
            get { return _IsCompareToBenchmarkEnable; }
            set
            {
                _IsCompareToBenchmarkEnable = value;
                NotifyPropertyChanged("IsCompareToBenchmarkEnable");
            }
        }
        public bool CompareToBenchmark
        {
            get { return _CompareToBenchmark; }
            set
            {
                _CompareToBenchmark = value;
                NotifyPropertyChanged("CompareToBenchmark");
            }
        }
        public bool IsPbCompareToAverageExcludingBenchmarkEnable
        {
            get { return _IsPbCompareToAverageExcludingBenchmarkEnable; }
            set
            {
                _IsPbCompareToAverageExcludingBenchmarkEnable = value;
                NotifyPropertyChanged("IsPbCompareToAverageExcludingBenchmarkEnable");
            }
        }
        public bool PbCompareToAverageExcludingBenchmark
        {
            get { return _PbCompareToAverageExcludingBenchmark; }
            set
            {
                _PbCompareToAverageExcludingBenchmark = value;
                NotifyPropertyChanged("PbCompareToAverageExcludingBenchmark");
            }
        }
        public bool PbCompareToAverage
        {
            get { return _PbCompareToAverage; }
            set
            {
                _PbCompareToAverage = value;
                NotifyPropertyChanged("PbCompareToAverage");
            }
        }
        public bool IsPbCompareToAverageEnable
        {
            get { return _IsPbCompareToAverageEnable; }
            set
            {
                _IsPbCompareToAverageEnable = value;
                NotifyPropertyChanged("IsPbCompareToAverageEnable");
            
            }
        }
        public bool PbIndexBasedOn100Set
        {
            get { return _PbIndexBasedOn100Set; }
            set
            {
                _PbIndexBasedOn100Set = value;
                NotifyPropertyChanged("PbIndexBasedOn100Set");
            }
        }
        public bool IsPbIndexBasedOn100SetEnable
        {
            get { return _IsPbIndexBasedOn100SetEnable; }
            set
            {
                _IsPbIndexBasedOn100SetEnable = value;
                NotifyPropertyChanged("IsPbIndexBasedOn100SetEnable");
            
            }
        }
        /// <summary>
        /// PbIncludeIncentives and IncludeIncentives are separate fields, and setting one leaves
        /// the other as it was.
        /// </summary>
        public bool PbIncludeIncentives
        {
            get { return _PbIncludeIncentives; }
            set
            {
                _PbIncludeIncentives = value;
                NotifyPropertyChanged("PbIncludeIncentives");
            }
        }
        public bool IsOptUseBenchmarkValueEnable
        {
            get { return _IsOptUseBenchmarkValueEnable; }
            set
            {
                _IsOptUseBenchmarkValueEnable = value;
                NotifyPropertyChanged("IsOptUseBenchmarkValueEnable");
            }
        }
        /// <summary>
        /// UseBenchmarkValue, UseZeroValue and DiscardItemFromAnalysis are independent booleans
        /// with their own enable flags. Nothing here clears the others, so more than one can be
        /// true at once.
        /// </summary>
        public bool UseBenchmarkValue
        {
            get { return _UseBenchmarkValue; }
            set
            {
                _UseBenchmarkValue = value;
                NotifyPropertyChanged("UseBenchmarkValue");
            }
        }
        public bool IsUseZeroValueEnable
        {
            get { return _IsUseZeroValueEnable; }
            set
            {
                _IsUseZeroValueEnable = value;
                NotifyPropertyChanged("IsUseZeroValueEnable");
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
        public bool IsDiscardItemFromAnalysisEnable
        {
            get { return _IsDiscardItemFromAnalysisEnable; }
            set
            {
                _IsDiscardItemFromAnalysisEnable = value;
                NotifyPropertyChanged("IsDiscardItemFromAnalysisEnable");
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
        public bool IsIncludeIncentivesEnable
        {
            get { return _IsIncludeIncentivesEnable; }
            set
            {
                _IsIncludeIncentivesEnable = value;
                NotifyPropertyChanged("IsIncludeIncentivesEnable");
            }
        }
        public bool IncludeIncentives
        {
            get { return _IncludeIncentives; }
            set
            {
                _IncludeIncentives = value;
                NotifyPropertyChanged("IncludeIncentives");
            
            }
        }
        public bool TakeRateAdjusted
        {
            get { return _TakeRateAdjusted; }
            set
            {
                _TakeRateAdjusted = value;
                NotifyPropertyChanged("TakeRateAdjusted");
            }
        }
        public bool TakeRateAdjustedEnabled
        {
            get { return _TakeRateAdjustedEnabled; }
            set
            {
                _TakeRateAdjustedEnabled = value;
                NotifyPropertyChanged("TakeRateAdjustedEnabled");
            }
        }
        /// <summary>
        /// Both output flags are independent of IncludeIncentives and can be true while incentives
        /// are off.
        /// </summary>
        public bool OutputIncentiveCalculations
        {
            get { return _OutputIncentiveCalculations; }
            set
            {
                _OutputIncentiveCalculations = value;
                NotifyPropertyChanged("OutputIncentiveCalculations");
            }
        }
        public bool OutputIncentiveExclusions
        {
            get { return _OutputIncentiveExclusions; }
            set
            {
                _OutputIncentiveExclusions = value;
                NotifyPropertyChanged("OutputIncentiveExclusions");
            }
        }
        public bool IsOptRetailPriceEnabled
        {
            get { return _IsOptRetailPriceEnabled; }
            set
            {
                _IsOptRetailPriceEnabled = value;
                NotifyPropertyChanged("IsOptRetailPriceEnabled");
            }
        }
        public bool IsOptBasePriceEnabled
        {
            get { return _IsOptBasePriceEnabled; }
            set
            {
                _IsOptBasePriceEnabled = value;
                NotifyPropertyChanged("IsOptBasePriceEnabled");
            }
        }
        public bool IsOptCountrySpecificPriceEnabled {
            get { return _IsOptCountrySpecificPriceEnabled; }
            set
            {
                _IsOptCountrySpecificPriceEnabled = value;
                NotifyPropertyChanged("IsOptCountrySpecificPriceEnabled");
            }    
        }
        /// <summary>
        /// The Select flags are stored apart from the Opt flags, so setting SelectOptRetailPrice
        /// does not set OptRetailPrice.
        /// </summary>
        public bool SelectOptRetailPrice
        {
            get { return _SelectOptRetailPrice; }
            set
            {
                _SelectOptRetailPrice = value;
                NotifyPropertyChanged("SelectOptRetailPrice");
            }
        }
        public bool SelectOptBasePrice
        {
            get { return _SelectOptBasePrice; }
            set
            {
                _SelectOptBasePrice = value;
                NotifyPropertyChanged("SelectOptBasePrice");
            }
        }
        public bool SelectOptCountrySpecificPrice
        {
            get { return _SelectOptCountrySpecificPrice; }
            set
            {
                _SelectOptCountrySpecificPrice = value;
                NotifyPropertyChanged("SelectOptCountrySpecificPrice");
            }
        }
        /// <summary>
        /// The code is stored as given, null or empty included, with no format check.
        /// </summary>
        public string PsDefaultCurrencyCode
        { get { return  _PsDefaultCurrencyCode; }
            set
            {
                _PsDefaultCurrencyCode = value;
                NotifyPropertyChanged("PsDefaultCurrencyCode");
            }
        }
        public string PsDefaultValueSet
        {
            get { return _PsDefaultValueSet ; }
            set
            {
                _PsDefaultValueSet  = value;
                NotifyPropertyChanged("PsDefaultValueSet");
            }
        }
        /// <summary>
        /// Any int is accepted and notified; keeping it within the bounds of its list is up to the
        /// caller.
        /// </summary>
        public int PiValueSetSheetNameIndex
        {
            get { return _PiValueSetSheetNameIndex; }
            set
            {
                _PiValueSetSheetNameIndex  = value;
                NotifyPropertyChanged("PiValueSetSheetNameIndex");
            }
        }
        public int PiValueSetCurrencyIndex
        {
            get { return _PiValueSetCurrencyIndex; }
            set
            {
                _PiValueSetCurrencyIndex =value;
                NotifyPropertyChanged("PiValueSetCurrencyIndex");
            }
        }
        public string sIncentivesDialogTitle
        {
            get { return _sIncentivesDialogTitle; }
            set
            {
                _sIncentivesDialogTitle =value;
                NotifyPropertyChanged("sIncentivesDialogTitle");
            }
        }
        public string sIncentivesAllCategoriesTypes
        {
            get { return _sIncentivesAllCategoriesTypes; }
            set
            {
                // Stored like any other caption, with no splitting or validation.
                _sIncentivesAllCategoriesTypes = value;
                NotifyPropertyChanged("sIncentivesAllCategoriesTypes");
            }
        }
        /// <summary>
        /// Discounts are kept as a single string, and this class does no parsing of it.
        /// </summary>
        public string PsDiscounts
        {
            get { return _psDiscounts; }
            set
            {
                _psDiscounts = value;
                NotifyPropertyChanged("PsDiscounts");
            }
        }
        #endregion

    }

}
