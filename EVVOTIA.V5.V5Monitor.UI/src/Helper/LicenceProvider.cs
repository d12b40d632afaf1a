/*
 * Holds a licence that the caller assigns to Licence and returns it unchanged from
 * GetLicenceNumberAndCode; Init is not supported and always throws.
 */
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.V5Monitor.UI.Helper
{
    /// <summary>
    /// LicenceProvider.
    /// </summary>
    public class LicenceProvider : IUserLicenceProvider
    {
        public UserLicence GetLicenceNumberAndCode()
        {
            return Licence;
        }

        public bool Init(bool reload = false)
        {
            throw new System.NotSupportedException();
        }

        public UserLicence Licence { get; set; }
    }
}
