using System.Windows;

namespace EVVOTIA.V5.Shared.UI.BaseVM
{
    /// <summary>
    /// The attached property UCRipple that dialogs set on their tab controls ("Down"); it only
    /// holds the value.
    /// </summary>
    public static class UserContolRipple
    {
        public static readonly DependencyProperty UCRippleProperty =
            DependencyProperty.RegisterAttached("UCRipple", typeof(string), typeof(UserContolRipple), new PropertyMetadata(null));

        public static string GetUCRipple(DependencyObject element)
        {
            return (string)element.GetValue(UCRippleProperty);
        }

        public static void SetUCRipple(DependencyObject element, string value)
        {
            element.SetValue(UCRippleProperty, value);
        }
    }
}
