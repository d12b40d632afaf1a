namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The sizes of the dialog windows, the resource EVVOTIADialogWindowSettings.
    /// </summary>
    public class DialogWindowSettings
    {
        public double SummariseAdditiveWidth { get; set; } = 720;
    }
}
