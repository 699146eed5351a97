/*
 * Immutable 3D vector of three doubles. Angles are in radians: HorizontalAngle is the bearing,
 * measured clockwise from the Y axis towards the X axis, VerticalAngle the elevation above the XY
 * plane. RotateAbout and Matrix3D.Rotate turn counter-clockwise about the axis (right-hand rule).
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath
{
    /// <summary>
    /// Vector in 3D space
    /// </summary>
    [Serializable]
    public readonly struct Vector3D : IEquatable<Vector3D>
    {
        public static readonly Vector3D XAxis = new Vector3D(1, 0, 0);
        public static readonly Vector3D YAxis = new Vector3D(0, 1, 0);
        public static readonly Vector3D ZAxis = new Vector3D(0, 0, 1);
        public static readonly Vector3D Zero = new Vector3D(0, 0, 0);
        public static readonly Vector3D Undefined = new Vector3D(double.NaN, double.NaN, double.NaN);

        public readonly double X;
        public readonly double Y;
        public readonly double Z;

        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        /// <summary>
        /// Vector pointing from <paramref name="from"/> to <paramref name="to"/>
        /// </summary>
        public Vector3D(Point3D from, Point3D to) { X = to.X - from.X; Y = to.Y - from.Y; Z = to.Z - from.Z; }

        public Vector3D(double[] xyz)
        {
            if (xyz == null) throw new ArgumentNullException(nameof(xyz));
            if (xyz.Length != 3) throw new ArgumentException("invalid array length " + xyz.Length);
            X = xyz[0]; Y = xyz[1]; Z = xyz[2];
        }

        public bool IsUndefined => double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z);

        public double Length() { return Math.Sqrt(X * X + Y * Y + Z * Z); }

        public double SquaredLength() { return X * X + Y * Y + Z * Z; }

        /// <summary>
        /// Unit vector of the same direction; the zero vector gives Undefined
        /// </summary>
        public Vector3D Normalize()
        {
            var l = Length();
            return l == 0 ? Undefined : new Vector3D(X / l, Y / l, Z / l);
        }

        public static Vector3D Normalize(Vector3D v) { return v.Normalize(); }

        public Vector3D ScaleToLength(double length) { return Normalize() * length; }

        public double DotProduct(Vector3D other) { return DotProduct(this, other); }

        public Vector3D CrossProduct(Vector3D other) { return CrossProduct(this, other); }

        public static double DotProduct(Vector3D a, Vector3D b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3D CrossProduct(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// Cosine of the angle between the vectors
        /// </summary>
        public static double DotProductNormalized(Vector3D a, Vector3D b) { return DotProduct(a, b) / (a.Length() * b.Length()); }

        /// <summary>
        /// Unsigned angle between the vectors in [0, π]
        /// </summary>
        public static double Angle(Vector3D a, Vector3D b) { return Math.Atan2(CrossProduct(a, b).Length(), DotProduct(a, b)); }

        public double Angle(Vector3D other) { return Angle(this, other); }

        /// <summary>
        /// Angle from a to b in (-π, π], positive when the turn is counter-clockwise seen from the tip of <paramref name="normal"/>
        /// </summary>
        public static double SignedAngle(Vector3D a, Vector3D b, Vector3D normal)
        {
            var cross = CrossProduct(a, b);
            var angle = Math.Atan2(cross.Length(), DotProduct(a, b));
            return DotProduct(cross, normal) < 0 ? -angle : angle;
        }

        /// <summary>
        /// Angle from a to b in the XY plane, counter-clockwise positive
        /// </summary>
        public static double SignedAngle2D(Vector3D a, Vector3D b)
        {
            return Math.Atan2(a.X * b.Y - a.Y * b.X, a.X * b.X + a.Y * b.Y);
        }

        /// <summary>
        /// Bearing: angle in the XY plane from the Y axis, clockwise towards the X axis
        /// </summary>
        public double HorizontalAngle() { return Math.Atan2(X, Y); }

        /// <summary>
        /// Elevation above the XY plane
        /// </summary>
        public double VerticalAngle() { return Math.Atan2(Z, Math.Sqrt(X * X + Y * Y)); }

        /// <summary>
        /// Rotates counter-clockwise (right-hand rule) about the axis
        /// </summary>
        public Vector3D RotateAbout(Vector3D axis, double angle) { return Matrix3D.Rotate(axis, angle) * this; }

        public Vector2D ToVector2D() { return new Vector2D(X, Y); }

        public double[] ToArray() { return new[] { X, Y, Z }; }

        public override bool Equals(object obj) { return obj is Vector3D v && Equals(v); }
        public bool Equals(Vector3D other) { return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z); }
        public override int GetHashCode() { return ((391 + X.GetHashCode()) * 23 + Y.GetHashCode()) * 23 + Z.GetHashCode(); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0:F3}, {1:F3}, {2:F3}]", X, Y, Z);
        }

        public string ToString(int decimals)
        {
            var f = "F" + decimals;
            return "[" + X.ToString(f, CultureInfo.InvariantCulture) + ", " + Y.ToString(f, CultureInfo.InvariantCulture) + ", " + Z.ToString(f, CultureInfo.InvariantCulture) + "]";
        }

        #region Operators
        public static Vector3D operator +(Vector3D a, Vector3D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3D operator -(Vector3D v) { return new Vector3D(-v.X, -v.Y, -v.Z); }
        public static Vector3D operator +(Vector3D v) { return v; }
        public static Vector3D operator *(Vector3D v, double d) { return new Vector3D(v.X * d, v.Y * d, v.Z * d); }
        public static Vector3D operator *(double d, Vector3D v) { return new Vector3D(v.X * d, v.Y * d, v.Z * d); }
        public static Vector3D operator /(Vector3D v, double d) { return new Vector3D(v.X / d, v.Y / d, v.Z / d); }
        public static bool operator ==(Vector3D a, Vector3D b) { return a.Equals(b); }
        public static bool operator !=(Vector3D a, Vector3D b) { return !a.Equals(b); }
        #endregion
    }
}
