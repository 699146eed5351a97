/*
 * Keeps the base point's Y and moves X to the largest X among the base and extended points. The
 * result therefore never lies left of the base point.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies
{
    internal sealed class SelectMaxXBaseYStrategy : IPointSelectionStrategy
    {
        public Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint)
        {
            var maxX = basePoint.X;

            foreach (var p in extendedPoints)
            {
                maxX = System.Math.Max(maxX, p.X);
            }

            return new Point2D(maxX, basePoint.Y);
        }
    }
}
