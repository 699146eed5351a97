/*
 * Treats two points as equal when they fall into the same grid cell of edge RasterSize on all
 * three axes. The index is floored, so with raster 1 -0.5 gets index -1 and 0.5 gets index 0.
 * The hash uses only X and Y, so points differing only in Z share a hash.
 */
namespace Brimeto.Bellerio.GedoScanOfficeTool.Core.VectorMath;

using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

public class RasterEqualityComparer3D : IEqualityComparer<Point3D>
{
    private readonly double _rasterSize;

    public RasterEqualityComparer3D(double rasterSize)
    {
        if (rasterSize <= 0)
            throw new ArgumentOutOfRangeException("rasterSize", "rasterSize <= 0");

        _rasterSize = rasterSize;
    }

    public double RasterSize => _rasterSize;

    public bool Equals(Point3D x, Point3D y)
    {
        return RasterIndex(x.X) == RasterIndex(y.X) &&
               RasterIndex(x.Y) == RasterIndex(y.Y) &&
               RasterIndex(x.Z) == RasterIndex(y.Z);
    }

    public int GetHashCode(Point3D obj)
    {
        int xIndex = RasterIndex(obj.X);
        int yIndex = RasterIndex(obj.Y);

        return xIndex + (yIndex << 16);
    }

    private int RasterIndex(double value)
    {
        return (int)Math.Floor(value / RasterSize);
    }
}
