/*
 * Wraps a Country model for data binding and exposes its code, its multi-country flag and a
 * display label built from the code. It is read-only and holds the instance passed to the
 * constructor.
 */
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI.ChooseQueryWizard.ViewModel
{
    public class CountryViewModel : Notifier
    {
        #region Fields

        private Country _country;

        #endregion

        #region Properties
        public string Label
        {
            get
            {
                // The label is translated from the code each time it is read and is not stored.
                return CountryEVVOTIACodeToTranslatedNameConverter.Translate(_country.EvvotiaCode);
            }
        }

        public bool MultiCountry
        {
            get
            {
                return _country.MultiCountry;
            }
        }

        public string Code
        {
            get
            {
                return _country.EvvotiaCode;
            }
        }

        public Country Country
        {
            get
            {
               return _country;
            }
        }
      #endregion

        #region ctor
        public CountryViewModel(Country country)
        {
            _country = country;
        }
        #endregion
    }
}
