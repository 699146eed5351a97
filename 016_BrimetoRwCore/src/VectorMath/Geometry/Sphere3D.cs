/*
 * Represents a sphere by center and radius and intersects it with a parametric line P + tD.
 * Substituting the line into |X - C|^2 = r^2 gives a quadratic in t, whose real roots are yielded
 * as (t, point) pairs, from zero to two; undefined input yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    public sealed class Sphere3D
    {
        public Sphere3D(Point3D center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        public Point3D Center { get; }

        public double Radius { get; }

        public bool IsUndefined => Center.IsUndefined || double.IsNaN(Radius);

        public double DistanceToSurface(Point3D p)
        {
            // Negative inside the sphere, zero on its surface, positive outside.
            return Point3D.Distance(Center, p) - Radius;
        }

        public IEnumerable<Tuple<double, Point3D>> Intersect(Line3D line)
        {
            if (line == null || line.IsUndefined || IsUndefined)
            {
                yield break;
            }

            double r = Radius;
            double h = Center.X;
            double k = Center.Y;
            double l = Center.Z;
            double x = line.Point.X;
            double y = line.Point.Y;
            double z = line.Point.Z;
            double d = line.Direction.X;
            double e = line.Direction.Y;
            double f = line.Direction.Z;

            // a = |D|^2, b = 2 D·(P - C), c = |P - C|^2 - r^2, written out per axis. Example: P =
            // (-5,0,0), D = (1,0,0), unit sphere at the origin: a = 1, b = -10, c = 24,
            // discriminant 4, t = 4 and 6, giving (-1,0,0) and (1,0,0).
            var a = d * d + e * e + f * f;
            var b = 2 * ((x * d) + (y * e) + (z * f) - d * h - e * k - f * l);
            var c = x * x - 2 * x * h + h * h + y * y - 2 * y * k + k * k + z * z - 2 * z * l + l * l - r * r;

            var discriminant = b * b - 4 * a * c;

            if (discriminant < 0)
            {
                yield break;
            }

            var sDiscriminant = Math.Sqrt(discriminant);

            // With a > 0, t1 <= t2, so the entry point comes before the exit point.
            var t1 = (-b - sDiscriminant) / (2 * a);
            var t2 = (-b + sDiscriminant) / (2 * a);


            // Only an exact tie (a tangent line) yields a single point; a tiny positive
            // discriminant still yields two nearly equal points.
            if (t1.Equals(t2))
            {
                yield return new Tuple<double, Point3D>(t1, line.Point + t1 * line.Direction);
            }
            else
            {
                yield return new Tuple<double, Point3D>(t1, line.Point + t1 * line.Direction);
                yield return new Tuple<double, Point3D>(t2, line.Point + t2 * line.Direction);
            }
        }

        public override string ToString()
        {
            // Invariant formatting keeps the decimal separator independent of the current culture.
            return IsUndefined ? "undefined" : string.Format(NumberFormatInfo.InvariantInfo, "R={0:0.0##} at {1}", Radius, Center);
        }
    }
}
