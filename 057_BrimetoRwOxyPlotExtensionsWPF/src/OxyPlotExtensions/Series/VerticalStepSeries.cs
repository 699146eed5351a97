/*
 * Step series of the OxyPlot extensions library (absent from the repo; written from its callers):
 * each point opens an interval along the Y axis at its Y value, drawn at its X value (a category
 * index) up to the next point's Y, in the colour of that category.
 */
using OxyPlot;
using OxyPlot.Series;

namespace Brimeto.Rw.OxyPlotExtensions.Series;

public class VerticalStepSeries : LineSeries
{
    /// <summary>Colour per category; a point with X = i uses CategoryColors[i] (cycling).</summary>
    public OxyColor[] CategoryColors { get; set; } = [];

    public override void Render(IRenderContext rc)
    {
        var points = Points;
        for (int i = 0; i + 1 < points.Count; i++)
        {
            var color = CategoryColors.Length > 0
                ? CategoryColors[Math.Abs((int)Math.Round(points[i].X)) % CategoryColors.Length]
                : ActualColor;
            var from = Transform(new DataPoint(points[i].X, points[i].Y));
            var to = Transform(new DataPoint(points[i].X, points[i + 1].Y));
            rc.DrawLine([from, to], color, StrokeThickness, EdgeRenderingMode, null, LineJoin.Miter);
        }
    }
}
