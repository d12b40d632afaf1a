/*
 * Turns a notification severity into a WPF image for binding. Info, Error and Warning map to the
 * matching Windows system icon, and its handle is converted into a BitmapSource. Any other
 * severity gives null, so no image is shown, while a value that is not a NotificationType is
 * passed through unchanged. Only the forward direction is supported.
 */
using EVVOTIA.V5.V5Monitor.Shared.UI;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace EVVOTIA.V5.V5Monitor.Shared.UI
{
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is NotificationType)
            {
                System.Windows.Media.ImageSource imageSource = null;
                Icon icon = null;

                NotificationType severity = (NotificationType)value;
                switch (severity)
                {
                    case NotificationType.Info:
                        icon = SystemIcons.Information;
                        break;
                    case NotificationType.Error:
                        icon = SystemIcons.Error;
                        break;
                    case NotificationType.Warning:
                        icon = SystemIcons.Warning;
                        break;
                    default:
                        icon = null;
                        break;
                }

                if (icon != null)
                {
                    // Int32Rect.Empty takes the whole icon, and empty size options keep its native
                    // size. A new BitmapSource is built on every call and is not cached.
                    imageSource = Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle,
                        Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }

                return imageSource;
            }

            // Input that is not a severity, including null, is returned as is.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, since any write back to the source
            // would throw here.
            throw new NotImplementedException();
        }
    }
}
