/*
 * Ignores the extended points and always returns the base point. The factory picks it only when
 * both normal sums are exactly zero.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies
{
    internal sealed class SelectBasePointStrategy : IPointSelectionStrategy
    {
        public Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint)
        {
            return basePoint;
        }
    }
}
