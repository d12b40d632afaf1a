using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The addresses of the help pages: {help address}/{ISO language}/{page}, the help address
    /// being address.ini [EVVOTIA Support] HelpURL.
    /// </summary>
    public static class HelpManager
    {
        public static string GetTutorialUrl(string isoLanguage)
        {
            return GetHelpUrl("Tutorial", isoLanguage);
        }

        internal static string GetHelpUrl(string page, string isoLanguage)
        {
            var address = UISettings.SettingsProvider.Query<string>(SourceSettings.Application, "EVVOTIA Support", "HelpURL", "https://help.vendor.example/");
            return address.TrimEnd('/') + "/" + isoLanguage + "/" + page;
        }
    }
}
