/*
 * Maps three decimal-place settings, stored as strings, onto check-box booleans. "3" reads as true
 * and anything else as false. Writing true stores "3" and writing false stores "2". The
 * constructor assigns through the setters, so a stored value such as "4" loads as false and is
 * rewritten as "2".
 */
namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFSVAA_Category_NumberFormats : VATabPageViewModel
    {

        private bool _DecimalPlaces;
        private bool _PriceDecimalPlaces;
        private bool _IndexDecimalPlaces;

        public BMWFSVAA_Category_NumberFormats(string keyHeader, BMWFSVAASettings settings) :
            base()
        {
            Settings    = settings;
            _header     = keyHeader;

            // Settings is assigned first because each setter writes into it.
            DecimalPlaces         = Settings.PsDecimalPlaces == "3" ? true : false;
            PriceDecimalPlaces    = Settings.PsPriceDecimalPlaces == "3" ? true : false;
            IndexDecimalPlaces    = Settings.PsIndexDecimalPlaces == "3" ? true : false;
        }

        public bool DecimalPlaces
        {
            get { return _DecimalPlaces; }
            // The setting is written before the field and notification, so the stored string and
            // the check box stay in step.
            set { Settings.PsDecimalPlaces = value ? "3" : "2"; _DecimalPlaces = value; OnPropertyChanged("DecimalPlaces"); }
        }

        public bool PriceDecimalPlaces
        {
            get { return _PriceDecimalPlaces; }
            set
            {
                Settings.PsPriceDecimalPlaces = value ? "3" : "2";
                _PriceDecimalPlaces = value; OnPropertyChanged("PriceDecimalPlaces");

            }
        }

        public bool IndexDecimalPlaces
        {
            get { return _IndexDecimalPlaces; }
            set { Settings.PsIndexDecimalPlaces = value ? "3" : "2"; _IndexDecimalPlaces = value; OnPropertyChanged("IndexDecimalPlaces"); }
        }


        public override bool IsValid()
        {
            return true;
        }

        public BMWFSVAASettings Settings
        {
            get;
            set;
        }

        
    }
 }
