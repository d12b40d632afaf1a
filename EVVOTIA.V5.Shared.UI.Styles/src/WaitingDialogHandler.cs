using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Shared.UI.Styles.ViewModel;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// What a waiting window shows: its title and message, a progress bar from Minimum to Maximum
    /// (with progress) and an icon.
    /// </summary>
    public class WaitingDialogOptions
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public bool WithProgress { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public WaitingIcon Icon { get; set; }

        public static WaitingDialogOptions GetForSimpleWaiting(string title, string message)
        {
            return new WaitingDialogOptions { Title = title, Message = message };
        }

        public static WaitingDialogOptions GetWithProgress(string title, string message, int minimum, int maximum)
        {
            return new WaitingDialogOptions { Title = title, Message = message, WithProgress = true, Minimum = minimum, Maximum = maximum };
        }
    }

    /// <summary>
    /// The one waiting window of the application: shown with a message while work goes on, hidden
    /// and shown again around other dialogs, closed when the work is done.
    /// </summary>
    public static class WaitingDialogHandler
    {
        private static Window _window;

        public static void DisplaySimpleMessage(WaitingDialogOptions options)
        {
            Close();
            _window = CreateWindow(options);
            _window.Show();
        }

        public static void Hide()
        {
            _window?.Hide();
        }

        public static void Show()
        {
            _window?.Show();
        }

        public static void Close()
        {
            _window?.Close();
            _window = null;
        }

        /// <summary>
        /// A window with the options' title and message (a TextBlock), under it the progress bar
        /// (a ProgressBar, moving without end for the ATIP icon), and a panel for buttons.
        /// </summary>
        internal static Window CreateWindow(WaitingDialogOptions options)
        {
            StylesManager.EnsureApplicationResources();
            var panel = new StackPanel { Margin = new Thickness(20), MinWidth = 300 };
            panel.Children.Add(new TextBlock { Text = options.Message, TextWrapping = TextWrapping.Wrap });
            if (options.WithProgress || options.Icon == WaitingIcon.ATIP)
            {
                panel.Children.Add(new ProgressBar
                {
                    Height = 16,
                    Margin = new Thickness(0, 10, 0, 0),
                    Minimum = options.Minimum,
                    Maximum = options.WithProgress ? options.Maximum : 1,
                    IsIndeterminate = !options.WithProgress
                });
            }
            return new Window
            {
                Title = options.Title,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true
            };
        }
    }
}
