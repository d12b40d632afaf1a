using System.Windows;
using System.Windows.Media;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest parent of the element in the visual tree of type T, or null.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return (T)parent;
        }
    }
}
