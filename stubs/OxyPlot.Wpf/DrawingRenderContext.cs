// Stand-in for OxyPlot.Wpf: draws OxyPlot's lines, polygons and text on a WPF DrawingContext.
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    internal sealed class DrawingRenderContext : RenderContextBase
    {
        private readonly DrawingContext context;
        private readonly double pixelsPerDip;
        private int clipCount;

        public DrawingRenderContext(DrawingContext context, Visual visual)
        {
            this.context = context;
            pixelsPerDip = VisualTreeHelper.GetDpi(visual).PixelsPerDip;
        }

        public override int ClipCount => clipCount;

        /// <summary>
        /// The edgeRenderingMode argument is ignored, so edges always get WPF's default
        /// antialiasing, whereas the library uses it to switch antialiasing off or to favour sharp
        /// edges.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            if (points.Count > 1 && stroke.IsVisible() && thickness > 0)
            {
                context.DrawGeometry(null, CreatePen(stroke, thickness, dashArray, lineJoin), CreateGeometry(points, false));
            }
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            if (points.Count > 1)
            {
                var pen = stroke.IsVisible() && thickness > 0 ? CreatePen(stroke, thickness, dashArray, lineJoin) : null;
                context.DrawGeometry(fill.IsVisible() ? new SolidColorBrush(ToColor(fill)) : null, pen, CreateGeometry(points, true));
            }
        }

        /// <summary>
        /// The maxSize argument is ignored, so long text is not clipped to it as the library does.
        /// </summary>
        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible())
            {
                return;
            }

            var formatted = Format(text, fontFamily, fontSize, fontWeight, new SolidColorBrush(ToColor(fill)));
            var x = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            var y = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;
            context.PushTransform(new TranslateTransform(p.X, p.Y));
            context.PushTransform(new RotateTransform(rotation));
            context.DrawText(formatted, new Point(x, y));
            context.Pop();
            context.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
            {
                return OxySize.Empty;
            }

            var formatted = Format(text, fontFamily, fontSize, fontWeight, Brushes.Black);
            return new OxySize(formatted.Width, formatted.Height);
        }

        public override void PushClip(OxyRect clippingRectangle)
        {
            context.PushClip(new RectangleGeometry(new Rect(clippingRectangle.Left, clippingRectangle.Top, clippingRectangle.Width, clippingRectangle.Height)));
            clipCount++;
        }

        public override void PopClip()
        {
            context.Pop();
            clipCount--;
        }

        private FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
        {
            var weight = fontWeight >= 1 && fontWeight <= 999 ? FontWeight.FromOpenTypeWeight((int)fontWeight) : System.Windows.FontWeights.Normal;
            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, weight, FontStretches.Normal);
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize > 0 ? fontSize : 12, brush, pixelsPerDip);
        }

        private static Pen CreatePen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin) => new Pen(new SolidColorBrush(ToColor(stroke)), thickness)
        {
            DashStyle = dashArray != null ? new DashStyle(dashArray, 0) : DashStyles.Solid,
            LineJoin = lineJoin switch
            {
                LineJoin.Round => PenLineJoin.Round,
                LineJoin.Bevel => PenLineJoin.Bevel,
                _ => PenLineJoin.Miter,
            },
        };

        private static StreamGeometry CreateGeometry(IList<ScreenPoint> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (var sgc = geometry.Open())
            {
                sgc.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                sgc.PolyLineTo(points.Skip(1).Select(p => new Point(p.X, p.Y)).ToList(), true, true);
            }

            geometry.Freeze();
            return geometry;
        }

        private static Color ToColor(OxyColor color) => Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
