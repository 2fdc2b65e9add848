// Stand-in for GongSolutions.Wpf.DragDrop: visual tree helper used to find the item under the pointer.
using System.Windows;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>The element itself or its nearest visual ancestor that matches, or null.</summary>
        public static DependencyObject GetVisualAncestor(this DependencyObject element, Func<DependencyObject, bool> match)
        {
            while (element != null && !match(element))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return element;
        }
    }
}
