/*
 * Represents an infinite 3D plane as a point and a unit normal. Degenerate input produces a plane
 * with undefined point and normal instead of an exception. Intersections with another plane or a
 * line propagate that state: undefined inputs or parallel geometry give Line3D.Undefined or
 * Point3D.Undefined. Plane fitting runs through one core routine, which centres the points on
 * their centroid, decomposes the centred coordinates and accepts the result only when the thinnest
 * direction is clearly thinner than the others. The other fit overloads wrap it, either throwing
 * on failure or returning a Plane3D.
 */
namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    
    public class Plane3D
    {
        /// <summary>
        /// Shared sentinel. Test with IsUndefined rather than by reference, because the constructor
        /// also produces new undefined planes.
        /// </summary>
        public static readonly Plane3D Undefined = new Plane3D(Point3D.Undefined, Vector3D.Undefined);

        public Plane3D(Point3D point, Vector3D normalVector)
        {
            // Normalizing makes SignedDistance a true distance. A near-zero normal, such as one
            // from parallel direction vectors, makes the whole plane undefined instead.
            if (normalVector.SquaredLength() > 1e-15)
            {
                this.Point = point;
                this.NormalVector = normalVector.Normalize();
            }
            else
            {
                this.Point = Point3D.Undefined;
                this.NormalVector = Vector3D.Undefined;
            }
        }

        public Plane3D(Point3D point, Vector3D directionVector1, Vector3D directionVector2)
            : this(point, Vector3D.CrossProduct(directionVector1, directionVector2))
        {
        }

        /// <summary>
        /// The normal is the cross product of the edges from point1, so colinear or coincident
        /// points give a zero normal and an undefined plane. Example: (0,0,0), (1,0,0), (0,1,0)
        /// give normal (0,0,1).
        /// </summary>
        public Plane3D(Point3D point1, Point3D point2, Point3D point3)
            : this(point1, new Vector3D(point1, point2), new Vector3D(point1, point3))
        {
        }

        public Point3D Point { get; }

        public Vector3D NormalVector { get; }

        /// <summary>
        /// The constructor always sets both parts together, but either part being undefined marks
        /// the plane undefined.
        /// </summary>
        public bool IsUndefined => Point.IsUndefined || NormalVector.IsUndefined;

        /// <summary>
        /// Positive on the side the normal points to. Example: a plane through the origin with
        /// normal (0,0,1) and point (3,4,5) give 5.
        /// </summary>
        public double SignedDistance(Point3D point)
        {
            var vectorFromPlanePointToDestination = new Vector3D(this.Point, point);
            return this.NormalVector.DotProduct(vectorFromPlanePointToDestination);
        }

        public Line3D Intersect(Plane3D plane)
        {
            if (this.IsUndefined || plane.IsUndefined)
                return Line3D.Undefined;

            // The line of intersection runs along the cross product of the normals, which is zero
            // only for parallel planes.
            var lineDirection = this.NormalVector.CrossProduct(plane.NormalVector);

            // If the planes are parallel return an undefined line.
            if (lineDirection.SquaredLength() <= 0)
                return Line3D.Undefined;

            // With d = -p·n, each plane satisfies n·x + d = 0, which is the form the 2×2 solves
            // below use.
            double dLeft1 = -((Vector3D) this.Point).DotProduct(this.NormalVector);
            double dLeft2 = -((Vector3D) plane.Point).DotProduct(plane.NormalVector);

            double absX = Math.Abs(lineDirection.X);
            double absY = Math.Abs(lineDirection.Y);
            double absZ = Math.Abs(lineDirection.Z);

            // A point on the line is found by setting to zero the coordinate in which the
            // direction is largest, which the line is sure to cross, and solving the two plane
            // equations by Cramer's rule. The shared denominator is that largest direction
            // component, up to sign, so it is non-zero. In this branch z = 0 and x and y are
            // solved.
            if (absX <= absZ && absY <= absZ)
            {
                double x = (this.NormalVector.Y * dLeft2 - plane.NormalVector.Y * dLeft1) /
                           (this.NormalVector.X * plane.NormalVector.Y - plane.NormalVector.X * this.NormalVector.Y);
                double y = (plane.NormalVector.X * dLeft1 - this.NormalVector.X * dLeft2) /
                           (this.NormalVector.X * plane.NormalVector.Y - plane.NormalVector.X * this.NormalVector.Y);

                return new Line3D(new Point3D(x, y, 0), lineDirection);
            }

            // In this branch x = 0. The value held in z is the Y coordinate and the value in y is
            // the Z coordinate, which is why the point is built as (0, z, y).
            if (absY <= absX && absZ <= absX)
            {
                double z = (this.NormalVector.Z * dLeft2 - plane.NormalVector.Z * dLeft1) /
                           (this.NormalVector.Y * plane.NormalVector.Z - this.NormalVector.Z * plane.NormalVector.Y);
                double y = (plane.NormalVector.Y * dLeft1 - this.NormalVector.Y * dLeft2) /
                           (this.NormalVector.Y * plane.NormalVector.Z - this.NormalVector.Z * plane.NormalVector.Y);

                return new Line3D(new Point3D(0, z, y), lineDirection);
            }

            // In this branch y = 0. z holds the X coordinate and x holds the Z coordinate,
            // matching (z, 0, x).
            if (absZ <= absY && absX <= absY)
            {
                double z = (this.NormalVector.Z * dLeft2 - plane.NormalVector.Z * dLeft1) /
                           (this.NormalVector.X * plane.NormalVector.Z - this.NormalVector.Z * plane.NormalVector.X);
                double x = (plane.NormalVector.X * dLeft1 - this.NormalVector.X * dLeft2) /
                           (this.NormalVector.X * plane.NormalVector.Z - this.NormalVector.Z * plane.NormalVector.X);

                return new Line3D(new Point3D(z, 0, x), lineDirection);
            }

            // Reached only when a direction component is NaN, since otherwise one of the three
            // tests above holds.
            return Line3D.Undefined;
        }

        public Point3D Intersect(Line3D line)
        {
            if (this.IsUndefined || line.IsUndefined)
                return Point3D.Undefined;

            // Despite its name, this is the denominator of the line parameter: the normal's
            // component along the line direction. A line lying in the plane is also reported as
            // Undefined here.
            double numerator = this.NormalVector.DotProduct(line.Direction);
            
            // If the line direction is orthogonal to the normalVector
            // The line is parallel to the plane and there's no intersection point
            if (Math.Abs(numerator) < 1e-10)
                return Point3D.Undefined;

            // The line parameter is t = n·(planePoint − linePoint) / n·direction. Example: plane z
            // = 0 with normal (0,0,1) and a line through (0,0,5) with direction (0,0,-1) give t =
            // -5 / -1 = 5, which is the point (0,0,0).
            double valueToScale = this.NormalVector.DotProduct(
                new Vector3D(line.Point, this.Point));
            
            return line.Point + (valueToScale / numerator) * line.Direction;
        }

        public override string ToString()
        {
            if (IsUndefined)
                return "Undefined";
            
            return string.Format(CultureInfo.InvariantCulture,
                "Plane at {0}, Normal {1}", this.Point, this.NormalVector);
        }

        /// <summary>
        /// Returns a plane fitted to a set of 3D points.
        /// This plane is identified by the centroid of the point set and the
        /// eigenvector of the covariance matrix corresponding to the smallest eigenvalue.
        /// https://wisotop.de/matlab_planefit.php
        /// https://de.mathworks.com/help/stats/examples/modeling-a-surface-fitting-regression-models.html
        /// How Can I Represent a Plane in 3D With a Point and a Normal Vector?
        /// https://www.mathworks.com/matlabcentral/answers/371167-how-can-i-represent-a-plane-in-3d-with-a-point-and-a-normal-vector#answer_294929
        /// </summary>
        public static Plane3D FitPlaneTo3DPoints(IList<Point3D> points)
        {
            // Throwing wrapper over the core fit: null input, fewer than three points and a failed
            // fit each raise a different exception type, and the ratio is discarded.
            if (points == null)
                throw new ArgumentNullException();
            
            int pc = points.Count;
            if (pc < 3)
                throw new ArgumentException("cannot fit plane from " + pc + " points");

            Point3D center;
            Vector3D normal, axis1, axis2;
            double planeRatio;
            if (!TryFitPlaneTo3DPoints(points, out center, out normal, out axis1, out axis2, out planeRatio))
            {
                throw new InvalidOperationException("Failed to identify plane");
            }
            return new Plane3D(center, normal);
        }

        /// <summary>
        /// Returns a plane fitted to a set of 3D points.
        /// This plane is identified by the centroid of the point set and the
        /// eigenvector of the covariance matrix corresponding to the smallest eigenvalue.
        /// https://wisotop.de/matlab_planefit.php
        /// https://de.mathworks.com/help/stats/examples/modeling-a-surface-fitting-regression-models.html
        /// How Can I Represent a Plane in 3D With a Point and a Normal Vector?
        /// https://www.mathworks.com/matlabcentral/answers/371167-how-can-i-represent-a-plane-in-3d-with-a-point-and-a-normal-vector#answer_294929
        /// </summary>
        public static void FitPlaneTo3DPoints(IList<Point3D> points,
            out Point3D center, out Vector3D normal, out Vector3D axis1, out Vector3D axis2)
        {
            // Runs the same checks as the Plane3D overload but returns the in-plane axes instead
            // of building a plane.
            if (points == null)
                throw new ArgumentNullException();
            
            int n = points.Count;
            if (n < 3)
                throw new ArgumentException("cannot fit plane from " + n + " points");

            double planeRatio;
            if (!TryFitPlaneTo3DPoints(points, out center, out normal, out axis1, out axis2, out planeRatio))
            {
                throw new InvalidOperationException("Failed to identify plane");
            }
        }

        /// <summary>
        /// Returns a plane fitted to a 3D points.
        /// This plane is identified by the centroid of the point set and the
        /// eigenvector of the covariance matrix corresponding to the smallest eigenvalue.
        /// https://wisotop.de/matlab_planefit.php
        /// https://de.mathworks.com/help/stats/examples/modeling-a-surface-fitting-regression-models.html
        /// How Can I Represent a Plane in 3D With a Point and a Normal Vector?
        /// https://www.mathworks.com/matlabcentral/answers/371167-how-can-i-represent-a-plane-in-3d-with-a-point-and-a-normal-vector#answer_294929
        /// </summary>
        public static bool TryFitPlaneTo3DPoints(IList<Point3D> points, out Plane3D plane)
        {
            // Discards the quality ratio; false means no plane was found and plane is null.
            double planeRatio;
            return TryFitPlaneTo3DPoints(points, out plane, out planeRatio);
        }

        public static bool TryFitPlaneTo3DPoints(IList<Point3D> points, out Plane3D plane, out double planeRatio)
        {
            Point3D c;
            Vector3D n, a1, a2;
            if (!TryFitPlaneTo3DPoints(points, out c, out n, out a1, out a2, out planeRatio))
            {
                // On failure the out plane is null rather than Undefined, so callers must check
                // the return value.
                plane = null;
                return false;
            }
            plane = new Plane3D(c, n);
            return true;
        }

        /// <summary>
        /// Returns a plane fitted to a 3D points.
        /// This plane is identified by the centroid of the point set and the
        /// eigenvector of the covariance matrix corresponding to the smallest eigenvalue.
        /// https://wisotop.de/matlab_planefit.php
        /// https://de.mathworks.com/help/stats/examples/modeling-a-surface-fitting-regression-models.html
        /// How Can I Represent a Plane in 3D With a Point and a Normal Vector?
        /// https://www.mathworks.com/matlabcentral/answers/371167-how-can-i-represent-a-plane-in-3d-with-a-point-and-a-normal-vector#answer_294929
        /// </summary>
        public static bool TryFitPlaneTo3DPoints(
            IList<Point3D> points, out Point3D center, out Vector3D normal, out Vector3D axis1, out Vector3D axis2, out double planeRatio)
        {
            // The second singular value must be at least twice the third, so the thinnest spread
            // is clearly below the in-plane spread. Example: 10, 4, 1 gives ratio 4 and is
            // accepted, while 10, 3, 2 gives 1.5 and is rejected as having no clear plane.
            const double MinPlaneRatio = 2.0;
            // Fewer than three points cannot span a plane, so every out value is defaulted.
            if (points == null || points.Count < 3)
            {
                center = default;
                axis1 = axis2 = normal = default;
                planeRatio = 0;
                return false;
            }
            int n = points.Count;

            // Find plane by calculating the eigenvector for the smallest eigenvalue
        
            // centroid is (xm,ym,zm) = [1/n*sum(x) 1/n*sum(y) 1/n*sum(z)]
            double xm = 0, ym = 0, zm = 0;
            // Coordinates are copied into separate arrays so they can be centred in place without
            // changing the caller's points.
            double[] x = new double[n], y = new double[n], z = new double[n];
        
            for (int p = 0; p < n; p++)
            {
                var pt = points[p];
                var xp = pt.X; xm += xp;
                var yp = pt.Y; ym += yp;
                var zp = pt.Z; zm += zp;
                x[p] = xp;
                y[p] = yp;
                z[p] = zp;
            }
            xm /= n;
            ym /= n;
            zm /= n;
            // center is set before any later failure, so it still holds the centroid when false is
            // returned further down.
            center = new Point3D(xm, ym, zm);

            // shift to centroid
            for (int p = 0; p < n; p++)
            {
                // Removing the centroid leaves only the spread, so the decomposition below
                // describes orientation and not position.
                x[p] -= xm; y[p] -= ym; z[p] -= zm;
            }

            // The decomposition receives the three centred coordinate rows as a 3×n matrix. A rank
            // below 2 means the points coincide or lie on one line, which leaves the plane's
            // orientation undetermined.
            var svd = new SVD(new[] {x, y, z});
            if (svd.Rank() < 2)
            {
                axis1 = axis2 = normal = default;
                planeRatio = 0;
                return false;
            }

            double[] sigma = svd.W;
            // The code reads sigma[2] as the smallest spread. Zero means the points are exactly
            // coplanar, so the ratio is infinite and the fit is accepted.
            if (sigma[2] > 0)
            {
                planeRatio = sigma[1] / sigma[2];
                if (planeRatio < MinPlaneRatio)
                {
                    axis1 = axis2 = normal = default;
                    return false;
                }
            }
            else planeRatio = double.PositiveInfinity;

            double[][] vectors = svd.U;
            // Column j of U is read as (U[0][j], U[1][j], U[2][j]). The first two columns are
            // returned as the in-plane axes, and the third, which matches sigma[2], is returned as
            // the normal.
            axis1 = new Vector3D(vectors[0][0], vectors[1][0], vectors[2][0]);
            axis2 = new Vector3D(vectors[0][1], vectors[1][1], vectors[2][1]);
            normal = new Vector3D(vectors[0][2], vectors[1][2], vectors[2][2]);

            return true;
        }
    }
}
