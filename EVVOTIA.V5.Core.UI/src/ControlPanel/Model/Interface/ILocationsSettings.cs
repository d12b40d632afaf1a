/*
 * Contract for the information page model: every member except the IsStatsConsented flag is a
 * settable string, covering folders, the version text and the user's details, alongside the
 * inherited LoadSettings and SaveSettings.
 */
namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The information page: folders, version and user details.
    /// </summary>
    public interface ILocationsSettings : ISettingsBase
    {
        string DBUserDataDir { get; set; }
        string DatabaseDir { get; set; }
        string EmailAddress { get; set; }
        string ExcelDir { get; set; }
        string InstallationDir { get; set; }
        bool IsStatsConsented { get; set; }
        string LogFilesDir { get; set; }
        string OrganisationName { get; set; }
        string SupportFilesDir { get; set; }
        string UserName { get; set; }
        string VersionInfo { get; set; }
        string WorkbooksDir { get; set; }
    }
}
