/*
 * Rectangle series of the OxyPlot extensions library (absent from the repo; written from its
 * callers): each OxyRectangle spans an X and a Y range in data units, is filled with FillColor and
 * carries its name as text in its middle. A hit inside a rectangle gives that rectangle as Item.
 */
using OxyPlot;
using OxyPlot.Series;

namespace Brimeto.Rw.OxyPlotExtensions.Series;

public class OxyRectangle
{
    /// <summary>
    /// The corners need not be ordered. UpdateMaxMin takes the min and max of each pair, and the
    /// two-point OxyRect normalises the screen rectangle.
    /// </summary>
    public OxyRectangle(double minX, double minY, double maxX, double maxY, string text)
    {
        MinX = minX;
        MinY = minY;
        MaxX = maxX;
        MaxY = maxY;
        Text = text;
    }

    public double MinX { get; }
    public double MinY { get; }
    public double MaxX { get; }
    public double MaxY { get; }
    public string Text { get; }
}

public class OxyRectangleSeries : XYAxisSeries
{
    public List<OxyRectangle> Rectangles { get; } = new List<OxyRectangle>();

    /// <summary>
    /// FillColor, StrokeColor and StrokeThickness are shared by every rectangle; one rectangle
    /// cannot be styled on its own.
    /// </summary>
    public OxyColor FillColor { get; set; } = OxyColors.LightGray;

    public OxyColor StrokeColor { get; set; } = OxyColors.Gray;

    public double StrokeThickness { get; set; } = 1;

    public override void Render(IRenderContext rc)
    {
        foreach (var rectangle in Rectangles)
        {
            // Rebuilt from the axes on each render and hit test, so the rectangle follows pans and
            // zooms.
            var rect = ToScreenRect(rectangle);
            rc.DrawRectangle(rect, GetSelectableFillColor(FillColor), StrokeColor, StrokeThickness, EdgeRenderingMode);
            if (!string.IsNullOrEmpty(rectangle.Text))
            {
                // Passing the rectangle's size as the maximum text size keeps the text within the
                // rectangle's bounds.
                rc.DrawText(rect.Center, rectangle.Text, ActualTextColor, ActualFont, ActualFontSize, ActualFontWeight, 0,
                    HorizontalAlignment.Center, VerticalAlignment.Middle, new OxySize(rect.Width, rect.Height));
            }
        }
    }

    /// <summary>
    /// The interpolate flag is ignored. The first rectangle in list order that contains the point
    /// wins, so with overlapping rectangles the earlier one is reported.
    /// </summary>
    public override TrackerHitResult GetNearestPoint(ScreenPoint point, bool interpolate)
    {
        foreach (var rectangle in Rectangles)
        {
            if (ToScreenRect(rectangle).Contains(point))
            {
                // DataPoint is the pointer position in data units, not a corner of the rectangle.
                return new TrackerHitResult
                {
                    Series = this,
                    DataPoint = InverseTransform(point),
                    Position = point,
                    Item = rectangle,
                    Index = Rectangles.IndexOf(rectangle),
                    Text = rectangle.Text
                };
            }
        }
        // A point outside all rectangles, or an empty list, gives no hit.
        return null;
    }

    protected override void UpdateMaxMin()
    {
        base.UpdateMaxMin();
        if (Rectangles.Count == 0)
        {
            return;
        }
        // Each rectangle contributes its own smaller and larger value. For example, corners (5, 0)
        // and (2, 3) give X 2..5 and Y 0..3.
        MinX = Rectangles.Min(r => Math.Min(r.MinX, r.MaxX));
        MaxX = Rectangles.Max(r => Math.Max(r.MinX, r.MaxX));
        MinY = Rectangles.Min(r => Math.Min(r.MinY, r.MaxY));
        MaxY = Rectangles.Max(r => Math.Max(r.MinY, r.MaxY));
    }

    private OxyRect ToScreenRect(OxyRectangle rectangle)
    {
        // On an axis whose screen direction runs opposite to its data direction, the transformed
        // corners come out swapped. The two-point OxyRect still gives a positive width and height.
        return new OxyRect(Transform(new DataPoint(rectangle.MinX, rectangle.MinY)), Transform(new DataPoint(rectangle.MaxX, rectangle.MaxY)));
    }
}
