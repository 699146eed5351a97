/*
 * An immutable axis-aligned box in world coordinates, where each minimum never exceeds its
 * maximum. It can be built directly, from scan points, from geometry objects, or as the union of
 * other boxes. Each factory walks its input once and keeps running minimums and maximums. When
 * there is no input, the factory returns Empty, a zero-size box at the origin.
 */
using System;
using System.Collections.Generic;
using SiGraphic;
using ZalvaVia;

namespace ValraVan.LiraExport.Image
{
    public struct Bounds
    {
        public readonly double MinX;
        public readonly double MinY;
        public readonly double MaxX;
        public readonly double MaxY;

        /// <summary>
        /// Equal minimum and maximum are allowed, so a zero-width or zero-height box is valid here.
        /// Only an inverted range throws.
        /// </summary>
        public Bounds(double minX, double minY, double maxX, double maxY)
        {
            if (minX > maxX || minY > maxY)
                throw new ArgumentException(string.Format("invalid bounds x[{0}, {1}] y[{2}, {3}]", minX, maxX, minY, maxY));
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        /// <summary>
        /// IsEmpty reports true for this box because both of its sizes are zero.
        /// </summary>
        public static readonly Bounds Empty = new Bounds(0, 0, 0, 0);

        public double Width { get { return MaxX - MinX; } }
        public double Height { get { return MaxY - MinY; } }

        /// <summary>
        /// A box counts as empty when either side is below 1e-10, not only when both are. For
        /// example, points (1,2) and (3,2) give a height of 0, so the box is empty.
        /// </summary>
        public bool IsEmpty()
        {
            return Math.Abs(MinX - MaxX) < 1e-10 || Math.Abs(MinY - MaxY) < 1e-10;
        }

        public override string ToString()
        {
            return string.Format("bounds x[{0}, {1}] y[{2}, {3}]", MinX, MaxX, MinY, MaxY);
        }

        public static Bounds GetBounds(IEnumerable<PointXYZC> points)
        {
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;
            // Without this flag, an empty sequence would pass MaxValue as min and MinValue as max
            // to the constructor, which would throw.
            var isEmpty = true;
            foreach (var point in points)
            {
                var x = point.X;
                var y = point.Y;

                if (x < minX)
                    minX = x;
                if (x > maxX)
                    maxX = x;
                if (y < minY)
                    minY = y;
                if (y > maxY)
                    maxY = y;

                isEmpty = false;
            }

            if (isEmpty)
                return Empty;
            return new Bounds(minX, minY, maxX, maxY);
        }

        public static Bounds GetBounds(IEnumerable<SiGeoObject> objects)
        {
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;
            var isEmpty = true;
            // Both points are reused on every pass. Only v1 is compared against the minimums and
            // only v2 against the maximums.
            SiPoint v1 = new SiPoint(), v2 = new SiPoint();
            foreach (var obj in objects)
            {
                obj.MinMaxPoint(out v1, out v2);

                if (v1.X < minX)
                    minX = v1.X;

                if (v2.X > maxX)
                    maxX = v2.X;

                if (v1.Y < minY)
                    minY = v1.Y;

                if (v2.Y > maxY)
                    maxY = v2.Y;

                isEmpty = false;
            }

            if (isEmpty)
                return Empty;
            return new Bounds(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Every passed box counts, including Empty. For example, the union of Empty and x[1, 2]
        /// y[1, 2] is x[0, 2] y[0, 2].
        /// </summary>
        public static Bounds GetBounds(params Bounds[] bounds)
        {
            if (bounds.Length == 0)
                return Empty;

            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;
            foreach (var bound in bounds)
            {
                if (bound.MinX < minX)
                    minX = bound.MinX;
                if (bound.MinY < minY)
                    minY = bound.MinY;
                if (bound.MaxX > maxX)
                    maxX = bound.MaxX;
                if (bound.MaxY > maxY)
                    maxY = bound.MaxY;
            }

            return new Bounds(minX, minY, maxX, maxY);
        }
    }
}
