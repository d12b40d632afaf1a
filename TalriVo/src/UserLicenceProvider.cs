/*
 * Reads the licence number and a 38-character intermediate code through a native library call and
 * caches both in the instance. GetLicenceNumberAndCode calls Init, which reuses the cached pair
 * unless asked to reload. It wraps the pair in a new UserLicence, or returns null when the pair
 * cannot be read.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using log4net;

using EVVOTIA.V5.Shared.Model;

namespace TalriVo
{
    /// <summary>
    /// This class gets licence details from the Licence Manager: Licence number & intermediary code  
    /// </summary>
    public class UserLicenceProvider : IUserLicenceProvider
    {
        private static readonly ILog _Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Zero means not yet loaded; the native call writes this field directly through ref.
        /// </summary>
        private int _licenceNo;
        private string _licenceIntermediateCode;
        [DllImport("EVVOTIA.V5.util.dll")]
        private static extern bool Util_licNewGetILC(ref int licenceNr, StringBuilder lpBuffer);

        #region IUserLicenceProvider Members

        /// <summary>
        /// Gets the licence number and licence code or null if it cannot be retrieved
        /// </summary>
        /// <returns></returns>
        public UserLicence GetLicenceNumberAndCode()
        {
            if (this.Init())
                return new UserLicence { LicenceNo = _licenceNo, LicenceCode = _licenceIntermediateCode };

            return null;
        }
        #endregion

        #region Private 

        /// <summary>
        /// Gets/Re-gets the Licence Number and Licence Code Information.
        /// </summary>
        public bool Init(bool reload = false)
        {
            try
            {
                if (!reload && _licenceNo > 0 && !String.IsNullOrEmpty(_licenceIntermediateCode))
                    return true;

                _Log.Debug("Retrieving Licence Number and Intermediate code...");
                StringBuilder intermediaryCode = new StringBuilder(39);
                // The result is accepted only when the native call succeeds and the code is
                // exactly 38 characters long, in a buffer of capacity 39. The call may already
                // have overwritten _licenceNo even when this check fails.
                if (Util_licNewGetILC(ref _licenceNo, intermediaryCode) && intermediaryCode.Length == 38)
                {
                    _licenceIntermediateCode = intermediaryCode.ToString();
                    _Log.Debug("Licence Number and Intermediate code retrieved");
                    return true;
                }

                // Clearing the code makes the next Init call retry the native call instead of
                // using the cache.
                _licenceIntermediateCode = string.Empty;

                _Log.Error("Failed to retrieve Licence Number and Intermediate code");
            }
            catch (Exception exc)
            {
                _Log.Error("Failed to retrieve Licence Number and Intermediate code", exc);
            }
            // Exceptions, such as a failure to load the native library, are logged and reported as
            // false.
            return false;
        }
        #endregion
    }
}
