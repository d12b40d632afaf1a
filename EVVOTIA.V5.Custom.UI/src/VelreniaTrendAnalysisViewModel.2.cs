#region using

using System;
using System.Linq;
using System.ComponentModel;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

#endregion

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// View model for the Trend Analysis settings window
    /// </summary>
    public class VelreniaTrendAnalysisViewModel : ViewBaseModel<VelreniaTrendAnalysisViewModel>
    {
        #region Fields


        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for view model
        /// </summary>
        /// <param name="settings">Current Trend Analysis settings</param>
        /// <param name="axisranges">Min and max values for each dimension</param>
        /// <param name="prices">Available price schemas</param>
        public VelreniaTrendAnalysisViewModel(VelreniaTrendAnalysisSettings settings, VelreniaAxisRanges axisranges, VelreniaPrices[] prices)
        {
            // A missing settings object, axis range or price list is replaced with an empty one,
            // so the rest of the class can read them without null checks.
            Settings = settings != null ? settings : new VelreniaTrendAnalysisSettings();
            AxisRanges = axisranges != null ? axisranges : new VelreniaAxisRanges();
            Prices = prices != null ? new BindingList<VelreniaPrices>(prices.ToList()) : new BindingList<VelreniaPrices>();

            // The saved schema ID picks the initial price. If no schema matches, this stays null
            // and Settings.plPriceSchemaID keeps its saved value.
            SelectedPrice = Prices.FirstOrDefault(s => s.plSchemaID == Settings.plPriceSchemaID);

            //Set user defined values from file
            if (Settings.pfUserDefinedMinimum >= 0)
            {
                // Saved values are taken as the text typed, not through the validating setters:
                // a saved scale outside the current axis range opens the dialog with OK disabled
                // until it is corrected. Zero is accepted for the minimum, so the test here is >= 0.
                sUserYAxisMinimum = Settings.pfUserDefinedMinimum.ToString();
            }
            // Maximum and step must be greater than zero, which matches their setters, so zero
            // means "not set" and is skipped.
            if (Settings.pfUserDefinedMaximum > 0)
            {
                sUserYAxisMaximum = Settings.pfUserDefinedMaximum.ToString();
            }
            if (Settings.pfUserDefinedStep > 0)
            {
                sUserYAxisStep = Settings.pfUserDefinedStep.ToString();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Settings for trend analysis screen
        /// </summary>
        public VelreniaTrendAnalysisSettings Settings { get; set; }

        public VelreniaAxisRanges AxisRanges { get; set; }

        public BindingList<VelreniaPrices> Prices { get; set; }

        public string sUserYAxisMinimum = "";

        public string sUserYAxisMaximum = "";

        public string sUserYAxisStep = "";
        #endregion

        #region Methods

        #region Private Methods

        /// <summary>
        /// Calculates min value for dimension selected for performance chart
        /// </summary>
        /// <returns></returns>
        private float VerticalScaleMin()
        {
            // If several dimension flags are set, the first one in the order length, width,
            // height, wheelbase wins. If none is set, the result is 0.
            if (Settings.pbLength)
                return AxisRanges.plMinLength;
            else if (Settings.pbWidth)
                return AxisRanges.plMinWidth;
            else if (Settings.pbHeight)
                return AxisRanges.plMinHeight;
            else if (Settings.pbWheelbase)
                return AxisRanges.plMinWheelbase;
            return 0;
        }

        /// <summary>
        /// Calculates max value for dimension selected for performance chart
        /// </summary>
        /// <returns></returns>
        private float VerticalScaleMax()
        {
            // This uses the same flag order as VerticalScaleMin, so the min and max always come
            // from the same dimension.
            if (Settings.pbLength)
                return AxisRanges.plMaxLength;
            else if (Settings.pbWidth)
                return AxisRanges.plMaxWidth;
            else if (Settings.pbHeight)
                return AxisRanges.plMaxHeight;
            else if (Settings.pbWheelbase)
                return AxisRanges.plMaxWheelbase;
            return 0;
        }
        #endregion

        /// <summary>
        /// Returns calculated min value as string
        /// </summary>
        public string MinScale
        {
            get
            {
                return VerticalScaleMin().ToString();
            }
        }

        /// <summary>
        /// Returns calculated max value as string
        /// </summary>
        public string MaxScale
        {
            get
            {
                return VerticalScaleMax().ToString();
            }
        }

        /// <summary>
        /// Returns Top selling label based on dimension
        /// </summary>
        public string TopSellingByDimensionLabel
        {
            get
            {
                // This uses the same flag order as VerticalScaleMin. If no dimension is selected,
                // the label is empty.
                if (Settings.pbLength)
                    return "Top selling length";
                else if (Settings.pbWidth)
                    return "Top selling width";
                else if (Settings.pbHeight)
                    return "Top selling height";
                else if (Settings.pbWheelbase)
                    return "Top selling wheelbase";
                return "";
            }
        }

        #region Setters and Getters

        /// <summary>
        /// Sets length dimension used true in Settings
        /// </summary>
        public bool Length
        {
            get { return Settings.pbLength; }
            set
            {
                // MinScale, MaxScale and the label depend on the selected dimension, so they must
                // be re-raised whenever a flag changes.
                Settings.pbLength = value;

                //Update values related to dimension
                NotifyPropertyChanged("MinScale");
                NotifyPropertyChanged("MaxScale");
                NotifyPropertyChanged("TopSellingByDimensionLabel");
            }
        }
        /// <summary>
        /// Sets width dimension used true in Settings
        /// </summary>
        public bool Width
        {
            get { return Settings.pbWidth; }
            set
            {
                Settings.pbWidth = value;

                //Update values related to dimension
                NotifyPropertyChanged("MinScale");
                NotifyPropertyChanged("MaxScale");
                NotifyPropertyChanged("TopSellingByDimensionLabel");

            }
        }
        /// <summary>
        /// Sets height dimension used true in Settings
        /// </summary>
        public bool Height
        {
            get { return Settings.pbHeight; }
            set
            {
                Settings.pbHeight = value;

                //Update values related to dimension
                NotifyPropertyChanged("MinScale");
                NotifyPropertyChanged("MaxScale");
                NotifyPropertyChanged("TopSellingByDimensionLabel");
            }
        }
        /// <summary>
        /// Sets wheelbase dimension used true in Settings
        /// </summary>
        public bool Wheelbase
        {
            get { return Settings.pbWheelbase; }
            set
            {
                Settings.pbWheelbase = value;

                //Update values related to dimension
                NotifyPropertyChanged("MinScale");
                NotifyPropertyChanged("MaxScale");
                NotifyPropertyChanged("TopSellingByDimensionLabel");
            }
        }

        /// <summary>
        /// Sets user defined min value in Settings
        /// </summary>
        public string SetUserDefinedMinimum
        {
            get
            {
                // "0.##" rounds for display, so 1234.567 shows as 1234.57 while Settings keeps the
                // full float.
                if (Settings != null)
                    return Settings.pfUserDefinedMinimum.ToString("0.##");
                return "";
            }
            set
            {
                float value1 = 0;
                // The raw text is recorded before validation, so CanExecuteOkCommand also sees
                // text that this setter rejects and keeps OK disabled.
                sUserYAxisMinimum = value;

                //Check if it is valid to convert
                if (!float.TryParse(value, out value1))
                {
                    //Not valid to change throw exception
                    throw new System.FormatException();
                }

                //Check if value is valid for current scale
                if (value1 > VerticalScaleMin())
                {
                    //value is larger than current min throw exceptione
                    throw new System.FormatException();
                }
                else if (value1 < 0)
                {
                    //value is smaller than 0 throw exceptione
                    throw new System.FormatException();
                }

                if (SetUserDefinedMinimum != null)
                {
                    // Settings changes only after every check has passed. A rejected value leaves
                    // the previous minimum in place.
                    Settings.pfUserDefinedMinimum = value1;
                    NotifyPropertyChanged("SetUserDefinedMinimum");
                }
            }
        }

        /// <summary>
        /// Sets user defined max value in Settings
        /// </summary>
        public string SetUserDefinedMaximum
        {
            get
            {
                if (Settings != null)
                    return Settings.pfUserDefinedMaximum.ToString("0.##");
                return "";
            }
            set
            {
                float value1 = 0;
                // This records the raw text before validation, the same as for the minimum.
                sUserYAxisMaximum = value;

                //Check if it is valid to convert
                if (!float.TryParse(value, out value1))
                {
                    //Not valid to change throw exception
                    throw new System.FormatException();
                }

                //Check if value is valid for current scale
                if (value1 < VerticalScaleMax())
                {
                    //value is smaller than current max throw exception
                    throw new System.FormatException();
                }
                else if (value1 <= 0)
                {
                    //value is smaller or equal to 0 throw exceptione
                    throw new System.FormatException();
                }

                if (SetUserDefinedMaximum != null)
                {
                    Settings.pfUserDefinedMaximum = value1;
                    NotifyPropertyChanged("SetUserDefinedMaximum");
                }
            }
        }

        /// <summary>
        /// Sets user defined series step value in Settings
        /// </summary>
        public string SetUserDefinedStep
        {
            get
            {
                if (Settings != null)
                    return Settings.pfUserDefinedStep.ToString("0.##");
                return "";
            }
            set
            {
                float value1 = 0;
                // This records the raw text before validation, the same as for the minimum.
                sUserYAxisStep = value;

                //Check if it is valid to convert
                if (!float.TryParse(value, out value1))
                {
                    //Not valid to change throw exception
                    throw new System.FormatException();
                }

                float minvalue = 0;
                float maxvalue = 0;

                // The step is checked against the user's min and max once a maximum is set (zero
                // means not set), and against the data range otherwise. These are the stored
                // values read back through the rounded getters, not the raw text.
                if (float.TryParse(SetUserDefinedMinimum, out minvalue) && float.TryParse(SetUserDefinedMaximum, out maxvalue) && maxvalue > 0)
                {
                    //Check if value is valid for current settings
                    if (value1 > (maxvalue - minvalue))
                    {
                        //value is larger than range
                        throw new System.FormatException();
                    }
                    else if (value1 <= 0)
                    {
                        //value is smaller or equal to 0 throw exceptione
                        throw new System.FormatException();
                    }
                }
                else
                {
                    //Check if value is valid for current scale
                    if (value1 > (VerticalScaleMax() - VerticalScaleMin()))
                    {
                        //value is larger than range
                        throw new System.FormatException();
                    }
                    else if (value1 <= 0)
                    {
                        //value is smaller or equal to 0 throw exceptione
                        throw new System.FormatException();
                    }
                }

                if (SetUserDefinedStep != null)
                {
                    Settings.pfUserDefinedStep = value1;
                    NotifyPropertyChanged("SetUserDefinedStep");
                }
            }
        }

        /// <summary>
        /// Selected price schema, stored in Settings
        /// </summary>
        public VelreniaPrices SelectedPrice
        {
            get
            {
                return _SelectedPrice;
            }
            set
            {
                // The field is assigned and change is notified even for null. Only a non-null
                // choice updates the stored schema ID.
                _SelectedPrice = value;
                NotifyPropertyChanged("SelectedPrice");
                //Set plPriceSchemaID to settings
                if (_SelectedPrice != null)
                    Settings.plPriceSchemaID = _SelectedPrice.plSchemaID;

            }
        }

        private VelreniaPrices _SelectedPrice;
        #endregion

        #endregion

        #region Command Handlers

        public override bool CanExecuteOkCommand(object parameter)
        {
            // The three text fields are validated only when a user-defined scale is enabled.
            // Otherwise OK is always allowed.
            if (Settings.pbUserDefinedScale)
            {
                float minvalue = 0;
                float maxvalue = 0;
                float stepvalue = 0;

                // This reads the last text typed rather than Settings, so a rejected entry keeps
                // OK disabled even though Settings still holds an older valid value.
                if (!float.TryParse(sUserYAxisMinimum, out minvalue))
                {
                    return false;
                }

                if (!float.TryParse(sUserYAxisMaximum, out maxvalue))
                {
                    return false;
                }

                if (!float.TryParse(sUserYAxisStep, out stepvalue))
                {
                    return false;
                }

                // These are the same bounds the setters enforce.
                return (minvalue <= VerticalScaleMin()) && (minvalue >= 0) && (maxvalue >= VerticalScaleMax()) && (maxvalue > 0) && (stepvalue <= (maxvalue - minvalue)) && (stepvalue > 0);
            }
            return true;
        }

        #endregion
    }
}
