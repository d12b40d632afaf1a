namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// A settings page's model: loads its values from the settings and saves them back.
    /// </summary>
    public interface ISettingsBase
    {
        bool SaveSettings();
        bool LoadSettings();
    }
}
