// Stand-in for GongSolutions.Wpf.DragDrop: visual tree and selection helpers (used by the drag handling and by the views).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class VisualTreeUtilities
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

        /// <summary>The first visual descendant of type <typeparamref name="T"/> (depth first), or null.</summary>
        public static T FindChild<T>(this DependencyObject parent)
            where T : DependencyObject
        {
            var count = parent is Visual ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? child.FindChild<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }

    public static class ItemsControlExtensions
    {
        /// <summary>Unselects every item of the control.</summary>
        public static void ClearSelectedItems(this ItemsControl control)
        {
            if (control is MultiSelector multiSelector)
            {
                multiSelector.UnselectAll();
            }
            else if (control is ListBox listBox)
            {
                listBox.UnselectAll();
            }
            else if (control is Selector selector)
            {
                selector.SelectedIndex = -1;
            }
        }
    }
}
