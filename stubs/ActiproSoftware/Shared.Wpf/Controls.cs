// Stand-in for the Actipro shared library: plain WPF controls with the members the project's XAML and code use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls
{
    /// <summary>An on/off switch: a check box.</summary>
    public class ToggleSwitch : CheckBox
    {
    }

    /// <summary>A list whose items are picked like radio buttons (single selection).</summary>
    public class RadioButtonList : ListBox
    {
        public RadioButtonList()
        {
            SelectionMode = SelectionMode.Single;
        }
    }

    /// <summary>Hosts its child on whole device pixels.</summary>
    public class PixelSnapper : Decorator
    {
        public PixelSnapper()
        {
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }
    }
}

namespace ActiproSoftware.Windows.Media
{
    /// <summary>Visual-tree searches.</summary>
    public static class VisualTreeHelperExtended
    {
        /// <summary>Every descendant of <paramref name="root"/> of type <typeparamref name="T"/>, depth first (logical children too, so content not yet shown is found).</summary>
        public static IEnumerable<T> GetAllDescendants<T>(DependencyObject root) where T : class
        {
            var seen = new HashSet<DependencyObject>();
            var stack = new Stack<DependencyObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node == null || !seen.Add(node))
                    continue;
                if (!ReferenceEquals(node, root) && node is T match)
                    yield return match;
                if (node is Visual or System.Windows.Media.Media3D.Visual3D)
                    for (var i = VisualTreeHelper.GetChildrenCount(node) - 1; i >= 0; i--)
                        stack.Push(VisualTreeHelper.GetChild(node, i));
                foreach (var child in LogicalTreeHelper.GetChildren(node).OfType<DependencyObject>())
                    stack.Push(child);
            }
        }
    }
}
