/*
 * Shows three decimal-place settings as checkboxes, where checked means three places and unchecked
 * means two. These are stored as the strings "3" and "2" on the shared settings object. The
 * constructor reads each string and assigns through the property setters, so each setter writes
 * its value straight back to Settings as it runs.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Custom.UI
{
    public class TalvedexVA_Category_NumberFormats : VATabPageViewModel
    {
        private bool _DecimalPlaces;
        private bool _PriceDecimalPlaces;
        private bool _IndexDecimalPlaces;

        /// <summary>
        /// Settings must be assigned before the setters run, because each setter writes into it.
        /// Any stored value other than exactly "3", such as "4" or null, becomes false, and the
        /// setter then rewrites it as "2".
        /// </summary>
        public TalvedexVA_Category_NumberFormats(string keyHeader, TalvedexValueAnalysisSettings settings)
        {
            Settings = settings;
            _header = keyHeader;
            if (this.Settings.PsDecimalPlaces == "3")
                DecimalPlaces = true;
            else
                DecimalPlaces = false;

            if (this.Settings.PsPriceDecimalPlaces == "3")
                PriceDecimalPlaces = true;
            else
                PriceDecimalPlaces = false;

            if (this.Settings.PsIndexDecimalPlaces == "3")
                IndexDecimalPlaces = true;
            else
                IndexDecimalPlaces = false;
        }

        /// <summary>
        /// The getter returns the cached bool rather than rereading Settings.PsDecimalPlaces, so a
        /// change made directly on Settings elsewhere is not reflected here; the other two
        /// properties behave the same way.
        /// </summary>
        public bool DecimalPlaces
        {
            get
            {
                return _DecimalPlaces;
            }
            set
            {
                if (value == true)
                    Settings.PsDecimalPlaces = "3";
                else
                    Settings.PsDecimalPlaces = "2";
                _DecimalPlaces = value;
                OnPropertyChanged("DecimalPlaces");
            }
        }

        public bool PriceDecimalPlaces
        {
            get
            {
                return _PriceDecimalPlaces;
            }
            set
            {
                if (value == true)
                    Settings.PsPriceDecimalPlaces = "3";
                else
                    Settings.PsPriceDecimalPlaces = "2";
                _PriceDecimalPlaces = value;
                OnPropertyChanged("PriceDecimalPlaces");
            }
        }

        public bool IndexDecimalPlaces
        {
            get
            {
                return _IndexDecimalPlaces;
            }
            set
            {
                if (value == true)
                    Settings.PsIndexDecimalPlaces = "3";
                else
                    Settings.PsIndexDecimalPlaces = "2";
                _IndexDecimalPlaces = value;
                OnPropertyChanged("IndexDecimalPlaces");
            }
        }

        public override bool IsValid()
        {
            return true;
        }

        public TalvedexValueAnalysisSettings Settings
        {
            get;
            set;
        }
    }
}
