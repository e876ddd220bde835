/*
 * Walks up the WPF visual tree from a child and returns the nearest ancestor of type T, excluding
 * the child itself, or null when the root is reached without a match.
 */
using System.Windows;
using System.Windows.Media;

namespace NorroVia.Utils
{
    public class VisualTreeFunctions
    {
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;

            T parent = parentObject as T;

            if (parent != null)
                return parent;

            return FindParent<T>(parentObject);
        }
    }
}
