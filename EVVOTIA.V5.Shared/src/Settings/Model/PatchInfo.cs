using System;

namespace EVVOTIA.V5.Shared.Settings.Model
{
    /// <summary>
    /// A patch (V5 update) installed on a product.
    /// </summary>
    public class PatchInfo
    {
        public string Code { get; set; }

        public string Name { get; set; }
        public string Url { get; set; }

        public DateTime InstallDate { get; set; }
    }
}
