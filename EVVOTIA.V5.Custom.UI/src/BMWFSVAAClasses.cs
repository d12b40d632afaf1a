using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The value analysis options, plus the database, the Australian luxury car tax and the benchmark comparison.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class BMWFSVAASettings : TalvedexValueAnalysisSettings
    {
        private string _PsDatabase;
        public string PsDatabase { get { return _PsDatabase; } set { _PsDatabase = value; NotifyPropertyChanged("PsDatabase"); } }

        private bool _pbAustralia;
        public bool pbAustralia { get { return _pbAustralia; } set { _pbAustralia = value; NotifyPropertyChanged("pbAustralia"); } }

        private float _pfFuelConsumptionThreshold;
        public float pfFuelConsumptionThreshold { get { return _pfFuelConsumptionThreshold; } set { _pfFuelConsumptionThreshold = value; NotifyPropertyChanged("pfFuelConsumptionThreshold"); } }

        private float _pfLCTThresholdLow;
        public float pfLCTThresholdLow { get { return _pfLCTThresholdLow; } set { _pfLCTThresholdLow = value; NotifyPropertyChanged("pfLCTThresholdLow"); } }

        private float _pfLCTThresholdHigh;
        public float pfLCTThresholdHigh { get { return _pfLCTThresholdHigh; } set { _pfLCTThresholdHigh = value; NotifyPropertyChanged("pfLCTThresholdHigh"); } }

        private float _pfLCTRate;
        public float pfLCTRate { get { return _pfLCTRate; } set { _pfLCTRate = value; NotifyPropertyChanged("pfLCTRate"); } }

        private float _pfGSTRate;
        public float pfGSTRate { get { return _pfGSTRate; } set { _pfGSTRate = value; NotifyPropertyChanged("pfGSTRate"); } }

        private bool _CompareBenchmarkModel;
        public bool CompareBenchmarkModel { get { return _CompareBenchmarkModel; } set { _CompareBenchmarkModel = value; NotifyPropertyChanged("CompareBenchmarkModel"); } }
    }

    /// <summary>
    /// A vehicle of the report with its discount and incentive, which the discounts dialog edits,
    /// and its prices by price type.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class BMWFSVAAVehicleDetails : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        private string _sUID;
        public string SUID { get { return _sUID; } set { _sUID = value; NotifyPropertyChanged("SUID"); } }

        private string _sMake;
        public string SMake { get { return _sMake; } set { _sMake = value; NotifyPropertyChanged("SMake"); } }

        private string _sModel;
        public string SModel { get { return _sModel; } set { _sModel = value; NotifyPropertyChanged("SModel"); } }

        private string _sVersionName;
        public string SVersionName { get { return _sVersionName; } set { _sVersionName = value; NotifyPropertyChanged("SVersionName"); } }

        private string _sDiscount;
        public string SDiscount { get { return _sDiscount; } set { _sDiscount = value; NotifyPropertyChanged("SDiscount"); } }

        private string _sIncentive;
        public string SIncentive { get { return _sIncentive; } set { _sIncentive = value; NotifyPropertyChanged("SIncentive"); } }

        private float _fRetailPrice;
        public float FRetailPrice { get { return _fRetailPrice; } set { _fRetailPrice = value; NotifyPropertyChanged("FRetailPrice"); } }

        private float _fBasePrice;
        public float FBasePrice { get { return _fBasePrice; } set { _fBasePrice = value; NotifyPropertyChanged("FBasePrice"); } }

        private float _fWholesalePrice;
        public float FWholesalePrice { get { return _fWholesalePrice; } set { _fWholesalePrice = value; NotifyPropertyChanged("FWholesalePrice"); } }

        /// <summary>
        /// The price of the report's price type ("Retail", "Base" or "Wholesale"); 0 for any other.
        /// </summary>
        public float PriceValue(string sPriceType)
        {
            switch (sPriceType)
            {
                case "Retail":
                    return FRetailPrice;
                case "Base":
                    return FBasePrice;
                case "Wholesale":
                    return FWholesalePrice;
            }
            return 0;
        }
    }

    /// <summary>
    /// One abbreviation or field title: a text of the report and what it is shown as. The
    /// Abbreviations and Field Titles tabs mark the selected entry BChosen and BDelete, and
    /// remove it by handing the list an entry with BDelete set; so entries compare equal when
    /// both carry BDelete.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class BMWFSVAATranslation : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        private string _sTranslationType;
        public string STranslationType { get { return _sTranslationType; } set { _sTranslationType = value; NotifyPropertyChanged("STranslationType"); } }

        private string _sText;
        public string SText { get { return _sText; } set { _sText = value; NotifyPropertyChanged("SText"); } }

        private string _sTranslation;
        public string STranslation { get { return _sTranslation; } set { _sTranslation = value; NotifyPropertyChanged("STranslation"); } }

        private bool _bChosen;
        public bool BChosen { get { return _bChosen; } set { _bChosen = value; NotifyPropertyChanged("BChosen"); } }

        private bool _bDelete;
        public bool BDelete { get { return _bDelete; } set { _bDelete = value; NotifyPropertyChanged("BDelete"); } }

        public override bool Equals(object obj)
        {
            BMWFSVAATranslation other = obj as BMWFSVAATranslation;
            return ReferenceEquals(this, other) || (other != null && BDelete && other.BDelete);
        }

        public override int GetHashCode()
        {
            // Entries equal by BDelete may differ in every other field.
            return 0;
        }
    }
}
