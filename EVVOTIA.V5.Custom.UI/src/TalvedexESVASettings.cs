using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
    #region TalvedexESVASettings
    /// <summary>
    /// TalvedexESVASettings
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class TalvedexESVASettings : INotifyPropertyChanged
    {
        #region NotifyPropertyChanged

        /// <summary>
        /// Property Change Event Handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify Property Changed.
        /// </summary>
        /// <param name="info"></param>
        protected void NotifyPropertyChanged(String info)
        {
            //check if subscriber is exist then Notify event
            if (PropertyChanged != null)
            {
                // Handlers run synchronously on the setter's thread before the setter returns.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// This variable stores the dialog title.
        /// </summary>
        public string sDialogTitle
        {
            // Public members form the AutoDual COM interface, so renaming or reordering them
            // changes that interface for COM clients.
            get { return _sDialogTitle; }
            set
            {
                _sDialogTitle = value;
                // The string must match the property name exactly, including its lowercase prefix,
                // or bindings do not refresh.
                NotifyPropertyChanged("sDialogTitle");
            }
        }
        private string _sDialogTitle;
		
		/// <summary>
        /// This variable will determine whether to use Benchmark Value.
        /// </summary>
        public bool UseBenchmarkValue
        {
            get { return _UseBenchmarkValue; }
            set
            {
                // The three flags are independent, and nothing here stops more than one of them
                // from being true.
                _UseBenchmarkValue = value;
                NotifyPropertyChanged("UseBenchmarkValue");
            }
        }
        private bool _UseBenchmarkValue;
        /// <summary>
        /// This variable will determine whether to use Zero Value.
        /// </summary>
        public bool UseZeroValue
        {
            get { return _UseZeroValue; }
            set
            {
                _UseZeroValue = value;
                NotifyPropertyChanged("UseZeroValue");
            }
        }
        private bool _UseZeroValue;
        /// <summary>
        /// This variable will determine whether to use Discard Item From Analysis.
        /// </summary>
        public bool DiscardItemFromAnalysis
        {
            get { return _DiscardItemFromAnalysis; }
            set
            {
                _DiscardItemFromAnalysis = value;
                NotifyPropertyChanged("DiscardItemFromAnalysis");
            }
        }
        private bool _DiscardItemFromAnalysis;

        /// <summary>
        /// This Variable stores the Default CurrencyCode
        /// </summary>
        public string PsDefaultCurrencyCode
        {
            get { return _PsDefaultCurrencyCode; }
            // Notification is raised on every set, even when the value is unchanged.
            set { _PsDefaultCurrencyCode = value; NotifyPropertyChanged("PsDefaultCurrencyCode"); }
        }
        private string _PsDefaultCurrencyCode;
        /// <summary>
        /// This Variable stores the Default Prices Value Set
        /// </summary>
        public string PsDefaultValueSet
        {
            get { return _PsDefaultValueSet; }
            set { _PsDefaultValueSet = value; NotifyPropertyChanged("PsDefaultValueSet"); }
        }
        private string _PsDefaultValueSet;

        /// <summary>
        /// This Variable which stores the Prices Type Index
        /// </summary>
        public int piPriceTypeIndex
        {
            get { return _piPriceTypeIndex; }
            // The string keeps the lowercase prefix of the property name.
            set { _piPriceTypeIndex = value; NotifyPropertyChanged("piPriceTypeIndex"); }
        }
        private int _piPriceTypeIndex;
        /// <summary>
        /// This Variable which stores the value set sheet name index
        /// </summary>
        public int PiValueSetSheetNameIndex
        {
            get { return _PiValueSetSheetNameIndex; }
            // Any int is stored and announced as given.
            set { _PiValueSetSheetNameIndex = value; NotifyPropertyChanged("PiValueSetSheetNameIndex"); }
        }
        private int _PiValueSetSheetNameIndex;

        /// <summary>
        /// This Variable which stores the value set currency index
        /// </summary>
        public int PiValueSetCurrencyIndex
        {
            get { return _PiValueSetCurrencyIndex; }
            set { _PiValueSetCurrencyIndex = value; NotifyPropertyChanged("PiValueSetCurrencyIndex"); }
        }
        private int _PiValueSetCurrencyIndex;

        /// <summary>
        ///  This Variable which stores the value set country currency
        /// </summary>
        public bool PbUseValueSetCurrency
        {
            get { return _PbUseValueSetCurrency; }
            set { _PbUseValueSetCurrency = value; NotifyPropertyChanged("PbUseValueSetCurrency"); }
        }
        private bool _PbUseValueSetCurrency;
        #endregion
    }
    #endregion
}
