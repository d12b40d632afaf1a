using System;
using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Shared.UI.Styles.ViewModel;

namespace EVVOTIA.V5.Shared.UI.Styles.Views
{
    /// <summary>
    /// A browser window (WPF's browser) that opens the page of its V5ChromiumBrowserViewModel,
    /// sending the access token as a bearer authorization.
    /// </summary>
    public class V5ChromiumBrowser : Window
    {
        private readonly WebBrowser _browser = new WebBrowser();

        public V5ChromiumBrowser()
        {
            Width = 1000;
            Height = 700;
            Content = _browser;
            DataContextChanged += (sender, e) =>
            {
                var page = e.NewValue as V5ChromiumBrowserViewModel;
                if (page != null && !string.IsNullOrEmpty(page.V5EnvironmentUrl))
                {
                    _browser.Navigate(new Uri(page.V5EnvironmentUrl), null, null, "Authorization: Bearer " + page.V5AccessToken + "\r\n");
                }
            };
        }
    }
}
