/*
 * A 2D outline (such as a platform edge) drawn as raster points, with one marked point of
 * interest.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.PatternMatching.Objects
{
    public interface IGeometry
    {
        Point2D PointOfInterest { get; }

        Bounds2D GetSize();

        IEnumerable<Point2D> RasterPoints();
    }
}
