/*
 * A settable pair made of a licence number and its code.
 */
namespace TalriVo
{
    public class UserLicence
    {
        public int LicenceNo { get; set; }

        public string LicenceCode { get; set; }
    }
}
