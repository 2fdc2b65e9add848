// Stand-in for BrandIdentity: finding a named element inside a control's visual tree.
using System.Windows;
using System.Windows.Media;

namespace JaldeMex.BrandIdentity.Common.Helpers
{
    public static class VisualTreeHelpers
    {
        /// <summary>The first visual descendant of type <typeparamref name="T"/> with the given name (depth first), or null.</summary>
        public static T GetVisualChild<T>(this DependencyObject parent, string name)
            where T : FrameworkElement
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child is T element && element.Name == name ? element : child.GetVisualChild<T>(name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
