// Stand-in for OxyPlot.Wpf (not served): renders OxyPlot primitives as WPF shapes and images on a canvas.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OxyPlot.Wpf
{
    public class CanvasRenderContext : ClippingRenderContext
    {
        private readonly Canvas _canvas;
        private Rect? _clip;

        public CanvasRenderContext(Canvas canvas)
        {
            _canvas = canvas;
            RendersToScreen = true;
        }

        private void Add(Shape shape, OxyColor stroke, double thickness, double[] dashArray)
        {
            shape.Stroke = stroke.ToBrush();
            shape.StrokeThickness = thickness;
            if (dashArray != null)
                shape.StrokeDashArray = new DoubleCollection(dashArray);
            Add(shape);
        }

        private void Add(UIElement element)
        {
            if (_clip.HasValue)
                element.Clip = new RectangleGeometry(_clip.Value);
            _canvas.Children.Add(element);
        }

        private static PointCollection Points(IList<ScreenPoint> points) =>
            new(points.Select(p => new Point(p.X, p.Y)));

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode,
            double[] dashArray = null, LineJoin lineJoin = LineJoin.Miter)
        {
            if (stroke.IsInvisible() || thickness <= 0 || points.Count < 2)
                return;
            Add(new Polyline { Points = Points(points) }, stroke, thickness, dashArray);
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness,
            EdgeRenderingMode edgeRenderingMode, double[] dashArray = null, LineJoin lineJoin = LineJoin.Miter)
        {
            Add(new Polygon { Points = Points(points), Fill = fill.ToBrush() }, stroke, thickness, dashArray);
        }

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode)
        {
            var ellipse = new Ellipse { Width = rect.Width, Height = rect.Height, Fill = fill.ToBrush() };
            Canvas.SetLeft(ellipse, rect.Left);
            Canvas.SetTop(ellipse, rect.Top);
            Add(ellipse, stroke, thickness, null);
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily = null, double fontSize = 10,
            double fontWeight = 500, double rotation = 0, HorizontalAlignment halign = HorizontalAlignment.Left,
            VerticalAlignment valign = VerticalAlignment.Top, OxySize? maxSize = null)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var size = MeasureText(text, fontFamily, fontSize, fontWeight);
            var block = new TextBlock { Text = text, Foreground = fill.ToBrush(), FontSize = fontSize > 0 ? fontSize : 10 };
            if (fontFamily != null)
                block.FontFamily = new FontFamily(fontFamily);
            double dx = halign == HorizontalAlignment.Center ? -size.Width / 2 : halign == HorizontalAlignment.Right ? -size.Width : 0;
            double dy = valign == VerticalAlignment.Middle ? -size.Height / 2 : valign == VerticalAlignment.Bottom ? -size.Height : 0;
            block.RenderTransform = new TransformGroup
            {
                Children = { new TranslateTransform(dx, dy), new RotateTransform(rotation), new TranslateTransform(p.X, p.Y) }
            };
            Add(block);
        }

        public override OxySize MeasureText(string text, string fontFamily = null, double fontSize = 10, double fontWeight = 500)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily ?? "Segoe UI"), fontSize > 0 ? fontSize : 10, Brushes.Black, 1.0);
            return new OxySize(formatted.Width, formatted.Height);
        }

        public override void DrawImage(OxyImage source, double srcX, double srcY, double srcWidth, double srcHeight,
            double destX, double destY, double destWidth, double destHeight, double opacity, bool interpolate)
        {
            if (source == null || destWidth <= 0 || destHeight <= 0)
                return;
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new System.IO.MemoryStream(source.GetData());
            bitmap.EndInit();
            var cropped = new System.Windows.Media.Imaging.CroppedBitmap(bitmap, new Int32Rect((int)srcX, (int)srcY, (int)srcWidth, (int)srcHeight));
            var image = new Image { Source = cropped, Width = destWidth, Height = destHeight, Stretch = Stretch.Fill, Opacity = opacity };
            RenderOptions.SetBitmapScalingMode(image, interpolate ? BitmapScalingMode.Linear : BitmapScalingMode.NearestNeighbor);
            Canvas.SetLeft(image, destX);
            Canvas.SetTop(image, destY);
            Add(image);
        }

        protected override void SetClip(OxyRect clippingRectangle) =>
            _clip = new Rect(clippingRectangle.Left, clippingRectangle.Top, clippingRectangle.Width, clippingRectangle.Height);

        protected override void ResetClip() => _clip = null;
    }
}
