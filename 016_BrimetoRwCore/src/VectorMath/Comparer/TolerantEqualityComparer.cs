/*
 * Treats values as equal when every coordinate (or matrix element) differs by at most the given
 * tolerance. Such an equality is not transitive, so all values share one hash code: hash sets and
 * dictionaries stay correct, only slower.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.Core.VectorMath.Comparer
{
    public class TolerantEqualityComparer : IEqualityComparer<double>, IEqualityComparer<Point2D>, IEqualityComparer<Point3D>,
        IEqualityComparer<Vector3D>, IEqualityComparer<Matrix3D>
    {
        public TolerantEqualityComparer(double tolerance)
        {
            if (!(tolerance >= 0)) throw new ArgumentOutOfRangeException(nameof(tolerance), tolerance, "tolerance must not be negative");
            Tolerance = tolerance;
        }

        public double Tolerance { get; }

        public bool Equals(double x, double y) => Math.Abs(x - y) <= Tolerance || x.Equals(y);

        public bool Equals(Point2D x, Point2D y) => Equals(x.X, y.X) && Equals(x.Y, y.Y);

        public bool Equals(Point3D x, Point3D y) => Equals(x.X, y.X) && Equals(x.Y, y.Y) && Equals(x.Z, y.Z);

        public bool Equals(Vector3D x, Vector3D y) => Equals(x.X, y.X) && Equals(x.Y, y.Y) && Equals(x.Z, y.Z);

        public bool Equals(Matrix3D x, Matrix3D y)
        {
            return Equals(x.M11, y.M11) && Equals(x.M12, y.M12) && Equals(x.M13, y.M13)
                   && Equals(x.M21, y.M21) && Equals(x.M22, y.M22) && Equals(x.M23, y.M23)
                   && Equals(x.M31, y.M31) && Equals(x.M32, y.M32) && Equals(x.M33, y.M33);
        }

        public int GetHashCode(double obj) => 0;

        public int GetHashCode(Point2D obj) => 0;

        public int GetHashCode(Point3D obj) => 0;

        public int GetHashCode(Vector3D obj) => 0;

        public int GetHashCode(Matrix3D obj) => 0;
    }
}
