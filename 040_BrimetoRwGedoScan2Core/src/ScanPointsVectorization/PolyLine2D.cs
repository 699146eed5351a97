/*
 * Holds a fixed, non-empty array of points as a polyline.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Plugins;

namespace Brimeto.Rw.GedoScan2.Core.ScanPointsVectorization;

internal sealed class PolyLine2D : IPolyLine2D
{
    private readonly Point2D[] _points;

    /// <summary>
    /// Null and empty arrays are rejected, so PointCount is always at least 1. The array is kept,
    /// not copied, so later changes by the caller show through.
    /// </summary>
    public PolyLine2D(Point2D[] points)
    {
        ArgumentNullException.ThrowIfNull(points);
        if (points.Length == 0)
        {
            throw new ArgumentException(points.Length.ToString(), nameof(points));
        }
        _points = points;
    }

    public int PointCount => _points.Length;

    public IEnumerable<Point2D> Points => _points;

    public override string ToString()
    {
        return _points.ToString()!;
    }
}
