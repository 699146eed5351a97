/*
 * Stateless 2D helpers for lines given by two points: the crossing of two infinite lines,
 * perpendicular foot points and distances, the middle point, the nearest point on a bounded
 * segment, and left or right tests from the sign of a cross product. Some methods treat the line
 * as infinite and others clamp to the segment between the two points, so callers must pick the one
 * that matches.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    /// <summary>
    /// 2D Line utilities. View from above (x,y)
    /// </summary>
    public static class Line2D
    {
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static Point2D Intersect(Point2D p1, Point2D p2, Point2D q1, Point2D q2)
        {
            var x1 = p1.X;
            var y1 = p1.Y;

            var x2 = p2.X;
            var y2 = p2.Y;

            var x3 = q1.X;
            var y3 = q1.Y;

            var x4 = q2.X;
            var y4 = q2.Y;

            // Determinant denominator of the two-line intersection. It is zero exactly when the
            // directions are parallel, which includes collinear lines and a pair given by
            // identical points. Only an exact zero is caught, so nearly parallel lines yield very
            // distant points.
            var Px_ = ((x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4));

            if (Px_.Equals(0))
            {
                // The lines are parallel
                return Point2D.Undefined;
            }

            // Example: (0,0)-(2,2) against (0,2)-(2,0) gives denominator -8, Px = -8 and Py = -8,
            // so the result is (1,1). The lines are infinite, so the result may lie outside both
            // point pairs.
            var Px = (x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4);
            var Py = (x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4);

            return new Point2D(Px / Px_, Py / Px_);
        }

        /// <summary>
        /// Gets the perpendicular point on (AB).
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <param name="p">The p.</param>
        public static Vector2D GetPerpendicularVector(Point2D a, Point2D b, Point2D p)
        {
            var ab = new Vector2D(a, b);
            var lap = new Vector2D(a, p);

            var ab2 = ab.SquaredLength();
            if (ab2 <= 0)
            {
                throw new ArgumentException("given points are identical (not a line)");
            }
            
            // The intersection point Q is on (AB) where u is at closest point.
            var u = (lap.X * ab.X + lap.Y * ab.Y) / ab2;

            // u is the position of the foot point along AB, with a at 0 and b at 1, and it is not
            // clamped. The returned vector points from the foot to p. Example: a (0,0), b (2,0), p
            // (1,3) gives u 0.5, foot (1,0) and vector (0,3).
            return new Vector2D(a + u * ab, p);
        }

        /// <summary>
        /// Gets the middle point.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">b.</param>
        public static Point2D GetMiddlePoint(Point2D a, Point2D b)
        {
            return new Point2D(a.X + (b.X - a.X) / 2, a.Y + (b.Y - a.Y) / 2);
        }

        /// <summary>
        /// Distance between point and line.
        /// If A equals B, or P equals A or B, 0 is returned
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">b.</param>
        /// <param name="p">The p.</param>
        public static double Distance(Point2D a, Point2D b, Point2D p)
        {
            // The early return also keeps the a == b case away from the exception in
            // GetPerpendicularVector. The distance is measured to the infinite line, not to the
            // segment.
            if (a.Equals(b) || a.Equals(p) || b.Equals(p))
            {
                return 0;
            }
            var ppp = GetPerpendicularVector(a, b, p);
            return ppp.Length();
        }

        /// <summary>
        /// Gets the perpendicular intersection point on (AB).
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">b.</param>
        /// <param name="p">The p.</param>
        public static Point2D GetPerpendicularIntersectionPoint(Point2D a, Point2D b, Point2D p)
        {
            // Projects p onto the infinite line AB, so every direction works; identical a and b
            // give a NaN point.
            var ab = new Vector2D(a, b);
            return a + Vector2D.DotProduct(new Vector2D(a, p), ab) / ab.SquaredLength() * ab;
        }

        /// <summary>
        /// Gets the nearest point of (AB), or A or B.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">b.</param>
        /// <param name="p">The p.</param>
        public static Point2D GetNearestPoint(Point2D a, Point2D b, Point2D p)
        {
            var abSquaredLength = Math.Pow(b.X - a.X, 2) + Math.Pow(b.Y - a.Y, 2);
            // return one of the edges
            if (abSquaredLength == 0)
            {
                return a;
            }
            // The result is clamped to the segment: u below 0 or above 1 snaps to the nearer end.
            // Example: a (0,0), b (2,0), p (3,1) gives u 1.5, so b is returned, while p (1,1)
            // gives (1,0).
            var u = ((p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y)) / abSquaredLength;
            if (u < 0)
            {
                return a;
            }
            if (u > 1)
            {
                return b;
            }
            return new Point2D(a.X + u * (b.X - a.X), a.Y + u * (b.Y - a.Y));
        }

        /// <summary>
        /// Determines whether point c is left of line (b, a).
        /// http://mathworld.wolfram.com/Point-LineDistance2-Dimensional.html.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">b.</param>
        /// <param name="c">c.</param>
        /// <returns>
        ///   <c>true</c> if [is point left from line (b, a) wrt. c] [the specified a]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPointLeftFromLine(Point2D a, Point2D b, Point2D c)
        {
            // Sign of the cross product of a→b and a→c: positive means c lies counterclockwise of
            // the direction from a to b. Example: a (0,0), b (1,0), c (0,1) gives 1, so the result
            // is true. Points on the line give 0, which makes both this and IsPointRightFromLine
            // false.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X) > 0;
        }

        /// <summary>
        /// Determines whether point c is right of line (b, a).
        /// http://mathworld.wolfram.com/Point-LineDistance2-Dimensional.html.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">b.</param>
        /// <param name="c">c.</param>
        /// <returns>
        ///   <c>true</c> if [is point right from line (b, a) wrt. c] [the specified a]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPointRightFromLine(Point2D a, Point2D b, Point2D c)
        {
            // Same cross product; a negative value means c lies clockwise of a→b.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X) < 0;
        }
    }
}
