/*
 * Treats two points as equal when they fall in the same grid cell. Each coordinate is divided by
 * the raster size and floored to an integer index; equality compares both indices, and the hash
 * is built from the same indices, so equal points always hash alike, as hash sets and dictionaries
 * require.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.Core.VectorMath.Comparer
{
    
    /// <summary>
    /// An equality comparer for 2D points that multiplies both axis by a given
    /// raster size. Points whos index are the same for X and Y are models as
    /// equal inside this grid.
    /// </summary>
    public class RasterEqualityComparer2D : IEqualityComparer<Point2D>
    {
        public RasterEqualityComparer2D(double rasterSize)
        {
            // Zero would divide by zero in RasterIndex, and negative sizes are refused as well.
            if (rasterSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rasterSize), "rasterSize <= 0");
            }

            RasterSize = rasterSize;
        }

        public double RasterSize { get; }

        public bool Equals(Point2D x, Point2D y)
        {
            return RasterIndex(x.X) == RasterIndex(y.X) && RasterIndex(x.Y) == RasterIndex(y.Y);
        }

        public int GetHashCode(Point2D obj)
        {
            var x = RasterIndex(obj.X);
            var y = RasterIndex(obj.Y);

            // Shifting y by 16 bits and adding x wraps silently in unchecked int arithmetic; large
            // indices can share a hash, which costs lookup speed but not equality.
            return x + (y << 16);
        }
        
        private int RasterIndex(double value)
        {
            // Flooring keeps every cell one raster wide, so with raster size 1, 0.9 maps to index 0
            // and -0.9 to index -1.
            return (int) Math.Floor(value / RasterSize);
        }
    }
}
