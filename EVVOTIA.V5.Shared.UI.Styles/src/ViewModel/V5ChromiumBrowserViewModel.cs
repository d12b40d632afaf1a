namespace EVVOTIA.V5.Shared.UI.Styles.ViewModel
{
    /// <summary>
    /// The page the browser window opens, and the access token it sends to it.
    /// </summary>
    public class V5ChromiumBrowserViewModel
    {
        public string V5EnvironmentUrl { get; set; }

        public string V5AccessToken { get; set; }
    }
}
