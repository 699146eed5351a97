/*
 * Supplies stateless triangle predicates and measures built from 2D cross products. SignedArea and
 * PointIsInsideCwTriangle serve the ear clipper's node turns and ear tests; the circumcircle
 * helpers translate to a at the origin for their formulas.
 */
using System;
using System.Runtime.CompilerServices;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    public static class Triangle2D
    {
        /// <summary>
        /// The expression is the negated cross product of (b - a) and (c - b), so true means a left
        /// turn. Example: (0,0), (1,0), (0,1) gives 0 - 1 = -1 &lt; 0, so true; collinear points
        /// give false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsCcw(Point2D a, Point2D b, Point2D c)
        {
            return (b.Y - a.Y) * (c.X - b.X) - (b.X - a.X) * (c.Y - b.Y) < 0.0;
        }
        
        /// <summary>
        /// Calculates the squared circumradius of the triangle <paramref name="a"/>, <paramref name="b"/> and <paramref name="c"/>, see
        /// http://mathworld.wolfram.com/Circumradius.html
        /// </summary>
        /// <returns>The squared circumradius of the triangle abc</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Circumradius(Point2D a, Point2D b, Point2D c)
        {
            // Works relative to a: (x, y) is the circumcenter's offset from a, so x^2 + y^2 is the
            // squared radius. Example: (0,0), (2,0), (0,2) gives d = 0.125, x = y = 1, result 2.
            // Collinear points make the denominator zero, which in double arithmetic gives
            // infinity or NaN rather than an exception.
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var ex = c.X - a.X;
            var ey = c.Y - a.Y;
            var bl = dx * dx + dy * dy;
            var cl = ex * ex + ey * ey;
            var d = 0.5 / (dx * ey - dy * ex);
            var x = (ey * bl - dy * cl) * d;
            var y = (dx * cl - ex * bl) * d;

            return x * x + y * y;
        }

        /// <summary>
        /// Same computation as Circumradius, with a added back; the triangle (0,0), (2,0), (0,2)
        /// gives (1,1).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point2D Circumcenter(Point2D a, Point2D b, Point2D c)
        {
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var ex = c.X - a.X;
            var ey = c.Y - a.Y;

            var bl = dx * dx + dy * dy;
            var cl = ex * ex + ey * ey;
            var d = 0.5 / (dx * ey - dy * ex);

            var x = a.X + (ey * bl - dy * cl) * d;
            var y = a.Y + (dx * cl - ex * bl) * d;

            return new Point2D(x,y);
        }

        /// <summary>
        /// Half the cross product of ab and ac: (0,0), (1,0), (0,1) gives 0.5, and the reverse
        /// order gives -0.5.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static double SignedArea(Point2D a, Point2D b, Point2D c)
        {
            return ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) * 0.5;
        }

        /// <summary>
        /// Tells whether the (x,y) pair is inside the triangle abc.
        /// Vertices have to appear in clockwise order like given by the triangulation algorithm
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool PointIsInsideCwTriangle(double x, double y, Point2D a, Point2D b, Point2D c)
        {
            // Each test is the cross product of an edge with the point's offset; a positive value
            // puts the point left of that edge, which is outside for clockwise corners. Zero
            // passes, so points on edges or corners count as inside. Example: a = (0,0), b =
            // (0,1), c = (1,0) and point (0.25,0.25) gives -0.5, -0.25 and -0.25, so true.
            if ((c.X - b.X) * (y - b.Y) - (c.Y - b.Y) * (x - b.X) > 0)
            {
                return false;
            }
            
            if ((a.X - c.X) * (y - c.Y) - (a.Y - c.Y) * (x - c.X) > 0)
            {
                return false;
            }
            
            if ((b.X - a.X) * (y - a.Y) - (b.Y - a.Y) * (x - a.X) > 0)
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Returns whether the points a,b,c specify a degenerate (collinear) triangle.
        /// </summary>
        /// <param name="a">the first vertex of the triangle.</param>
        /// <param name="b">the second vertex of the triangle.</param>
        /// <param name="c">the third vertex of the triangle.</param>
        /// <param name="epsilon">required epsilon between the different parts of the equation</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsDegenerateCollinear(Point2D a, Point2D b, Point2D c, double epsilon=1e-15)
        {
            // From here: https://math.stackexchange.com/questions/1951222/how-to-determine-if-3-points-are-on-a-line-in-2d-space
            // for some reason Math.Abs(0.0) returned it was not equal to 0.0, so we cap it to a minimum epsilon
            var p1 = (b.Y - a.Y) * (c.X - b.X);
            // p1 and p2 are the two terms of the cross product of ab and bc, compared against an
            // absolute epsilon that does not scale with coordinate size. Example: (0,0), (1,1),
            // (2,2) gives p1 = p2 = 1, so true.
            var p2 = (c.Y - b.Y) * (b.X - a.X);

            return Math.Abs(p1-p2) < epsilon;
        }
    }
}
