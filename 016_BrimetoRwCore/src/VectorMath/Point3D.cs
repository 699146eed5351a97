/*
 * Immutable 3D point of three doubles (24 bytes, serialized as X, Y, Z little-endian doubles).
 * Undefined is the all-NaN point. A point minus a point gives the Vector3D between them, and the
 * implicit conversions to and from Vector3D keep the coordinates.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath
{
    /// <summary>
    /// Point in 3D space
    /// </summary>
    [Serializable]
    public readonly struct Point3D : IEquatable<Point3D>
    {
        /// <summary>
        /// Size of the binary form written by ToBytes
        /// </summary>
        public const int SerializedSize = 24;

        /// <summary>
        /// All-NaN marker. IsUndefined detects it, and == also matches it because Double.Equals
        /// treats NaN as equal to NaN.
        /// </summary>
        public static readonly Point3D Undefined = new Point3D(double.NaN, double.NaN, double.NaN);

        public static readonly Point3D Zero = new Point3D(0, 0, 0);

        public readonly double X;
        public readonly double Y;
        public readonly double Z;

        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        /// <summary>
        /// Element order is X, Y, Z. A null array throws ArgumentNullException, and any length
        /// other than 3 throws ArgumentException.
        /// </summary>
        public Point3D(double[] xyz)
        {
            if (xyz == null) throw new ArgumentNullException(nameof(xyz));
            if (xyz.Length != 3) throw new ArgumentException("invalid array length " + xyz.Length);
            X = xyz[0]; Y = xyz[1]; Z = xyz[2];
        }

        /// <summary>
        /// Reads a point written by ToBytes at the given offset
        /// </summary>
        public Point3D(byte[] buffer, int offset)
        {
            // Reads three 8-byte doubles at offset, offset + 8 and offset + 16 in BitConverter's
            // byte order, the same layout ToBytes writes. BitConverter throws if fewer than 8
            // bytes remain at a read position.
            X = BitConverter.ToDouble(buffer, offset);
            Y = BitConverter.ToDouble(buffer, offset + 8);
            Z = BitConverter.ToDouble(buffer, offset + 16);
        }

        public bool IsUndefined => double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z);

        /// <summary>
        /// Allocates exactly SerializedSize bytes and fills them through the offset overload. This
        /// means new Point3D(p.ToBytes(), 0) equals p.
        /// </summary>
        public byte[] ToBytes()
        {
            var buffer = new byte[SerializedSize];
            ToBytes(buffer, 0);
            return buffer;
        }

        /// <summary>
        /// The caller's buffer needs 24 free bytes from offset; otherwise Array.Copy throws.
        /// </summary>
        public void ToBytes(byte[] buffer, int offset)
        {
            Array.Copy(BitConverter.GetBytes(X), 0, buffer, offset, 8);
            Array.Copy(BitConverter.GetBytes(Y), 0, buffer, offset + 8, 8);
            Array.Copy(BitConverter.GetBytes(Z), 0, buffer, offset + 16, 8);
        }

        public double[] ToArray() { return new[] { X, Y, Z }; }

        /// <summary>
        /// Drops Z.
        /// </summary>
        public double[] ToArray2D() { return new[] { X, Y }; }

        #region Distances
        public static double Distance(Point3D a, Point3D b) { return Math.Sqrt(SquaredDistance(a, b)); }

        /// <summary>
        /// For example, (1, 2, 3) and (4, 6, 3) give 9 + 16 + 0 = 25, so Distance returns 5.
        /// </summary>
        public static double SquaredDistance(Point3D a, Point3D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>
        /// Distance in the XY plane
        /// </summary>
        public static double Distance2D(Point3D a, Point3D b) { return Math.Sqrt(SquaredDistance2D(a, b)); }

        /// <summary>
        /// Ignores Z. For example, (0, 0, 0) and (3, 4, 100) give 25, so Distance2D returns 5.
        /// </summary>
        public static double SquaredDistance2D(Point3D a, Point3D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        public double Distance(Point3D other) { return Distance(this, other); }
        public double SquaredDistance(Point3D other) { return SquaredDistance(this, other); }
        public double Distance2D(Point3D other) { return Distance2D(this, other); }
        public double SquaredDistance2D(Point3D other) { return SquaredDistance2D(this, other); }

        /// <summary>
        /// Distance of this point to the infinite line through <paramref name="linePoint"/> along <paramref name="direction"/>
        /// </summary>
        public double DistanceToLine(Vector3D direction, Point3D linePoint)
        {
            // The cross product of the unit direction with the vector from linePoint to this point
            // has length equal to the perpendicular distance. A zero direction normalizes to
            // Undefined and the result is NaN. For example, direction (0, 0, 2), line point at the
            // origin and point (3, 4, 7): d = (0, 0, 1), v = (3, 4, 7), the cross product is (-4,
            // 3, 0), and the length is 5.
            var d = direction.Normalize();
            var v = new Vector3D(linePoint, this);
            return Vector3D.CrossProduct(d, v).Length();
        }

        /// <summary>
        /// Linear interpolation, t = 0 gives a, t = 1 gives b
        /// </summary>
        public static Point3D Lerp(Point3D a, Point3D b, double t)
        {
            // t is not clamped, so values outside 0..1 extrapolate. For example, from (0, 0, 0) to
            // (10, 0, 0), t = 0.25 gives (2.5, 0, 0) and t = 2 gives (20, 0, 0).
            return new Point3D(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);
        }

        /// <summary>
        /// Treats both points as position vectors from the origin.
        /// </summary>
        public static double DotProduct(Point3D a, Point3D b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public double DotProduct(Vector3D v) { return X * v.X + Y * v.Y + Z * v.Z; }
        #endregion

        #region Rotation
        /// <summary>
        /// Rotates the point counter-clockwise (right-hand rule) about an axis through the origin
        /// </summary>
        public Point3D RotateAboutOrigin(Vector3D axis, double angle)
        {
            return Matrix3D.Rotate(axis, angle) * this;
        }

        /// <summary>
        /// Rotates the point counter-clockwise (right-hand rule) about an axis through <paramref name="center"/>
        /// </summary>
        public Point3D RotateAboutPoint(Point3D center, Vector3D axis, double angle)
        {
            // Shifts the point so center is at the origin, rotates that offset, then adds center
            // back. Rotating this directly would turn it about the origin instead.
            return center + Matrix3D.Rotate(axis, angle) * (this - center);
        }
        #endregion

        public override bool Equals(object obj) { return obj is Point3D p && Equals(p); }
        /// <summary>
        /// Exact comparison of all three coordinates with no tolerance.
        /// </summary>
        public bool Equals(Point3D other) { return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z); }
        public override int GetHashCode() { return ((391 + X.GetHashCode()) * 23 + Y.GetHashCode()) * 23 + Z.GetHashCode(); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3})", X, Y, Z);
        }

        /// <summary>
        /// A null provider falls back to the invariant culture, and format applies to each
        /// coordinate. For example, "F1" prints (1, 2.5, -3) as "(1.0, 2.5, -3.0)".
        /// </summary>
        public string ToString(string format, IFormatProvider provider = null)
        {
            provider = provider ?? CultureInfo.InvariantCulture;
            return "(" + X.ToString(format, provider) + ", " + Y.ToString(format, provider) + ", " + Z.ToString(format, provider) + ")";
        }

        #region Operators
        /// <summary>
        /// The result points from b to a.
        /// </summary>
        public static Vector3D operator -(Point3D a, Point3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3D operator +(Point3D a, Point3D b) { return new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Point3D operator +(Point3D p, Vector3D v) { return new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        /// <summary>
        /// Same sum as point + vector, so the operands can be written in either order.
        /// </summary>
        public static Point3D operator +(Vector3D v, Point3D p) { return new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Point3D operator -(Point3D p, Vector3D v) { return new Point3D(p.X - v.X, p.Y - v.Y, p.Z - v.Z); }
        public static Point3D operator *(Point3D p, double d) { return new Point3D(p.X * d, p.Y * d, p.Z * d); }
        public static Point3D operator *(double d, Point3D p) { return new Point3D(p.X * d, p.Y * d, p.Z * d); }
        /// <summary>
        /// Dividing by zero gives infinities or NaN; it does not throw.
        /// </summary>
        public static Point3D operator /(Point3D p, double d) { return new Point3D(p.X / d, p.Y / d, p.Z / d); }
        public static Point3D operator -(Point3D p) { return new Point3D(-p.X, -p.Y, -p.Z); }
        public static bool operator ==(Point3D a, Point3D b) { return a.Equals(b); }
        public static bool operator !=(Point3D a, Point3D b) { return !a.Equals(b); }
        /// <summary>
        /// Both conversions copy X, Y and Z unchanged.
        /// </summary>
        public static implicit operator Vector3D(Point3D p) { return new Vector3D(p.X, p.Y, p.Z); }
        public static implicit operator Point3D(Vector3D v) { return new Point3D(v.X, v.Y, v.Z); }
        #endregion
    }
}
