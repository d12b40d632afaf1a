using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Messaging.MessageCodes;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// Opens the views of the dialogs and the notifications. An owner is a Window, a window handle
    /// (IntPtr) or nothing. A view model with CloseAction and OKAction (ICloseAction) closes its
    /// view through them; a dialog answers true when closed with OKAction.
    /// </summary>
    public static class StylesManager
    {
        private static readonly Uri StylesUri = new Uri("pack://application:,,,/EVVOTIA.V5.Shared.UI.Styles;component/src/Themes/Styles.xaml");

        private static readonly NotificationManager Notifications = new NotificationManager();

        private static Window _progressWindow;

        /// <summary>
        /// Opens a new view of type TView, a window or the content of one, with the view model as
        /// its data context.
        /// </summary>
        public static bool Show<TViewModel, TView>(object owner, TViewModel viewModel, bool showDialog = true, bool showInTaskBar = false)
            where TView : FrameworkElement, new()
        {
            EnsureApplicationResources();
            var view = new TView();
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            window.DataContext = viewModel;
            return ShowWindow(window, owner, viewModel, showDialog, showInTaskBar);
        }

        /// <summary>
        /// Opens the window with the view model as its data context.
        /// </summary>
        public static bool Show<TViewModel>(Window view, TViewModel viewModel, bool showDialog = true, bool showInTaskBar = false)
        {
            EnsureApplicationResources();
            view.DataContext = viewModel;
            return ShowWindow(view, null, viewModel, showDialog, showInTaskBar);
        }

        /// <summary>
        /// Opens the window and gives it the view model as its data context once it is loaded.
        /// </summary>
        public static bool Show_BindDataContextOnLoaded<TViewModel>(Window view, TViewModel viewModel, bool showDialog = true, bool showInTaskBar = false)
        {
            EnsureApplicationResources();
            view.Loaded += (sender, e) => view.DataContext = viewModel;
            return ShowWindow(view, null, viewModel, showDialog, showInTaskBar);
        }

        /// <summary>
        /// Shows the text of the message id with its parameters: a question (ending with "?") asks
        /// Yes or No, anything else is acknowledged with OK. A top-most message stays above other
        /// windows.
        /// </summary>
        public static MessageBoxResult ShowNotification<T>(T owner, int Tag, object[] parameters = null, string titleAddOn = "", bool topMost = false)
        {
            return Notify(owner, Tag, parameters, titleAddOn, topMost);
        }

        public static MessageBoxResult ShowNotification(object owner, int Tag, object[] parameters = null, string titleAddOn = "", bool topMost = false)
        {
            return Notify(owner, Tag, parameters, titleAddOn, topMost);
        }

        public static MessageBoxResult ShowNotification(object owner, int Tag, params object[] parameters)
        {
            return Notify(owner, Tag, parameters, string.Empty, false);
        }

        public static MessageBoxResult ShowNotification(object owner, NotificationCodes code)
        {
            return Notify(owner, (int)code, null, string.Empty, false);
        }

        public static MessageBoxResult ShowNotification(object owner, MessageStatsCode code, string titleAddOn, bool topMost, params object[] parameters)
        {
            return Notify(owner, (int)code, parameters, titleAddOn, topMost);
        }

        /// <summary>
        /// Shows the message itself, formatted with its parameters, in the same way.
        /// </summary>
        public static MessageBoxResult ShowNotification(object owner, string message, object[] parameters = null, string titleAddOn = "", bool topMost = false)
        {
            var text = parameters == null ? message : string.Format(message, parameters);
            var buttons = text.TrimEnd().EndsWith("?") ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            return Ask(owner as Window, text, titleAddOn, buttons, topMost);
        }

        /// <summary>
        /// Shows the help page of the name (see HelpManager) in a browser window titled with the
        /// text of the key.
        /// </summary>
        public static void ShowTutorial(object owner, string titleKey, string name, bool showDialog = true)
        {
            EnsureApplicationResources();
            var window = new Window
            {
                Title = LanguageManager.GetLanguageString(titleKey),
                Content = new BindableWebBrowser { Url = HelpManager.GetHelpUrl(name, UISettings.ISOLanguage) },
                Width = 1000,
                Height = 700
            };
            ShowWindow(window, owner, null, showDialog, false);
        }

        /// <summary>
        /// Asks whether the user agrees to send usage statistics.
        /// </summary>
        public static bool ShowStatsConsentDialog(bool topMost)
        {
            return Ask(null, LanguageManager.GetLanguageString("KeyStatsConsent"), string.Empty, MessageBoxButton.YesNo, topMost) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Runs the work in the background while a modal waiting window shows its progress
        /// (percentage and message). Answers the work's result, or default(T) when the window was
        /// closed first, which cancels the work; the work's exception is thrown here.
        /// </summary>
        public static T ShowWaitingDialog<T>(IntPtr owner, WaitingDialogOptions options, Func<object, CancellationToken, IProgress<KeyValuePair<int, string>>, T> work, object state = null)
        {
            var window = WaitingDialogHandler.CreateWindow(options);
            var panel = (StackPanel)window.Content;
            var message = (TextBlock)panel.Children[0];
            var bar = panel.Children.OfType<ProgressBar>().FirstOrDefault();
            var progress = new Progress<KeyValuePair<int, string>>(report =>
            {
                message.Text = report.Value;
                if (bar != null)
                {
                    bar.Value = report.Key;
                }
            });
            var cancellation = new CancellationTokenSource();
            var closed = false;
            var result = default(T);
            Exception failure = null;
            window.Closed += (sender, e) =>
            {
                closed = true;
                cancellation.Cancel();
            };
            window.Loaded += async (sender, e) =>
            {
                try
                {
                    var answer = await Task.Run(() => work(state, cancellation.Token, progress));
                    if (!closed)
                    {
                        result = answer;
                    }
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
                if (!closed)
                {
                    window.Close();
                }
            };
            ShowWindow(window, owner, null, true, false);
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
            return result;
        }

        /// <summary>
        /// Shows a waiting window whose Cancel button cancels the work, until HideProgressWindow.
        /// </summary>
        public static void StartProgressWindow(object owner, WaitingDialogOptions options, CancellationTokenSource cancellation)
        {
            HideProgressWindow();
            var window = WaitingDialogHandler.CreateWindow(options);
            var cancel = new Button { Content = LanguageManager.GetLanguageString("BUTTON_Cancel"), Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 75 };
            cancel.Click += (sender, e) => cancellation.Cancel();
            ((StackPanel)window.Content).Children.Add(cancel);
            _progressWindow = window;
            ShowWindow(window, owner, null, false, false);
        }

        /// <summary>
        /// Replaces the message of the progress window (from any thread).
        /// </summary>
        public static void UpdateProgress(string message)
        {
            var window = _progressWindow;
            window?.Dispatcher.Invoke(() => ((TextBlock)((StackPanel)window.Content).Children[0]).Text = message);
        }

        public static void HideProgressWindow()
        {
            var window = _progressWindow;
            _progressWindow = null;
            window?.Dispatcher.Invoke(window.Close);
        }

        /// <summary>
        /// Gives the application (made when the host has none, as in Excel) the styles of this
        /// assembly and the texts of the language as resources.
        /// </summary>
        public static void EnsureApplicationResources()
        {
            var application = Application.Current ?? new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            if (application.Resources.Contains("StandardControlMargin"))
            {
                return;
            }

            var texts = new ResourceDictionary();
            foreach (var text in LanguageManager.Texts)
            {
                texts[text.Key] = text.Value;
            }
            application.Resources.MergedDictionaries.Add(texts);
            application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = StylesUri });
        }

        private static bool ShowWindow(Window window, object owner, object viewModel, bool showDialog, bool showInTaskBar)
        {
            window.ShowInTaskbar = showInTaskBar;
            if (owner is Window ownerWindow)
            {
                window.Owner = ownerWindow;
            }
            else if (owner is IntPtr handle && handle != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = handle;
            }

            if (viewModel is ICloseAction actions)
            {
                actions.CloseAction = window.Close;
                actions.OKAction = () =>
                {
                    if (showDialog)
                    {
                        window.DialogResult = true;
                    }
                    else
                    {
                        window.Close();
                    }
                };
            }

            if (showDialog)
            {
                return window.ShowDialog() == true;
            }
            window.Show();
            return true;
        }

        private static MessageBoxResult Notify(object owner, int messageId, object[] parameters, string titleAddOn, bool topMost)
        {
            var text = Notifications.GetNotificationText(messageId, UISettings.ISOLanguage, parameters);
            var buttons = text.TrimEnd().EndsWith("?") ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            return Ask(owner as Window, text, titleAddOn, buttons, topMost);
        }

        private static MessageBoxResult Ask(Window owner, string text, string titleAddOn, MessageBoxButton buttons, bool topMost)
        {
            var title = string.IsNullOrEmpty(titleAddOn) ? "V5" : "V5 - " + titleAddOn;
            var image = buttons == MessageBoxButton.YesNo ? MessageBoxImage.Question : MessageBoxImage.Information;
            if (owner != null)
            {
                return MessageBox.Show(owner, text, title, buttons, image);
            }
            if (!topMost)
            {
                return MessageBox.Show(text, title, buttons, image);
            }

            // A hidden top-most owner keeps the message above the other windows.
            var topWindow = new Window { Topmost = true, ShowInTaskbar = false, WindowStyle = WindowStyle.None, Width = 0, Height = 0 };
            topWindow.Show();
            try
            {
                return MessageBox.Show(topWindow, text, title, buttons, image);
            }
            finally
            {
                topWindow.Close();
            }
        }
    }
}
