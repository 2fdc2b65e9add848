// Stand-in for GongSolutions.Wpf.DragDrop: attached properties that drag items within an items control and hand drops to a handler.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

[assembly: System.Windows.Markup.XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
[assembly: System.Windows.Markup.XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Attached drag-and-drop properties for items controls.</summary>
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static Point? dragStart;

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseMove -= OnMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnMouseDown;
                element.PreviewMouseMove += OnMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= OnDragOver;
            element.PreviewDrop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += OnDragOver;
                element.PreviewDrop += OnDrop;
            }
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e) =>
            dragStart = ItemAt((ItemsControl)sender, e.OriginalSource) != null ? e.GetPosition((IInputElement)sender) : null;

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            var control = (ItemsControl)sender;
            if (dragStart is not Point start || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var delta = e.GetPosition(control) - start;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            dragStart = null;
            var container = ItemAt(control, e.OriginalSource);
            if (container != null)
            {
                // Only the item under the pointer is dragged, whereas the library drags every
                // selected item when several are selected.
                System.Windows.DragDrop.DoDragDrop(control, new DataObject(DataFormat, control.ItemContainerGenerator.ItemFromContainer(container)), DragDropEffects.Move);
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var info = CreateDropInfo((ItemsControl)sender, e);
            if (info != null)
            {
                // With no DropHandler set, the effect stays None and nothing can be dropped,
                // unlike the library, which then falls back to its default handler.
                GetDropHandler((UIElement)sender)?.DragOver(info);
            }

            // A DropTargetAdorner set by the handler is never drawn here, whereas the library
            // shows an insertion mark.
            e.Effects = info?.Effects ?? DragDropEffects.None;
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var info = CreateDropInfo((ItemsControl)sender, e);
            var handler = GetDropHandler((UIElement)sender);
            if (info != null && handler != null)
            {
                handler.DragOver(info);
                if (info.Effects != DragDropEffects.None)
                {
                    handler.Drop(info);
                }
            }

            e.Handled = true;
        }

        private static DropInfo CreateDropInfo(ItemsControl control, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormat))
            {
                return null;
            }

            var container = ItemAt(control, e.OriginalSource);
            if (container == null)
            {
                return new DropInfo { Data = e.Data.GetData(DataFormat), InsertIndex = control.Items.Count };
            }

            // InsertIndex stays the target item's own index even when the pointer is in its lower
            // half, whereas the library adds one for an after-target drop.
            var after = e.GetPosition(container).Y > container.RenderSize.Height / 2;
            return new DropInfo
            {
                Data = e.Data.GetData(DataFormat),
                TargetItem = control.ItemContainerGenerator.ItemFromContainer(container),
                InsertIndex = control.ItemContainerGenerator.IndexFromContainer(container),
                InsertPosition = after ? RelativeInsertPosition.AfterTargetItem : RelativeInsertPosition.BeforeTargetItem,
            };
        }

        private static FrameworkElement ItemAt(ItemsControl control, object source) =>
            (source as DependencyObject)?.GetVisualAncestor(d => d is FrameworkElement f && control.ItemContainerGenerator.IndexFromContainer(f) >= 0) as FrameworkElement;
    }
}
