/*
 * Holds a contact wire as a B-spline plus a list of named points, and answers geometric questions
 * about it against a reference track. The projection onto the spline is built lazily and cached,
 * and replacing the spline clears that cache, so any later read of Projection sees the new curve.
 * Pole points are snapped onto the spline and numbered P1, P2 and so on in input order. Merging
 * first classifies how the ends of two splines meet, then orders the lines head to tail, joins
 * resampled spline points and renames point names that collide.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Lines
{
    public class OverheadLine : ILine
    {
        /// <summary>
        /// Minimum point distance given to the BSplines built here, and the sampling step used when
        /// reversing a line.
        /// </summary>
        public const double SplineMinPointDistance = 1;
        /// <summary>
        /// Ends this far apart or more are never treated as connected; see Check2PointConnection.
        /// </summary>
        public const double MaximumGapOverlapLength = 10;

        /// <summary>
        /// Cached projection for the current spline; null means it is rebuilt on the next read of
        /// Projection.
        /// </summary>
        private BSplineProjection _projection;

        private BSpline _line;

        public OverheadLine(IEnumerable<Point3D> nodes, IEnumerable<Point3D> poles, string trackName)
        {
            Line = new BSpline(nodes, SplineMinPointDistance);
            // Line is set before Projection is read, so the poles are snapped onto this spline and
            // numbered from P1.
            Points = new ObservableCollection<OverheadLinePoint>(CreatePolePoints(poles, Projection, 0));
            ReferenceTrackName = trackName;
        }

        public OverheadLine(IEnumerable<Point3D> nodes, IEnumerable<OverheadLinePoint> points, string trackName)
        {
            Line = new BSpline(nodes, SplineMinPointDistance);
            Points = new ObservableCollection<OverheadLinePoint>(points);
            ReferenceTrackName = trackName;
        }

        public OverheadLine(BSpline spline, IEnumerable<OverheadLinePoint> points, string trackName)
        {
            Line = spline;
            Points = new ObservableCollection<OverheadLinePoint>(points);
            ReferenceTrackName = trackName;
        }

        /// <summary>
        /// The unique identifier of the OverheadLine.
        /// </summary>
        public string LineNumber { get; set; }
        public string ReferenceTrackName { get; set; }
        public BSpline Line
        {
            get => _line;
            // Clearing the cache here keeps Projection in step with the spline after ExtendLine
            // swaps it.
            private set
            {
                _line = value;
                _projection = null;
            }
        }

        public BSplineProjection Projection
        {
            get
            {
                if (_projection != null)
                {
                    return _projection;
                }

                _projection = BSplineProjection.CreateProjection(Line, true);
                return _projection;
            }
        }
        /// <summary>
        /// Zero when no spline is set.
        /// </summary>
        public double Length => Line?.Length() ?? 0;
        public ObservableCollection<OverheadLinePoint> Points { get; }

        /// <summary>
        /// Projects the track centre onto the wire and turns the 3D offset, measured with the
        /// track's inclination, into lateral stagger and height. Returns false with a default
        /// offset when the track info is null or the projection is invalid.
        /// </summary>
        public bool TryGetHeightAndStagger(ILocalTrackInfo trackInfo, out CoordinateOffset offset)
        {
            offset = default(CoordinateOffset);
            if (trackInfo == null)
            {
                return false;
            }

            var result = Projection.Project(trackInfo.TrackCenter);
            if(!result.IsValid())
            {
                return false;
            }

            Rw.Core.Projections.CoordinateOffset3D offset_3 = result.CalculateCoordinateOffset(trackInfo.Inclination);
            offset = new CoordinateOffset(offset_3.Lateral, offset_3.Height);
            return true;
        }

        /// <summary>
        /// Averages where both points fall along the track, evaluates the track at that local
        /// station and projects its centre onto the wire. For example, projections at local
        /// stations 10 and 50 give station 30. Fails when the track is null or when either point
        /// does not project onto it.
        /// </summary>
        public bool TryGetMidPoint(OverheadLinePoint a, OverheadLinePoint b, BSplineTrack track, out Point3D midPoint)
        {
            midPoint = default(Point3D);
            ITrackProjectionResult projection_a, projection_b;
            if (track == null ||
                !track.TryProject(true, a.Coordinate, true, out projection_a) ||
                !track.TryProject(true, b.Coordinate, true, out projection_b))
            {
                return false;
            }

            //We don't need to use track station, but could as well use local station, since midpoint does not have to exist on track axis.
            double mid_station = 0.5 * projection_a.LocalStation + 0.5 * projection_b.LocalStation;
            ITrackInfo ti_mid = track.EvaluateAtLocalStation(mid_station);

            BSplineProjectionResult projection = 
                Projection.Project(ti_mid.TrackCenter);

            if (!projection.IsValid())
            {
                return false;
            }

            midPoint = projection.PointOnSpline;
            return true;
        }

        /// <summary>
        /// Resamples the spline at SplineMinPointDistance, reverses the samples and builds a new
        /// line from them; the point list is copied into a new list in its existing order.
        /// </summary>
        public OverheadLine RevertDirection()
        {
            BSpline spline = new BSpline((GetPointsFromSpline(SplineMinPointDistance)).Reverse(), OverheadLine.SplineMinPointDistance);
            var reverse_points = Points.ToList();
            return new OverheadLine(spline, reverse_points, ReferenceTrackName);
        }

        /// <summary>
        /// Appends raw nodes and poles to an existing line in place and returns that same instance.
        /// When the new nodes run against the line, the caller's lists are reversed in place.
        /// </summary>
        public static OverheadLine ExtendLine(OverheadLine line, List<Point3D> rawNodes, List<Point3D> poles)
        {
            if (line == null || rawNodes == null || poles == null)
            {
                throw new InvalidOperationException("Cannot extend undefined overhead line");
            }

            // The line's direction near its start, from parameter 0 to 0.1, is compared with the
            // chord of the new nodes from first to last; an angle over 90 degrees means the new
            // nodes run the opposite way.
            Vector3D direction_0 = new Vector3D(line.Line.EvaluateAtParametric(0), line.Line.EvaluateAtParametric(0.1));
            Vector3D direction_1 = new Vector3D(rawNodes[0], rawNodes[rawNodes.Count - 1]);
            var direction = Direction.Ascending;
            if (direction_0.Angle(direction_1) > Math.PI / 2)
            {
                direction = Direction.Descending;
                rawNodes.Reverse();
                poles.Reverse();
            }

            // The existing line is sampled densely, every 0.001, so its shape is kept; ascending
            // nodes go after these samples, descending ones before them.
            List<Point3D> points = new List<Point3D>(line.GetPointsFromSpline(0.001));
            if (direction == Direction.Ascending)
            {
                points.AddRange(rawNodes);
            }
            else
            {
                points.InsertRange(0, rawNodes);
            }
            // Setting Line clears the cached projection, so the new poles below are snapped onto
            // the extended spline.
            line.Line = new BSpline(points, OverheadLine.SplineMinPointDistance);
            // Numbering continues after the existing poles: with three poles already present, the
            // first new one is P4.
            int nPoles = line.Points.Count(p => p.Type == OverheadLinePointType.Pole);
            foreach (var polePoint in CreatePolePoints(poles, line.Projection, nPoles))
            {
                line.Points.Add(polePoint);
            }

            return line;
        }

        /// <summary>
        /// Tries to merge the two lines to one line.
        /// </summary>
        /// <param name="line1">The first line.</param>
        /// <param name="line2">The second line.</param>
        /// <param name="mergedLine">The resulting merged line</param>
        /// <returns>Returns true if the two lines are connected and could be merged.</returns>
        public static bool TryMergeLines(OverheadLine line1, OverheadLine line2, out OverheadLine mergedLine)
        {
            // Both orders are tested because CheckConnection only looks at the first spline's
            // ends. line1 leads when its own test finds a connection; otherwise line2 leads with
            // the reverse status.
            mergedLine = null;
            if (line1 == null || line2 == null)
            {
                return false;
            }

            OverheadLineConnectionStatus status_12 = CheckConnection(line1.Line, line2.Line);
            OverheadLineConnectionStatus status_21 = CheckConnection(line2.Line, line1.Line);
            if (status_21 == OverheadLineConnectionStatus.NoConnection && status_12 == OverheadLineConnectionStatus.NoConnection)
            {
                return false;
            }

            if (status_12 > OverheadLineConnectionStatus.NoConnection)
            {
                mergedLine = MergeLines(line1, line2, status_12);
            }
            else
            {
                mergedLine = MergeLines(line2, line1, status_21);
            }
            return true;
        }

        /// <summary>
        /// Checks whether the two lines are connected and can be merged to one line.
        /// </summary>
        /// <param name="line1">The first line.</param>
        /// <param name="line2">The second line.</param>
        /// <returns>Returns true if the two lines are connected and could be merged.</returns>
        public static bool CanBeMerged(OverheadLine line1, OverheadLine line2)
        {
            // Runs the same two-way test as TryMergeLines without building the merged line.
            if (line1 == null || line2 == null)
            {
                return false;
            }
            OverheadLineConnectionStatus status_12 = CheckConnection(line1.Line, line2.Line);
            OverheadLineConnectionStatus status_21 = CheckConnection(line2.Line, line1.Line);
            if (status_21 == OverheadLineConnectionStatus.NoConnection && status_12 == OverheadLineConnectionStatus.NoConnection)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Orders the two lines head to tail before joining their knots and points. The merged line
        /// takes the first argument's reference track name and has no LineNumber.
        /// </summary>
        private static OverheadLine MergeLines(OverheadLine l1, OverheadLine l2, OverheadLineConnectionStatus status)
        {
            if (status == OverheadLineConnectionStatus.NoConnection)
            {
                return null;
            }

            (OverheadLine leftLine, OverheadLine rightLine) = CheckConnection(l1, l2);

            var mergedKnots = MergeKnots(leftLine, rightLine, status);
            var mergedPoints = MergePoints(leftLine, rightLine);
            return new OverheadLine(new BSpline(mergedKnots, OverheadLine.SplineMinPointDistance), mergedPoints, l1.ReferenceTrackName);
        }

        /// <summary>
        /// Reverses l2 when its start-to-end chord points more than 90 degrees away from l1's. It
        /// then puts first the line whose end lies nearer the other's start; on a tie l1 stays
        /// first.
        /// </summary>
        private static (OverheadLine left, OverheadLine right) CheckConnection(OverheadLine l1, OverheadLine l2)
        {
            var vec_l1 = new Vector3D(l1.Line.EvaluateAtParametric(0), l1.Line.EvaluateAtParametric(1));
            var vec_l2 = new Vector3D(l2.Line.EvaluateAtParametric(0), l2.Line.EvaluateAtParametric(1));

            OverheadLine switched_line = l2;
            if (vec_l1.Angle(vec_l2) > Math.PI / 2)
            {
                //The direction does not match. Switch l2
                switched_line = l2.RevertDirection();
            }

            double distance_l1_l2 = new Vector3D(l1.Line.EvaluateAtParametric(1), switched_line.Line.EvaluateAtParametric(0)).Length();
            double distance_l2_l1 = new Vector3D(switched_line.Line.EvaluateAtParametric(1), l1.Line.EvaluateAtParametric(0)).Length();
            if (distance_l1_l2 > distance_l2_l1)
            {
                return (switched_line, l1);
            }
            else
            {
                return (l1, switched_line);
            }
        }

        /// <summary>
        /// For a gap, the samples of both lines, taken every unit of length, are concatenated. For
        /// an overlap, l2 samples are kept only if they lie beyond l1's end, measured along l1's
        /// start-to-end chord, so the shared stretch appears once. A sample exactly level with the
        /// end has a zero dot product and is dropped.
        /// </summary>
        private static IEnumerable<Point3D> MergeKnots(OverheadLine l1, OverheadLine l2, OverheadLineConnectionStatus status)
        {
            List<Point3D> mergedKnots;
            if (status == OverheadLineConnectionStatus.Gap)
            {
                mergedKnots = l1.GetPointsFromSpline(1).Concat(l2.GetPointsFromSpline(1)).ToList();
            }
            else
            {
                // We have an overlap
                //Direction vector starting from beginning of line 1
                Vector3D generalDirection = new Vector3D(l1.Line.EvaluateAtParametric(0), l1.Line.EvaluateAtParametric(1));

                //Last point of l1
                Point3D lastL1 = l1.Line.EvaluateAtParametric(1);

                //We cannot simply add the knots of both lines. We have to filter all points from l2 that are only in the overlapping area.
                mergedKnots = l1.GetPointsFromSpline(1).Concat(l2.GetPointsFromSpline(1).Where(p =>
                    new Vector3D(lastL1, p).DotProduct(generalDirection) > 0)).ToList();
            }

            return mergedKnots;
        }

        /// <summary>
        /// Keeps every point of l1 unchanged and appends l2's points. Any l2 point whose
        /// PointNumber already occurs among the points gathered so far is renamed, using pole and
        /// interval counters seeded from l1.
        /// </summary>
        private static List<OverheadLinePoint> MergePoints(OverheadLine l1, OverheadLine l2)
        {
            //Merge all points of the first line
            List<OverheadLinePoint> mergedPoints = new List<OverheadLinePoint>(l1.Points);
            int l1PolesCounter = l1.Points.Count(p => p.Type == OverheadLinePointType.Pole);
            int l1IntervalCounter = l1.Points.Count(p => p.Type == OverheadLinePointType.Interval);
            //Collissions are possible if we use two source lines for the merge line and at least one of those lines is already a merged line.
            foreach (var l2Point in l2.Points)
            {
                //Overwrite name of existing points for a better distinction.
                //This is an edge case intended for dealing with _m source lines. As long as there is no _m source line it won't have an effect.
                if (mergedPoints.Select(p => p.PointNumber).Contains(l2Point.PointNumber))
                {
                    string locaPointName;
                    if (l2Point.Type == OverheadLinePointType.Pole)
                    {
                        locaPointName = GetNewPointName(l2Point, ref l1PolesCounter, "P");
                    }
                    else if (l2Point.Type == OverheadLinePointType.Interval)
                    {
                        locaPointName = GetNewPointName(l2Point, ref l1IntervalCounter, "I");
                    }
                    else
                    {
                        // Points of other types keep their name with an M appended.
                        locaPointName = l2Point.PointNumber + "M";
                    }
                    // A renamed point is a new struct built from the old point's type and
                    // coordinate.
                    mergedPoints.Add(new OverheadLinePoint(locaPointName, l2Point.Type, l2Point.Coordinate));
                }
                else
                {
                    mergedPoints.Add(l2Point);
                }
            }

            return mergedPoints;
        }

        /// <summary>
        /// The first character is replaced by the identifier. If the rest is a number, it is
        /// shifted by the counter and the counter stays unchanged: P2 with three poles in l1
        /// becomes P5. Otherwise the counter itself becomes the number and is then incremented, so
        /// PA with a counter of 3 becomes P3 and the counter becomes 4.
        /// </summary>
        private static string GetNewPointName(OverheadLinePoint point, ref int nElements, string identifier)
        {
            string newPointName;
            //Check if the point name is numeric, i.e. a simple P1 or I1. Then just overwrite the number!
            if (int.TryParse(point.PointNumber.Substring(1), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out int pole_i))
            {
                newPointName = identifier + (pole_i + nElements).ToString();
            }
            else
            {
                newPointName = identifier + nElements.ToString();
                nElements += 1;
            }

            return newPointName;
        }

        /// <summary>
        /// Tests three end pairs in order: l1's end to l2's start along l1's end direction, l1's
        /// start to l2's start along the reversed start direction, then l1's end to l2's end. The
        /// first result other than NoConnection wins.
        /// </summary>
        private static OverheadLineConnectionStatus CheckConnection(BSpline l1, BSpline l2)
        {
            Vector3D direction_end1;
            var end_l1 = l1.EvaluateAtParametric(1, out direction_end1);

            Vector3D direction_start1;
            var start_l1 = l1.EvaluateAtParametric(0, out direction_start1);
            // Negated so the direction points outward, past the start and away from the line.
            direction_start1 = -direction_start1;

            var start_l2 = l2.EvaluateAtParametric(0);
            var end_l2 = l2.EvaluateAtParametric(1);

            var status = Check2PointConnection(end_l1, start_l2, direction_end1);
            if (status != OverheadLineConnectionStatus.NoConnection)
            {
                return status;
            }

            status = Check2PointConnection(start_l1, start_l2, direction_start1);
            if (status != OverheadLineConnectionStatus.NoConnection)
            {
                return status;
            }

            return Check2PointConnection(end_l1, end_l2, direction_end1);
        }

        /// <summary>
        /// Coincident points count as an overlap. Otherwise the cosine between the direction and
        /// the vector from p1 to p2 decides: ahead of p1 is a gap, behind is an overlap, sideways
        /// is no connection. With p1 at the origin and the direction along x, p2 at x 3 gives
        /// cosine 1 and Gap, while p2 at x -3 gives -1 and Overlap.
        /// </summary>
        private static OverheadLineConnectionStatus Check2PointConnection(Point3D p1, Point3D p2, Vector3D direction)
        {
            var dist = Point3D.Distance(p1, p2);
            if (dist >= MaximumGapOverlapLength)
            {
                return OverheadLineConnectionStatus.NoConnection;
            }

            if (dist <= 0)
            {
                return OverheadLineConnectionStatus.Overlap;
            }

            double angle_cos = Vector3D.DotProductNormalized(new Vector3D(p1, p2), direction);
            if (angle_cos > 0.707) //45 Deg
            {
                return OverheadLineConnectionStatus.Gap;
            }
            else if (angle_cos < -0.5)//120 Deg
            {
                return OverheadLineConnectionStatus.Overlap;
            }

            return OverheadLineConnectionStatus.NoConnection;
        }

        /// <summary>
        /// Lazily yields points every stepSize of station, starting from 0, and always yields the
        /// end point last. For length 2.5 and step 1 the stations are 0, 1, 2 and 2.5; a
        /// zero-length line yields its end point once.
        /// </summary>
        private IEnumerable<Point3D> GetPointsFromSpline(double stepSize)
        {
            double endStation = Length;
            double frontStation = 0;
            while (frontStation < endStation)
            {
                yield return Line.EvaluateAtStation(frontStation, 0, endStation);
                frontStation += stepSize;
            }

            yield return Line.EvaluateAtStation(endStation, 0, endStation);
        }

        /// <summary>
        /// Snaps each point onto the spline and names it P followed by a running number that starts
        /// after nPoles.
        /// </summary>
        private static IEnumerable<OverheadLinePoint> CreatePolePoints(IEnumerable<Point3D> points, BSplineProjection projection, int nPoles)
        {
            int i = nPoles + 1;
            foreach (var point in points)
            {
                yield return new OverheadLinePoint("P" + (i++).ToString(), OverheadLinePointType.Pole, projection.Project(point).PointOnSpline);
            }
        }
    }
}
