/*
 * Reduces a base point and its extended copies to one point with the mean of their Xs and the
 * smallest of their Ys. An empty sequence returns the base point unchanged.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies
{
    internal sealed class SelectAvgXMinYStrategy : IPointSelectionStrategy
    {
        public Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint)
        {
            var avgX = basePoint.X;
            var minY = basePoint.Y;
            var count = 1;

            foreach (var p in extendedPoints)
            {
                // count is raised before the division, so the base point weighs exactly as much as
                // each extended point.
                avgX += (p.X - avgX) / ++count;
                minY = System.Math.Min(minY, p.Y);
            }

            return new Point2D(avgX, minY);
        }
    }
}
