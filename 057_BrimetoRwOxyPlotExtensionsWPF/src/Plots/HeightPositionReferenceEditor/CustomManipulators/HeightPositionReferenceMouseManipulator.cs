/*
 * Lets the user drag one reference change of the active series up or down and writes the new Y
 * straight into that series' live point list. The constructor takes the series, the hovered index
 * and the other series from the annotation, and fixes the allowed Y range then. Started thickens
 * the annotation and applies the first move. Each Delta clamps the mouse Y into that range and
 * moves either the point at the index or the one before it. With Ctrl held, the value can snap to
 * a Y of the other series. Completed restores the look, passes the list to
 * ConsolidateDuplicateValues and redraws.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor.CustomAnnotations;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor.CustomManipulators;

internal class HeightPositionReferenceMouseManipulator : MouseManipulator
{
    /// <summary>
    /// Snap distance in screen pixels, measured only vertically.
    /// </summary>
    private const double Threshold = 20;

    private readonly OxyPlot.Annotations.PathAnnotation _activeReferenceChangeAnnotation;
    private readonly double _originalStrokeThickness;
    /// <summary>
    /// Live list of the series being edited, so every assignment changes the plotted data directly.
    /// </summary>
    private readonly List<DataPoint> _points;
    private readonly int _index;
    /// <summary>
    /// Index of the point just before _index; it is moved instead of _index when the new Y lies
    /// below _flipY.
    /// </summary>
    private readonly int _flipIndex;
    private readonly List<DataPoint> _otherPoints;
    /// <summary>
    /// Bounds come from the points two before and one after the index, clamped to the list's end,
    /// and are read once here, so the allowed range stays fixed for the whole drag.
    /// </summary>
    private readonly double _minY;
    private readonly double _flipY;
    private readonly double _maxY;

    public HeightPositionReferenceMouseManipulator(IPlotView plotView, HeightPositionReferenceChangeAnnotation activeReferenceChangeAnnotation) :
        base(plotView)
    {
        _activeReferenceChangeAnnotation = activeReferenceChangeAnnotation ?? throw new ArgumentNullException(nameof(activeReferenceChangeAnnotation));
        _originalStrokeThickness = activeReferenceChangeAnnotation.StrokeThickness;
        var (points, index, otherPoints) = activeReferenceChangeAnnotation.GetActiveDataSeriesAndIndex();
        _points = points ?? throw new ArgumentNullException(nameof(activeReferenceChangeAnnotation));
        _otherPoints = otherPoints ?? throw new ArgumentNullException(nameof(activeReferenceChangeAnnotation));
        _index = index;
        var minIndex = Math.Max(index - 2, 0);
        var flipIndex = Math.Max(Math.Min(index - 1, points.Count - 1), 0);
        var maxIndex = Math.Min(index + 1, points.Count - 1);
        _flipIndex = flipIndex;
        _minY = points[minIndex].Y;
        _flipY = points[flipIndex].Y;
        _maxY = points[maxIndex].Y;
    }

    /// <summary>
    /// Applies the press position at once, so a click without movement already moves the point,
    /// then redraws.
    /// </summary>
    public override void Started(OxyMouseEventArgs e)
    {
        base.Started(e);
        _activeReferenceChangeAnnotation.StrokeThickness = 5;
        Delta(e);
        PlotView.InvalidatePlot(false);
    }

    public override void Delta(OxyMouseEventArgs e)
    {
        // Both axes are those of the manipulator; the X value is used only to ignore drags that
        // leave the visible X range.
        var y = YAxis.InverseTransform(e.Position.Y);
        var x = XAxis.InverseTransform(e.Position.X);
        if (x < XAxis.ActualMinimum || XAxis.ActualMaximum < x)
        {
            // Leaves the event unhandled so other handlers can react, and the series stays as it
            // was at the last accepted move.
            e.Handled = false;
            return;
        }

        e.Handled = true;

        // Clears the snap marker each move; it is shown again only if this move snaps.
        _activeReferenceChangeAnnotation.Text = null;
        int index;

        // Example with _minY=0, _flipY=2 and _maxY=5: y=-1 sets the previous point to 0, y=1 sets
        // the previous point to 1, y=3 sets the index point to 3, and y=7 sets the index point to
        // 5.
        if (y < _minY)
        {
            index = _flipIndex;
            y = _minY;
        }
        else if (y > _maxY)
        {
            index = _index;
            y = _maxY;
        }
        else
        {
            index = y < _flipY ? _flipIndex : _index;

            // Snapping is only tried inside the range, so a snapped value never leaves [_minY,
            // _maxY] unless the other series' value itself lies outside it.
            if (e.IsControlDown && TrySnapToOtherSeries(e.Position, out var otherPoint))
            {
                y = otherPoint.Y;
                _activeReferenceChangeAnnotation.Text = "🔗";
            }
        }

        var existing = _points[index];
        // Keeps the X, so a drag changes only the height and never moves the change along the
        // axis.
        _points[index] = new DataPoint(existing.X, y);
    }

    /// <summary>
    /// Compares only screen Y against every point of the other series, whatever its X, and picks
    /// the closest one under 20 pixels. When none qualifies, otherPoint stays Undefined and
    /// minDistance stays infinite, so the result is false.
    /// </summary>
    private bool TrySnapToOtherSeries(ScreenPoint screen, out DataPoint otherPoint)
    {
        var minDistance = double.PositiveInfinity;
        otherPoint = DataPoint.Undefined;
        var yAxis = YAxis;
        foreach (var point in _otherPoints)
        {
            var projected = yAxis.Transform(point.Y);
            var distance = Math.Abs(projected - screen.Y);
            if (distance < Threshold && distance < minDistance)
            {
                minDistance = distance;
                otherPoint = point;
            }
        }

        return minDistance <= Threshold;
    }

    public override void Completed(OxyMouseEventArgs e)
    {
        // Resets the visual state changed in Started and Delta before the list is consolidated.
        _activeReferenceChangeAnnotation.StrokeThickness = _originalStrokeThickness;
        _activeReferenceChangeAnnotation.Text = null;
        HeightPositionReferencesEditorPlot.ConsolidateDuplicateValues(_points);
        PlotView.InvalidatePlot(false);
    }
}
