/*
 * Defines clearance gauge outlines and the shared geometry behind them. A vertex is either [x, y],
 * starting a straight edge, or five values whose third and fourth give the center of an arc
 * running to the next vertex. The last vertex always connects back to the first.
 * ClearanceProfileBase checks the vertices once and derives a linearized copy and the outline's
 * turning count. It also offers static winding-number and distance routines that the concrete
 * profiles call with their own vertex arrays; segment objects and track bounding boxes come from
 * the same vertices and stored bounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles
{
    public interface IClearanceProfile
    {
        /// <summary>
        /// Ordinates of profile, 2D or 5D
        /// </summary>
        double[][] Points { get; }

        /// <summary>
        /// All curves are linearized
        /// </summary>
        double[][] Linearized { get; }

        /// <summary>
        /// Axis-aligned extent of the outline; the concrete profiles use it to reject far points
        /// before the winding test.
        /// </summary>
        Bounds2D Bounds { get; }

        string Filename { get; }

        string Name { get; }

        /// <summary>
        /// '0' means the point is outside.
        /// '-1' to '1' means the point is inside very close to the border,
        /// or it's a clockwise winding order polygon.
        /// </summary>
        int TotalWindingNumber { get; }

        /// <summary>
        /// Computes closed-boundary test.
        /// </summary>
        bool IsPointInside(double x, double y, double localChainage);

        OrientedBoundingBox3D ComputeOientedBoundingBoxAlongTrack(BSplineTrack track,
            ILocalTrackInfo from, ILocalTrackInfo to, double tolerance);

        /// <summary>
        /// Computes distance from the gauge to the closest point of this clearance profile.
        /// This should work for inside cases too.
        /// </summary>
        double ComputeDistanceToProfile(double x, double y, double localChainage);

        /// <summary>
        /// Gets the static segments, excluding rolling stock specific attributes like height or curveHeight.
        /// </summary>
        IEnumerable<ISegment2D> GetStaticSegments();
    }

    /// <summary>
    /// Holds the vertex array and the values derived from it at construction, leaving the inside
    /// test and distance to subclasses.
    /// </summary>
    public abstract class ClearanceProfileBase : IClearanceProfile
    {
        private const double Tau = 2.0 * Math.PI;

        /// <summary>
        /// Needs at least three vertices. The array is stored without copying, so changing it
        /// afterwards would not update Linearized or TotalWindingNumber, which are computed here
        /// once.
        /// </summary>
        protected ClearanceProfileBase(string filename, double[][] vertices, Bounds2D bounds)
        {
            if (vertices == null)
            {
                throw new ArgumentNullException(nameof(vertices));
            }

            var len = vertices.Length;

            if (len < 3)
            {
                throw new ArgumentException("not enough profile points for a collision test, only got " + len + " vertices?");
            }

            Filename = filename;
            Points = vertices;
            Linearized = LinearizeArcs(vertices);
            Bounds = bounds;
            TotalWindingNumber = PolygonTotalWindingNumber(vertices);
        }

        public double[][] Points { get; }
        public double[][] Linearized { get; }

        public Bounds2D Bounds { get; }

        public string Filename { get; }

        /// <summary>
        /// The file name without folder or extension, e.g. "profiles/G2.txt" gives "G2".
        /// </summary>
        public string Name => Path.GetFileNameWithoutExtension(Filename);

        public int TotalWindingNumber { get; }

        public abstract bool IsPointInside(double x, double y, double localChainage);

        public abstract double ComputeDistanceToProfile(double x, double y, double localChainage);

        /// <summary>
        /// Lazily yields one segment per vertex, ending with the edge from the last vertex to the
        /// first. A vertex of any other length throws only when enumeration reaches it. A positive
        /// fifth value gives a counterclockwise arc, zero or negative a clockwise one.
        /// </summary>
        public IEnumerable<ISegment2D> GetStaticSegments()
        {
            var v = Points;
            var count = v.Length;

            for (var i = 0; i < count; i++)
            {
                var start = v[i];
                var end = v[(unchecked(i + 1)) % count];

                var startPoint = new Point2D(start[0], start[1]);
                var endPoint = new Point2D(end[0], end[1]);

                // 2D or 5D
                if (start.Length == 2)
                {
                    yield return new LineSegment2D(startPoint, endPoint);
                }
                else if (start.Length == 5)
                {
                    var center = new Point2D(start[2], start[3]);
                    var bulgeOrRadius = start[4];

                    yield return bulgeOrRadius > 0
                        ? new Arc2D(center, startPoint, endPoint, RotationDirection.Counterclockwise)
                        : new Arc2D(center, startPoint, endPoint, RotationDirection.Clockwise);
                }
                else
                {
                    throw new InvalidDataException("vertex.Length=" + start.Length);
                }
            }
        }

        /// <summary>
        /// Rejects a negative tolerance, then builds the box for the track section from the stored
        /// bounds widened by that tolerance.
        /// </summary>
        public virtual OrientedBoundingBox3D ComputeOientedBoundingBoxAlongTrack(
            BSplineTrack track, ILocalTrackInfo from, ILocalTrackInfo to, double tolerance)
        {
            if (tolerance < 0.0)
            {
                throw new ArgumentOutOfRangeException(
                    "given tolerance " + tolerance + " is negative");
            }

            var bounds = this.Bounds.GetExtended(tolerance);
            return OrientedBoundingBox3D.Create(track, from, to, bounds);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Iterates over points, replaces curve segments with line segments.
        /// This allows to re-use all segment algorithms for curve segments,
        /// without having to check the size of the array in the loop.
        /// </summary>
        private static double[][] LinearizeArcs(double[][] vertices)
        {
            var len = vertices.Length;
            var result = new List<double[]>(len);

            for (var i = 0; i < len; i++)
            {
                var ordinate = vertices[i];
                var dimension = ordinate.Length;

                if (dimension == 2)
                {
                    result.Add(ordinate);
                    continue;
                }

                if (dimension != 5)
                {
                    throw new InvalidDataException("clearance profile vertex of size " + dimension);
                }

                // A five-value vertex is replaced by the points Arc2D produces for the arc to the
                // next vertex, wrapping to the first, with the direction taken from the sign of
                // the fifth value. Two-value vertices are kept as the same arrays.
                var rotationCW = ordinate[4] < 0.0 ? RotationDirection.Clockwise
                    : RotationDirection.Counterclockwise;

                var nextOrd = vertices[(i + 1) % len];

                var arc = new Arc2D(
                    new Point2D(ordinate[2], ordinate[3]),
                    new Point2D(ordinate[0], ordinate[1]),
                    new Point2D(nextOrd[0], nextOrd[1]),
                    rotationCW);

                var arcPoints = arc.GetPoints();

                result.AddRange(arcPoints.Select(s => s.ToArray()));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Winding number of (x, y) around the outline, treating every edge as straight and reading
        /// only the first two values of each vertex. An edge adds 1 when it crosses the rightward
        /// ray going up with the point on its left, and subtracts 1 when it crosses going down with
        /// the point on its right. For the square (0,0),(1,0),(1,1),(0,1) and the point (0.5,0.5),
        /// only the edge (1,0)→(1,1) counts, giving 1. The clockwise order gives -1, and an outside
        /// point gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static int PolyWind(double x, double y, double[][] vertices)
        {
            var len = vertices.Length;
            var prev = vertices[len - 1];
            var prevX = prev[0];
            var prevY = prev[1];
            var wn = 0;

            for (var i = 0; i < len; i++)
            {
                var v = vertices[i];
                var vx = v[0];
                var vy = v[1];

                if (prevY <= y)
                {
                    if (RaycrossingLineCcw(x, y, vx, vy, prevX, prevY))
                    {
                        wn++;
                    }
                }
                else if (RaycrossingLineCw(x, y, vx, vy, prevX, prevY))
                {
                    wn--;
                }

                prevX = vx;
                prevY = vy;
            }

            return wn;
        }

        /// <summary>
        /// Same count as PolyWind, except that an arc edge is treated as an arc when the point lies
        /// within its circle, using the fifth value's magnitude as radius. Outside that circle, the
        /// arc and its chord enclose no area around the point, so counting the chord gives the same
        /// result. Inside it, the rightward ray leaves the circle once on its right half. The arc
        /// helpers therefore decide from y and from which side of the center the endpoints lie,
        /// without needing x.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static int PolyWindWithBulge(double x, double y, double[][] vertices)
        {
            var len = vertices.Length;
            var prev = vertices[len - 1];
            var prevX = prev[0];
            var prevY = prev[1];
            var wn = 0;

            for (var i = 0; i < len; i++)
            {
                var v = vertices[i];
                var vx = v[0];
                var vy = v[1];

                if (prev.Length == 5 && IsInsideCircle(x - prev[2], y - prev[3], prev[4]))
                {
                    var cx = prev[2];
                    var cy = prev[3];
                    var r = prev[4];

                    // Chooses the helper by whether the arc ends higher than it starts; each
                    // helper receives the higher endpoint as top and the lower as bottom.
                    if (prevY <= vy)
                    {
                        wn += RaycrossingUpwardsArc(y, vx, vy, prevX, prevY, cx, cy, r);
                    }
                    else
                    {
                        wn += RaycrossingDownwardsArc(y, vx, vy, prevX, prevY, cx, cy, r);
                    }
                }
                else if (prevY <= y)
                {
                    if (RaycrossingLineCcw(x, y, vx, vy, prevX, prevY))
                    {
                        wn++;
                    }
                }
                else if (RaycrossingLineCw(x, y, vx, vy, prevX, prevY))
                {
                    wn--;
                }

                prev = v;
                prevX = vx;
                prevY = vy;
            }

            return wn;
        }

        // https://en.wikipedia.org/wiki/Point_in_polygon#Ray_casting_algorithm
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool RaycrossingLineCcw(double x, double y, double currX, double currY,
            double prevX, double prevY)
        {
            return y < currY && (prevX - x) * (currY - y) - (prevY - y) * (currX - x) > 0.0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool RaycrossingLineCw(double x, double y, double currX, double currY,
            double prevX, double prevY)
        {
            return currY <= y && (prevX - x) * (currY - y) - (prevY - y) * (currX - x) < 0.0;
        }

        /// <summary>
        /// For a non-negative fifth value, the arc counts +1 when y lies in [bottom, top). An
        /// endpoint at or left of the center's x is replaced by the circle's lowest or highest y,
        /// cy - r or cy + r. For a negative value, it counts -1 when an endpoint lies right of the
        /// center and y is at or above the top, or below the bottom.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int RaycrossingUpwardsArc(
            double y, double topX, double topY, double bottomX, double bottomY, double cx, double cy, double r)
        {
            if (r >= 0.0)
            {
                var topY2 = topX > cx ? topY : cy + r;
                var bottomY2 = bottomX > cx ? bottomY : cy - r;

                if (y >= bottomY2 && y < topY2)
                {
                    return 1;
                }

                return 0;
            }

            if (topX > cx && y >= topY) return -1;
            if (bottomX > cx && y < bottomY) return -1;

            return 0;
        }

        /// <summary>
        /// Mirror of RaycrossingUpwardsArc for arcs ending lower than they start. A negative fifth
        /// value counts -1 inside a range whose substitute limits cy - r and cy + r are, with r
        /// negative, the circle's top and bottom. A non-negative value counts +1 beyond an endpoint
        /// right of the center.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int RaycrossingDownwardsArc(
            double y, double bottomX, double bottomY, double topX, double topY, double cx, double cy, double r)
        {
            if (r < 0.0)
            {
                var topY2 = topX > cx ? topY : cy - r;
                var bottomY2 = bottomX > cx ? bottomY : cy + r;

                if (y >= bottomY2 && y < topY2)
                {
                    return -1;
                }

                return 0;
            }

            if (topX > cx && y >= topY) return 1;
            if (bottomX > cx && y < bottomY) return 1;

            return 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsInsideCircle(double dx, double dy, double r)
        {
            return dx * dx + dy * dy <= r * r;
        }

        /// <summary>
        /// Winds the polygon of edge vectors around the origin, which counts the outline's net
        /// turns. For the square above, the vectors (1,0),(0,1),(-1,0),(0,-1) give 1, and the
        /// clockwise order gives -1. Arc edges count as their chords here.
        /// </summary>
        internal static int PolygonTotalWindingNumber(double[][] vertices)
        {
            var len = vertices.Length;
            var deltas = new double[len][];

            for (var i = 0; i < len; i++)
            {
                var a = vertices[i];
                var b = vertices[unchecked(i + 1) % len];
                deltas[i] = new[] { b[0] - a[0], b[1] - a[1] };
            }

            return PolyWind(0.0, 0.0, deltas);
        }

        /// <summary>
        /// Returns the smallest distance from (x, y) to any edge, measuring arcs as arcs, together
        /// with the index of that edge's end vertex; the closing edge reports index 0. Squared
        /// distances are compared, with one square root at the end. The array must not be empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static double DistanceToProfile(double x, double y, double[][] vertices, out int closestVertexIndex)
        {
            var len = vertices.Length;
            var smallestSq = double.PositiveInfinity;
            closestVertexIndex = -1;

            var c = vertices[len - 1];

            for (var i = 0; i < len; i++)
            {
                var v = vertices[i];
                var distanceSq = SquaredDistanceToSegment(x, y, c, v);

                if (distanceSq < smallestSq)
                {
                    smallestSq = distanceSq;
                    closestVertexIndex = i;
                }

                c = v;
            }

            return Math.Sqrt(smallestSq);
        }

        // https://stackoverflow.com/a/1501725 starting from https://stackoverflow.com/q/849211

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double SquaredDistanceToSegment(
            double px, double py, double[] v, double[] w)
        {
            // An edge is an arc when its start vertex has five values; the end vertex supplies
            // only its position.
            if (v.Length == 5)
            {
                return SquaredDistanceToArcSegment(px, py, v, w);
            }

            return SquaredDistanceToLineSegment(px, py, v[0], v[1], w[0], w[1]);
        }

        /// <summary>
        /// Projects the point onto the line through v and w as a fraction t along the edge, and
        /// uses the nearer endpoint when t leaves [0, 1]. Example: v (0,0), w (2,0) and point (1,1)
        /// give l2 = 4, t = 0.5, foot (1,0) and result 1. Edges shorter than about 1e-5 are treated
        /// as the single point v.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double SquaredDistanceToLineSegment(
            double px, double py, double vx, double vy, double wx, double wy)
        {
            var l2 = SquaredDistance(vx, vy, wx, wy);

            if (l2 <= 1e-10)
            {
                return SquaredDistance(px, py, vx, vy);
            }

            var t = ((px - vx) * (wx - vx) + (py - vy) * (wy - vy)) / l2;

            if (t < 0.0)
            {
                return SquaredDistance(px, py, vx, vy);
            }
            else if (t > 1.0)
            {
                return SquaredDistance(px, py, wx, wy);
            }

            // Projection falls on the segment
            return SquaredDistance(px, py, vx + t * (wx - vx), vy + t * (wy - vy));
        }

        /// <summary>
        /// If the point's direction from the center lies within the arc's sweep, the result is the
        /// gap between the radius and the distance to the center, squared so that inside and
        /// outside points both come out positive. Otherwise the nearer endpoint is used. Here a
        /// non-negative fifth value means counterclockwise, and its magnitude is the radius.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double SquaredDistanceToArcSegment(double px, double py, double[] arc, double[] w)
        {
            double ax = arc[0];
            double ay = arc[1];
            double bx = w[0];
            double by = w[1];
            double cx = arc[2];
            double cy = arc[3];
            double bulge_or_radius = arc[4];
            var ccw = bulge_or_radius >= 0.0;

            var dx = px - cx;
            var dy = py - cy;
            var angle = Math.Atan2(dy, dx);

            var arcAngle1 = Math.Atan2(ay - cy, ax - cx);
            var arcAngle2 = Math.Atan2(by - cy, bx - cx);

            if (IsAngleInside(arcAngle1, arcAngle2, ccw, angle))
            {
                var radius = Math.Abs(bulge_or_radius);
                var toCenter = Math.Sqrt(dx * dx + dy * dy);
                var toArc = radius - toCenter;

                return toArc * toArc;
            }

            var distA = SquaredDistance(px, py, ax, ay);
            var distB = SquaredDistance(px, py, bx, by);

            return Math.Min(distA, distB);
        }

        /// <summary>
        /// Measures both angles from the arc start and wraps them into one turn in the sweep
        /// direction; Atan2 stays within (-π, π], so one wrap is enough. Example, counterclockwise
        /// from π/2 to -π/2: the sweep becomes π. A point at π gives π/2 and is inside, while a
        /// point at 0 gives 3π/2 and is outside.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsAngleInside(double arcAngle1, double arcAngle2, bool ccw, double angle)
        {
            angle = angle - arcAngle1;
            arcAngle2 = arcAngle2 - arcAngle1;

            if (ccw)
            {
                if (arcAngle2 < 0) arcAngle2 = arcAngle2 + Tau;
                if (angle < 0) angle = angle + Tau;

                return angle <= arcAngle2;
            }
            else
            {
                if (arcAngle2 > 0) arcAngle2 = arcAngle2 - Tau;
                if (angle > 0) angle = angle - Tau;

                return angle >= arcAngle2;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double SquaredDistance(double x1, double y1, double x2, double y2)
        {
            var dx = x1 - x2;
            var dy = y1 - y2;

            return dx * dx + dy * dy;
        }
    }
}
