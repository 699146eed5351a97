/*
 * Stores an axis-aligned rectangle as four readonly extents, and every constructor keeps Min no
 * greater than Max. Rectangles come from two corners in any order, from a point sequence, or as
 * the union of two rectangles. Every widening method returns a new value instead of changing the
 * current one, and containment tests treat the edges as inside.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    /// <summary>
    /// Represents a 2D bounding rectangle. View from above (x,y)
    /// </summary>
    public readonly struct Bounds2D
    {
        /// <summary>
        /// A default-constructed value has all four extents at zero, a degenerate rectangle at the
        /// origin.
        /// </summary>
        public readonly double MinX;
        public readonly double MinY;
        public readonly double MaxX;
        public readonly double MaxY;

        /// <summary>
        /// Initializes a new instance of the <see cref="Bounds2D"/> class.
        /// </summary>
        /// <param name="x0">The x0.</param>
        /// <param name="y0">The y0.</param>
        /// <param name="x1">The x1.</param>
        /// <param name="y1">The y1.</param>
        public Bounds2D(double x0, double y0, double x1, double y1) : this()
        {
            // Corners may come in any order; for example, (5, 1, 2, 3) gives x from 2 to 5 and y
            // from 1 to 3. Equal values take the else branch with the same result.
            if (x0 < x1)
            {
                MinX = x0;
                MaxX = x1;
            }
            else
            {
                MinX = x1;
                MaxX = x0;
            }

            if (y0 < y1)
            {
                MinY = y0;
                MaxY = y1;
            }
            else
            {
                MinY = y1;
                MaxY = y0;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bounds2D"/> class.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <exception cref="ArgumentNullException">points</exception>
        /// <exception cref="ArgumentException">no points given, failed to construct 2D bounds</exception>
        public Bounds2D(IEnumerable<Point2D> points)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }
            // Infinite seeds let the first point set every extent. If the sequence is empty, MinX
            // stays +∞, which is how the empty case is detected after the loop.
            MinX = double.PositiveInfinity;
            MinY = double.PositiveInfinity;
            MaxX = double.NegativeInfinity;
            MaxY = double.NegativeInfinity;
            foreach (var p in points)
            {
                MinX = Math.Min(MinX, p.X);
                MinY = Math.Min(MinY, p.Y);
                MaxX = Math.Max(MaxX, p.X);
                MaxY = Math.Max(MaxY, p.Y);
            }
            if (double.IsPositiveInfinity(MinX))
            {
                throw new ArgumentException("no points given, failed to construct 2D bounds");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bounds2D"/> class.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="other">The other.</param>
        public Bounds2D(Bounds2D bounds, Bounds2D other)
        {
            // Gives the smallest rectangle covering both inputs, even when they lie apart.
            MinX = Math.Min(bounds.MinX, other.MinX);
            MinY = Math.Min(bounds.MinY, other.MinY);
            MaxX = Math.Max(bounds.MaxX, other.MaxX);
            MaxY = Math.Max(bounds.MaxY, other.MaxY);
        }

        /// <summary>
        /// Gets the minimum point.
        /// </summary>
        public Point2D Min => new Point2D(MinX, MinY);

        /// <summary>
        /// Gets the maximum point.
        /// </summary>
        public Point2D Max => new Point2D(MaxX, MaxY);

        /// <summary>
        /// Width (or length).
        /// </summary>
        public double Width => MaxX - MinX;

        /// <summary>
        /// Height.
        /// </summary>
        public double Height => MaxY - MinY;

        /// <summary>
        /// Volume of the rectangle.
        /// </summary>
        public double Volume => Width*Height;

        /// <summary>
        /// Does this instance contain the specified point.
        /// </summary>
        public bool Contains(Point2D p)
        {
            return Contains(p.X, p.Y);
        }

        /// <summary>
        /// Does this instance not contain the specified point.
        /// </summary>
        public bool DoesNotContain(Point2D p)
        {
            return DoesNotContain(p.X, p.Y);
        }

        public bool Contains(double x, double y)
        {
            // Inclusive on all four edges, so points on the border count as contained.
            return MinX <= x && x <= MaxX && MinY <= y && y <= MaxY;
        }

        public bool DoesNotContain(double x, double y)
        {
            // Written out rather than as !Contains, so a NaN coordinate makes both this and
            // Contains return false.
            return (x < MinX) || (MaxX < x) || (y < MinY) || (MaxY < y);
        }

        /// <summary>
        /// Gets a new bounds extended by the specified tolerance.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        public Bounds2D GetExtended(double tolerance)
        {
            // A negative tolerance is rejected, so the result always covers the current rectangle.
            // Example: x 0..2 with tolerance 0.5 becomes -0.5..2.5.
            if (tolerance < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(tolerance));
            }
            return new Bounds2D(MinX - tolerance, MinY - tolerance, MaxX + tolerance, MaxY + tolerance);
        }

        /// <summary>
        /// Returns a new bounds including this <paramref name="point"/>
        /// </summary>
        /// <param name="point"></param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        public Bounds2D Including(Point2D point)
        {
            var x = point.X;
            var y = point.Y;
            // The current struct is left unchanged, and a point already inside yields equal
            // bounds.
            var mix = Math.Min(x, MinX);
            var miy = Math.Min(y, MinY);
            var max = Math.Max(x, MaxX);
            var may = Math.Max(y, MaxY);
            return new Bounds2D(mix, miy, max, may);
        }

        /// <summary>
        /// Returns a new bounds including these <paramref name="points"/>
        /// </summary>
        /// <param name="points"></param>
        public Bounds2D Including(IEnumerable<Point2D> points)
        {
            if (points == null)
            {
                // A null sequence adds nothing, so this instance is returned as is, whereas the
                // sequence constructor throws on null.
                return this;
            }

            var mix = MinX;
            var miy = MinY;
            var max = MaxX;
            var may = MaxY;
            // An empty sequence leaves all four extents as they were.
            foreach (var point in points)
            {
                mix = Math.Min(mix, point.X);
                miy = Math.Min(miy, point.Y);
                max = Math.Max(max, point.X);
                may = Math.Max(may, point.Y);
            }
            return new Bounds2D(mix, miy, max, may);
        }

        /// <summary>
        /// To formatted string.
        /// </summary>
        public override string ToString()
        {
            // Prints the x range, width, y range and height with three decimals and explicit
            // signs, culture independent.
            return string.Format(CultureInfo.InvariantCulture,
                "x[{0:+0.000;-0.000} : {1:+0.000;-0.000}] w={2:F3}, y[{3:+0.000;-0.000} : {4:+0.000;-0.000}] h={5:F3}",
                MinX, MaxX, Width, MinY, MaxY, Height);
        }
    }
}
