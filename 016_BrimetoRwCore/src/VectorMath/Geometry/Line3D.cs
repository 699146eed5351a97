/*
 * Represents an infinite 3D line as a base point plus a direction vector kept at its given length,
 * not normalized. A zero direction turns both parts into undefined markers. Distance, projection
 * and plane intersection are computed from the point and direction, partly through Point3D and
 * Plane3D.
 */
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    /// <summary>
    /// Represents a 3D line.
    /// </summary>
    public class Line3D
    {
        public static readonly Line3D Undefined = new Line3D(Point3D.Undefined, Vector3D.Undefined);
        public Line3D(Point3D point, Vector3D direction)
        {
            // A zero-length direction cannot define a line. Instead of throwing, the instance is
            // made undefined.
            if (direction.SquaredLength() > 0)
            {
                Point = point;
                Direction = direction;
            }
            else
            {
                Point = Point3D.Undefined;
                Direction = Vector3D.Undefined;
            }
        }

        /// <summary>
        /// The direction runs from point1 to point2 with their distance as its length, so identical
        /// points give an undefined line.
        /// </summary>
        public Line3D(Point3D point1, Point3D point2) : this(point1, new Vector3D(point1, point2))
        {
            
        }

        /// <summary>
        /// Gets the point.
        /// </summary>
        public Point3D Point { get; }

        /// <summary>
        /// Gets the direction.
        /// </summary>
        public Vector3D Direction { get; }

        /// <summary>
        /// Checks if a point is inside a line.
        /// </summary>
        /// <param name="point">The point.</param>
        public bool Contains(Point3D point)
        {
            return Distance(point) <= 0;
        }

        /// <summary>
        /// Checks if a point is inside a line.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="accuracyLimit">The accuracy limit.</param>
        public bool Contains(Point3D point, double accuracyLimit)
        {
            // Strict comparison, so the point must be closer than accuracyLimit.
            return Distance(point) < accuracyLimit;
        }

        /// <summary>
        /// Calculates the intersection point of this line with a plane.
        /// </summary>
        public Point3D Intersect(Plane3D plane)
        {
            if(plane == null)
            {
                return Point3D.Undefined;
            }
            // The computation itself belongs to Plane3D; a null plane yields an undefined point.
            return plane.Intersect(this);
        }

        /// <summary>
        /// Calculates the shortest distance from a line to a point.
        /// </summary>
        public double Distance(Point3D point)
        {
            return point.DistanceToLine(Direction, Point);
        }

        public double ProjectedDistance(Point3D point)
        {
            var pointLine = new Vector3D(Point, point);
            // Signed length of the projection of Point→point onto the direction: dot/|d|² times
            // |d| equals dot/|d|, so the direction's length cancels out. Example: Point at the
            // origin, direction (2,0,0), point (3,5,0) gives 6/4·2 = 3. Points behind Point give
            // negative values.
            return pointLine.DotProduct(Direction) / Direction.SquaredLength() * Direction.Length();
        }

        public Point3D ClosestPoint(Point3D point)
        {
            double dirdir = Direction.DotProduct(Direction);
            // pointdirdir is the projection parameter in units of the direction vector. In the
            // example above it is 6/4 = 1.5, so the closest point is origin + 1.5·(2,0,0) =
            // (3,0,0).
            double pointdirdir = Direction.DotProduct(new Vector3D(Point, point)) / dirdir;
            return Point + pointdirdir * Direction;
        }


        /// <summary>
        /// Gets a value indicating whether this instance is undefined.
        /// </summary>
        public bool IsUndefined => Point.IsUndefined || Direction.IsUndefined;

        /// <summary>
        /// To formatted string.
        /// </summary>
        public override string ToString()
        {
            return IsUndefined ? "Undefined" : string.Format(CultureInfo.InvariantCulture, "Line at {0} + m*{1}", Point, Direction);
        }
    }
}
