/*
 * Edits five numeric tax settings for one tab. Each value has a float property that writes through
 * to the shared settings object and keeps a local copy. A string property parses text-box input
 * into that float, records whether the parse succeeded, and throws FormatException on failure so
 * the binding can show the error. IsValid is false while any field's last text entry failed to
 * parse.
 */
using System;
using System.Xml.Serialization;
using EVVOTIA.V5.Custom.UI;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.Languages;


namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFSVAA_Category_LuxuryCarTax : VATabPageViewModel
    {
        public BMWFSVAA_Category_LuxuryCarTax(string keyHeader, BMWFSVAASettings settings) :
            base()
        {
            Settings = settings;
            _header  = keyHeader;

            // Values go through the setters rather than the fields, so each one is written back to
            // Settings and raises a notification. Settings must therefore be assigned first, or
            // the setters would dereference null.
            pfFuelConsumptionThreshold   = Settings.pfFuelConsumptionThreshold;
            pfLCTThresholdLow            = Settings.pfLCTThresholdLow;
            pfLCTThresholdHigh           = Settings.pfLCTThresholdHigh;
            pfLCTRate                    = Settings.pfLCTRate;
            pfGSTRate                    = Settings.pfGSTRate;
        }

        private float _pfFuelConsumptionThreshold;
        private float _pfLCTThresholdLow;
        private float _pfLCTThresholdHigh;
        private float _pfLCTRate;
        private float _pfGSTRate;

        /// <summary>
        /// The flags start true, so a freshly loaded tab is valid. Only the string setters below
        /// change them.
        /// </summary>
        private bool bFuelConsumptionThresholdValid = true;
        private bool bLCTThresholdLowValid = true;
        private bool bLCTThresholdHighValid = true;
        private bool bLCTRateValid = true;
        private bool bGSTRateValid = true;

        public float pfFuelConsumptionThreshold   {
            get { return _pfFuelConsumptionThreshold; }
            // The getter reads the local copy, so a later change made directly on Settings is not
            // shown until this property is assigned again.
            set { Settings.pfFuelConsumptionThreshold = value; _pfFuelConsumptionThreshold = value; OnPropertyChanged("pfFuelConsumptionThreshold"); }
        }

        public float pfLCTThresholdLow  {
            get { return _pfLCTThresholdLow; }
            set { Settings.pfLCTThresholdLow = value; _pfLCTThresholdLow = value; OnPropertyChanged("pfLCTThresholdLow"); }
        }

        public float pfLCTThresholdHigh {
            get { return _pfLCTThresholdHigh; }
            set { Settings.pfLCTThresholdHigh = value; _pfLCTThresholdHigh = value; OnPropertyChanged("pfLCTThresholdHigh"); }
        }

        public float pfLCTRate         {
            get { return _pfLCTRate; }
            set { Settings.pfLCTRate = value; _pfLCTRate = value; OnPropertyChanged("pfLCTRate"); }
        }

        public float pfGSTRate {
            get { return _pfGSTRate; }
            set { Settings.pfGSTRate = value; _pfGSTRate = value; OnPropertyChanged("pfGSTRate"); }
        }

        public string sFuelConsumptionThreshold
        {
            get
            {
                // ToString uses the current culture, matching the culture TryParse uses in the
                // setter.
                return pfFuelConsumptionThreshold.ToString();
            }

            set
            {
                float NumeralValue = 0.0f;

                // TryParse uses the current culture's number format. An empty string or
                // non-numeric text fails.
                if (!float.TryParse(value, out NumeralValue))
                {
                    bFuelConsumptionThresholdValid = false;
                    // The flag is set before throwing, so IsValid turns false while the float and
                    // Settings keep the last good value.
                    throw new FormatException();
                }

                // A successful parse clears an earlier failure for this field before the new value
                // is stored.
                bFuelConsumptionThresholdValid = true;
                pfFuelConsumptionThreshold = NumeralValue;
            }
        }

        public string sLCTThresholdLow
        {
            get
            {
                return pfLCTThresholdLow.ToString();
            }

            set
            {
                float NumeralValue = 0.0f;

                // This uses the same parse, flag and throw sequence as the fuel threshold. A
                // failure leaves pfLCTThresholdLow and its setting unchanged.
                if (!float.TryParse(value, out NumeralValue))
                {
                    bLCTThresholdLowValid = false;
                    throw new FormatException();
                }

                bLCTThresholdLowValid = true;
                pfLCTThresholdLow = NumeralValue;
            }
        }

        public string sLCTThresholdHigh
        {
            get
            {
                return pfLCTThresholdHigh.ToString();
            }

            set
            {
                float NumeralValue = 0.0f;

                // A failed parse leaves pfLCTThresholdHigh and its setting unchanged until valid
                // text arrives.
                if (!float.TryParse(value, out NumeralValue))
                {
                    bLCTThresholdHighValid = false;
                    throw new FormatException();
                }

                bLCTThresholdHighValid = true;
                pfLCTThresholdHigh = NumeralValue;
            }
        }

        public string sLCTRate
        {
            get
            {
                return pfLCTRate.ToString();
            }

            set
            {
                float NumeralValue = 0.0f;

                // A failed parse leaves pfLCTRate at its last good value.
                if (!float.TryParse(value, out NumeralValue))
                {
                    bLCTRateValid = false;
                    throw new FormatException();
                }

                bLCTRateValid = true;
                pfLCTRate = NumeralValue;
            }
        }

        public string sGSTRate
        {
            get
            {
                return pfGSTRate.ToString();
            }

            set
            {
                float NumeralValue = 0.0f;

                // A failed parse leaves pfGSTRate at its last good value.
                if (!float.TryParse(value, out NumeralValue))
                {
                    bGSTRateValid = false;
                    throw new FormatException();
                }

                bGSTRateValid = true;
                pfGSTRate = NumeralValue;
            }
        }

        public override bool IsValid()
        {
            // One failed field is enough to make the tab invalid. It stays invalid until that
            // field receives text that parses.
            return bFuelConsumptionThresholdValid && bLCTThresholdLowValid && bLCTThresholdHighValid && bLCTRateValid && bGSTRateValid;
        }

        public BMWFSVAASettings Settings
        {
            get;
            set;
        }
    }
 }
