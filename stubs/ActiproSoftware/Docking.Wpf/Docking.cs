// Stand-in for the Actipro docking library: a fixed (non-floating) layout of plain WPF panels and tabs, own code written from the callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/docking", "ActiproSoftware.Windows.Controls.Docking")]
[assembly: XmlnsPrefix("http://schemas.actiprosoftware.com/winfx/xaml/docking", "docking")]

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>The root of a docking layout.</summary>
    public class DockSite : ContentControl
    {
    }

    /// <summary>The document area of a dock site.</summary>
    public class Workspace : ContentControl
    {
    }

    /// <summary>Hosts the tabbed document containers.</summary>
    public class TabbedMdiHost : ContentControl
    {
    }

    /// <summary>
    /// Lays its children side by side (<see cref="Orientation"/>) in star-sized slots of a grid.
    /// </summary>
    public class SplitContainer : Grid
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(SplitContainer), new PropertyMetadata(Orientation.Horizontal, (d, e) => ((SplitContainer)d).Arrange()));

        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        /// <summary>Gives the slots the relative sizes given, in child order (missing sizes count 1).</summary>
        public void ResizeSlots(params double[] ratios)
        {
            Arrange();
            for (var i = 0; i < Children.Count; i++)
            {
                var size = new GridLength(i < ratios.Length && ratios[i] > 0 ? ratios[i] : 1, GridUnitType.Star);
                if (Orientation == Orientation.Horizontal)
                    ColumnDefinitions[i].Width = size;
                else
                    RowDefinitions[i].Height = size;
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            Arrange();
        }

        private void Arrange()
        {
            var horizontal = Orientation == Orientation.Horizontal;
            var definitions = horizontal ? ColumnDefinitions.Count : RowDefinitions.Count;
            if (definitions != Children.Count || (horizontal ? RowDefinitions.Count : ColumnDefinitions.Count) > 0)
            {
                ColumnDefinitions.Clear();
                RowDefinitions.Clear();
                for (var i = 0; i < Children.Count; i++)
                {
                    if (horizontal)
                        ColumnDefinitions.Add(new ColumnDefinition());
                    else
                        RowDefinitions.Add(new RowDefinition());
                }
            }
            for (var i = 0; i < Children.Count; i++)
            {
                SetColumn(Children[i], horizontal ? i : 0);
                SetRow(Children[i], horizontal ? 0 : i);
            }
        }
    }

    /// <summary>A tab page of a container: <see cref="Title"/> is its header; closed windows are collapsed.</summary>
    public abstract class DockingWindow : TabItem
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(DockingWindow), new PropertyMetadata(null, (d, e) => ((DockingWindow)d).Header = e.NewValue));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DockingWindow), new PropertyMetadata(true, (d, e) => ((DockingWindow)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));
        public static readonly DependencyProperty CanCloseProperty = DependencyProperty.Register(nameof(CanClose), typeof(bool), typeof(DockingWindow), new PropertyMetadata(true));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public bool CanClose { get => (bool)GetValue(CanCloseProperty); set => SetValue(CanCloseProperty, value); }
    }

    public class ToolWindow : DockingWindow
    {
    }

    public class DocumentWindow : DockingWindow
    {
    }

    /// <summary>Tabs of tool windows.</summary>
    public class ToolWindowContainer : TabControl
    {
    }

    /// <summary>Tabs of document windows; <see cref="SelectedWindow"/> follows the selected tab.</summary>
    public class TabbedMdiContainer : TabControl
    {
        public static readonly DependencyProperty SelectedWindowProperty = DependencyProperty.Register(nameof(SelectedWindow), typeof(DockingWindow), typeof(TabbedMdiContainer), new PropertyMetadata(null, (d, e) => ((TabbedMdiContainer)d).SelectedItem = e.NewValue));

        public DockingWindow SelectedWindow { get => (DockingWindow)GetValue(SelectedWindowProperty); set => SetValue(SelectedWindowProperty, value); }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedWindow = SelectedItem as DockingWindow;
        }
    }

    /// <summary>Makes docking objects for code that needs them outside XAML.</summary>
    public static class InterfaceObjectFactory
    {
        /// <summary>A new, empty dock site for <paramref name="owner"/>'s content.</summary>
        public static DockSite CreateDockSite(Window owner) => new DockSite { DataContext = owner?.DataContext };
    }
}

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
    using System.Xml.Linq;
    using ActiproSoftware.Windows.Controls.Docking;

    public enum DockSiteSerializationBehavior
    {
        All,
        ToolWindowsOnly,
    }

    public enum DockingWindowDeserializationBehavior
    {
        AutoCreate,
        Discard,
        LazyLoad,
    }

    /// <summary>
    /// Saves and restores which named docking windows of a dock site are open, as XML
    /// (<c>&lt;DockSiteLayout&gt;&lt;Window Name=".." Kind="ToolWindow" IsOpen=".."/&gt;…</c>).
    /// </summary>
    public class DockSiteLayoutSerializer
    {
        public bool CanKeepExistingDocumentWindowsOpen { get; set; }
        public bool CanSerializeUnusedLazyLoadData { get; set; }
        public DockSiteSerializationBehavior SerializationBehavior { get; set; }
        public DockingWindowDeserializationBehavior DocumentWindowDeserializationBehavior { get; set; }
        public DockingWindowDeserializationBehavior ToolWindowDeserializationBehavior { get; set; }

        public string SaveToString(DockSite dockSite)
        {
            var layout = new XElement("DockSiteLayout",
                Windows(dockSite)
                    .Where(w => w is ToolWindow || SerializationBehavior == DockSiteSerializationBehavior.All)
                    .Select(w => new XElement("Window", new XAttribute("Name", w.Name), new XAttribute("Kind", w.GetType().Name), new XAttribute("IsOpen", w.IsOpen))));
            return layout.ToString();
        }

        /// <summary>Applies a saved layout; windows it doesn't name keep their state (document windows stay open when <see cref="CanKeepExistingDocumentWindowsOpen"/>).</summary>
        public void LoadFromString(string layout, DockSite dockSite)
        {
            var saved = XElement.Parse(layout).Elements("Window")
                .ToDictionary(e => (string)e.Attribute("Name") ?? string.Empty, e => (bool?)e.Attribute("IsOpen") ?? true);
            foreach (var window in Windows(dockSite))
            {
                if (window is DocumentWindow && (CanKeepExistingDocumentWindowsOpen || SerializationBehavior == DockSiteSerializationBehavior.ToolWindowsOnly))
                    continue;
                if (saved.TryGetValue(window.Name, out var isOpen))
                    window.IsOpen = isOpen;
            }
        }

        private static IEnumerable<DockingWindow> Windows(DependencyObject root)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                if (child is DockingWindow window && !string.IsNullOrEmpty(window.Name))
                    yield return window;
                foreach (var nested in Windows(child))
                    yield return nested;
            }
        }
    }
}
