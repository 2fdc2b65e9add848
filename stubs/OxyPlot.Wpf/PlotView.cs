// Stand-in for OxyPlot.Wpf: a control that draws a PlotModel and passes mouse input to its controller.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
[assembly: System.Windows.Markup.XmlnsPrefix("http://oxyplot.org/wpf", "oxy")]

namespace OxyPlot.Wpf
{
    /// <summary>Shows <see cref="Model"/>.</summary>
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView),
            new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue)));

        private readonly PlotController controller = new PlotController();
        private bool updateData = true;

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => controller;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        public void InvalidatePlot(bool updateData = true)
        {
            this.updateData |= updateData;
            Dispatcher.InvokeAsync(InvalidateVisual);
        }

        /// <summary>
        /// The tracker text appears as the tool tip, whereas the library shows a tracker control
        /// over the plot.
        /// </summary>
        public void ShowTracker(TrackerHitResult trackerHitResult) => ToolTip = trackerHitResult?.ToString();

        public void HideTracker() => ToolTip = null;

        /// <summary>
        /// This is empty here, so zooming by rectangle shows no rectangle while dragging, whereas
        /// the library draws one over the plot.
        /// </summary>
        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void SetClipboardText(string text) => Clipboard.SetText(text);

        public void SetCursorType(CursorType cursorType) => Cursor = cursorType switch
        {
            CursorType.Pan => Cursors.Hand,
            CursorType.ZoomRectangle => Cursors.SizeNWSE,
            CursorType.ZoomHorizontal => Cursors.SizeWE,
            CursorType.ZoomVertical => Cursors.SizeNS,
            _ => Cursors.Arrow,
        };

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A transparent background makes the whole area take mouse input.
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            if (Model is IPlotModel model && ActualWidth > 0 && ActualHeight > 0)
            {
                model.Update(updateData);
                updateData = false;
                model.Render(new DrawingRenderContext(drawingContext, this), ClientArea);
            }
        }

        /// <summary>
        /// Only button presses, moves and releases reach the controller. Wheel and key input are
        /// not passed on, so the library's wheel zooming and keyboard commands do nothing here.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            CaptureMouse();
            e.Handled = controller.HandleMouseDown(this, new OxyMouseDownEventArgs
            {
                ChangedButton = e.ChangedButton switch
                {
                    MouseButton.Left => OxyMouseButton.Left,
                    MouseButton.Middle => OxyMouseButton.Middle,
                    MouseButton.Right => OxyMouseButton.Right,
                    MouseButton.XButton1 => OxyMouseButton.XButton1,
                    _ => OxyMouseButton.XButton2,
                },
                ClickCount = e.ClickCount,
                Position = Position(e),
                ModifierKeys = Modifiers(),
            });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            e.Handled = controller.HandleMouseMove(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ReleaseMouseCapture();
            var handled = controller.HandleMouseUp(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });

            // A right-button release stays unhandled so that the context menu opens.
            e.Handled = handled && e.ChangedButton != MouseButton.Right;
        }

        private void OnModelChanged(PlotModel oldModel)
        {
            ((IPlotModel)oldModel)?.AttachPlotView(null);
            ((IPlotModel)Model)?.AttachPlotView(this);
            InvalidatePlot(true);
        }

        private ScreenPoint Position(MouseEventArgs e)
        {
            var point = e.GetPosition(this);
            return new ScreenPoint(point.X, point.Y);
        }

        private static OxyModifierKeys Modifiers() =>
            (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? OxyModifierKeys.Shift : OxyModifierKeys.None) |
            (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) ? OxyModifierKeys.Control : OxyModifierKeys.None) |
            (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) ? OxyModifierKeys.Alt : OxyModifierKeys.None);
    }
}
