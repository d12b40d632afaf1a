namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The incentives dialog's settings, the same as SelrozoNA's.
    /// </summary>
    public class BMWFVAAIncentivesSettings : SelrozoNAValueAnalysisIncentivesSettings
    {
    }
}
