using System;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// The bits of a licence's functionality value.
    /// </summary>
    [Flags]
    public enum FeatureDescription
    {
        FORECADAST_REPORTS_FUNCTIONALITY = 1,
        WLTP_FUNCTIONALITY = 2
    }
}
