/*
 * Keeps the base point's Y and moves X to the smallest X among the base and extended points. The
 * result therefore never lies right of the base point.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies
{
    internal sealed class SelectMinXBaseYStrategy : IPointSelectionStrategy
    {
        public Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint)
        {
            var minX = basePoint.X;

            foreach (var p in extendedPoints)
            {
                minX = System.Math.Min(minX, p.X);
            }

            return new Point2D(minX, basePoint.Y);
        }
    }
}
