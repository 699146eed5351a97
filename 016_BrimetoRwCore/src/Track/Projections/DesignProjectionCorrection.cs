/*
 * Refines B-spline projections and tangents near the boundaries of horizontal design elements by
 * putting design geometry in place of the spline between two adjacent knots. A station is first
 * located in the element list by binary search. If it lies within CorrectionRadius of an
 * applicable element's start or end, that boundary is mapped to a spline parameter and matched to
 * a nearby knot. The chord from that knot to a neighbouring knot is treated as a straight line
 * (radius zero) or as a circular arc of the element's radius, and the query point is projected
 * onto it, clamped at the boundary knot. TryImproveProjection projects the resulting point back
 * onto the spline and keeps the design tangent, while equality, hashing and serialization cover
 * only the element list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Track.Metadata.Serialization;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Track.Projections
{
    internal sealed class DesignProjectionCorrection : IEquatable<DesignProjectionCorrection>
    {
        /// <summary>
        /// Distance in station units from an element's start or end within which corrections apply.
        /// For example, an element from 100 to 150 is corrected only for stations below 103 or
        /// above 147.
        /// </summary>
        public const double CorrectionRadius = 3.0;

        private static readonly byte[] SerializerTag = Encoding.UTF8.GetBytes(SerializerStringTag);
        private const string SerializerStringTag = "DesignProjectionCorrection";

        /// <summary>
        /// Maps a station (chainage) to the spline's parametric value, so that element boundaries
        /// can be matched against knots.
        /// </summary>
        private readonly Func<double, double> _stationToParametricConverter;
        private readonly HorizontalTrackElement[] _horizontalElements;

        internal DesignProjectionCorrection(BSpline spline, Func<double, double> stationToParametricConverter,
            IEnumerable<HorizontalTrackElement> horizontalElements)
        {
            // The spline and the converter are required, but horizontalElements may be null.
            if (spline == null || stationToParametricConverter == null)
            {
                throw new ArgumentNullException();
            }

            Spline = spline;
            _stationToParametricConverter = stationToParametricConverter;
            // A null list becomes empty, and elements whose Length is not above zero are dropped.
            // The given order is kept, and the binary search in TryGetDesignElementIndex relies on
            // it being ascending by LocalStartChainage.
            _horizontalElements = horizontalElements == null ? new HorizontalTrackElement[0] : horizontalElements.Where(w => w.Length > 0.0).ToArray();
        }

        internal IEnumerable<HorizontalTrackElement> HorizontalTrackElements
        {
            get { return _horizontalElements; }
        }

        internal BSpline Spline { get; }

        /// <summary>Calculates tangent from design.</summary>
        /// <param name="pointOnSpline">Used to determine a z-sloped direction and check if design data is applicable.</param>
        /// <param name="elementStation">Element chainage. This value is used to get the closest element and interval chainage.</param>
        public bool TryCalculateDesignTangent(Point3D pointOnSpline, double elementStation, out Vector3D tangent)
        {
            tangent = default(Vector3D);

            HorizontalTrackElement element;
            if (!TryGetDesignElement(elementStation, out element))
            {
                return false;
            }

            // These are the distances from the station to the element's two ends. The start branch
            // is checked first, so on an element shorter than twice CorrectionRadius a station
            // close to both ends uses the start.
            var tSt = elementStation - element.LocalStartChainage;
            var tEn = element.LocalEndChainage - elementStation;
            var spline = Spline;
            var knots = spline.Knots;

            if (tSt < CorrectionRadius)
            {
                var knot = _stationToParametricConverter(element.LocalStartChainage);

                int index;
                // This fails unless the element start maps to within 1% of a knot interval from
                // some knot.
                if (!TryGetClosestKnotIndex(knots, knot, out index))
                {
                    return false;
                }

                // ImproveTangent reads knots[index + 1]; at the last interior knot this steps back
                // one, so the pair stays inside the interior range.
                if (index >= knots.Length - 1 - BSpline.Degree)
                {
                    index--;
                }

                // Side.Left clamps the projection at the first knot of the pair, the element
                // start, but lets it run past the second.
                tangent = ImproveTangent(element.RadiusStart, spline, index, pointOnSpline, Side.Left);
                return true;
            }

            if (tEn < CorrectionRadius)
            {
                var knot = _stationToParametricConverter(element.LocalEndChainage);

                int index;
                if (!TryGetClosestKnotIndex(knots, knot, out index))
                {
                    return false;
                }

                // Stepping back makes the end knot the right end of the pair, unless it is already
                // the first interior knot, where the pair starts at it instead.
                if (index > BSpline.Degree)
                {
                    index--;
                }

                // Side.Right clamps at the second knot of the pair, the element end.
                tangent = ImproveTangent(element.RadiusEnd, spline, index, pointOnSpline, Side.Right);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the element whose inclusive station range holds elementStation and accepts it only
        /// if its type is applicable. TryImproveProjectedPoint repeats the lookup itself because it
        /// also needs the index for the neighbours.
        /// </summary>
        private bool TryGetDesignElement(double elementStation, out HorizontalTrackElement el)
        {
            if (_horizontalElements.Length == 0)
            {
                el = null;
                return false;
            }

            int index;
            if (!TryGetDesignElementIndex(elementStation, out index))
            {
                el = null;
                return false;
            }

            el = _horizontalElements[index];
            return IsApplicable(el);
        }

        private static Vector3D ImproveTangent(double elementRadius, BSpline spline, int knotIndex,
            Point3D pointOnSpline, Side strictSide)
        {
            // Only the tangent of this 3D projection is kept, so it follows the slope of the chord
            // between the two knots; the point and the distance are discarded.
            var a = spline.EvaluateAtParametric(spline.Knots[knotIndex]); // left knot
            var b = spline.EvaluateAtParametric(spline.Knots[knotIndex + 1]); // right knot
            return Project(true, a, b, elementRadius, pointOnSpline, strictSide)
                .Tangent;
        }

        public bool TryImproveProjection(BSplineProjection projector, BSplineProjectionResult bpr, double elementStation, out BSplineProjectionResult result)
        {
            // The result is false and null when the station is not near an applicable boundary, or
            // when no knot matches that boundary.
            if (projector == null || bpr == null)
            {
                throw new ArgumentNullException();
            }

            var is3D = projector.Is3D;

            DesignProjection projectedPoint;
            if (!TryImproveProjectedPoint(bpr, is3D, elementStation, out projectedPoint))
            {
                result = null;
                return false;
            }

            // The design point is projected back onto the spline to obtain its parameter and its
            // point on the spline.
            result = projector.Project(projectedPoint.TargetPoint);

            var pointOnSpline = result.PointOnSpline;
            var t = result.ParametricSplineLocation;
            var p3 = bpr.OriginalPoint;
            // The distance is measured from the original query point to the new spline point, in
            // 3D or in plan according to the projector.
            var d = is3D
                ? Point3D.Distance(p3, pointOnSpline)
                : Point3D.Distance2D(p3, pointOnSpline);
            // The tangent comes from the design geometry, not from the spline at t.
            var tangent = projectedPoint.Tangent;

            result = new BSplineProjectionResult(t, p3, pointOnSpline, tangent, d, is3D);
            return true;
        }

        private bool TryImproveProjectedPoint(BSplineProjectionResult bpr, bool is3D, double elementStation, out DesignProjection result)
        {
            result = DesignProjection.Invalid;
            if (_horizontalElements.Length == 0 || bpr == null)
            {
                return false;
            }

            int index;
            if (!TryGetDesignElementIndex(elementStation, out index))
            {
                return false;
            }

            var element = _horizontalElements[index];

            if (!IsApplicable(element))
            {
                return false;
            }

            var tSt = elementStation - element.LocalStartChainage;
            var tEn = element.LocalEndChainage - elementStation;

            if (tSt < CorrectionRadius)
            {
                // Near the start, the boundary lies between the previous element and this one; at
                // index 0 there is no previous element.
                var tMid = _stationToParametricConverter(element.LocalStartChainage); // nearly element start.

                var prev = index == 0 ? null : _horizontalElements[index - 1];

                return TryProject(prev, tMid, element, bpr, is3D, out result);
            }

            if (tEn < CorrectionRadius)
            {
                // Near the end, the boundary lies between this element and the next one, which is
                // absent for the last element.
                var tMid = _stationToParametricConverter(element.LocalEndChainage); // nearly element end.

                var next = index + 1 < _horizontalElements.Length ? _horizontalElements[index + 1] : null;

                return TryProject(element, tMid, next, bpr, is3D, out result);
            }

            result = DesignProjection.Invalid;
            return false;
        }

        private bool TryProject(HorizontalTrackElement prev, double tMid,
            HorizontalTrackElement next, BSplineProjectionResult bpr, bool is3D, out DesignProjection result)
        {
            var spline = Spline;
            var knots = spline.Knots;

            int index;
            // A boundary that does not sit close to a knot gives no correction.
            if (!TryGetClosestKnotIndex(knots, tMid, out index))
            {
                result = DesignProjection.Invalid;
                return false;
            }

            // This is the index of the last interior knot; TryGetClosestKnotIndex keeps index
            // within [Degree, last].
            var last = knots.Length - 1 - BSpline.Degree;

            // At the first interior knot there is no knot before it for the previous element's
            // segment, so that side is dropped. The same holds at the last interior knot for the
            // next side.
            if (index <= BSpline.Degree)
            {
                prev = null; // No previous element.
            }

            if (index >= last)
            {
                next = null; // No next element.
            }

            // This may move the centre knot off the boundary toward where the plain projection
            // landed, and it clears the side that no longer touches that knot.
            index = FindActualIndex(bpr, knots, tMid, index, BSpline.Degree, last, ref prev, ref next);

            if (prev == null && next == null)
            {
                result = DesignProjection.Invalid;
                return false;
            }

            var knotCenter = spline.EvaluateAtParametric(knots[index]); // middle knot
            DesignProjection prevProjection, nextProjection;

            if (prev != null)
            {
                var knotPrevious = spline.EvaluateAtParametric(knots[index - 1]); // previous knot

                // The previous element uses the segment [index - 1, index] with its end radius,
                // clamped at the centre knot by Side.Right.
                prevProjection = Project(is3D, knotPrevious, knotCenter, prev.RadiusEnd, bpr.OriginalPoint, Side.Right);
            }
            else
            {
                prevProjection = DesignProjection.Invalid;
            }

            if (next != null)
            {
                var knotNext = spline.EvaluateAtParametric(knots[index + 1]); // next knot

                // The next element uses the segment [index, index + 1] with its start radius,
                // clamped at the centre knot by Side.Left.
                nextProjection = Project(is3D, knotCenter, knotNext, next.RadiusStart, bpr.OriginalPoint, Side.Left);
            }
            else
            {
                nextProjection = DesignProjection.Invalid;
            }

            // The closer candidate wins. An absent side is Invalid with double.MaxValue, so it
            // loses to any finite distance, and ties go to the next element.
            result = prevProjection.DistanceSquared < nextProjection.DistanceSquared
                ? prevProjection
                : nextProjection;
            return true;
        }

        /// <summary>Corrects index in case when element length is too low for interpolation.</summary>
        private static int FindActualIndex(BSplineProjectionResult bpr, double[] knots, double tMid, int index, int minIndex, int maxIndex,
            ref HorizontalTrackElement prev, ref HorizontalTrackElement next)
        {
            // t is where the plain spline projection landed; comparing it with tMid tells which
            // side of the boundary knot the point lies on.
            var t = bpr.ParametricSplineLocation;

            // For example, with tMid = knots[5] = 10, knots[6] = 10.5, knots[7] = 11 and t = 10.8,
            // the loop moves to index 6 and drops prev. It then stops because 10.8 is not beyond
            // 11, so the next segment becomes [10.5, 11].
            if (t >= tMid && next != null)
            {
                // side right: correct index in case when knot is under track or neighbour knots are too close.
                while (t > knots[index + 1] && index + 1 < maxIndex)
                {
                    index++;
                    prev = null; // No previous element.
                }
            }
            else if (t <= tMid && prev != null)
            {
                // side left: correct index in case when knot is under track or neighbour knots are too close.
                while (t < knots[index - 1] && index - 1 > minIndex)
                {
                    index--;
                    next = null; // No next element.
                }
            }

            return index;
        }

        #region aux IEquatable methods

        /// <summary>
        /// Two nulls are equal and exactly one null is unequal; otherwise the result comes from a's
        /// own Equals.
        /// </summary>
        public static bool Equals(IEquatable<DesignProjectionCorrection> a, IEquatable<DesignProjectionCorrection> b)
        {
            // Because of null checking.
            var x = a == null;
            var y = b == null;

            if (x != y)
            {
                return false;
            }

            if (x)
            {
                return true;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Only the element lists are compared, element by element in order; the spline and the
        /// station converter play no part.
        /// </summary>
        public bool Equals(DesignProjectionCorrection other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            var x = _horizontalElements;
            var y = other._horizontalElements;

            if (x.Length != y.Length)
            {
                return false;
            }

            for (int i = 0; i < x.Length; i++)
            {
                var a = x[i];
                var b = y[i];
                if (!a.Equals(b))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DesignProjectionCorrection);
        }

        /// <summary>
        /// The hash uses the same data as Equals: the seed is count × 397, and each element then
        /// gives result = (result × 397) ^ its hash.
        /// </summary>
        public override int GetHashCode()
        {
            var source = _horizontalElements;
            var result = source.Length * 397;

            foreach (var item in source)
            {
                result = result * 397 ^ item.GetHashCode();
            }

            return result;
        }

        #endregion aux IEquatable methods

        /// <summary>
        /// Orders elements only by start chainage, which is the one field of the search key that
        /// TryGetDesignElementIndex relies on.
        /// </summary>
        private sealed class HorizontalElementByStationComparer : IComparer<HorizontalTrackElement>
        {
            internal static readonly HorizontalElementByStationComparer Instance = new HorizontalElementByStationComparer();

            public int Compare(HorizontalTrackElement x, HorizontalTrackElement y)
            {
                return x.LocalStartChainage.CompareTo(y.LocalStartChainage);
            }
        }

        #region Mathematics

        /// <summary>
        /// A radius of exactly 0.0 means a straight chord. Any other value means an arc, and its
        /// sign chooses which side of the chord the centre lies on.
        /// </summary>
        private static DesignProjection Project(bool is3D, Point3D a, Point3D b, double radius, Point3D p, Side strictSide)
        {
            if (radius.Equals(0.0))
            {
                return is3D
                    ? ProjectLine3D(a, b, p, strictSide)
                    : ProjectLine2D(a, b, p, strictSide);
            }

            return is3D
                ? ProjectArc3D(a, b, radius, p, strictSide)
                : ProjectArc2D(a, b, radius, p, strictSide);
        }

        internal static DesignProjection ProjectLine2D(Point3D a, Point3D b, Point3D p, Side strictSide)
        {
            Vector2D ab = new Vector2D(b.X - a.X, b.Y - a.Y);
            Vector2D ap = new Vector2D(p.X - a.X, p.Y - a.Y);

            var d = ab.SquaredLength();

            // Knots that coincide in plan give no direction, so they are rejected with the squared
            // length as the message.
            if (d <= double.Epsilon)
            {
                throw new ArgumentException(d.ToString(NumberFormatInfo.InvariantInfo));
            }

            // t is the position of p's foot along a→b, with 0 at a and 1 at b.
            var t = Vector2D.DotProduct(ap, ab) / d;
            Point3D knot;

            // Only the strict side is clamped to its endpoint; on the other side t may leave [0,
            // 1] and extend the line past the far knot.
            if (t < 0.0 && strictSide == Side.Left)
            {
                knot = a;
            }
            else if (t > 1.0 && strictSide == Side.Right)
            {
                knot = b;
            }
            else
            {
                knot = Point3D.Lerp(a, b, t);
            }

            // The distance is measured in plan only. For example, a = (0,0,0), b = (3,4,0) and p =
            // (3,0,0) give t = 9/25 = 0.36, the point (1.08, 1.44, 0), and a squared distance of
            // 1.92² + 1.44² = 5.76.
            var distanceSquared = Point3D.SquaredDistance2D(p, knot);
            // The unit plan direction is combined with the chord's slope, so the tangent also
            // rises with the chord.
            var tangent = CalculateTangent3D(ab / Math.Sqrt(d), new Vector3D(a, b));

            return new DesignProjection(distanceSquared, knot, tangent);
        }

        /// <summary>
        /// This works like ProjectLine2D but in full 3D, with the unit chord as the tangent.
        /// </summary>
        internal static DesignProjection ProjectLine3D(Point3D a, Point3D b, Point3D p, Side strictSide)
        {
            Vector3D ab = new Vector3D(a, b);
            Vector3D ap = new Vector3D(a, p);

            var d = ab.SquaredLength();

            if (d <= double.Epsilon)
            {
                throw new ArgumentException(d.ToString(NumberFormatInfo.InvariantInfo));
            }

            var t = Vector3D.DotProduct(ap, ab) / d;
            Point3D knot;

            if (t < 0.0 && strictSide == Side.Left)
            {
                knot = a;
            }
            else if (t > 1.0 && strictSide == Side.Right)
            {
                knot = b;
            }
            else
            {
                knot = Point3D.Lerp(a, b, t);
            }

            var distanceSquared = Point3D.SquaredDistance(p, knot);
            var tangent = ab / Math.Sqrt(d);

            return new DesignProjection(distanceSquared, knot, tangent);
        }

        internal static DesignProjection ProjectArc2D(Point3D a, Point3D b, double radius, Point3D p, Side strictSide)
        {
            // The centre lies on the chord's perpendicular bisector at h = sqrt(r² − half-chord²)
            // from the midpoint, so |radius| must be at least half the plan chord. For example, a
            // = (0,0), b = (6,0) and r = 5 give a half-chord of 3 and h = 4.
            Point2D mid = new Point2D(0.5 * a.X + 0.5 * b.X, 0.5 * a.Y + 0.5 * b.Y);
            Vector2D vm = new Vector2D(mid.X - a.X, mid.Y - a.Y);
            var d = vm.SquaredLength();

            var h = Math.Sqrt(radius * radius - d);
            // A positive radius places the centre on the PerpendicularClockwise side of a→mid;
            // zero or negative places it on the counter-clockwise side.
            Vector2D vc = radius > 0.0 ? vm.PerpendicularClockwise().ScaleToLength(h) : vm.PerpendicularCounterClockwise().ScaleToLength(h);

            Point2D c = mid + vc; // Arc center.
            Vector2D cp = new Vector2D(p.X - c.X, p.Y - c.Y);
            var cpLength = cp.Length();

            // A point at the centre is equally near every point of the arc, so it is rejected.
            if (cpLength <= 0.0)
            {
                throw new NotSupportedException("projection of arc center is ambiguous");
            }

            Point3D knot;
            Vector2D tangent; // gets tangent direction of the closest point.
            double distanceSquared;

            Vector2D ca = new Vector2D(a.X - c.X, a.Y - c.Y);
            Vector2D cb = new Vector2D(b.X - c.X, b.Y - c.Y);

            Vector3D tangent3D;

            // Inside the allowed range, the point is pushed radially onto the circle of radius
            // |radius|.
            if (IsInsideArcVectors(ca, cb, strictSide, cp))
            {
                cp /= cpLength; // Normalized
                Point2D phor = c + cp * Math.Abs(radius);
                Vector2D dir = new Vector2D(b.X - a.X, b.Y - a.Y);
                Vector2D ds = new Vector2D(phor.X - a.X, phor.Y - a.Y);
                var t = Vector2D.DotProduct(dir, ds) / dir.SquaredLength();
                // The arc exists only in plan, so Z is interpolated along the chord using the foot
                // parameter of the arc point.
                knot = new Point3D(phor.X, phor.Y, (1.0 - t) * a.Z + t * b.Z);
                // The unit radius is turned by a quarter toward the direction the radius sign
                // gives, so the tangent is unit length.
                tangent = radius > 0.0 ? cp.PerpendicularClockwise() : cp.PerpendicularCounterClockwise();
                distanceSquared = Point3D.SquaredDistance2D(p, knot);
            }
            else
            {
                // Outside the range, the nearer chord endpoint is used together with the tangent
                // at that endpoint; equal distances pick b.
                var d1 = Point3D.SquaredDistance2D(a, p);
                var d2 = Point3D.SquaredDistance2D(b, p);
                if (d1 < d2)
                {
                    knot = a;
                    ca = ca.Normalize();
                    tangent = radius > 0.0 ? ca.PerpendicularClockwise() : ca.PerpendicularCounterClockwise();
                    distanceSquared = d1;
                }
                else
                {
                    knot = b;
                    cb = cb.Normalize();
                    tangent = radius > 0.0 ? cb.PerpendicularClockwise() : cb.PerpendicularCounterClockwise();
                    distanceSquared = d2;
                }
            }

            tangent3D = CalculateTangent3D(tangent, new Vector3D(a, b));
            return new DesignProjection(distanceSquared, knot, tangent3D);
        }

        internal static DesignProjection ProjectArc3D(Point3D a, Point3D b, double radius, Point3D p, Side strictSide)
        {
            Vector3D xa = new Vector3D(a, b).Normalize();
            // za is perpendicular to the chord within the vertical plane that holds it; for a
            // level chord it is the Z axis.
            Vector3D za = Vector3D.CrossProduct(xa, Vector3D.ZAxis).CrossProduct(xa).Normalize();

            var d = new Plane3D(a, za).SignedDistance(p);
            // p is moved along za onto the plane through a. For a level chord this only sets Z to
            // a.Z and leaves the plan position unchanged.
            Point3D pp = p - d * za;

            var result = ProjectArc2D(a, b, radius, pp, strictSide);
            Point3D knot = result.TargetPoint;
            Vector3D tangent = result.Tangent;
            // The squared distance is recomputed in 3D from the original p, not from the moved
            // point.
            return new DesignProjection(Point3D.SquaredDistance(p, knot), knot, tangent);
        }

        /// <summary>
        /// Only the half-plane at the strict end is tested. For Left, p must lie on the same side
        /// of the line through the centre and a as b does. For Right, p must lie on the same side
        /// of the line through the centre and b as a does. Points on that line count as inside.
        /// </summary>
        private static bool IsInsideArcVectors(Vector2D ca, Vector2D cb, Side strictSide, Vector2D cp)
        {
            switch (strictSide)
            {
                case Side.Left:
                {
                    var cpCrossAc = VectorCrossZ(ca, cp);
                    return VectorCrossZ(ca, cb) * cpCrossAc >= 0.0;
                }
                case Side.Right:
                {
                    var cpCrossCb = VectorCrossZ(cb, cp);
                    var cbCrossCa = VectorCrossZ(cb, ca);
                    return cpCrossCb * cbCrossCa >= 0.0;
                }
                default:
                    throw new ArgumentException(strictSide.ToString());
            }
        }

        /// <summary>
        /// This is the negated z of the usual 2D cross product. Callers only use the sign of a
        /// product of two such values, so the sign convention cancels.
        /// </summary>
        private static double VectorCrossZ(Vector2D v, Vector2D w)
        {
            return v.Y * w.X - v.X * w.Y;
        }

        /// <summary>
        /// The plan direction is scaled by the horizontal length of the unit slope, and the slope's
        /// vertical part is added, so a unit direction gives a unit tangent. For example, slope (3,
        /// 0, 4) normalises to (0.6, 0, 0.8), so direction (1, 0) gives (0.6, 0, 0.8).
        /// </summary>
        private static Vector3D CalculateTangent3D(Vector2D direction2D, Vector3D slope3D)
        {
            slope3D = slope3D.Normalize();
            var d = Math.Sqrt(slope3D.X * slope3D.X + slope3D.Y * slope3D.Y);
            return new Vector3D(d * direction2D.X, d * direction2D.Y, slope3D.Z);
        }

        #endregion Mathematics

        #region Utilities

        /// <summary>
        /// Only clothoid and circular-arc elements of the line are corrected; every other type,
        /// including None, is left alone.
        /// </summary>
        private static bool IsApplicable(HorizontalTrackElement el)
        {
            switch (el.Type)
            {
                case HorizontalTrackElementType.ClothoidOfLine:
                case HorizontalTrackElementType.CircularArcOfLine:
                    return true;

                default:
                    return false;
            }
        }

        private bool TryGetDesignElementIndex(double elementStation, out int index)
        {
            // Only LocalStartChainage of this key matters, because it is the only field the
            // comparer reads.
            HorizontalTrackElement key = new HorizontalTrackElement(elementStation, elementStation,
                HorizontalTrackElementType.None, 0.0, 0.0);

            index = Array.BinarySearch(_horizontalElements, key, HorizontalElementByStationComparer.Instance);

            // An exact start match above index 0 is accepted directly. A match at index 0 falls
            // through, becomes 0 again below, and passes the range check.
            if (index > 0)
            {
                return true;
            }

            // For a miss, ~index is the first element that starts after the station, and stepping
            // back one gives the last element that starts before it. For example, starts of 0, 50
            // and 120 with station 80 give ~2, so the index is 1.
            index = ~index;

            if (index < 0)
            {
                index = 0;
            }
            else if (index > 0)
            {
                index--;
            }

            var el = _horizontalElements[index];
            // Both ends are inclusive. A station before the first start, in a gap, or past the
            // last end fails here.
            return el.LocalStartChainage <= elementStation && elementStation <= el.LocalEndChainage;
        }

        private static bool TryGetClosestKnotIndex(double[] knots, double t, out int index)
        {
            index = Array.BinarySearch(knots, t);

            if (index < 0)
            {
                // For a miss, ~index is the first knot greater than t.
                index = ~index;
            }

            // Positions at either clamped edge map to the first or last interior knot and are
            // accepted without a closeness check.
            if (index <= BSpline.Degree)
            {
                // left edge
                index = BSpline.Degree;
                return true;
            }

            if (index >= knots.Length - BSpline.Degree)
            {
                // right edge
                index = knots.Length - 1 - BSpline.Degree;
                return true;
            }

            var left = knots[index - 1];
            var right = knots[index];
            // r is t's relative position in the interval, and an exact match gives r = 1, which
            // keeps index. For example, knots 1.0 and 2.0 with t = 1.005 give r = 0.005, so the
            // 1.0 knot is chosen, while t = 1.5 gives 0.5 and no knot.
            var r = (t - left) / (right - left);

            if (r < 0.01)
            {
                // t is nearly exactly at the left knot
                index--;
                return true;
            }

            if (r > 0.99)
            {
                // t is nearly exactly at the right knot
                return true;
            }

            return false;
        }

        #endregion Utilities

        #region Serialization

        internal static byte[] ToBytes(DesignProjectionCorrection dpc)
        {
            var source = dpc._horizontalElements;
            // The header is sized for the tag, one version byte and a four-byte element count, and
            // each element's own bytes follow it. Only the elements are written, not the spline or
            // the converter.
            byte[] buffer = new byte[SerializerTag.Length + 1 + 4];
            var offset = ByteConverter.WriteSerializerTag(buffer, 0, SerializerTag, 1);//local serializer version
            offset = ByteConverter.Write(buffer, offset, source.Length);
            var result = new List<byte>(buffer);
            foreach (var item in source)
            {
                result.AddRange(item.ToBytes());
            }

            return result.ToArray();
        }

        /// <summary>
        /// Reads the header written by ToBytes and rejects any version other than 1. It then
        /// deserializes count elements in order and returns the offset after the last one. An item
        /// of another metadata type fails the cast.
        /// </summary>
        internal static int FromBytes(byte[] buffer, int offset, out HorizontalTrackElement[] items)
        {
            byte version;
            offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializerTag, out version);
            if (version != 1)
                throw new NotSupportedException("unknown serializer version " + version);
            int count;
            offset = ByteConverter.Read(buffer, offset, out count);
            items = new HorizontalTrackElement[count];
            for (int i = 0; i < count; i++)
            {
                IntervalMetadataItemBase item;
                offset = TrackMetadataSerializer.Deserialize(buffer, offset, out item);
                items[i] = (HorizontalTrackElement)(object)item;
            }

            return offset;
        }

        #endregion Serialization
    }
}
