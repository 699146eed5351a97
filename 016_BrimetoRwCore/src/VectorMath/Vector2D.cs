/*
 * Immutable 2D vector of two doubles. Angles are in radians, counter-clockwise positive.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath
{
    /// <summary>
    /// Vector in 2D space
    /// </summary>
    [Serializable]
    public readonly struct Vector2D : IEquatable<Vector2D>
    {
        public static readonly Vector2D XAxis = new Vector2D(1, 0);
        public static readonly Vector2D YAxis = new Vector2D(0, 1);
        public static readonly Vector2D Zero = new Vector2D(0, 0);
        public static readonly Vector2D Undefined = new Vector2D(double.NaN, double.NaN);

        public readonly double X;
        public readonly double Y;

        public Vector2D(double x, double y) { X = x; Y = y; }

        /// <summary>
        /// Vector pointing from <paramref name="from"/> to <paramref name="to"/>
        /// </summary>
        public Vector2D(Point2D from, Point2D to) { X = to.X - from.X; Y = to.Y - from.Y; }

        public bool IsUndefined => double.IsNaN(X) || double.IsNaN(Y);

        public double Length() { return Math.Sqrt(X * X + Y * Y); }

        public double SquaredLength() { return X * X + Y * Y; }

        public Vector2D Normalize()
        {
            var l = Length();
            return l == 0 ? Undefined : new Vector2D(X / l, Y / l);
        }

        public Vector2D ScaleToLength(double length) { return Normalize() * length; }

        /// <summary>
        /// The vector turned by -90°
        /// </summary>
        public Vector2D PerpendicularClockwise() { return new Vector2D(Y, -X); }

        /// <summary>
        /// The vector turned by +90°
        /// </summary>
        public Vector2D PerpendicularCounterClockwise() { return new Vector2D(-Y, X); }

        /// <summary>
        /// Unsigned angle between this vector and <paramref name="other"/> in [0, π]
        /// </summary>
        public double InnerAngle(Vector2D other) { return Math.Abs(SignedAngle(this, other)); }

        public double DotProduct(Vector2D other) { return DotProduct(this, other); }

        /// <summary>
        /// Distance between the tips of the two vectors
        /// </summary>
        public double Distance(Vector2D other) { return (this - other).Length(); }

        public static double DotProduct(Vector2D a, Vector2D b) { return a.X * b.X + a.Y * b.Y; }

        /// <summary>
        /// Z component of the 3D cross product
        /// </summary>
        public static double CrossProduct(Vector2D a, Vector2D b) { return a.X * b.Y - a.Y * b.X; }

        public static double DotProductNormalized(Vector2D a, Vector2D b) { return DotProduct(a, b) / (a.Length() * b.Length()); }

        /// <summary>
        /// Angle from a to b in (-π, π], counter-clockwise positive
        /// </summary>
        public static double SignedAngle(Vector2D a, Vector2D b) { return Math.Atan2(CrossProduct(a, b), DotProduct(a, b)); }

        public double[] ToArray() { return new[] { X, Y }; }

        public override bool Equals(object obj) { return obj is Vector2D v && Equals(v); }
        public bool Equals(Vector2D other) { return X.Equals(other.X) && Y.Equals(other.Y); }
        public override int GetHashCode() { return (391 + X.GetHashCode()) * 23 + Y.GetHashCode(); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0:F3}, {1:F3}]", X, Y);
        }

        #region Operators
        public static Vector2D operator +(Vector2D a, Vector2D b) { return new Vector2D(a.X + b.X, a.Y + b.Y); }
        public static Vector2D operator -(Vector2D a, Vector2D b) { return new Vector2D(a.X - b.X, a.Y - b.Y); }
        public static Vector2D operator -(Vector2D v) { return new Vector2D(-v.X, -v.Y); }
        public static Vector2D operator +(Vector2D v) { return v; }
        public static Vector2D operator *(Vector2D v, double d) { return new Vector2D(v.X * d, v.Y * d); }
        public static Vector2D operator *(double d, Vector2D v) { return new Vector2D(v.X * d, v.Y * d); }
        public static Vector2D operator /(Vector2D v, double d) { return new Vector2D(v.X / d, v.Y / d); }
        public static bool operator ==(Vector2D a, Vector2D b) { return a.Equals(b); }
        public static bool operator !=(Vector2D a, Vector2D b) { return !a.Equals(b); }
        #endregion
    }
}
