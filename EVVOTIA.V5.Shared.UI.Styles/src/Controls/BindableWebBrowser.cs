/*
 * Wraps one WebBrowser as the control's content and turns each change of the Url dependency
 * property into a navigation, so a binding can drive the page shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// WPF's web browser with its address as a bindable property (Url).
    /// </summary>
    public class BindableWebBrowser : ContentControl
    {
        public static readonly DependencyProperty UrlProperty =
            DependencyProperty.Register("Url", typeof(string), typeof(BindableWebBrowser), new PropertyMetadata(null, OnUrlChanged));

        private readonly WebBrowser _browser = new WebBrowser();

        public BindableWebBrowser()
        {
            Content = _browser;
        }

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        /// <summary>
        /// Runs on each new Url value; null or empty leaves the current page in place, and any
        /// other value is parsed as an absolute Uri and navigated to.
        /// </summary>
        private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var url = e.NewValue as string;
            if (!string.IsNullOrEmpty(url))
            {
                ((BindableWebBrowser)d)._browser.Navigate(new Uri(url));
            }
        }
    }
}
