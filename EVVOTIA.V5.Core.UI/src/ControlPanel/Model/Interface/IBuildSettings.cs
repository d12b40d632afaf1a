namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The build page: how vehicles are built and which options are unbuilt first.
    /// </summary>
    public interface IBuildSettings : ISettingsBase
    {
    }
}
