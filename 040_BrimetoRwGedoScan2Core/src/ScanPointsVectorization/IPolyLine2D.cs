/*
 * A polyline given as a sequence of 2D points, together with their count.
 */
using Brimeto.Rw.Core.VectorMath;
using System.Collections.Generic;

namespace Brimeto.Rw.GedoScan2.Core.ScanPointsVectorization
{
    public interface IPolyLine2D
    {
        IEnumerable<Point2D> Points { get; }
        int PointCount { get; }
    }
}
