using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.Shared.Settings.Model
{
    /// <summary>
    /// One usage statistic: what was done, when, on which installation and under which licence.
    /// </summary>
    public class UsageStats
    {
        public string Operation { get; set; }

        public int LicenceNumber { get; set; }

        public DateTime Date { get; set; }

        public string MachineName { get; set; }

        public string UserName { get; set; }

        public string V5Version { get; set; }

        public string DUVersion { get; set; }

        /// <summary>The patches the operation installed.</summary>
        public List<PatchInfo> Patches { get; set; }
    }
}
