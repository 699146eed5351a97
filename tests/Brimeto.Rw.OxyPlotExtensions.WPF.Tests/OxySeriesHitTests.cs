/*
 * Tests hit testing on the custom rectangle and label series. Rendered exports the model to SVG
 * once, which sets up the axis transforms that Transform, HitTest and GetNearestPoint need. Points
 * are given in data units and turned into screen positions before each query.
 */
using System.Linq;
using Brimeto.Rw.OxyPlotExtensions.Series;
using OxyPlot;
using OxyPlot.Axes;
using Xunit;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Tests;

public class OxySeriesHitTests
{
    private static PlotModel Rendered(OxyPlot.Series.Series series)
    {
        var model = new PlotModel();
        model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Minimum = 0, Maximum = 100 });
        // The series use the key "Y1", so the vertical axis needs the same key.
        model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, Maximum = 10, Key = "Y1" });
        model.Series.Add(series);
        SvgExporter.ExportToString(model, 400, 200, false);
        return model;
    }

    [Fact]
    public void HitInsideRectangleGivesTheRectangleAndOutsideNothing()
    {
        var series = new OxyRectangleSeries { YAxisKey = "Y1" };
        // The rectangle spans x 20 to 40 and y 4 to 6, so (30, 5) lies inside it and (60, 5) lies
        // outside.
        var rectangle = new OxyRectangle(20, 4, 40, 6, "Gerade");
        series.Rectangles.Add(rectangle);
        var model = Rendered(series);

        var inside = series.Transform(new DataPoint(30, 5));
        var outside = series.Transform(new DataPoint(60, 5));

        // HitTest with a 10-pixel tolerance must return exactly one result, whose item is the
        // rectangle.
        Assert.Same(rectangle, model.HitTest(new HitTestArguments(inside, 10)).Single().Item);
        Assert.Null(series.GetNearestPoint(outside, false));
    }

    [Fact]
    public void NearestLabelIsHitAndShowsItsSecondTextInTheTracker()
    {
        var series = new OxyLabelSeries(MarkerType.Square, OxyColors.DarkOrange, 5) { YAxisKey = "Y1" };
        // The first label has empty text and the second text "image1"; the second label has text
        // "TS" and no second text.
        series.Labels.Add(new OxyLabel(10, 5, string.Empty, "image1", default(OxyPlotMarkerStyle)));
        series.Labels.Add(new OxyLabel(50, 5, "TS", null, default(OxyPlotMarkerStyle)));
        Rendered(series);

        // (12, 5) is nearer the label at x 10, and (49, 5) is nearer the label at x 50.
        var hit = series.GetNearestPoint(series.Transform(new DataPoint(12, 5)), false);
        var second = series.GetNearestPoint(series.Transform(new DataPoint(49, 5)), false);

        // The tracker text comes from the second text when the label has one, and from the label
        // text when it has none.
        Assert.Equal("image1", hit.Text);
        Assert.Same(series.Labels[0], hit.Item);
        Assert.Equal("TS", second.Text);
    }
}
