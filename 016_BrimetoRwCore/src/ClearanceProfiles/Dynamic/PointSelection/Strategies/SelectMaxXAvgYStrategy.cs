/*
 * Reduces a base point and its extended copies to one point with the largest of their Xs and the
 * mean of their Ys. The base point counts in both, so an empty sequence yields it unchanged.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies
{
    internal sealed class SelectMaxXAvgYStrategy : IPointSelectionStrategy
    {
        public Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint)
        {
            var maxX = basePoint.X;
            var avgY = basePoint.Y;
            var count = 1;

            foreach (var p in extendedPoints)
            {
                maxX = System.Math.Max(maxX, p.X);
                avgY += (p.Y - avgY) / ++count;
            }

            return new Point2D(maxX, avgY);
        }
    }
}
