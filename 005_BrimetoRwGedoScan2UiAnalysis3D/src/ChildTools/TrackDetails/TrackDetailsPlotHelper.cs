/*
 * Builds the OxyPlot axes, series and annotations for the track details plot, plus two hit-test
 * extension helpers. Series find their vertical axis through the key constants, so each series
 * must use the same Key as an axis in the same model. The collision depth, collision density and
 * train collision axes all take the upper half of the plot area (StartPosition 0.5 to EndPosition
 * 1), so their series share one band. The category axis is left at the default full height.
 * CreateSelectedImageAnnotation also stores the marker it creates on the given ImageIconsRow, so
 * that row can move the same marker later.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Categories;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.OxyPlotExtensions.WPF.Axes;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails;

internal static class TrackDetailsPlotHelper
{
    /// <summary>
    /// A series is bound to its axis only when its YAxisKey matches one of these strings exactly;
    /// changing a value here changes both sides because the factories below use these constants.
    /// </summary>
    public const string CategorialYAxisKey = "Y1";
    public const string CollisionYAxisKey = "Y2L";
    public const string CollisionY2AxisKey = "Y2R";
    public const string TrainCollisionYAxisKey = "YTC";

    #region Axis

    internal static NonLinearChainageAxis CreateXChainageAxis()
        => new()
        {
            Position = AxisPosition.Bottom
        };

    /// <summary>
    /// The category axis cannot be panned or zoomed and has no tick marks. MajorStep 1 puts a label
    /// at every whole value, and the caller's labelFormatter turns that value into the label text.
    /// </summary>
    internal static LinearAxis CreateYCategoryAxis(Func<double, string> labelFormatter)
        => new()
        {
            Position = AxisPosition.Left,
            Key = CategorialYAxisKey,
            IsPanEnabled = false,
            IsZoomEnabled = false,
            TickStyle = TickStyle.None,
            MajorStep = 1, // <-- one category per major tic
            LabelFormatter = labelFormatter,
        };

    /// <summary>
    /// Depth axis on the left, limited to the upper half of the plot. Minimum and AbsoluteMinimum
    /// of 0 make the scale start at zero, and the extra gridline at 0 draws a baseline there.
    /// IntervalLength 20 is the OxyPlot target screen distance between major ticks.
    /// </summary>
    internal static Axis CreateYCollisionDepthAxis()
        => new LinearAxisWithUnit(Rw.Core.Units.UnitType.Length)
        {
            Position = AxisPosition.Left,
            Key = CollisionYAxisKey,
            StartPosition = 0.5,
            EndPosition = 1,
            AxislineStyle = LineStyle.Solid,
            Layer = AxisLayer.AboveSeries,
            IsPanEnabled = false,
            IsZoomEnabled = false,
            ExtraGridlines = [0],
            AbsoluteMinimum = 0,
            Minimum = 0,
            IntervalLength = 20
        };

    /// <summary>
    /// Right-hand axis in the same upper band as the depth axis. Its line, ticks and text are
    /// transparent and StringFormat is empty, so it scales the density series without showing any
    /// of its own. Its scale starts at 10.
    /// </summary>
    internal static Axis CreateYCollisionDensityAxis()
    {
        var invisibleColor = OxyColors.Transparent;
        var axis = new LinearAxis
        {
            Position = AxisPosition.Right,
            Key = CollisionY2AxisKey,
            StartPosition = 0.5,
            EndPosition = 1,
            AxislineStyle = LineStyle.Solid,
            AxislineColor = invisibleColor,
            TicklineColor = invisibleColor,
            MinorTicklineColor = invisibleColor,
            TextColor = invisibleColor,
            IsPanEnabled = false,
            IsZoomEnabled = false,
            AbsoluteMinimum = 10,
            Minimum = 10,
            StringFormat = "",
        };
        return axis;
    }

    /// <summary>
    /// Hidden right-hand axis in the same band, like the density axis, but with no minimum set, so
    /// its range follows the train collision data.
    /// </summary>
    internal static Axis CreateYTrainCollisionAxis()
    {
        var invisibleColor = OxyColors.Transparent;
        var axis = new LinearAxis
        {
            Position = AxisPosition.Right,
            Key = TrainCollisionYAxisKey,
            StartPosition = 0.5,
            EndPosition = 1,
            AxislineStyle = LineStyle.Solid,
            AxislineColor = invisibleColor,
            TicklineColor = invisibleColor,
            MinorTicklineColor = invisibleColor,
            TextColor = invisibleColor,
            IsPanEnabled = false,
            IsZoomEnabled = false,
            StringFormat = "",
        };
        return axis;
    }

    #endregion

    #region Series

    /// <summary>
    /// Thin black line on the depth axis. Decimator.Decimate merges points that fall on the same
    /// screen column, which keeps long chainage ranges fast to draw.
    /// </summary>
    internal static LineSeries CreateTrainCollisionDepthSeries()
        => new()
        {
            YAxisKey = CollisionYAxisKey,
            Decimator = Decimator.Decimate,
            Color = OxyColors.Black,
            LineStyle = OxyPlot.LineStyle.Solid,
            MarkerType = OxyPlot.MarkerType.None,
            StrokeThickness = 1
        };

    /// <summary>
    /// Alpha Byte.MaxValue / 2 = 127 gives a half-transparent red fill. The outline is switched
    /// off, so only the filled area is drawn on the train collision axis.
    /// </summary>
    internal static AreaSeries CreateTrainCollisionAreaSeries()
    {
        var fillColor = OxyColor.FromAColor(Byte.MaxValue / 2, OxyColors.Red);

        var series = new AreaSeries
        {
            YAxisKey = TrainCollisionYAxisKey,
            Decimator = Decimator.Decimate,
            Fill = fillColor,
            MarkerType = OxyPlot.MarkerType.None,
            LineStyle = OxyPlot.LineStyle.None,
            StrokeThickness = 0
        };
        return series;
    }


    /// <summary>
    /// Same style as the train collision depth line, also on the depth axis.
    /// </summary>
    internal static LineSeries CreateCollisionDepthSeries()
        => new()
        {
            YAxisKey = CollisionYAxisKey,
            Decimator = Decimator.Decimate,
            Color = OxyColors.Black,
            LineStyle = OxyPlot.LineStyle.Solid,
            MarkerType = OxyPlot.MarkerType.None,
            StrokeThickness = 1
        };

    /// <summary>
    /// Half-transparent red area on the hidden density axis, with no outline, so it sits behind the
    /// depth line in the same band.
    /// </summary>
    internal static AreaSeries CreateCollisionDensitySeries()
    {
        var fillColor = OxyColor.FromAColor(Byte.MaxValue / 2, OxyColors.Red);

        var series = new AreaSeries
        {
            YAxisKey = CollisionY2AxisKey,
            Decimator = Decimator.Decimate,
            Fill = fillColor,
            MarkerType = OxyPlot.MarkerType.None,
            LineStyle = OxyPlot.LineStyle.None,
            StrokeThickness = 0
        };
        return series;
    }
    #endregion


    #region Annotations
    /// <summary>
    /// Vertical marker for the current position; the caller sets its X. Clipping is off on both
    /// axes so the line and its label can run past the axis ranges. TextLinePosition 1 places the
    /// label at the end of the line.
    /// </summary>
    internal static LineAnnotation CreateCurrentChainageAnnotation()
        => new()
        {
            Type = LineAnnotationType.Vertical,
            Color = Rw.OxyPlotExtensions.BrimetoColors.ColorBrimetoBlueLight,
            Layer = AnnotationLayer.BelowSeries,
            Selectable = false,
            StrokeThickness = 3,
            LineStyle = OxyPlot.LineStyle.Solid,
            ClipByYAxis = false,
            ClipByXAxis = false,
            TextColor = Rw.OxyPlotExtensions.BrimetoColors.ColorBrimetoBlueLight,
            TextOrientation = AnnotationTextOrientation.Horizontal,
            TextLinePosition = 1,
            TextVerticalAlignment = VerticalAlignment.Bottom,
            TextHorizontalAlignment = HorizontalAlignment.Center,
        };

    /// <summary>
    /// Highlight for the selected interval, with fill alpha 50 of 255. No bounds are set here, so
    /// the caller must give the range. Drawn below the series so curves stay visible on top of it.
    /// </summary>
    internal static RectangleAnnotation CreateCurrentIntervalAnnotation()
        => new()
        {
            Fill = OxyColor.FromAColor((byte)50, Rw.OxyPlotExtensions.BrimetoColors.ColorBrimetoBlueLight),
            Layer = AnnotationLayer.BelowSeries,
            Selectable = false,
            ClipByXAxis = false,
            ClipByYAxis = false
        };

    /// <summary>
    /// Square outline marker for the selected image. X starts as NaN, so it has no position until
    /// the row sets one.
    /// </summary>
    public static PointAnnotation CreateSelectedImageAnnotation(ImageIconsRow imageIconsRow)
    {
        var annotation = new PointAnnotation
        {
            Stroke = Rw.OxyPlotExtensions.BrimetoColors.ColorBrimetoBlueDark,
            StrokeThickness = 2,
            Size = 6,
            Fill = new OxyColor(),
            Shape = MarkerType.Square,
            Layer = AnnotationLayer.AboveSeries,
            Selectable = false,
            ClipByXAxis = false,
            ClipByYAxis = false,
            X = Double.NaN
        };
        // The row keeps this instance so later selections can move it. Adding it to a plot model
        // is still the caller's job.
        imageIconsRow.SelectedImageAnnotation = annotation;
        return annotation;
    }
    #endregion

    #region [HitTest Helpers]
    /// <summary>
    /// Returns an empty sequence when the view or the event is null, and also when the model's hit
    /// test gives null, so callers can always enumerate the result. The tolerance is in screen
    /// units around the mouse position.
    /// </summary>
    internal static IEnumerable<HitTestResult> HitTest(this IView view, OxyMouseEventArgs args, double tolerance = 10)
    {
        if (view is null || args is null)
        {
            return [];
        }
        return view.ActualModel.HitTest(new HitTestArguments(args.Position, tolerance)) ?? [];
    }

    /// <summary>
    /// Takes the first result whose Item is a T, in the order the hit test returned them. When
    /// nothing matches, item is default and the method returns false.
    /// </summary>
    internal static bool TryGetElementFromHitTest<T>(this IEnumerable<HitTestResult> hitTestResults, out T item)
    {
        foreach (var hitTestResult in hitTestResults)
        {
            if (hitTestResult.Item is T t)
            {
                item = t;
                return true;
            }
        }
        item = default;
        return false;
    }
    #endregion
}
