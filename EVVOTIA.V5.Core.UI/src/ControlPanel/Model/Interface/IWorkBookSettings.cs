namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The settings a workbook carries.
    /// </summary>
    public interface IWorkBookSettings
    {
    }
}
