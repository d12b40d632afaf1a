/*
 * Holds the option viewer's display settings. The currency code and price types come from the
 * parameters passed to the constructor. Two flags are read from user settings when the object is
 * built: one for alternate option names and one for showing attributes.
 */
using System.Collections.Generic;
using EVVOTIA.V5.Core.UI.ViewModel;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class HelperViewModel : BaseHelper
    {
        internal string _ISOCurrencyCode;
        internal List<PriceDataType> _PriceTypesToDisplay;
        internal bool _alternateOptionName;
        internal bool _showAttributes;

        public HelperViewModel(OptionViewerParameters parameters)
            : base(parameters)
        {
            _ISOCurrencyCode = parameters.ISOCurrencyCode;
            // This stores a reference to the caller's list, so later changes to that list show up
            // here.
            _PriceTypesToDisplay = parameters.PriceTypesToDisplay;            
            IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
            // A missing or unparsable setting leaves the flag false, since TryParse writes false
            // on failure.
            bool.TryParse(settings.Query<string>(SourceSettings.User, "User", "UseAdditionalOptionName", "false"), out _alternateOptionName);
            // This is parsed the same way as the alternate-name flag, so any value other than a
            // boolean leaves attributes hidden.
            bool.TryParse(settings.Query<string>(SourceSettings.User, "User", "ShowAttributes", "false"), out _showAttributes);
        }
    }
}
