/*
 * WPF binding converters and a template selector for notification lists. ImageSourceConverter
 * turns a NotificationType or SeverityLevel into an icon image for display and passes any other
 * value through unchanged. It uses coloured icons embedded in this assembly when a converter
 * parameter is supplied, and stock Windows system icons otherwise. MultLongToShortTextConverter
 * takes a text and an integer and either cuts the text down to one short line or wraps it into
 * lines of at most MaxLength characters. ListItemTemplateSelector picks a hyperlink-style template
 * for notification items that carry actions or have one of two message ids. None of these convert
 * back, since both ConvertBack methods throw NotSupportedException.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;

namespace EVVOTIA.V5.V5Monitor.UI
{
    internal class ImageSourceConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null parameter selects the coloured icon set, and its value is never
            // inspected.
            if ((value is NotificationType) && parameter != null)
            {
                ImageSource imageSource = null;
                NotificationType not = (NotificationType)value;
                switch (not)
                {
                    case NotificationType.InAck:
                        // Each call creates a new BitmapImage from a pack URI that points at an
                        // icon compiled into this UI assembly as a resource.
                        imageSource = new BitmapImage(new Uri("pack://application:,,,/EVVOTIA.V5.V5Monitor.UI;component/Resources/v5green16.ico", UriKind.Absolute));
                        break;
                    case NotificationType.Alarm:
                        imageSource = new BitmapImage(new Uri("pack://application:,,,/EVVOTIA.V5.V5Monitor.UI;component/Resources/v5red16.ico", UriKind.Absolute));
                        break;
                    case NotificationType.Warning:
                        imageSource = new BitmapImage(new Uri("pack://application:,,,/EVVOTIA.V5.V5Monitor.UI;component/Resources/v5yellow16.ico", UriKind.Absolute));
                        break;
                    // Notification types other than these three show no icon.
                    default:
                        imageSource = null;
                        break;
                }
                return imageSource;

            }
            else if (value is NotificationType)
            {
                System.Windows.Media.ImageSource source = null;
                System.Drawing.Icon icn = null;
                NotificationType type = (NotificationType)value;
                switch (type)
                {
                    case NotificationType.InAck:
                        icn = System.Drawing.SystemIcons.Information;
                        break;
                    case NotificationType.Alarm:
                        icn = System.Drawing.SystemIcons.Error;
                        break;
                    case NotificationType.Warning:
                        icn = System.Drawing.SystemIcons.Warning;
                        break;
                    default:
                        source = null;
                        break;
                }
                // icn stays null for unlisted types, so null is returned before any handle
                // conversion is attempted.
                if (icn == null)
                    return source;
                // Wraps the native icon handle in a WPF BitmapSource. Int32Rect.Empty keeps the
                // whole image and empty size options keep its own size.
                System.Windows.Media.Imaging.BitmapSource source1 = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icn.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                source = source1;
                
                
                return source;
            }
            else if (value is SeverityLevel)
            {
                System.Windows.Media.ImageSource source = null;
                System.Drawing.Icon icn = null;
                SeverityLevel type = (SeverityLevel)value;
                // Severity maps onto the same three system icons: Information to Information, High
                // to Error and Medium to Warning. Other levels give null.
                switch (type)
                {
                    case SeverityLevel.Information:
                        icn = System.Drawing.SystemIcons.Information;
                        break;
                    case SeverityLevel.High:
                        icn = System.Drawing.SystemIcons.Error;
                        break;
                    case SeverityLevel.Medium:
                        icn = System.Drawing.SystemIcons.Warning;
                        break;
                    default:
                        source = null;
                        break;
                }
                if (icn == null)
                    return source;
                source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icn.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                return source;
            }
            else
            {
                // Values of any other type, including null, are returned unchanged.
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Expects two bound values, a text and an integer. When the integer is above 1 the text is
    /// truncated to one line; otherwise it is word-wrapped.
    /// </summary>
    internal class MultLongToShortTextConverter : IMultiValueConverter
    {
        /// <summary>
        /// Character limit used both for truncation and for wrapping. It is set from XAML and is 0
        /// unless set.
        /// </summary>
        public int MaxLength { get; set; }

        public object Convert(System.Object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Input of any other shape, such as a null text or a missing second value, yields an
            // empty string.
            if (values.Length == 2 && values[0] is string && values[1] is int)
            {
                if ((int)values[1] > 1)
                {
                    string token = (string) values[0];
                    // Only the first line is kept when the text contains a line break. For
                    // example, with MaxLength 10 the text "abc\ndef" has index 3, so the result is
                    // "abc...".
                    int index = token.IndexOf('\n');
                    if (index != -1)
                    {
                        // A first line longer than MaxLength is cut to MaxLength - 3 characters
                        // plus the ellipsis, so the result is exactly MaxLength characters long.
                        if (index > MaxLength)
                            return token.Substring(0, MaxLength -3) + "...";
                        else if (index < token.Length)
                            return token.Substring(0, index) + "...";
                        else
                            return token.Substring(0, index);
                    }
                    else
                    {
                        // For example, with MaxLength 10 and a 15-character text, the first 7
                        // characters plus "..." are returned.
                        if (token.Length > MaxLength)
                            return token.Substring(0, MaxLength - 3) + "...";
                        else
                            return token;
                    }
                }
                else
                {
                    // Line breaks are turned into spaces first, so the wrapping below sees one
                    // continuous line.
                    string al = AlignToLeft(((string)values[0]).Replace("\n", " "), MaxLength);
                    return al;
                }
               
                
            }
            else
                return "";
        }

        /// <summary>
        /// Breaks the text at the last space within each window of MaxLength characters, dropping
        /// that space and inserting a newline. A window with no space is hard-cut at MaxLength. For
        /// example, with MaxLength 5 the text "aaa bbb ccc" breaks at the spaces at positions 3 and
        /// 7 and gives "aaa\nbbb\nccc".
        /// </summary>
        private string AlignToLeft(string token, int maxLength)
        {
            string result = "";
            try
            {
                int index = 0;
                while (index + maxLength  < token.Length)
                {
                    // LastIndexOf searches backwards from index + MaxLength. A hit before index
                    // means the current window holds no space.
                    int nextIndex = token.LastIndexOf(" ", index + MaxLength);
                    if (nextIndex < index)
                    {
                        result = result + token.Substring(index, MaxLength) + "\n";
                        index += MaxLength;
                        continue;
                    }
                    result = result + token.Substring(index, nextIndex - index) + "\n";
                    index = nextIndex + 1;
                }
                // The remainder fits within the limit and is appended without a trailing newline.
                result += token.Substring(index, token.Length - index);
                return result;
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the text is returned unwrapped, with its line
                // breaks already replaced by spaces.
                Log.Error("Failed to align the text " + ex.Message, ex);
                return token;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Logger named after the declaring type, used when wrapping fails.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    
}

namespace EVVOTIA.V5.V5Monitor.UI
{
    using System.Windows.Controls;
    /// <summary>
    /// Chooses between two templates set from XAML. HyperlinkItemTemplate is used for notification
    /// items that are system notifications or carry actions; ListItemTemplate is used for
    /// everything else, including items of other types.
    /// </summary>
    internal class ListItemTemplateSelector : DataTemplateSelector
    {
        public System.Windows.DataTemplate ListItemTemplate { get; set; }
        public System.Windows.DataTemplate HyperlinkItemTemplate { get; set; }
       

        public override System.Windows.DataTemplate SelectTemplate(System.Object item, System.Windows.DependencyObject container)
        {
            if (item is ImportantNotificationItem)
            {
                ImportantNotificationItem notificationItem = (ImportantNotificationItem)item;

               
                // Both tests read the wrapped ImportantNotification through Value. Actions count
                // as present whenever the Actions reference is non-null.
                if (IsSystemNotification(notificationItem.Value) || HasLinkAction(notificationItem.Value))
                {
                    return HyperlinkItemTemplate;
                }

            }
            return ListItemTemplate;
        }

        private bool HasLinkAction(ImportantNotification note)
        {
            if (note.Actions != null)
                return true;
            else
                return false;
        }

        private bool IsSystemNotification(ImportantNotification note)
        {
            return (note.MessageId == 200 || note.MessageId == 212);
        }

    }

}
