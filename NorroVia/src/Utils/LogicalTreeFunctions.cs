/*
 * Finds a named element in the logical tree below uc; null when absent or not a FrameworkElement.
 */
using System.Windows;

namespace NorroVia.Utils
{
    public class LogicalTreeFunctions
    {
        public static FrameworkElement UserControlFindElement(DependencyObject uc, string name)
        {
            return LogicalTreeHelper.FindLogicalNode(uc, name) as FrameworkElement;
        }
    }
}
