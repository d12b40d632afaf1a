/*
 * Backs a bubble chart settings dialog. It exposes the chart's settings object as bindable
 * choices: axis dimensions, series flags, user-defined scale limits, a price schema, a volume set
 * and a price currency, and it writes each choice straight back into Settings. Dimension axes take
 * their data range from AxisRanges. When the vertical axis shows price, the range comes from
 * MinPrice and MaxPrice, which CalculateVolumesWeighting derives as volume-weighted average prices
 * per make, model and body type. Typed scale limits are held twice: as raw text in the sUser
 * fields and, once they pass the setters' checks, in Settings. CanExecuteOkCommand re-checks that
 * raw text against the current ranges, so OK reports as not executable while an enabled user scale
 * is invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The Settings instance passed to the constructor is the one that gets changed. Every axis
    /// flag, scale value, schema ID and currency code set here lands in it, so the caller sees the
    /// edits through its own reference.
    /// </summary>
    public class VelreniaBubbleChartViewModel : ViewBaseModel<VelreniaBubbleChartViewModel>
    {
        /// <summary>
        /// The order of steps matters. The SelectedPrice and SelectedVolume setters each call
        /// CalculateVolumesWeighting, but it returns early while VolumesInfo or
        /// VolumesWeightingData is still null. CurrencyNames must also be filled before
        /// UpdateCurrencySelection runs.
        /// </summary>
        public VelreniaBubbleChartViewModel(VelreniaBubbleChartSettings settings,
            VelreniaAxisRanges axisranges, VelreniaPrices[] prices, CurrencyNames[] currencynames,
            VolumesInfo[] volumesinfo, VelreniaBubbleChartVolumesWeightingData[] volumesweightingdata)
        {
            // A null argument is replaced by a fresh default object, so the rest of the class
            // reads Settings without null checks.
            Settings = settings != null ? settings : new VelreniaBubbleChartSettings();
            // Only PriceCurrencyEnabled depends on pbPriceCurrency, and nothing in this class sets
            // that flag. This handler is what refreshes the currency control when the flag changes
            // on Settings directly.
            Settings.PropertyChanged += (sender, e) => { if (e.PropertyName == "pbPriceCurrency") NotifyPropertyChanged("PriceCurrencyEnabled"); };

            AxisRanges = axisranges != null ? axisranges : new VelreniaAxisRanges();

            Prices = prices != null ? new BindingList<VelreniaPrices>(prices.ToList()) : new BindingList<VelreniaPrices>();

            // Restores the saved schema through the setter, which writes the ID back to Settings.
            // If no price matches, SelectedPrice stays null and the stored ID is left as it was.
            SelectedPrice = Prices.FirstOrDefault(s => s.plSchemaID == Settings.plPriceSchemaID);

            // Each entry has the shape "Country (ISO)", for example "Germany (EUR)". GetMatch
            // reads the code back out of the parentheses, so both must keep this shape.
            CurrencyNames = currencynames != null ? new BindingList<string>(currencynames.Select(val => val.SCountryName + " (" + val.SISOAbbr + ")").ToList()) : new BindingList<string>();

            // May fill an empty stored currency with the first entry's code, because the selection
            // is assigned through the SelectCurrencyName setter.
            UpdateCurrencySelection();

            VolumesInfo = volumesinfo != null ? new ObservableCollection<VolumesInfo>(volumesinfo) :new ObservableCollection<VolumesInfo>();

            // Picks the first item already flagged BSelected. The setter keeps that flag set, and
            // CalculateVolumesWeighting finds the volume set by the flag.
            SelectedVolume = VolumesInfo.FirstOrDefault(s => s.BSelected == true);

            VolumesWeightingData = volumesweightingdata;

            // This is the first call that actually computes MinPrice and MaxPrice. If
            // volumesweightingdata was null, both stay at their default of 0.
            CalculateVolumesWeighting();

            NotifyPropertyChanged("VerticalScaleMin");
            NotifyPropertyChanged("VerticalScaleMax");
            NotifyPropertyChanged("HorizontalScaleMin");
            NotifyPropertyChanged("HorizontalScaleMax");

            // The saved values fill the sUserXAxis/sUserYAxis text that CanExecuteOkCommand reads,
            // without the setters' range checks: a saved scale outside the current ranges opens
            // the dialog with OK disabled. A minimum of 0 is a valid stored value, but maximum
            // and step must be above 0.
            if (Settings.pfUserDefinedHorizontalMinimum >= 0)
                sUserXAxisMinimum = Settings.pfUserDefinedHorizontalMinimum.ToString();

			if(Settings.pfUserDefinedHorizontalMaximum>0)
                sUserXAxisMaximum = Settings.pfUserDefinedHorizontalMaximum.ToString();

			if(Settings.pfUserDefinedHorizontalStep>0)
                sUserXAxisStep = Settings.pfUserDefinedHorizontalStep.ToString();

			if(Settings.pfUserDefinedVerticalMinimum>=0)
                sUserYAxisMinimum = Settings.pfUserDefinedVerticalMinimum.ToString();

			if(Settings.pfUserDefinedVerticalMaximum>0)
                sUserYAxisMaximum = Settings.pfUserDefinedVerticalMaximum.ToString();

			if( Settings.pfUserDefinedVerticalStep >0)
                sUserYAxisStep = Settings.pfUserDefinedVerticalStep.ToString();
				
        }

        public VelreniaBubbleChartSettings Settings { get; set; }
        public VelreniaAxisRanges AxisRanges { get; set; }
        public BindingList<VelreniaPrices> Prices { get; set; }
        public ObservableCollection<VolumesInfo> VolumesInfo { get; set; }
        /// <summary>
        /// Each row carries Prices and Volumes arrays that CalculateVolumesWeighting reads at the
        /// positions of the chosen schema in Prices and the selected item in VolumesInfo. Null
        /// disables the price calculation.
        /// </summary>
        public VelreniaBubbleChartVolumesWeightingData[] VolumesWeightingData { get; set; }

        /// <summary>
        /// Returns the data minimum of the dimension chosen for X. The flags are tested in a fixed
        /// order, so if several are true the first of Length, Width, Height, Wheelbase wins. With
        /// none set the range starts at 0.
        /// </summary>
        private float HorizontalScaleMin()
        {
            if (Settings.pbXLength)
                return AxisRanges.plMinLength;

            if (Settings.pbXWidth)
                return AxisRanges.plMinWidth;

            if (Settings.pbXHeight)
                return AxisRanges.plMinHeight;

            if (Settings.pbXWheelbase)
                return AxisRanges.plMinWheelbase;

            return 0;
        }

        /// <summary>
        /// Uses the same flag order as HorizontalScaleMin, so the minimum and maximum always come
        /// from the same dimension.
        /// </summary>
        private float HorizontalScaleMax()
        {
            if (Settings.pbXLength)
                return AxisRanges.plMaxLength;

            if (Settings.pbXWidth)
                return AxisRanges.plMaxWidth;

            if (Settings.pbXHeight)
                return AxisRanges.plMaxHeight;

            if (Settings.pbXWheelbase)
                return AxisRanges.plMaxWheelbase;

            return 0;
        }

        /// <summary>
        /// Set as a side effect by VerticalScaleMin and VerticalScaleMax: "0.00" for price, "0" for
        /// dimensions. Its value only matches the axis right after one of them has run.
        /// </summary>
        string VerticalScaleNumberFormat = "0";

        public string MinVerticalScale
        {
            get
            {
                // C# evaluates the receiver VerticalScaleMin() before the argument, so the format
                // read here is the one that call just chose. A price of 12.5 shows as "12.50" and
                // a length of 4500 as "4500".
                return VerticalScaleMin().ToString(VerticalScaleNumberFormat);
            }
        }

        public string MaxVerticalScale
        {
            get
            {
                return VerticalScaleMax().ToString(VerticalScaleNumberFormat);
            }
        }

        /// <summary>
        /// Price is tested before the dimension flags. The price bound is the cached MinPrice,
        /// which is only as current as the last CalculateVolumesWeighting run.
        /// </summary>
        private float VerticalScaleMin()
        {

            // Reset on each call so that switching from price back to a dimension drops the
            // two-decimal format.
            VerticalScaleNumberFormat = "0";

            if (Settings.pbYPrice)
            {
                VerticalScaleNumberFormat = "0.00";
                return MinPrice;
            }
           
            if (Settings.pbYLength)
                return AxisRanges.plMinLength;

            if (Settings.pbYWidth)
                return AxisRanges.plMinWidth;

            if (Settings.pbYHeight)
                return AxisRanges.plMinHeight;

            if (Settings.pbYWheelbase)
                return AxisRanges.plMinWheelbase;

            return 0;
        }

        /// <summary>
        /// Keeps the same order as VerticalScaleMin, with price first, and also resets and sets the
        /// shared format.
        /// </summary>
        private float VerticalScaleMax()
        {
            VerticalScaleNumberFormat = "0";

            if (Settings.pbYPrice)
            {
                VerticalScaleNumberFormat = "0.00";
                return MaxPrice;
            }
            
            if (Settings.pbYLength)
                return AxisRanges.plMaxLength;

            if (Settings.pbYWidth)
                return AxisRanges.plMaxWidth;

            if (Settings.pbYHeight)
                return AxisRanges.plMaxHeight;

            if (Settings.pbYWheelbase)
                return AxisRanges.plMaxWheelbase;

            return 0;
        }

        public String MinHorizontalScale
        {
            get
            {
                // Unlike the vertical scale, no format string is passed, so the default float text
                // is shown.
                return HorizontalScaleMin().ToString();
            }
        }
        public String MaxHorizontalScale
        {
            get
            {
                return HorizontalScaleMax().ToString();
            }
        }

        /// <summary>
        /// Follows the same flag priority as HorizontalScaleMin, so the label names the dimension
        /// whose range is shown.
        /// </summary>
        public string XTopSellingByDimensionLabel
        {
            get
            {
                if (Settings.pbXLength)
                    return "Top selling length";

                if (Settings.pbXWidth)
                    return "Top selling width";

                if (Settings.pbXHeight)
                    return "Top selling height";

                if (Settings.pbXWheelbase)
                    return "Top selling wheelbase";

                return "";
            }
        }

        public string YTopSellingByDimensionLabel
        {
            get
            {
                // When Y shows price there is no dimension on the vertical axis, so a generic
                // label is returned.
                if (Settings.pbYPrice)
                    return "Top selling dimension";

                if (Settings.pbYLength)
                    return "Top selling length";

                if (Settings.pbYWidth)
                    return "Top selling width";

                if (Settings.pbYHeight)
                    return "Top selling height";

                if (Settings.pbYWheelbase)
                    return "Top selling wheelbase";

                return "";
            }
        }

        /// <summary>
        /// The setter changes only this flag and leaves the other X flags as they are. If several
        /// end up true, the priority order in HorizontalScaleMin decides the shown range and label.
        /// </summary>
        public bool XLength
        {
            get
            {
                return Settings.pbXLength;
            }
            set
            {
                Settings.pbXLength = value;
                NotifyPropertyChanged("MinHorizontalScale");
                NotifyPropertyChanged("MaxHorizontalScale");
                NotifyPropertyChanged("XTopSellingByDimensionLabel");
            }
        }
        public bool XWidth
        {
            get
            {
                return Settings.pbXWidth;
            }
            set
            {
                Settings.pbXWidth = value;
                NotifyPropertyChanged("MinHorizontalScale");
                NotifyPropertyChanged("MaxHorizontalScale");
                NotifyPropertyChanged("XTopSellingByDimensionLabel");
            }
        }
        public bool XHeight
        {
            get
            {
                return Settings.pbXHeight;
            }
            set
            {
                Settings.pbXHeight = value;
                NotifyPropertyChanged("MinHorizontalScale");
                NotifyPropertyChanged("MaxHorizontalScale");
                NotifyPropertyChanged("XTopSellingByDimensionLabel");
            }
        }
        public bool XWheelbase
        {
            get
            {
                return Settings.pbXWheelbase;
            }
            set
            {
                Settings.pbXWheelbase = value;
                NotifyPropertyChanged("MinHorizontalScale");
                NotifyPropertyChanged("MaxHorizontalScale");
                NotifyPropertyChanged("XTopSellingByDimensionLabel");
            }
        }

        /// <summary>
        /// A change here can switch PriceTypesEnabled and PriceCurrencyEnabled, since both read
        /// pbYPrice. The scale format also changes between two decimals and whole numbers.
        /// </summary>
        public bool YPrice
        {
            get
            {
                return Settings.pbYPrice;
            }
            set
            {
                Settings.pbYPrice = value;
                NotifyPropertyChanged("MinVerticalScale");
                NotifyPropertyChanged("MaxVerticalScale");
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
                NotifyPropertyChanged("YTopSellingByDimensionLabel");
                NotifyPropertyChanged("YPrice"); 
            }
        }
        public bool YLength
        {
            get
            {
                return Settings.pbYLength;
            }
            set
            {
                Settings.pbYLength = value;
                NotifyPropertyChanged("MinVerticalScale");
                NotifyPropertyChanged("MaxVerticalScale");
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
                NotifyPropertyChanged("YTopSellingByDimensionLabel");
                // Raising YPrice lets a control bound to it refresh when length replaces price on
                // the vertical axis. This setter does not change pbYPrice itself.
                NotifyPropertyChanged("YPrice");
            }
        }
        public bool YWidth
        {
            get
            {
                return Settings.pbYWidth;
            }
            set
            {
                Settings.pbYWidth = value;
                NotifyPropertyChanged("MinVerticalScale");
                NotifyPropertyChanged("MaxVerticalScale");
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
                NotifyPropertyChanged("YTopSellingByDimensionLabel");
                NotifyPropertyChanged("YPrice");
            }
        }
        public bool YHeight
        {
            get
            {
                return Settings.pbYHeight;
            }
            set
            {
                Settings.pbYHeight = value;
                NotifyPropertyChanged("MinVerticalScale");
                NotifyPropertyChanged("MaxVerticalScale");
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
                NotifyPropertyChanged("YTopSellingByDimensionLabel");
                NotifyPropertyChanged("YPrice");
            }
        }
        public bool YWheelbase
        {
            get
            {
                return Settings.pbYWheelbase;
            }
            set
            {
                Settings.pbYWheelbase = value;
                NotifyPropertyChanged("MinVerticalScale");
                NotifyPropertyChanged("MaxVerticalScale");
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
                NotifyPropertyChanged("YTopSellingByDimensionLabel");
                NotifyPropertyChanged("YPrice");
            }
        }

        /// <summary>
        /// Only pbYPrice and the two base vehicle flags feed PriceTypesEnabled. The other series
        /// flags still raise it, so every series toggle refreshes the price controls.
        /// </summary>
        public bool XVolumesWeightedAverage
        {
            get
            {
                return Settings.pbXVolumesWeightedAverage;
            }
            set
            {
                Settings.pbXVolumesWeightedAverage = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool XBaseVehicle
        {
            get
            {
                return Settings.pbXBaseVehicle;
            }
            set
            {
                // One of the three flags PriceTypesEnabled reads. Showing the base vehicle series
                // on X enables the price type and currency controls even when Y is a dimension.
                Settings.pbXBaseVehicle = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool XMedianValue
        {
            get
            {
                return Settings.pbXMedianValue;
            }
            set
            {
                Settings.pbXMedianValue = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool XTopSellingVersion
        {
            get
            {
                return Settings.pbXTopSellingVersion;
            }
            set
            {
                Settings.pbXTopSellingVersion = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool XTopSellingByDimension
        {
            get
            {
                return Settings.pbXTopSellingByDimension;
            }
            set
            {
                Settings.pbXTopSellingByDimension = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool XMinimumValue
        {
            get
            {
                return Settings.pbXMinimumValue;
            }
            set
            {
                Settings.pbXMinimumValue = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool XMaximumValue
        {
            get
            {
                return Settings.pbXMaximumValue;
            }
            set
            {
                Settings.pbXMaximumValue = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool YVolumesWeightedAverage
        {
            get
            {
                return Settings.pbYVolumesWeightedAverage;
            }
            set
            {
                Settings.pbYVolumesWeightedAverage = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool YBaseVehicle
        {
            get
            {
                return Settings.pbYBaseVehicle;
            }
            set
            {
                Settings.pbYBaseVehicle = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool YMedianValue
        {
            get
            {
                return Settings.pbYMedianValue;
            }
            set
            {
                Settings.pbYMedianValue = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool YTopSellingVersion
        {
            get
            {
                return Settings.pbYTopSellingVersion;
            }
            set
            {
                Settings.pbYTopSellingVersion = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool YTopSellingByDimension
        {
            get
            {
                return Settings.pbYTopSellingByDimension;
            }
            set
            {
                Settings.pbYTopSellingByDimension = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool YMinimumValue
        {
            get
            {
                return Settings.pbYMinimumValue;
            }
            set
            {
                Settings.pbYMinimumValue = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public bool YMaximumValue
        {
            get
            {
                return Settings.pbYMaximumValue;
            }
            set
            {
                Settings.pbYMaximumValue = value;
                NotifyPropertyChanged("PriceTypesEnabled");
                NotifyPropertyChanged("PriceCurrencyEnabled");
            }
        }
        public string SetUserDefinedVerticalMinimum
        {
            get
            {
                if (Settings != null)
                {
                    // Shows the stored value with at most two decimals: 1200 as "1200", 12.5 as
                    // "12.5".
                    return Settings.pfUserDefinedVerticalMinimum.ToString("0.##");
                }
                return "";
            }
            set
            {
                float val = 0;
                // The raw text is kept before any check. Text that fails below still reaches
                // CanExecuteOkCommand and blocks OK, while Settings keeps the last accepted value.
                sUserYAxisMinimum = value;

                // float.TryParse without a culture argument uses the current culture's decimal
                // separator.
                if (!float.TryParse(value, out val))
                {
                    throw new FormatException();
                }

                // The minimum may not cut into the data. With a data minimum of 1200, 1000 is
                // accepted and 1300 throws. On a throw Settings is left unchanged.
                if (val > VerticalScaleMin() || val < 0)
                {
                    throw new FormatException();
                }
                if (SetUserDefinedVerticalMinimum != null)
                {
                    Settings.pfUserDefinedVerticalMinimum = val;
                    NotifyPropertyChanged("SetUserDefinedVerticalMinimum");
                }
            }
        }
        public string SetUserDefinedVerticalMaximum
        {
            get
            {
                if (Settings != null)
                {
                    return Settings.pfUserDefinedVerticalMaximum.ToString("0.##");
                }
                return "";
            }
            set
            {
                float val = 0;
                sUserYAxisMaximum = value;

                if (!float.TryParse(value, out val))
                {
                    throw new FormatException();
                }

                // The maximum must reach at least the data maximum. With a data maximum of 6000,
                // 6500 passes and 5000 throws. Zero or below is refused even when the data maximum
                // is 0.
                if (val < VerticalScaleMax() || val <= 0)
                {
                    throw new FormatException();
                }
                if (SetUserDefinedVerticalMaximum != null)
                {
                    Settings.pfUserDefinedVerticalMaximum = val;
                    NotifyPropertyChanged("SetUserDefinedVerticalMaximum");
                }
            }
        }
        public string SetUserDefinedVerticalStep
        {
            get
            {
                if (Settings != null)
                {
                    return Settings.pfUserDefinedVerticalStep.ToString("0.##");
                }
                return "";
            }
            set
            {
                float val = 0;
                sUserYAxisStep = value;

                if (!float.TryParse(value, out val))
                {
                    throw new FormatException();
                }
                // min and max are parsed from the getters, which means the last accepted values in
                // Settings reformatted with "0.##", not the raw sUser text. A rejected minimum or
                // maximum therefore does not affect this check.
                float min = 0, max = 0;
                // The step may not exceed the user's span. With min 0 and max 6000, any step in
                // (0, 6000] is accepted. Until a maximum is set (zero means not set), the span of
                // the data range is used instead.
                if (float.TryParse(SetUserDefinedVerticalMinimum, out min) && float.TryParse(SetUserDefinedVerticalMaximum, out max) && max > 0)
                {
                    if (val > (max - min) || val <= 0)
                    {
                        throw new FormatException();
                    }
                }
                else
                {
                    // Fallback example: for a data range of 1200 to 6000, steps up to 4800 are
                    // accepted.
                    if (val > (VerticalScaleMax() - VerticalScaleMin()) || val <= 0)
                    {
                        throw new FormatException();
                    }
                }
                if (SetUserDefinedVerticalStep != null)
                {
                    Settings.pfUserDefinedVerticalStep = val;
                    NotifyPropertyChanged("SetUserDefinedVerticalStep");
                }
            }
        }

        public string SetUserDefinedHorizontalMinimum
        {
            get
            {
                if (Settings != null)
                {
                    return Settings.pfUserDefinedHorizontalMinimum.ToString("0.##");
                }
                return "";
            }
            set
            {
                float val = 0;
                sUserXAxisMinimum = value;

                if (!float.TryParse(value, out val))
                {
                    throw new FormatException();
                }

                // Same rule as the vertical minimum, against the X data minimum. For a width range
                // starting at 1700, 1500 passes and 1800 throws.
                if (val > HorizontalScaleMin() || val < 0)
                {
                    throw new FormatException();
                }

                
                if (SetUserDefinedHorizontalMinimum != null)
                {
                    Settings.pfUserDefinedHorizontalMinimum = val;
                    NotifyPropertyChanged("SetUserDefinedHorizontalMinimum");
                }
            }
        }
        public string SetUserDefinedHorizontalMaximum
        {
            get
            {
                if (Settings != null)
                {
                    return Settings.pfUserDefinedHorizontalMaximum.ToString("0.##");
                }
                return "";
            }
            set
            {
                float val = 0;
                sUserXAxisMaximum = value;

                if (!float.TryParse(value, out val))
                {
                    throw new FormatException();
                }

                // The X maximum must be positive and at least the X data maximum, as on the
                // vertical axis.
                if (val < HorizontalScaleMax() || val <= 0)
                {
                    throw new FormatException();
                }
                if (SetUserDefinedHorizontalMaximum != null)
                {
                    Settings.pfUserDefinedHorizontalMaximum = val;
                    NotifyPropertyChanged("SetUserDefinedHorizontalMaximum");
                }
            }
        }
        public string SetUserDefinedHorizontalStep
        {
            get
            {
                if (Settings != null)
                {
                    return Settings.pfUserDefinedHorizontalStep.ToString("0.##");
                }
                return "";
            }
            set
            {
                float val = 0;
                sUserXAxisStep = value;

                if (!float.TryParse(value, out val))
                {
                    throw new FormatException();
                }

                // As on the vertical axis, min and max come from the stored values through the
                // getters, not from the raw text.
                float min = 0, max = 0;

                // The step is bounded by the user's X span once a maximum is set (zero means not
                // set), otherwise by the data span.
                if (float.TryParse(SetUserDefinedHorizontalMinimum, out min) && float.TryParse(SetUserDefinedHorizontalMaximum, out max) && max > 0)
                {
                    if (val > (max - min) || val <= 0)
                    {
                        throw new FormatException();
                    }
                }

                else
                {
                    // Fallback example: with an X data range of 3500 to 5200, steps up to 1700 are
                    // accepted.
                    if (val > (HorizontalScaleMax() - HorizontalScaleMin()) || val <= 0)
                    {
                        throw new FormatException();
                    }
                }
                if (SetUserDefinedHorizontalStep != null)
                {
                    Settings.pfUserDefinedHorizontalStep = val;
                    NotifyPropertyChanged("SetUserDefinedHorizontalStep");
                }
            }
        }

        private VelreniaPrices _SelectedPrice;
        public VelreniaPrices SelectedPrice
        {
            get
            {
                return _SelectedPrice;
            }
            set
            {
                _SelectedPrice = value;
                NotifyPropertyChanged("SelectedPrice");
                // A null selection leaves plPriceSchemaID unchanged, so the recalculation below
                // still weighs by the previously chosen schema.
                if (_SelectedPrice != null)
                    Settings.plPriceSchemaID = _SelectedPrice.plSchemaID;
                // Recalculation must come before the scale notifications, since MinVerticalScale
                // and MaxVerticalScale read the cached MinPrice and MaxPrice.
                CalculateVolumesWeighting();
                NotifyPropertyChanged("MinVerticalScale");
                NotifyPropertyChanged("MaxVerticalScale");
            }
        }

        private VolumesInfo _SelectedVolume;
        public VolumesInfo SelectedVolume
        {
            get
            {
                return _SelectedVolume;
            }
            set
            {
                // Moves the BSelected flag from the old item to the new one before recalculating.
                // CalculateVolumesWeighting finds the volume set by scanning for that flag, not by
                // reading _SelectedVolume.
                if (_SelectedVolume != null)
                    _SelectedVolume.BSelected = false;
                _SelectedVolume = value;
                if (_SelectedVolume != null)
                    _SelectedVolume.BSelected = true;
                NotifyPropertyChanged("SelectedVolume");
                CalculateVolumesWeighting();
                NotifyPropertyChanged("MinVerticalScale");
                NotifyPropertyChanged("MaxVerticalScale");
            }
        }

        private BindingList<string> _CurrencyNames;
        public BindingList<string> CurrencyNames
        {
            get { return _CurrencyNames; }
            set { _CurrencyNames = value; }
        }

        /// <summary>
        /// With no stored currency the first name is chosen, and assigning it through
        /// SelectCurrencyName writes that entry's code into Settings. With an empty list or no
        /// match the value is null and the stored code is kept.
        /// </summary>
        private void UpdateCurrencySelection()
        {
            string SelectCurrencyName;
            if (string.IsNullOrEmpty(Settings.psPriceCurrency))
            {
                SelectCurrencyName = CurrencyNames.FirstOrDefault();
            }
            else
            {
                // Only the currency code is stored, so where several countries share it the first
                // of them is chosen. The result is null when no country has that currency.
                SelectCurrencyName = CurrencyNames.Where(x => GetMatch(x) == Settings.psPriceCurrency).FirstOrDefault();
            }

            this.SelectCurrencyName = SelectCurrencyName;
        }

        /// <summary>
        /// The lookbehind and lookahead keep the parentheses out of the match, and the lazy group
        /// stops at the first closing one: "Germany (EUR)" gives "EUR". A string with no
        /// parenthesised part gives an empty string, since Match.Value is empty when nothing
        /// matches.
        /// </summary>
        public string GetMatch(string str)
        {
            string _regexExpression = @"(?<=\()(.*?)(?=\))";
            Match match = Regex.Match(str, _regexExpression, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Value;
        }
        private string _SelectCurrencyName;
        public string SelectCurrencyName
        {
            get
            {
                return _SelectCurrencyName;
            }
            set
            {
                // Null clears the displayed choice but keeps the stored currency code.
                if (value != null)
                {
                    Settings.psPriceCurrency = GetMatch(value);
                }
                _SelectCurrencyName = value;
                NotifyPropertyChanged("SelectCurrencyName");
            }
        }

        public bool PriceTypesEnabled
        {
            get
            {
                // True when price is plotted on Y, or when the base vehicle series is shown on
                // either axis.
                return Settings.pbYPrice || Settings.pbXBaseVehicle || Settings.pbYBaseVehicle;
            }
        }

        public bool PriceCurrencyEnabled
        {
            get
            {
                // The currency control also needs pbPriceCurrency, so it can be off while the
                // price types are on.
                return PriceTypesEnabled && Settings.pbPriceCurrency;
            }
        }

        /// <summary>
        /// Computes the vertical price range for the selected volume set and the stored price
        /// schema. The result is the lowest and highest volume-weighted average price over groups
        /// of rows that share make, model and body type.
        /// </summary>
        private void CalculateVolumesWeighting()
        {
            // This also covers the constructor, where the selection setters run before these
            // members are assigned.
            if (VolumesInfo == null || Prices == null || VolumesWeightingData == null)
                return;

            int iVolumesIdx = 0;
            // Uses the first item with BSelected set. If none is set, the index ends at Count and
            // the early exit below applies.
            for (; iVolumesIdx < VolumesInfo.Count(); iVolumesIdx++ )
            {
                if (VolumesInfo[iVolumesIdx].BSelected == true)
                    break;
            }

            int iPriceIdx = 0;
            for (; iPriceIdx < Prices.Count(); iPriceIdx++)
            {
                if (Prices[iPriceIdx].plSchemaID == Settings.plPriceSchemaID)
                    break;
            }

            // Without a selected volume set or a matching price schema there is nothing to
            // weigh: the price axis range is 0..0.
            if (iVolumesIdx == VolumesInfo.Count() || iPriceIdx == Prices.Count())
            {
                MinPrice = 0;
                MaxPrice = 0;
                return;
            }

            List<MakeModelBodyType> AvgPrices = new List<MakeModelBodyType>();

            // Create a list of average prices with volumes weights
            foreach (VelreniaBubbleChartVolumesWeightingData v in VolumesWeightingData)
            {
                // Rows with no positive price for this schema are left out entirely, so their
                // volumes do not dilute the average.
                if (v.Prices[iPriceIdx] > 0F)
                {
                    MakeModelBodyType avgprice;
                    // Rows sharing make, model and body type merge into one group. Both lookups
                    // search the group list linearly for each row.
                    if (AvgPrices.Count(m => m.Make == v.Make && m.Model == v.Model && m.BodyType == v.BodyType) > 0)
                    {
                        avgprice = AvgPrices.FirstOrDefault(m => m.Make == v.Make && m.Model == v.Model && m.BodyType == v.BodyType);
                    } else
                    {
                        avgprice = new MakeModelBodyType();
                        avgprice.Make = v.Make;
                        avgprice.Model = v.Model;
                        avgprice.BodyType = v.BodyType;
                        AvgPrices.Add(avgprice);
                    }

                    // Worked example: two rows of one model, priced 20000 with volume 3 and 26000
                    // with volume 1, give Total 86000 and TotalVolumes 4, so the average below is
                    // 21500.
                    avgprice.Total += v.Volumes[iVolumesIdx] * v.Prices[iPriceIdx];
                    avgprice.TotalVolumes += v.Volumes[iVolumesIdx];
                }
            }

            // -1 marks that no average has been seen yet. MaxPrice starts at 0, which any positive
            // average exceeds.
            MinPrice = -1;
            MaxPrice = 0;
            foreach (MakeModelBodyType avgprice in AvgPrices)
            {
                // A group whose volumes sum to 0 has no defined average and is skipped, which also
                // avoids dividing by zero.
                if (avgprice.TotalVolumes > 0)
                {
                    float Avg = avgprice.Total / (float)avgprice.TotalVolumes;
                    if ((MinPrice == -1) || (Avg < MinPrice))
                        MinPrice = Avg;
                    if (Avg > MaxPrice)
                        MaxPrice = Avg;
                }
            }
            // If every group was skipped, the range falls back to a 0 minimum, and MaxPrice is
            // still 0.
            if (MinPrice == -1)
                MinPrice = 0;
        }

        /// <summary>
        /// Cached by CalculateVolumesWeighting and read by VerticalScaleMin and VerticalScaleMax
        /// when Y shows price. Both stay 0 until a full calculation runs.
        /// </summary>
        private float MinPrice;
        private float MaxPrice;

        /// <summary>
        /// Repeats the setters' checks on the raw text for each axis whose user-defined scale is
        /// on; an axis with it off is not checked. Here the step limit is the typed maximum minus
        /// the typed minimum. With a data range of 1200 to 6000, "0", "6500" and "500" pass, while
        /// a step of "7000" or an empty field fails.
        /// </summary>
        public override bool CanExecuteOkCommand(object parameter)
        {
            if (Settings.pbUserDefinedVerticalScale == true)
            {
                float val = 0, max = 0, step = 0;

                if (!float.TryParse(sUserYAxisMinimum, out val))
                {
                    return false;
                }
                if (!float.TryParse(sUserYAxisMaximum, out max))
                {
                    return false;
                }
                if (!float.TryParse(sUserYAxisStep, out step))
                {
                    return false;
                }
                if (val > VerticalScaleMin() || val < 0 || max < VerticalScaleMax() || max <= 0 || step > (max - val) || step <= 0)
                {
                    return false;
                }
            }

            if (Settings.pbUserDefinedHorizontalScale == true)
            {
                float val = 0, max = 0, step = 0;

                if (!float.TryParse(sUserXAxisMinimum, out val))
                {
                    return false;
                }
                if (!float.TryParse(sUserXAxisMaximum, out max))
                {
                    return false;
                }
                if (!float.TryParse(sUserXAxisStep, out step))
                {
                    return false;
                }
                if (val > HorizontalScaleMin() || val < 0 || max < HorizontalScaleMax() || max <= 0 || step > (max - val) || step <= 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Raw text last typed or loaded for each user scale value. They start empty, so an enabled
        /// user scale with nothing saved and nothing typed fails CanExecuteOkCommand.
        /// </summary>
        public string sUserYAxisMinimum = "";
        public string sUserYAxisMaximum = "";
        public string sUserYAxisStep = "";
        public string sUserXAxisMinimum = "";
        public string sUserXAxisMaximum = "";
        public string sUserXAxisStep = "";
    }

    /// <summary>
    /// Per-group accumulator for CalculateVolumesWeighting. Total is the sum of volume times price
    /// and TotalVolumes the sum of volumes, so Total divided by TotalVolumes is the group's
    /// weighted average price.
    /// </summary>
    internal class MakeModelBodyType
    {
        public string Make;
        public string Model;
        public string BodyType;
        public float Total;
        public long TotalVolumes;
    }
}
