/*
 * Finds the circle through three 3D points. The planes bisecting the chords pt1-pt2 and pt2-pt3
 * meet in the circle's axis, and that axis pierces the plane of the three points at the center.
 * Results are fixed at construction, and failures are carried as undefined values rather than
 * exceptions.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    /// <summary>
    /// Represents a circle in 3D.
    /// </summary>
    public class Circle3D
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Circle3D"/> class.
        /// </summary>
        /// <param name="pt1">The PT1.</param>
        /// <param name="pt2">The PT2.</param>
        /// <param name="pt3">The PT3.</param>
        public Circle3D(Point3D pt1, Point3D pt2, Point3D pt3)
        {
            // Each bisecting plane passes through a chord's midpoint with the chord as its normal,
            // so every point on it is equally far from both chord ends.
            var lc1 = new Plane3D(pt1 + 0.5 * (pt2 - pt1), new Vector3D(pt1, pt2));
            var lc2 = new Plane3D(pt2 + 0.5 * (pt3 - pt2), new Vector3D(pt2, pt3));
            var plCir = new Plane3D(pt1, pt2, pt3);

            // If any plane cannot be built, the center, normal and radius are all marked undefined
            // and IsUndefined reports true.
            if (lc1.IsUndefined || lc2.IsUndefined || plCir.IsUndefined)
            {
                Center = Point3D.Undefined;
                NormalVector = Vector3D.Undefined;
                Radius = double.NaN;
            }
            else
            {
                // The line shared by both bisecting planes is equally far from all three points
                // and runs perpendicular to their plane, so its direction serves as the circle
                // normal.
                var cl = lc1.Intersect(lc2);
                Center = cl.Intersect(plCir);

                NormalVector = cl.Direction.Normalize();
                // All three points are at the same distance from the center; pt1 is the one
                // measured.
                Radius = pt1.Distance(Center);
            }

        }

        /// <summary>
        /// Gets the center.
        /// </summary>
        /// <value>The center.</value>
        public Point3D Center { get; }

        /// <summary>
        /// Gets the normal vector.
        /// </summary>
        /// <value>The normal vector.</value>
        public Vector3D NormalVector { get; }

        /// <summary>
        /// Gets the radius.
        /// </summary>
        /// <value>The radius.</value>
        public double Radius { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is undefined.
        /// </summary>
        public bool IsUndefined => Center.IsUndefined || NormalVector.IsUndefined || double.IsNaN(Radius);

        /// <summary>
        /// To string.
        /// </summary>
        public override string ToString()
        {
            return IsUndefined ?
                "Undefined" :
                string.Format(CultureInfo.InvariantCulture, "Circle with r={0} at {1}, Normal={2}", Radius, Center, NormalVector);
        }
    }
}
