using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The trend analysis options: horizontal axis, data aggregation, price schema, vertical axis
    /// dimension and its user defined scale.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class VelreniaTrendAnalysisSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised on every assignment, even with an unchanged value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Calendar year and model year are separate flags, and setting one does not clear the
        /// other.
        /// </summary>
        private Boolean _pbCalendarYear;
        public Boolean pbCalendarYear { get { return _pbCalendarYear; } set { _pbCalendarYear = value; NotifyPropertyChanged("pbCalendarYear"); } }

        private Boolean _pbModelYear;
        public Boolean pbModelYear { get { return _pbModelYear; } set { _pbModelYear = value; NotifyPropertyChanged("pbModelYear"); } }

        /// <summary>
        /// The aggregation flags are likewise stored separately, and none clears another.
        /// </summary>
        private Boolean _pbVolumesWeightedAverage;
        public Boolean pbVolumesWeightedAverage { get { return _pbVolumesWeightedAverage; } set { _pbVolumesWeightedAverage = value; NotifyPropertyChanged("pbVolumesWeightedAverage"); } }

        private Boolean _pbBaseVehicle;
        public Boolean pbBaseVehicle { get { return _pbBaseVehicle; } set { _pbBaseVehicle = value; NotifyPropertyChanged("pbBaseVehicle"); } }

        private Boolean _pbMedianValue;
        public Boolean pbMedianValue { get { return _pbMedianValue; } set { _pbMedianValue = value; NotifyPropertyChanged("pbMedianValue"); } }

        private Boolean _pbTopSellingByDimension;
        public Boolean pbTopSellingByDimension { get { return _pbTopSellingByDimension; } set { _pbTopSellingByDimension = value; NotifyPropertyChanged("pbTopSellingByDimension"); } }

        private Boolean _pbTopSellingVersion;
        public Boolean pbTopSellingVersion { get { return _pbTopSellingVersion; } set { _pbTopSellingVersion = value; NotifyPropertyChanged("pbTopSellingVersion"); } }

        private Boolean _pbMaximumValue;
        public Boolean pbMaximumValue { get { return _pbMaximumValue; } set { _pbMaximumValue = value; NotifyPropertyChanged("pbMaximumValue"); } }

        private Boolean _pbMinimumValue;
        public Boolean pbMinimumValue { get { return _pbMinimumValue; } set { _pbMinimumValue = value; NotifyPropertyChanged("pbMinimumValue"); } }

        private Int32 _plPriceSchemaID;
        public Int32 plPriceSchemaID { get { return _plPriceSchemaID; } set { _plPriceSchemaID = value; NotifyPropertyChanged("plPriceSchemaID"); } }

        /// <summary>
        /// The dimension flags are independent too, so more than one can be true at once.
        /// </summary>
        private Boolean _pbLength;
        public Boolean pbLength { get { return _pbLength; } set { _pbLength = value; NotifyPropertyChanged("pbLength"); } }

        private Boolean _pbWidth;
        public Boolean pbWidth { get { return _pbWidth; } set { _pbWidth = value; NotifyPropertyChanged("pbWidth"); } }

        private Boolean _pbHeight;
        public Boolean pbHeight { get { return _pbHeight; } set { _pbHeight = value; NotifyPropertyChanged("pbHeight"); } }

        private Boolean _pbWheelbase;
        public Boolean pbWheelbase { get { return _pbWheelbase; } set { _pbWheelbase = value; NotifyPropertyChanged("pbWheelbase"); } }

        private Boolean _pbUserDefinedScale;
        public Boolean pbUserDefinedScale { get { return _pbUserDefinedScale; } set { _pbUserDefinedScale = value; NotifyPropertyChanged("pbUserDefinedScale"); } }

        /// <summary>
        /// Nothing here keeps the minimum below the maximum or the step above 0.
        /// </summary>
        private Single _pfUserDefinedMinimum;
        public Single pfUserDefinedMinimum { get { return _pfUserDefinedMinimum; } set { _pfUserDefinedMinimum = value; NotifyPropertyChanged("pfUserDefinedMinimum"); } }

        private Single _pfUserDefinedMaximum;
        public Single pfUserDefinedMaximum { get { return _pfUserDefinedMaximum; } set { _pfUserDefinedMaximum = value; NotifyPropertyChanged("pfUserDefinedMaximum"); } }

        private Single _pfUserDefinedStep;
        public Single pfUserDefinedStep { get { return _pfUserDefinedStep; } set { _pfUserDefinedStep = value; NotifyPropertyChanged("pfUserDefinedStep"); } }
    }

    /// <summary>
    /// The smallest and largest value of each dimension in the report's data; a user defined
    /// scale must enclose the range of its dimension.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class VelreniaAxisRanges
    {
        /// <summary>
        /// These are whole numbers, while the user scale is Single. E.g. lengths from 4000 to 4900
        /// are enclosed by a scale from 3500 to 5000, but not by one from 4200 to 5000.
        /// </summary>
        public Int32 plMinLength { get; set; }
        public Int32 plMaxLength { get; set; }
        public Int32 plMinWidth { get; set; }
        public Int32 plMaxWidth { get; set; }
        public Int32 plMinHeight { get; set; }
        public Int32 plMaxHeight { get; set; }
        public Int32 plMinWheelbase { get; set; }
        public Int32 plMaxWheelbase { get; set; }
    }

    /// <summary>
    /// A price schema the charts can use.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class VelreniaPrices
    {
        public Int32 plSchemaID { get; set; }
        public String psName { get; set; }
    }
}
