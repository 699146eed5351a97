/*
 * Models a straight 2D segment as an immutable pair of points and gathers the segment math the
 * rest of the geometry uses: clamped point projection for distance and nearest point, cutting at a
 * horizontal or vertical line, and two intersection tests. The instance members only forward their
 * endpoints to the static helpers, so each algorithm lives once and can also be called on raw
 * points. DoLineSegmentsIntersect gives a yes/no answer from orientation signs.
 * IntersectLineSegments also returns where the segments meet and tells a single crossing point
 * from a colinear overlap.
 */
namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    using System;
    using System.Globalization;

    public sealed class LineSegment2D : ISegment2D, IEquatable<ISegment2D>
    {
        public LineSegment2D(Point2D startPoint, Point2D endPoint)
        {
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
        }

        public SegmentType SegmentType => SegmentType.LineSegment2D;

        public Point2D StartPoint { get; }

        public Point2D EndPoint { get; }

        public double Bulge => 0.0;

        public double Length => Point2D.Distance(this.StartPoint, this.EndPoint);
        
        public Point2D GetClosestPoint(Point2D p)
        {
            // Projects p onto the segment and clamps to the endpoints, so the result always lies
            // on the segment and never on its extension.
            return GetNearestPoint(this.StartPoint, this.EndPoint, p);
        }

        /// <summary>
        /// Not normalized: its length equals the segment length, which the split methods and
        /// ToString rely on when they scale or print it.
        /// </summary>
        public Vector2D Direction => new Vector2D(this.StartPoint, this.EndPoint);

        public double Distance(Point2D p)
        {
            return DistanceToLineSegment(p, this.StartPoint, this.EndPoint);
        }

        public bool IsPointOnLineSegment(Point2D q)
        {
            // Only tests that q lies inside the axis-aligned rectangle spanned by the endpoints,
            // as the static overload does.
            return IsPointOnLineSegment(this.StartPoint, q, this.EndPoint);
        }

        public bool DoLineSegmentsIntersect(Point2D q1, Point2D q2)
        {
            return DoLineSegmentsIntersect(this.StartPoint, this.EndPoint, q1, q2);
        }

        public bool DoLineSegmentsIntersect(LineSegment2D lineSegment2D)
        {
            return DoLineSegmentsIntersect(
                this.StartPoint, this.EndPoint,
                lineSegment2D.StartPoint, lineSegment2D.EndPoint);
        }

        /// <summary>
        /// Cuts the segment where it crosses the horizontal line at y and keeps the original order
        /// of the pieces. Example: (0,0) to (4,2) with y = 1 gives k = 0.5 and the pieces
        /// (0,0)-(2,1) and (2,1)-(4,2).
        /// </summary>
        public LineSegment2D[] SplitHorizontally(double y)
        {
            // segment: x = StartPoint + k * (EndPoint - StartPoint)
            // Must find k for x.Y = y
            double y0 = this.StartPoint.Y;
            double y1 = this.EndPoint.Y;
            // Both ends at or above y leaves nothing to cut. An endpoint lying exactly on y also
            // ends up here or in the next test, so the division below never sees a zero
            // direction.Y.
            if (y0 >= y && y1 >= y)
                return new[] {this};
            if (y0 <= y && y1 <= y)
                return new[] { this };

            // k * (EndPoint - StartPoint).Y = y - StartPoint.Y
            // => k * length * direction.Y = y - StartPoint.Y
            // => k = (y - StartPoint.Y) / direction.Y
            var direction = this.Direction;
            // k is the fraction of the segment measured from StartPoint. It lies strictly between
            // 0 and 1 because y lies strictly between y0 and y1.
            double k = (y - y0) / direction.Y;
            Point2D splitPoint = this.StartPoint + direction * k;

            return new[]
            {
                new LineSegment2D(this.StartPoint, splitPoint),
                new LineSegment2D(splitPoint, this.EndPoint)
            };
        }

        /// <summary>
        /// Same as SplitHorizontally with X and Y swapped: the segment is returned whole unless x
        /// lies strictly between the endpoint X values.
        /// </summary>
        public LineSegment2D[] SplitVertically(double x)
        {
            double x0 = this.StartPoint.X;
            double x1 = this.EndPoint.X;
            if (x0 >= x && x1 >= x)
                return new[] {this};
            if (x0 <= x && x1 <= x)
                return new[] { this };

            // K is the X offset still to cover from the start; dividing it by the full X extent
            // turns it into the fraction k of the segment.
            double K = x - x0;
            Vector2D direction = this.Direction;
            double k = K / direction.X;
            Point2D splitPoint = this.StartPoint + direction * k;

            return new[]
            {
                new LineSegment2D(this.StartPoint, splitPoint),
                new LineSegment2D(splitPoint, this.EndPoint)
            };
        }

        /// <summary>
        /// Equality is ordered: a segment and its reverse are not equal, and null or any other
        /// ISegment2D type compares unequal.
        /// </summary>
        public bool Equals(ISegment2D other)
        {
            var lineSegment = other as LineSegment2D;
            if (lineSegment == null)
                return false;
            if (!this.StartPoint.Equals(lineSegment.StartPoint))
                return false;
            return this.EndPoint.Equals(lineSegment.EndPoint);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LineSegment2D);
        }

        public override int GetHashCode()
        {
            unchecked {
                // Combines the endpoint hashes in order, matching the ordered Equals; unchecked
                // lets the multiplication wrap on overflow instead of throwing.
                return (this.StartPoint.GetHashCode() * 397) ^ this.EndPoint.GetHashCode();
            }
        }

        public override string ToString()
        {
            // Invariant number format keeps the decimal separator fixed; F3 prints the length with
            // three decimals.
            return string.Format(NumberFormatInfo.InvariantInfo,
                "LineSegment2D L={0:F3} from {1} to {2}",
                this.Direction.Length(),
                this.StartPoint,
                this.EndPoint);
        }

        /// <summary>
        /// https://stackoverflow.com/a/1501725
        /// </summary>
        public static double DistanceToLineSegment(Point2D p, Point2D v, Point2D w)
        {
            return Math.Sqrt(SquaredDistanceToLineSegment(p, v, w));
        }
        
        /// <summary>
        /// Return minimum distance between line segment vw and point p
        ///  https://stackoverflow.com/a/1501725
        /// </summary>
        public static double SquaredDistanceToLineSegment(Point2D p, Point2D v, Point2D w)
        {
            // Below this squared length v and w are treated as one point and the distance to v is
            // returned, which avoids dividing by a near-zero l2.
            const double Epsilon = 0.0000000001; // consider v == w test
            double l2 = Sq(v.X - w.X) + Sq(v.Y - w.Y); 
            if (l2 <= Epsilon)
            {
                return Sq(p.X - v.X) + Sq(p.Y - v.Y);
            }
            // t is the projection of p onto line vw as a fraction of vw: 0 at v and 1 at w.
            // Example: p = (1,1), v = (0,0), w = (2,0) gives l2 = 4, t = 0.5, foot point (1,0) and
            // squared distance 1.
            double t = 
                ((p.X - v.X) * (w.X - v.X) + (p.Y - v.Y) * (w.Y - v.Y)) / l2;
            // When the projection falls before v, v is the nearest point of the segment; past w (t
            // > 1) the nearest point is w.
            if (t < 0)
            {
                return Sq(p.X - v.X) + Sq(p.Y - v.Y);
            }
            if (t > 1)
            {
                return Sq(p.X - w.X) + Sq(p.Y - w.Y);
            }
            return Sq(p.X - (v.X + t * (w.X - v.X))) + 
                   Sq(p.Y - (v.Y + t * (w.Y - v.Y)));
        }

        public static Point2D GetNearestPoint(Point2D a, Point2D b, Point2D p)
        {
            double segLengthSq = Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2);
            // Uses an exact zero check, unlike the tolerance in SquaredDistanceToLineSegment; a
            // zero-length segment returns a.
            if (segLengthSq == 0.0)
                return a;
            
            double t = ((p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y)) / segLengthSq;
            if (t < 0)
                return a;
            if (t > 1)
                return b;
            
            Point2D q = new Point2D(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y));
            // t is in [0,1] here, so q should lie between a and b. This rectangle check catches
            // rounding that pushes q just outside and then falls back to whichever endpoint is
            // nearer p.
            if (!IsPointOnLineSegment(a, q, b))
            {
                double distanceA = Point2D.SquaredDistance(a, p);
                double distanceB = Point2D.SquaredDistance(b, p);
                q = distanceA < distanceB ? a : b;
            }
            return q;
        }

        /// <returns>
        /// Returns point0 and point1 for the actual intersection between the line segments.
        /// Returns point0 equals point1 when the line segments connect
        /// (also valid when one line segment has zero length).
        /// There is no intersection for: SegmentIntersectType.NoIntersection.
        /// </returns>
        public static LineSegment2DIntersectionType IntersectLineSegments(
            Point2D p0, Point2D p1, Point2D q0, Point2D q1, out Point2D x0, out Point2D x1)
        {
            // https://stackoverflow.com/a/565282
            // http://geomalgorithms.com/a05-_intersect-1.html
            var u = new Vector2D(p0, p1); 
            var v = new Vector2D(q0, q1);
            var w = new Vector2D(p0, q0);
            // d0 is the cross product of the two directions and is zero when they are parallel.
            // Comparing its square with E times both squared lengths makes the test scale-free: it
            // asks whether the squared sine of the angle between them exceeds E.
            double d0 = Vector2D.CrossProduct(u, v), xd0_2 = d0 * d0;
            double l0u = u.SquaredLength(), l0v = v.SquaredLength();
            const double E = 0.0000000001;
            // are the lines not parallel
            if (xd0_2 > E * l0u * l0v) 
            {
                // s0 and t0 are the crossing's fractions along p and q, and both must lie in [0,1]
                // for the segments, not just their lines, to meet. Example: p (0,0)-(2,0) and q
                // (1,-1)-(1,1) give d0 = 4, s0 = t0 = 0.5 and x0 = (1,0).
                double s0 = Vector2D.CrossProduct(w, v) / d0;
                double t0 = Vector2D.CrossProduct(w, u) / d0;
                if (s0 < 0 || s0 > 1 || t0 < 0 || t0 > 1)
                {
                    x0 = default;
                    x1 = default;
                    return LineSegment2DIntersectionType.None;
                }
                x0 = p0 + s0 * u;
                x1 = x0;
                return LineSegment2DIntersectionType.SinglePointIntersection;
            }

            // are the lines colinear
            double l0w = w.SquaredLength();
            // A zero-length first segment is a single point: test it against the second segment
            // instead, or against the other point when both have zero length.
            if (l0u == 0)
            {
                if (l0v > 0)
                    return IntersectLineSegments(q0, q1, p0, p1, out x0, out x1);
                if (l0w > 0)
                {
                    x0 = default;
                    x1 = default;
                    return LineSegment2DIntersectionType.None;
                }
                x0 = p0;
                x1 = p0;
                return LineSegment2DIntersectionType.SinglePointIntersection;
            }
            // Applies the same scale-free test to w and u to check whether q0 lies on p's line. If
            // it does not, the lines are distinct parallels and share nothing.
            d0 = Vector2D.CrossProduct(w, u);
            if (d0 * d0 > E * l0u * l0w)
            {
                // lines are just parallell
                x0 = default;
                x1 = default;
                return LineSegment2DIntersectionType.None;
            }

            // t1 and t2 are q0 and q1 expressed as fractions along p, on which p itself covers
            // [0,1]. After sorting, the shared part is the intersection of [t1,t2] with [0,1].
            double t1 = Vector2D.DotProduct(u, w) / l0u;
            double t2 = t1 + Vector2D.DotProduct(u, v) / l0u;
            if (t2 < t1)
            {
                var tmp = t2;
                t2 = t1;
                t1 = tmp;
            }
            if (t2 < 0 || 1 < t1)
            {
                x0 = default;
                x1 = default;
                return LineSegment2DIntersectionType.None;
            }
            // An overlap of positive length is clipped to [0,1] and both ends are returned.
            // Example: p (0,0)-(4,0) and q (2,0)-(6,0) give t1 = 0.5 and t2 = 1.5, so x0 = (2,0)
            // and x1 = (4,0).
            if (0 < t2 && t1 < 1)
            {
                double s0 = t1 > 0 ? t1 : 0, s1 = t2 < 1 ? t2 : 1;
                x0 = p0 + s0 * u;
                x1 = p0 + s1 * u;
                return LineSegment2DIntersectionType.CoincidentOverlap;
            }
            // The remaining cases touch in one point only: t2 == 0 means q ends at p0; otherwise
            // t1 == 1 and q starts at p1.
            if (t1 < 1)
            {
                x0 = p0;
                x1 = p0;
                return LineSegment2DIntersectionType.SinglePointIntersection;
            }
            x0 = p1;
            x1 = p1;
            return LineSegment2DIntersectionType.SinglePointIntersection;

        }

        public static LineSegment2DIntersectionType IntersectLineSegments(
            LineSegment2D firstSegment, LineSegment2D secondSegment, out Point2D x0, out Point2D x1)
        {
            return IntersectLineSegments(
                firstSegment.StartPoint, firstSegment.EndPoint,
                secondSegment.StartPoint, secondSegment.EndPoint, out x0, out x1);
        }
        
        public static bool IsPointOnLineSegment(Point2D p, Point2D q, Point2D r)
        {
            // This inclusive rectangle test shows that q is on segment pr only when the three
            // points are already known to be colinear, as they are when DoLineSegmentsIntersect
            // calls it.
            return q.X <= Math.Max(p.X, r.X) && q.X >= Math.Min(p.X, r.X) &&
                   q.Y <= Math.Max(p.Y, r.Y) && q.Y >= Math.Min(p.Y, r.Y);
        }
        
        /// <summary>
        /// Touching and colinear overlap both count as intersecting. The general case needs q1 and
        /// q2 on opposite sides of p's line and p1 and p2 on opposite sides of q's line; the four
        /// colinear checks cover an endpoint lying on the other segment.
        /// </summary>
        public static bool DoLineSegmentsIntersect(Point2D p1, Point2D p2, Point2D q1, Point2D q2)
        {
            int o1 = GetOrientation(p1, p2, q1);
            int o2 = GetOrientation(p1, p2, q2);
            int o3 = GetOrientation(q1, q2, p1);
            int o4 = GetOrientation(q1, q2, p2);

            // General case
            if (o1 != o2 && o3 != o4)
                return true;

            // p1, p2 and q1 are colinear and q1 lies on segment p1p2
            if (o1 == 0 && IsPointOnLineSegment(p1, q1, p2))
                return true;

            // p1, p2 and q2 are colinear and q2 lies on segment p1p2
            if (o2 == 0 && IsPointOnLineSegment(p1, q2, p2))
                return true;

            // q1, q2 and p1 are colinear and p1 lies on segment q1q2
            if (o3 == 0 && IsPointOnLineSegment(q1, p1, q2))
                return true;

            // q1, q2 and p2 are colinear and p2 lies on segment q1q2
            if (o4 == 0 && IsPointOnLineSegment(q1, p2, q2))
                return true;

            return false; // Doesn't fall in any of the above cases: No intersection
        }

        private static double Sq(double x) { return x * x; }
        
        /// <summary>
        /// Returns the turn direction of p to q to r: 1 for clockwise and 2 for counterclockwise.
        /// Example: p (0,0), q (1,0), r (1,1) gives val = -1 and returns 2, a counterclockwise
        /// turn.
        /// </summary>
        private static int GetOrientation(Point2D p, Point2D q, Point2D r)
        {
            // See https://www.geeksforgeeks.org/orientation-3-ordered-points/
            // for details of below formula. 
            double val = (q.Y - p.Y) * (r.X - q.X) -
                      (q.X - p.X) * (r.Y - q.Y);

            // Exact comparison, so nearly colinear points count as turning and are not sent to the
            // colinear checks.
            if (val == 0)
                return 0;  // colinear

            return (val > 0) ? 1 : 2; // clock or counterclock wise
        }
    }
}
