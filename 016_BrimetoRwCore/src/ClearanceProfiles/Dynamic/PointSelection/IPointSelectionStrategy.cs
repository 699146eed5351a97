/*
 * Chooses one point from a set of extended candidate points, given the matching base point.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection
{
    public interface IPointSelectionStrategy
    {
        Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint);
    }
}
