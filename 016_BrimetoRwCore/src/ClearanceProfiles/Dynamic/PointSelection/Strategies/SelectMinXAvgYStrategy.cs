/*
 * Reduces a base point and its extended copies to one point with the smallest of their Xs and the
 * running mean of their Ys. An empty sequence returns the base point unchanged.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies
{
    internal sealed class SelectMinXAvgYStrategy : IPointSelectionStrategy
    {
        public Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint)
        {
            var minX = basePoint.X;
            var avgY = basePoint.Y;
            var count = 1;

            foreach (var p in extendedPoints)
            {
                minX = System.Math.Min(minX, p.X);
                avgY += (p.Y - avgY) / ++count;
            }

            return new Point2D(minX, avgY);
        }
    }
}
