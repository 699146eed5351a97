/*
 * Creates automatic dimensioning annotations between the clearance outline and the user's
 * additional polylines, for one fixed direction. CanExecute enables the command only when four
 * things hold: the dimensioning licence check passes, no toolbar mode is active, the plot is not
 * being edited, and the view model's flag for this direction family is set. DoExecute finds the
 * clearance polyline, copies the spacing settings into fields and hands them to
 * DimensioningHelper. It then clears the matching flag so the command cannot run twice.
 * Annotations are built either from the single nearest point pair or by casting a line from each
 * helper point to the polylines, and the whole list goes to the view model in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.OxyPlotExtensions.Annotations;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    /// <summary>
    /// Command for automatic dimensioning.
    /// </summary>
    public class AddAutomaticDimensioningCommand : Wpf.Core.Commands.CommandBase
    {
        /// <summary>
        /// View model whose plot annotations, settings and flags every method reads; SetButtons
        /// also writes its flags.
        /// </summary>
        private readonly Profile2DTool _viewModel;

        /// <summary>
        /// Fixed at construction, so each instance serves one direction. The direction selects the
        /// enable rule, the casting line in GetDimensioning and the layer name of the created
        /// annotations.
        /// </summary>
        private readonly OxyPlotExtensions.DimensioningDirection _direction;

        /// <summary>
        /// This and the following spacing values are copied from the DXF settings by
        /// SetDimensioningOptions at the start of every execution, so changed settings take effect
        /// on the next run.
        /// </summary>
        private double _offsetHorizontalDimensioning;

        private double _offsetVerticalDimensioning;

        private double _offsetPerpendicularDimensioning;

        /// <summary>
        /// Y coordinate of the point (0, this value) towards which radial dimensioning lines are
        /// cast.
        /// </summary>
        private double _referenceLevel;

        /// <summary>
        /// Handed to the helper as radians; zero or less stops radial dimensioning before any
        /// annotation is made.
        /// </summary>
        private double _angularDistance;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddAutomaticDimensioningCommand"/> class.
        /// </summary>
        /// <param name="profile2DTool">The profile2D tool.</param>
        /// <param name="direction">The direction.</param>
        public AddAutomaticDimensioningCommand(Profile2DTool profile2DTool, OxyPlotExtensions.DimensioningDirection direction)
        {
            // Registers each view-model property that CanExecute depends on.
            _viewModel = profile2DTool;
            ListenOn(_viewModel, (p) => p.ClickedToolbarButton);
            ListenOn(_viewModel, (p) => p.IsInEditMode);
            ListenOn(_viewModel, (p) => p.CanAddAutomaticHorizontalDimensioning);
            ListenOn(_viewModel, (p) => p.CanAddAutomaticVerticalDimensioning);
            ListenOn(_viewModel, (p) => p.CanAddAutomaticPerpendicularDimensioning);
            ListenOn(_viewModel, (p) => p.CanAddAutomaticNearestPointDimensioning);
            ListenOn(_viewModel, (p) => p.CanAddAutomaticRadialDimensioning);

            _direction = direction;
        }

      

        /// <inheritdoc/>
        public override bool CanExecute(object parameter)
        {
            // Without the dimensioning add-on the command is never available, whatever the
            // view-model state.
            if (!AppArmor.Check((uint)AddOnType.Profile2dDimensioning))
            {
                return false;
            }

            // Automatic dimensioning is offered only while no interactive toolbar mode is active;
            // every other state falls through to false.
            if (_viewModel.ClickedToolbarButton == ClickedToolbarButton.NotClicked)
            {
                // The range check relies on the declared order of the direction enum. Any value
                // after SurroundingLowerLeftAutomatic up to HorizontalAutomatic needs the
                // horizontal flag, and it also needs the perpendicular flag.
                if (!_viewModel.IsInEditMode && _viewModel.CanAddAutomaticHorizontalDimensioning && _viewModel.CanAddAutomaticPerpendicularDimensioning
                                         && _direction is > OxyPlotExtensions.DimensioningDirection.SurroundingLowerLeftAutomatic and <= OxyPlotExtensions.DimensioningDirection.HorizontalAutomatic)
                {
                    return true;
                }

                // Same pattern for the vertical family, bounded below by
                // SurroundingRightDownAutomatic.
                if (!_viewModel.IsInEditMode && _viewModel.CanAddAutomaticVerticalDimensioning && _viewModel.CanAddAutomaticPerpendicularDimensioning
                                         && _direction is > OxyPlotExtensions.DimensioningDirection.SurroundingRightDownAutomatic and <= OxyPlotExtensions.DimensioningDirection.VerticalAutomatic)
                {
                    return true;
                }

                // Perpendicular dimensioning needs all three flags, so it is disabled once
                // horizontal or vertical dimensioning has been added.
                if (!_viewModel.IsInEditMode
                    && _viewModel.CanAddAutomaticHorizontalDimensioning
                    && _viewModel.CanAddAutomaticVerticalDimensioning
                    && _viewModel.CanAddAutomaticPerpendicularDimensioning
                    && _direction == OxyPlotExtensions.DimensioningDirection.PerpendicularAutomatic)
                {
                    return true;
                }

                // Nearest-point and radial directions each depend only on their own flag.
                if (!_viewModel.IsInEditMode && _viewModel.CanAddAutomaticNearestPointDimensioning && _direction == OxyPlotExtensions.DimensioningDirection.NearestPointAutomatic)
                {
                    return true;
                }

                if (!_viewModel.IsInEditMode && _viewModel.CanAddAutomaticRadialDimensioning && _direction == OxyPlotExtensions.DimensioningDirection.RadialAutomatic)
                {
                    return true;
                }
            }

            return false;
        }

        /// <inheritdoc/>
        protected override void DoExecute(object parameter)
        {
            // ReSharper disable once PossibleInvalidCastException
            var clearance = (GedoScanOfficePolyLineAnnotation)_viewModel.Plot.Model.Annotations.FirstOrDefault(a =>
                (a as GedoScanOfficePolyLineAnnotation)?.EntityLayer == "Clearance");

            // Without a clearance outline there is nothing to measure from; this return comes
            // before any flag is cleared.
            if (clearance is null)
            {
                return;
            }

            // The settings must be copied first because the helper's initializer reads these
            // fields.
            SetDimensioningOptions();
            var dimensioningHelper = new DimensioningHelper(clearance)
            {
                OffsetHorizontalDimensioning = _offsetHorizontalDimensioning,
                OffsetVerticalDimensioning = _offsetVerticalDimensioning,
                OffsetPerpendicularDimensioning = _offsetPerpendicularDimensioning,
                DimensioningDirection = _direction,
                ReferenceLevel = _referenceLevel,
                AngularDistance = Angle.FromRad(_angularDistance),
            };
            // Clears this direction's flag before the spacing check below, so an early return
            // still leaves the button disabled.
            SetButtons();
            var dimensioningAnnotations = new List<GedoScanOfficeDimensioningAnnotation>();
            switch (_direction)
            {
                // A spacing of zero or less ends execution with no annotations; each direction is
                // checked against the spacing its sampler steps by. Nearest-point has no such check.
                case OxyPlotExtensions.DimensioningDirection.VerticalAutomatic when _offsetVerticalDimensioning <= 0:
                case OxyPlotExtensions.DimensioningDirection.HorizontalAutomatic when _offsetHorizontalDimensioning <= 0:
                case OxyPlotExtensions.DimensioningDirection.PerpendicularAutomatic when _offsetPerpendicularDimensioning <= 0:
                case OxyPlotExtensions.DimensioningDirection.RadialAutomatic when _angularDistance <= 0:
                    return;
            }

            switch (_direction)
            {
                case OxyPlotExtensions.DimensioningDirection.NearestPointAutomatic:
                    {
                        // Both entries start as default points. If there are no additional
                        // polylines they stay equal, and nothing is added.
                        var dataPoints = new DataPoint[2];
                        var distance = double.MaxValue;
                        var distanceToPoint = double.MaxValue;
                        // Keeps the pair from whichever polyline gives the smallest distance. The
                        // helper receives the running distance by reference, and the value it
                        // holds afterwards is compared with the best so far.
                        foreach (GedoScanOfficePolyLineAnnotation polyLine in _viewModel.Plot.Model.Annotations
                                     .Where(a => (a as GedoScanOfficePolyLineAnnotation)?.EntityLayer == "Additional Poly Lines")
                                     .ToArray())
                        {
                            var nearestPoints = dimensioningHelper.GetAbsoluteNearestDimensioningPoints(polyLine.Points.ToArray(), ref distance);
                            if (distance < distanceToPoint)
                            {
                                distanceToPoint = distance;
                                dataPoints[0] = nearestPoints[0];
                                dataPoints[1] = nearestPoints[1];
                            }
                        }

                        // Identical points would give a zero-length dimension, so that pair is
                        // skipped.
                        if (!dataPoints[0].Equals(dataPoints[1]))
                        {
                            dimensioningAnnotations.Add(CreateGedoScanOfficeDimensioningAnnotation(dataPoints[0], dataPoints[1]));
                        }

                        break;
                    }

                case OxyPlotExtensions.DimensioningDirection.VerticalAutomatic:
                case OxyPlotExtensions.DimensioningDirection.HorizontalAutomatic:
                case OxyPlotExtensions.DimensioningDirection.PerpendicularAutomatic:
                case OxyPlotExtensions.DimensioningDirection.RadialAutomatic:
                    {
                        // The helper supplies the start points; GetDimensioning turns them into
                        // one annotation per point that finds a valid target.
                        var points = dimensioningHelper.GetDimensioningPoints();
                        dimensioningAnnotations = GetDimensioning(points, clearance);
                        break;
                    }
            }

            // Called even when the list is empty.
            _viewModel.AddAutomaticDimensioning(dimensioningAnnotations);
        }

        /// <summary>
        /// Reads the five values fresh from the view model's DXF settings on every execution.
        /// </summary>
        private void SetDimensioningOptions()
        {
            _offsetHorizontalDimensioning = _viewModel.DxfSetting.HorizontalDistance;
            _offsetVerticalDimensioning = _viewModel.DxfSetting.VerticalDistance;
            _offsetPerpendicularDimensioning = _viewModel.DxfSetting.PerpendicularDistance;
            _referenceLevel = _viewModel.DxfSetting.ReferenceLevel;
            _angularDistance = _viewModel.DxfSetting.AngularDistance;
        }

        /// <summary>
        /// Disables this command's own direction so the same automatic dimensioning is not added
        /// twice. Horizontal and vertical also require the perpendicular flag, so running
        /// perpendicular disables them too.
        /// </summary>
        private void SetButtons()
        {
            switch (_direction)
            {
                case OxyPlotExtensions.DimensioningDirection.VerticalAutomatic:
                    _viewModel.CanAddAutomaticVerticalDimensioning = false;
                    break;
                case OxyPlotExtensions.DimensioningDirection.HorizontalAutomatic:
                    _viewModel.CanAddAutomaticHorizontalDimensioning = false;
                    break;
                case OxyPlotExtensions.DimensioningDirection.PerpendicularAutomatic:
                    _viewModel.CanAddAutomaticPerpendicularDimensioning = false;
                    break;
                case OxyPlotExtensions.DimensioningDirection.NearestPointAutomatic:
                    _viewModel.CanAddAutomaticNearestPointDimensioning = false;
                    break;
                case OxyPlotExtensions.DimensioningDirection.RadialAutomatic:
                    _viewModel.CanAddAutomaticRadialDimensioning = false;
                    break;
            }
        }

        /// <summary>
        /// For each helper point, casts a line in the command's direction and intersects it with
        /// every segment of every additional polyline. It keeps the intersections that lie on the
        /// segment and do not cross the clearance's centre lines. One candidate gives one
        /// annotation, several give one annotation to the nearest candidate, and none gives
        /// nothing. A candidate equal to the start point is never dimensioned.
        /// </summary>
        private List<GedoScanOfficeDimensioningAnnotation> GetDimensioning(List<DataPoint> points, GedoScanOfficePolyLineAnnotation clearance)
        {
            var dimensioning = new List<GedoScanOfficeDimensioningAnnotation>();
            var polyLines = _viewModel.Plot.Model.Annotations
                .Where(a => (a as GedoScanOfficePolyLineAnnotation)?.EntityLayer == "Additional Poly Lines").ToArray();

            foreach (var dimensioningPoint in points)
            {
                var possibleDataPoints = new List<DataPoint>();
                // Reset for each point and then lowered by the selection loop to the smallest
                // candidate distance.
                var distance = double.MaxValue;
                foreach (GedoScanOfficePolyLineAnnotation polyLine in polyLines)
                {
                    // Pairs consecutive vertices, so a polyline with fewer than two points
                    // contributes no segment.
                    for (int i = 0; i < polyLine.Points.Count - 1; i++)
                    {
                        var start = new Point2D(dimensioningPoint.X, dimensioningPoint.Y);
                        var secondPoint = Point2D.Undefined;
                        var middlePoint = new Point2D(polyLine.Points[i].X, polyLine.Points[i].Y);
                        var end = new Point2D(polyLine.Points[i + 1].X, polyLine.Points[i + 1].Y);
                        switch (_direction)
                        {
                            case OxyPlotExtensions.DimensioningDirection.HorizontalAutomatic:
                                // The offset only fixes the direction from the dimensioning point;
                                // the segment check below bounds the result.
                                secondPoint = new Point2D(dimensioningPoint.X + 10, dimensioningPoint.Y); // + 10 mm
                                break;
                            case OxyPlotExtensions.DimensioningDirection.VerticalAutomatic:
                                secondPoint = new Point2D(dimensioningPoint.X, dimensioningPoint.Y + 10); // + 10 mm
                                break;
                            case OxyPlotExtensions.DimensioningDirection.PerpendicularAutomatic:
                                // Uses a point offset along the normal of the nearest clearance
                                // segment.
                                secondPoint = this.GetPerpendicularPoint(clearance, dimensioningPoint);
                                break;
                            case OxyPlotExtensions.DimensioningDirection.RadialAutomatic:
                                // Aims at the point (0, reference level).
                                secondPoint = new Point2D(0, _referenceLevel);
                                break;
                        }

                        // Skips any direction that left the second point undefined.
                        if (secondPoint.Equals(Point2D.Undefined))
                        {
                            continue;
                        }

                        var intersection = Line2D.Intersect(start, secondPoint, middlePoint, end);
                        // Only intersections within the polyline segment from middlePoint to end
                        // are kept.
                        if (!LineSegment2D.IsPointOnLineSegment(middlePoint, intersection, end))
                        {
                            continue;
                        }

                        var possiblePoint = new DataPoint(intersection.X, intersection.Y);

                        // Check if the found point is valid (NOT outside of the clearance)
                        var isValid = !CheckIfPointIsValid(clearance, dimensioningPoint, possiblePoint);
                        // CheckIfPointIsValid returns true when the connecting segment crosses a
                        // centre line, which is why its result is negated above.
                        if (isValid)
                        {
                            possibleDataPoints.Add(possiblePoint);
                        }
                    }
                }

                // A single candidate is used directly, and the check below then skips the
                // selection loop.
                if (possibleDataPoints.Count == 1 && !dimensioningPoint.Equals(possibleDataPoints.First()))
                {
                    dimensioning.Add(CreateGedoScanOfficeDimensioningAnnotation(dimensioningPoint, possibleDataPoints.First()));
                }

                if (possibleDataPoints.Count <= 1)
                {
                    continue;
                }

                // Picks the index of the nearest candidate: for distances 5, 3 and 8 from the
                // point, j ends as 1. On equal distances the first candidate wins, because only a
                // strictly smaller value replaces it.
                var j = 0;
                for (int p = 0; p < possibleDataPoints.Count; p++)
                {
                    var cheapestDist = Point2D.Distance(new Point2D(possibleDataPoints[p].X, possibleDataPoints[p].Y), new Point2D(dimensioningPoint.X, dimensioningPoint.Y));
                    if (cheapestDist >= distance)
                    {
                        continue;
                    }

                    distance = cheapestDist;
                    j = p;
                }

                // Zero-length dimensions are not added.
                if (dimensioningPoint.Equals(possibleDataPoints[j]))
                {
                    continue;
                }

                dimensioning.Add(CreateGedoScanOfficeDimensioningAnnotation(dimensioningPoint, possibleDataPoints[j]));
            }

            return dimensioning;
        }

        /// <summary>
        /// Returns true when the segment from the dimensioning point to the candidate crosses
        /// either of two lines: the vertical line x = 0, or the horizontal line halfway between the
        /// clearance's lowest and highest Y. For a clearance spanning Y 0 to 6 the horizontal line
        /// is at 3. A point at (2, 1) with candidate (2, 4) then returns true, and GetDimensioning
        /// drops that candidate. The double extremes make both lines span the whole plot.
        /// </summary>
        private bool CheckIfPointIsValid(GedoScanOfficePolyLineAnnotation clearance, DataPoint dimensioningPoint, DataPoint possibleDataPoint)
        {
            // Get average between miminum and maximum y value
            var averageY = new Point2D(0, (clearance.Points.Max(p => p.Y) + clearance.Points.Min(p => p.Y)) / 2);
            var firstLineStart = new Point2D(dimensioningPoint.X, dimensioningPoint.Y);
            var firstLineEnd = new Point2D(possibleDataPoint.X, possibleDataPoint.Y);

            var secondLineStart = new Point2D(0, double.MaxValue);
            var secondLineEnd = new Point2D(0, double.MinValue);

            var horizontalLineStart = new Point2D(double.MaxValue, averageY.Y);
            var horizontalLineEnd = new Point2D(double.MinValue, averageY.Y);

            // Check if the "Dimensioning Line" (Length = Max(double) && Y-Coordinate = average between miminum and maximum y value) intersects the "PossibleDataPoint Line" OR
            // Check if the "Dimensioning Line" (Length = Max(double) && X-Coordinate = 0) intersects the "PossibleDataPoint Line"
            return LineSegment2D.DoLineSegmentsIntersect(firstLineStart, firstLineEnd, secondLineStart, secondLineEnd) ||
                LineSegment2D.DoLineSegmentsIntersect(firstLineStart, firstLineEnd, horizontalLineStart, horizontalLineEnd);
        }

        /// <summary>
        /// Builds a non-orthogonal annotation between the two points, with its text at their
        /// midpoint. The layer name records the direction and falls back to "Dimensioning".
        /// </summary>
        private GedoScanOfficeDimensioningAnnotation CreateGedoScanOfficeDimensioningAnnotation(DataPoint firstPoint, DataPoint secondPoint)
        {
            var middleDimensioning = Line2D.GetMiddlePoint(new Point2D(firstPoint.X, firstPoint.Y), new Point2D(secondPoint.X, secondPoint.Y));

            var assignment = "Dimensioning";
            switch (_direction)
            {
                case OxyPlotExtensions.DimensioningDirection.VerticalAutomatic:
                    assignment = "AutomaticVerticalDimensioning";
                    break;
                case OxyPlotExtensions.DimensioningDirection.HorizontalAutomatic:
                    assignment = "AutomaticHorizontalDimensioning";
                    break;
                case OxyPlotExtensions.DimensioningDirection.PerpendicularAutomatic:
                    assignment = "AutomaticPerpendicularDimensioning";
                    break;
                case OxyPlotExtensions.DimensioningDirection.NearestPointAutomatic:
                    assignment = "AutomaticNearestPointDimensioning";
                    break;
                case OxyPlotExtensions.DimensioningDirection.RadialAutomatic:
                    assignment = "AutomaticRadialDimensioning";
                    break;
            }

            // RotatePoints is set only under the Bim plot coordinate system; the unit and the
            // colours are read from the plot and colour settings at creation time.
            return new GedoScanOfficeDimensioningAnnotation
            {
                IsOrthogonal = false,
                FirstPoint = firstPoint,
                SecondPoint = secondPoint,
                TextPoint = new DataPoint(middleDimensioning.X, middleDimensioning.Y),
                EntityLayer = assignment,
                Unit = _viewModel.Plot.GetUnitForDimensioning(),
                RotatePoints = AppSettings.Default.OxyPlotCoordinateSystem == GedoScan2.Core.OxyPlotCoordinateSystem.Bim,
                DimensioningTextColor = OxyPlotHelper.ColorToOxyColor(ColorSettings.Instance.Profile2DDimensioningTextColor),
                LineColor = OxyPlotHelper.ColorToOxyColor(ColorSettings.Instance.Profile2DDimensioningColor),
            };
        }

        /// <summary>
        /// Returns a point two units from the dimensioning point along the normal of the nearest
        /// clearance segment, so the line cast in GetDimensioning is perpendicular to the clearance
        /// there.
        /// </summary>
        private Point2D GetPerpendicularPoint(GedoScanOfficePolyLineAnnotation clearance, DataPoint dimensioningPoint)
        {
            var distance = double.MaxValue;
            // Removes repeated vertices, then appends the first one so the closing segment from
            // the last vertex back to the first is also considered.
            var points = clearance.Points.Distinct().ToArray();
            var first = points.First();
            points = points.Append(first).ToArray();
            var dataPoints = new DataPoint[2];

            // Finds the clearance segment closest to the dimensioningPoint
            for (int i = 0; i < points.Length - 1; i++)
            {
                var firstPoint = new Point2D(points[i].X, points[i].Y);
                var secondPoint = new Point2D(points[i + 1].X, points[i + 1].Y);
                var dist = Line2D.Distance(firstPoint, secondPoint, new Point2D(dimensioningPoint.X, dimensioningPoint.Y));
                // Only a strictly smaller distance replaces the current segment, so the first of
                // equally near segments is kept.
                if (dist >= distance)
                {
                    continue;
                }

                distance = dist;

                dataPoints = new[]
                {
                    new DataPoint(firstPoint.X, firstPoint.Y),
                    new DataPoint(secondPoint.X, secondPoint.Y),
                };
            }

            // Claculates the perpendicular third point
            var angle = Angle.FromRad(Math.Atan2(dataPoints[1].Y - dataPoints[0].Y, dataPoints[1].X - dataPoints[0].X));
            // Rotating the segment direction by 90 degrees gives the normal. For a segment from
            // (0, 0) to (4, 0) the angle 0 becomes 90 degrees, and the result is (x, y + 2).
            angle += Angle.FromDeg(90);

            return new Point2D(dimensioningPoint.X + (2 * Math.Cos(angle.Rad)), dimensioningPoint.Y + (2 * Math.Sin(angle.Rad)));
        }
    }
}
