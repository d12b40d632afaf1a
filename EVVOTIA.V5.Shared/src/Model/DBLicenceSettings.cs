using System;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// What a licence allows for one database.
    /// </summary>
    public class DBLicenceSettings
    {
        public string DBCode { get; set; }

        public DateTime ExpiryDate { get; set; }

        public bool PublicIncentives { get; set; }

        public bool DealerIncentives { get; set; }

        public bool ColourAndTrim { get; set; }
    }
}
