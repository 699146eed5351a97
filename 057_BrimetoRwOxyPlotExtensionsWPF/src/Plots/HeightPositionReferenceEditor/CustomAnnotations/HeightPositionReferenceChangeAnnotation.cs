/*
 * Marks the reference change under the pointer with a dashed horizontal line and records which
 * point of the height or the position series it belongs to. UpdateOnMouseMove takes tracker hits
 * for both series and stores their rounded indices. It builds the line for the height hit, or for
 * the position hit if there is no height hit. The Is…Active properties and
 * GetActiveDataSeriesAndIndex expose this state, which the manipulator reads once when a drag
 * starts. Disable clears all of it.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor.CustomAnnotations;

internal sealed class HeightPositionReferenceChangeAnnotation : PathAnnotation
{
    private readonly LineSeries _heightRefSeries;
    private readonly LineSeries _positionRefSeries;

    /// <summary>
    /// Screen points returned to the base PathAnnotation on every render; the list is refilled in
    /// place.
    /// </summary>
    private readonly List<ScreenPoint> _screenPoints = [];

    /// <summary>
    /// Index -1 means no hit for that series; both can be set at once, and then the height series
    /// takes precedence.
    /// </summary>
    public int HeightRefIndex = -1;
    public int PositionRefIndex = -1;

    public HeightPositionReferenceChangeAnnotation(LineSeries heightRefSeries, LineSeries positionRefSeries)
    {
        _heightRefSeries = heightRefSeries ?? throw new ArgumentNullException(nameof(heightRefSeries));
        _positionRefSeries = positionRefSeries ?? throw new ArgumentNullException(nameof(positionRefSeries));
        // The Y axis is fixed to the height series', while the X axis key follows whichever series
        // was hit.
        YAxisKey = heightRefSeries.YAxisKey;
        Layer = AnnotationLayer.AboveSeries;
        Color = BrimetoColors.ColorBrimetoSteelGray;
        TextColor = BrimetoColors.ColorBrimetoSteelGray;
        TextVerticalAlignment = VerticalAlignment.Bottom;
        TextHorizontalAlignment = HorizontalAlignment.Center;
        TextLinePosition = 0.5;
        FontSize = 20;
        LineStyle = LineStyle.Dash;
        LineJoin = LineJoin.Round;
        StrokeThickness = 3;
    }

    public void UpdateOnMouseMove(TrackerHitResult? hRefHit, TrackerHitResult? pRefHit)
    {
        // Tracker hits can give fractional indices, so they are rounded to the nearest point; for
        // example 3.6 becomes 4.
        HeightRefIndex = hRefHit != null ? (int) Math.Round(hRefHit.Index) : -1;
        PositionRefIndex = pRefHit != null ? (int) Math.Round(pRefHit.Index) : -1;

        _screenPoints.Clear();

        if (hRefHit != null)
        {
            _screenPoints.AddRange(CreateLine(_heightRefSeries.XAxis, hRefHit));
            XAxisKey = _heightRefSeries.XAxisKey;
            // Returns so that a position hit can't replace the line drawn for a height hit.
            return;
        }

        if (pRefHit != null)
        {
            _screenPoints.AddRange(CreateLine(_positionRefSeries.XAxis, pRefHit));
            XAxisKey = _positionRefSeries.XAxisKey;
        }
    }

    public void Disable()
    {
        HeightRefIndex = -1;
        PositionRefIndex = -1;
        _screenPoints.Clear();
    }

    public bool IsHeightRefChangeActive => HeightRefIndex >= 0;
    public bool IsPositionRefChangeActive => PositionRefIndex >= 0;
    public bool IsRefChangeActive => IsHeightRefChangeActive || IsPositionRefChangeActive;

    /// <summary>
    /// Returns the live Points lists, not copies of them, so callers edit the plotted series. It
    /// throws when neither index is set, so check IsRefChangeActive before calling it.
    /// </summary>
    public (List<DataPoint> Points, int Index, List<DataPoint> OtherPoints) GetActiveDataSeriesAndIndex()
    {
        if (HeightRefIndex >= 0)
        {
            return (_heightRefSeries.Points, HeightRefIndex, _positionRefSeries.Points);
        }

        if (PositionRefIndex >= 0)
        {
            return (_positionRefSeries.Points, PositionRefIndex, _heightRefSeries.Points);
        }

        throw new InvalidOperationException();
    }

    protected override IList<ScreenPoint> GetScreenPoints()
    {
        return _screenPoints;
    }

    /// <summary>
    /// The line runs from X value 0 to X value 1 on the hit series' X axis, at the hit's screen Y,
    /// so it spans that axis range whatever the data X of the hit is.
    /// </summary>
    private static IEnumerable<ScreenPoint> CreateLine(Axis xAxis, TrackerHitResult hit)
    {
        var xl = xAxis.Transform(0);
        var xr = xAxis.Transform(1);
        var y = hit.Position.Y;
        yield return new ScreenPoint(xl, y);
        yield return new ScreenPoint(xr, y);
    }
}
