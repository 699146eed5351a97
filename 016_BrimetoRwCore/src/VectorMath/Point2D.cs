/*
 * Immutable 2D point of two doubles. Undefined is the all-NaN point; a point minus a point gives
 * the Vector2D between them; points and vectors convert implicitly into each other.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath
{
    /// <summary>
    /// Point in 2D space
    /// </summary>
    [Serializable]
    public readonly struct Point2D : IEquatable<Point2D>
    {
        /// <summary>
        /// All-NaN marker for a missing point. Test it with IsUndefined: == also matches it,
        /// because Double.Equals treats NaN as equal to NaN, unlike the double == operator.
        /// </summary>
        public static readonly Point2D Undefined = new Point2D(double.NaN, double.NaN);

        public readonly double X;
        public readonly double Y;

        public Point2D(double x, double y) { X = x; Y = y; }

        /// <summary>
        /// Element 0 becomes X and element 1 becomes Y. A null array throws ArgumentNullException,
        /// and any other length throws ArgumentException naming that length, so a three-element
        /// array is rejected rather than cut short.
        /// </summary>
        public Point2D(double[] xy)
        {
            if (xy == null) throw new ArgumentNullException(nameof(xy));
            if (xy.Length != 2) throw new ArgumentException("invalid array length " + xy.Length);
            X = xy[0]; Y = xy[1];
        }

        /// <summary>
        /// True if either coordinate is NaN, so (1, NaN) counts as undefined even though it is not
        /// equal to Undefined.
        /// </summary>
        public bool IsUndefined => double.IsNaN(X) || double.IsNaN(Y);

        /// <summary>
        /// Square root of SquaredDistance. For example, (0, 0) to (3, 4) gives dx = -3 and dy = -4,
        /// so 9 + 16 = 25 and the result is 5.
        /// </summary>
        public static double Distance(Point2D a, Point2D b) { return Math.Sqrt(SquaredDistance(a, b)); }

        /// <summary>
        /// Skips the square root. Comparing squared distances orders points the same way as
        /// comparing distances.
        /// </summary>
        public static double SquaredDistance(Point2D a, Point2D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        public double Distance(Point2D other) { return Distance(this, other); }

        public double SquaredDistance(Point2D other) { return SquaredDistance(this, other); }

        /// <summary>
        /// Returns a new array on each call, in the same order the array constructor reads.
        /// </summary>
        public double[] ToArray() { return new[] { X, Y }; }

        public static double[] ToArray(Point2D p) { return p.ToArray(); }

        public override bool Equals(object obj) { return obj is Point2D p && Equals(p); }
        /// <summary>
        /// Exact comparison with no tolerance, so 0.1 + 0.2 and 0.3 are different points.
        /// </summary>
        public bool Equals(Point2D other) { return X.Equals(other.X) && Y.Equals(other.Y); }
        /// <summary>
        /// Combines both hashes in a fixed order, so (1, 2) and (2, 1) usually hash differently.
        /// </summary>
        public override int GetHashCode() { return (391 + X.GetHashCode()) * 23 + Y.GetHashCode(); }

        public override string ToString()
        {
            // Invariant culture, rounded to three decimals: (1.23456, -2) prints as "(1.235,
            // -2.000)".
            return string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3})", X, Y);
        }

        #region Operators
        /// <summary>
        /// The result points from b to a. For example, (5, 1) - (2, 3) gives [3, -2].
        /// </summary>
        public static Vector2D operator -(Point2D a, Point2D b) { return new Vector2D(a.X - b.X, a.Y - b.Y); }
        public static Point2D operator +(Point2D a, Point2D b) { return new Point2D(a.X + b.X, a.Y + b.Y); }
        public static Point2D operator +(Point2D p, Vector2D v) { return new Point2D(p.X + v.X, p.Y + v.Y); }
        public static Point2D operator -(Point2D p, Vector2D v) { return new Point2D(p.X - v.X, p.Y - v.Y); }
        public static Point2D operator *(Point2D p, double d) { return new Point2D(p.X * d, p.Y * d); }
        public static Point2D operator *(double d, Point2D p) { return new Point2D(p.X * d, p.Y * d); }
        /// <summary>
        /// Dividing by zero gives infinities or NaN under IEEE rules; it does not throw.
        /// </summary>
        public static Point2D operator /(Point2D p, double d) { return new Point2D(p.X / d, p.Y / d); }
        public static Point2D operator -(Point2D p) { return new Point2D(-p.X, -p.Y); }
        public static bool operator ==(Point2D a, Point2D b) { return a.Equals(b); }
        public static bool operator !=(Point2D a, Point2D b) { return !a.Equals(b); }
        /// <summary>
        /// Both conversions copy X and Y unchanged, so a point can be passed where a Vector2D is
        /// expected and back.
        /// </summary>
        public static implicit operator Vector2D(Point2D p) { return new Vector2D(p.X, p.Y); }
        public static implicit operator Point2D(Vector2D v) { return new Point2D(v.X, v.Y); }
        #endregion
    }
}
