using EVVOTIA.V5.Shared.UI.Styles;
using log4net;
using System;
using System.Xml.Linq;
using System.Linq;

namespace EVVOTIA.V5.V5Monitor.Shared.UI.Helper
{
    /// <summary>
    /// Picks the text of a parameter element that may hold one child element per language.
    /// </summary>
    public class LocalisationHelper
    {
        #region Fields
        const string DefaultLanguage = "IN";

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Methods

        /// <summary>
        /// Localise the value of the parameter using the language set in the UI settings
        /// </summary>
        /// <param name="param">The parameter to localise</param>
        /// <returns>The localise parameter string. If an error occurs or no value is found an empty string will be returned.</returns>
        public static string GetLocalisedParamValue(XElement param)
        {
            try
            {
                // A missing parameter gives an empty string, as for any other failure.
                if (param == null)
                {
                    return "";
                }

                // A plain element with no children is taken as language-neutral text and returned
                // as is.
                if (!param.HasElements)
                {
                    return param.Value;
                }
                // The UI language comes first; only the first matching descendant at any depth is
                // used.
                var element = param.Descendants(UISettings.EVVOTIALanguage).FirstOrDefault();
                if(element != null)
                {
                    return element.Value;
                }
                 // Falls back to the default language when the UI language has no entry.
                 element = param.Descendants(DefaultLanguage).FirstOrDefault();
                if (element != null)
                {
                    return element.Value;
                }
                
                return "";
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that callers always get a string.
                Log.Error("Failed to get localise parameter. " + ex.Message, ex);
                return "";
            }
        }
        #endregion
    }
}
