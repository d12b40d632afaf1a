/*
 * Fills itself with a bold text bound to its window's Title once loaded, and turns each
 * StateChanged of that window into a bubbling VisibleState routed event for ancestors to handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The title bar of a window: shows the window's title and raises VisibleState when the window
    /// is maximized, minimized or restored.
    /// </summary>
    public class HeaderTitle : ContentControl
    {
        public static readonly RoutedEvent VisibleStateEvent =
            EventManager.RegisterRoutedEvent("VisibleState", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HeaderTitle));

        public HeaderTitle()
        {
            // The window is looked up on Loaded because GetWindow returns null until the control
            // is in a window's tree; with no window, no title or event is set up.
            Loaded += (sender, e) =>
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    var title = new TextBlock { Margin = new Thickness(5), FontWeight = FontWeights.Bold };
                    title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = window });
                    Content = title;
                    window.StateChanged += OnWindowStateChanged;
                }
            };
        }

        public event RoutedEventHandler VisibleState
        {
            add { AddHandler(VisibleStateEvent, value); }
            remove { RemoveHandler(VisibleStateEvent, value); }
        }

        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            // The event carries no state, so handlers read the window's WindowState themselves.
            RaiseEvent(new RoutedEventArgs(VisibleStateEvent, this));
        }
    }
}
