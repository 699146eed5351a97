/*
 * Label series of the OxyPlot extensions library (absent from the repo; written from its callers):
 * each OxyLabel puts a marker (its own style, else the series' marker) and a text at a data point;
 * its second text, else its text, is what the tracker shows. A hit near a label gives that label
 * as Item.
 */
using OxyPlot;
using OxyPlot.Series;

namespace Brimeto.Rw.OxyPlotExtensions.Series;

/// <summary>Marker look of one label; the default value draws no marker.</summary>
public struct OxyPlotMarkerStyle
{
    /// <summary>
    /// A default struct has MarkerType None, so Render falls back to the series marker; a style
    /// with a marker type but no size, colours or thickness keeps the zeroed defaults.
    /// </summary>
    public MarkerType MarkerType { get; set; }
    public OxyColor MarkerFill { get; set; }
    public OxyColor MarkerStroke { get; set; }
    public EdgeRenderingMode EdgeRenderingMode { get; set; }
    public double MarkerSize { get; set; }
    public double MarkerThickness { get; set; }
}

public class OxyLabel
{
    /// <summary>
    /// No argument is checked: text and label are stored as given, and either may be null.
    /// </summary>
    public OxyLabel(double x, double y, string text, string label, OxyPlotMarkerStyle markerStyle)
    {
        X = x;
        Y = y;
        Text = text;
        Label = label;
        MarkerStyle = markerStyle;
    }

    public double X { get; }
    public double Y { get; }
    public string Text { get; }
    public string Label { get; }
    public OxyPlotMarkerStyle MarkerStyle { get; }
}

public class OxyLabelSeries : XYAxisSeries
{
    public OxyLabelSeries()
    {
    }

    public OxyLabelSeries(MarkerType markerType, OxyColor markerFill, double markerSize)
    {
        MarkerType = markerType;
        MarkerFill = markerFill;
        MarkerSize = markerSize;
    }

    /// <summary>
    /// Render draws labels in list order, so a later label's marker and text paint over an earlier
    /// one's.
    /// </summary>
    public List<OxyLabel> Labels { get; } = new List<OxyLabel>();

    /// <summary>
    /// Left at None by the parameterless constructor, so labels without their own marker style then
    /// show only their text.
    /// </summary>
    public MarkerType MarkerType { get; set; }
    public OxyColor MarkerFill { get; set; } = OxyColors.Black;
    public double MarkerSize { get; set; } = 3;

    public override void Render(IRenderContext rc)
    {
        foreach (var label in Labels)
        {
            var position = Transform(new DataPoint(label.X, label.Y));
            var style = label.MarkerStyle;
            if (style.MarkerType != MarkerType.None)
            {
                // The fill passes through GetSelectableFillColor, so a selected series shows its
                // selection colour instead of the label's fill.
                rc.DrawMarker(position, style.MarkerType, null, style.MarkerSize, GetSelectableFillColor(style.MarkerFill),
                    style.MarkerStroke, style.MarkerThickness, style.EdgeRenderingMode);
            }
            else if (MarkerType != MarkerType.None)
            {
                // The series fallback marker has no outline: undefined stroke colour, thickness 0.
                rc.DrawMarker(position, MarkerType, null, MarkerSize, GetSelectableFillColor(MarkerFill),
                    OxyColors.Undefined, 0, EdgeRenderingMode);
            }
            // The text is centred on the point, over the marker; a label with null or empty text
            // shows only its marker.
            if (!string.IsNullOrEmpty(label.Text))
            {
                rc.DrawText(position, label.Text, ActualTextColor, ActualFont, ActualFontSize, ActualFontWeight, 0,
                    HorizontalAlignment.Center, VerticalAlignment.Middle);
            }
        }
    }

    /// <summary>
    /// There is no distance limit: the nearest label is returned however far the pointer is. Only
    /// an empty Labels list gives null.
    /// </summary>
    public override TrackerHitResult GetNearestPoint(ScreenPoint point, bool interpolate)
    {
        // Interpolating trackers get no hit; only nearest-point tracking finds labels.
        if (interpolate)
        {
            return null;
        }
        TrackerHitResult result = null;
        double minDistance = double.MaxValue;
        for (int i = 0; i < Labels.Count; i++)
        {
            var label = Labels[i];
            var position = Transform(new DataPoint(label.X, label.Y));
            // Squared distance gives the same order as distance without a square root. With the
            // strict comparison below, equally near labels keep the first in list order.
            var distance = position.DistanceToSquared(point);
            if (distance < minDistance)
            {
                minDistance = distance;
                // Text uses Label unless it is null; an empty Label is kept and does not fall back
                // to Text.
                result = new TrackerHitResult
                {
                    Series = this,
                    DataPoint = new DataPoint(label.X, label.Y),
                    Position = position,
                    Item = label,
                    Index = i,
                    Text = label.Label ?? label.Text
                };
            }
        }
        return result;
    }

    protected override void UpdateMaxMin()
    {
        base.UpdateMaxMin();
        // With no labels, the values the base call set stay in place.
        if (Labels.Count == 0)
        {
            return;
        }
        // The range is the bounding box of the label points. For example, labels at (1, 5) and (4,
        // 2) give X 1..4 and Y 2..5.
        MinX = Labels.Min(l => l.X);
        MaxX = Labels.Max(l => l.X);
        MinY = Labels.Min(l => l.Y);
        MaxY = Labels.Max(l => l.Y);
    }
}
