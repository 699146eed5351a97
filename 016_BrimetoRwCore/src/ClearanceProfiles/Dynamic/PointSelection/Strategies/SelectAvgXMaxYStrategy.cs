/*
 * Reduces a base point and its extended copies to one point. X is the mean of all their Xs and Y
 * is the largest of their Ys. With no extended points the base point comes back unchanged.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies
{
    internal sealed class SelectAvgXMaxYStrategy : IPointSelectionStrategy
    {
        public Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint)
        {
            var avgX = basePoint.X;
            var maxY = basePoint.Y;
            var count = 1;

            foreach (var p in extendedPoints)
            {
                // This is a running mean with the base point counted first: base X 0, then 2 and
                // 4, gives 1 and then 2.
                avgX += (p.X - avgX) / ++count;
                maxY = System.Math.Max(maxY, p.Y);
            }

            return new Point2D(avgX, maxY);
        }
    }
}
