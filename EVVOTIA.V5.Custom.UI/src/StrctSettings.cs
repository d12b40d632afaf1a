/*
 * Holds bubble-chart options and per-vehicle weighting inputs as COM-visible objects that raise
 * change notifications. VelreniaBubbleChartSettings is a flat set of switches for X and Y axis
 * statistics and dimensions, user-defined axis scales, and price schema and currency fields. Each
 * of its setters stores the value and then raises PropertyChanged with the property's own name.
 * VelreniaBubbleChartVolumesWeightingData carries make, model and body type text with the same
 * notification pattern, plus price and volume arrays that COM callers hand over through SetPrices
 * and SetVolumes. Neither class validates values or compares old and new values before notifying.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// AutoDual makes the runtime generate a class interface reachable both through IDispatch and
    /// through a vtable, so adding, removing or reordering public members changes that interface
    /// and can affect COM clients built against the earlier member order.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class VelreniaBubbleChartSettings : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="info">Name of the property used to notify listeners.</param>
        protected void NotifyPropertyChanged(String info)
        {
            // When no handler is attached the event field is null, so the check skips raising it.
            // The string passed in must match a public property name exactly, or bound views keep
            // waiting for a name that never arrives.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        #region X Props.
        /// <summary>
        /// X-axis statistic switches. Nothing here makes them mutually exclusive, so several can be
        /// true at once; whatever reads them decides how they combine.
        /// </summary>
        private Boolean _pbXVolumesWeightedAverage;
        /// <summary>
        /// The event is raised on every assignment, even when the new value equals the old one, so
        /// listeners can see repeated events for an unchanged value.
        /// </summary>
        public Boolean pbXVolumesWeightedAverage { get { return _pbXVolumesWeightedAverage; } set { _pbXVolumesWeightedAverage = value; NotifyPropertyChanged("pbXVolumesWeightedAverage"); } }

        private bool _pbXBaseVehicle;
        public Boolean pbXBaseVehicle { get { return _pbXBaseVehicle; } set { _pbXBaseVehicle = value; NotifyPropertyChanged("pbXBaseVehicle"); } }

        private Boolean _pbXMedianValue;
        public Boolean pbXMedianValue { get { return _pbXMedianValue; } set { _pbXMedianValue = value; NotifyPropertyChanged("pbXMedianValue"); } }

        private Boolean _pbXTopSellingByDimension;
        public Boolean pbXTopSellingByDimension { get { return _pbXTopSellingByDimension; } set { _pbXTopSellingByDimension = value; NotifyPropertyChanged("pbXTopSellingByDimension"); } }

        private Boolean _pbXTopSellingVersion;
        public Boolean pbXTopSellingVersion { get { return _pbXTopSellingVersion; } set { _pbXTopSellingVersion = value; NotifyPropertyChanged("pbXTopSellingVersion"); } }

        private Boolean _pbXMaximumValue;
        public Boolean pbXMaximumValue { get { return _pbXMaximumValue; } set { _pbXMaximumValue = value; NotifyPropertyChanged("pbXMaximumValue"); } }

        private Boolean _pbXMinimumValue;
        public Boolean pbXMinimumValue { get { return _pbXMinimumValue; } set { _pbXMinimumValue = value; NotifyPropertyChanged("pbXMinimumValue"); } }

        #endregion

        #region Y Props.
        /// <summary>
        /// Y-axis statistic switches, one for each X-axis switch with the pbY prefix in place of
        /// pbX; the notification string in each setter has to follow the same naming.
        /// </summary>
        private Boolean _pbYVolumesWeightedAverage;
        public Boolean pbYVolumesWeightedAverage { get { return _pbYVolumesWeightedAverage; } set { _pbYVolumesWeightedAverage = value; NotifyPropertyChanged("pbYVolumesWeightedAverage"); } }

        private Boolean _pbYBaseVehicle;
        public Boolean pbYBaseVehicle { get { return _pbYBaseVehicle; } set { _pbYBaseVehicle = value; NotifyPropertyChanged("pbYBaseVehicle"); } }

        private Boolean _pbYMedianValue;
        public Boolean pbYMedianValue { get { return _pbYMedianValue; } set { _pbYMedianValue = value; NotifyPropertyChanged("pbYMedianValue"); } }

        private Boolean _pbYTopSellingByDimension;
        public Boolean pbYTopSellingByDimension { get { return _pbYTopSellingByDimension; } set { _pbYTopSellingByDimension = value; NotifyPropertyChanged("pbYTopSellingByDimension"); } }

        private Boolean _pbYTopSellingVersion;
        public Boolean pbYTopSellingVersion { get { return _pbYTopSellingVersion; } set { _pbYTopSellingVersion = value; NotifyPropertyChanged("pbYTopSellingVersion"); } }

        private Boolean _pbYMaximumValue;
        public Boolean pbYMaximumValue { get { return _pbYMaximumValue; } set { _pbYMaximumValue = value; NotifyPropertyChanged("pbYMaximumValue"); } }

        private Boolean _pbYMinimumValue;
        public Boolean pbYMinimumValue { get { return _pbYMinimumValue; } set { _pbYMinimumValue = value; NotifyPropertyChanged("pbYMinimumValue"); } }
        #endregion

        #region X Dimensions
        /// <summary>
        /// X-dimension switches cover length, width, height and wheelbase only.
        /// </summary>
        private Boolean _pbXLength;
        public Boolean pbXLength { get { return _pbXLength; } set { _pbXLength = value; NotifyPropertyChanged("pbXLength"); } }

        private Boolean _pbXWidth;
        public Boolean pbXWidth { get { return _pbXWidth; } set { _pbXWidth = value; NotifyPropertyChanged("pbXWidth"); } }

        private Boolean _pbXHeight;
        public Boolean pbXHeight { get { return _pbXHeight; } set { _pbXHeight = value; NotifyPropertyChanged("pbXHeight"); } }

        private Boolean _pbXWheelbase;
        public Boolean pbXWheelbase { get { return _pbXWheelbase; } set { _pbXWheelbase = value; NotifyPropertyChanged("pbXWheelbase"); } }
        #endregion

        #region Y Dimensions
        /// <summary>
        /// Price appears only in the Y-dimension group; there is no matching X-dimension price
        /// switch.
        /// </summary>
        private Boolean _pbYPrice;
        public Boolean pbYPrice { get { return _pbYPrice; } set { _pbYPrice = value; NotifyPropertyChanged("pbYPrice"); } }

        private Boolean _pbYLength;
        public Boolean pbYLength { get { return _pbYLength; } set { _pbYLength = value; NotifyPropertyChanged("pbYLength"); } }

        private Boolean _pbYWidth;
        public Boolean pbYWidth { get { return _pbYWidth; } set { _pbYWidth = value; NotifyPropertyChanged("pbYWidth"); } }

        private Boolean _pbYHeight;
        public Boolean pbYHeight { get { return _pbYHeight; } set { _pbYHeight = value; NotifyPropertyChanged("pbYHeight"); } }

        private Boolean _pbYWheelbase;
        public Boolean pbYWheelbase { get { return _pbYWheelbase; } set { _pbYWheelbase = value; NotifyPropertyChanged("pbYWheelbase"); } }
        #endregion

        #region User defined settings
        /// <summary>
        /// The scale switch and its minimum, maximum and step are independent properties. Nothing
        /// here checks that the minimum is below the maximum or that the step is above zero, so a
        /// step of 0 or a reversed range is stored as given.
        /// </summary>
        private Boolean _pbUserDefinedVerticalScale;
        public Boolean pbUserDefinedVerticalScale { get { return _pbUserDefinedVerticalScale; } set { _pbUserDefinedVerticalScale = value; NotifyPropertyChanged("pbUserDefinedVerticalScale"); } }

        private Single _pfUserDefinedVerticalMinimum;
        public Single pfUserDefinedVerticalMinimum { get { return _pfUserDefinedVerticalMinimum; } set { _pfUserDefinedVerticalMinimum = value; NotifyPropertyChanged("pfUserDefinedVerticalMinimum"); } }

        private Single _pfUserDefinedVerticalMaximum;
        public Single pfUserDefinedVerticalMaximum { get { return _pfUserDefinedVerticalMaximum; } set { _pfUserDefinedVerticalMaximum = value; NotifyPropertyChanged("pfUserDefinedVerticalMaximum"); } }

        private Single _pfUserDefinedVerticalStep;
        public Single pfUserDefinedVerticalStep { get { return _pfUserDefinedVerticalStep; } set { _pfUserDefinedVerticalStep = value; NotifyPropertyChanged("pfUserDefinedVerticalStep"); } }

        /// <summary>
        /// Horizontal scale settings follow the same shape as the vertical ones and carry the same
        /// lack of range checks.
        /// </summary>
        private bool _pbUserDefinedHorizontalScale;
        public Boolean pbUserDefinedHorizontalScale { get { return _pbUserDefinedHorizontalScale; } set { _pbUserDefinedHorizontalScale = value; NotifyPropertyChanged("pbUserDefinedHorizontalScale"); } }

        private Single _pfUserDefinedHorizontalMinimum;
        public Single pfUserDefinedHorizontalMinimum { get { return _pfUserDefinedHorizontalMinimum; } set { _pfUserDefinedHorizontalMinimum = value; NotifyPropertyChanged("pfUserDefinedHorizontalMinimum"); } }

        private Single _pfUserDefinedHorizontalMaximum;
        public Single pfUserDefinedHorizontalMaximum { get { return _pfUserDefinedHorizontalMaximum; } set { _pfUserDefinedHorizontalMaximum = value; NotifyPropertyChanged("pfUserDefinedHorizontalMaximum"); } }

        private Single _pfUserDefinedHorizontalStep;
        public Single pfUserDefinedHorizontalStep { get { return _pfUserDefinedHorizontalStep; } set { _pfUserDefinedHorizontalStep = value; NotifyPropertyChanged("pfUserDefinedHorizontalStep"); } }
        #endregion

        /// <summary>
        /// The schema ID starts at 0 and the currency text starts as null until they are assigned.
        /// The currency Boolean below is a separate property that setting the string does not
        /// change.
        /// </summary>
        private Int32 _plPriceSchemaID;
        public Int32 plPriceSchemaID { get { return _plPriceSchemaID; } set { _plPriceSchemaID = value; NotifyPropertyChanged("plPriceSchemaID"); } }

        private String _psPriceCurrency;
        public String psPriceCurrency { get { return _psPriceCurrency; } set { _psPriceCurrency = value; NotifyPropertyChanged("psPriceCurrency"); } }

        private bool _pbPriceCurrency;
        public Boolean pbPriceCurrency { get { return _pbPriceCurrency; } set { _pbPriceCurrency = value; NotifyPropertyChanged("pbPriceCurrency"); } }
    }

    /// <summary>
    /// Uses the same COM exposure and the same null-checked notification helper as the settings
    /// class.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class VelreniaBubbleChartVolumesWeightingData : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="info">Name of the property used to notify listeners.</param>
        protected void NotifyPropertyChanged(String info)
        {
            // Skips raising when nothing has subscribed, as in the settings class.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        
        #endregion

        private string _Make;
        public string Make { get { return _Make; } set { _Make = value; NotifyPropertyChanged("Make"); } }

        private string _Model;
        public string Model { get { return _Model; } set { _Model = value; NotifyPropertyChanged("Model"); } }

        private string _BodyType;
        public string BodyType { get { return _BodyType; } set { _BodyType = value; NotifyPropertyChanged("BodyType"); } }

        /// <summary>
        /// Prices and Volumes are auto-properties with no change notification, unlike Make, Model
        /// and BodyType. Replacing either array does not refresh bindings on it.
        /// </summary>
        public Single[] Prices { get; set; }
        /// <summary>
        /// The marshalling attribute declares the incoming SAFEARRAY as holding 4-byte reals,
        /// matching Single. The method only assigns the array to Prices, and nothing compares its
        /// length with Volumes.
        /// </summary>
        public void SetPrices([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R4)] ref Single[] prices)
        {
            Prices = prices;
        }

        public int[] Volumes { get; set; }
        /// <summary>
        /// Same pattern as SetPrices, for a SAFEARRAY of 4-byte signed integers matching int. If
        /// prices and volumes are read by matching index, keeping the two lengths equal falls to
        /// the caller.
        /// </summary>
        public void SetVolumes([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] ref int[] volumes)
        {
            Volumes = volumes;
        }

    }
}
