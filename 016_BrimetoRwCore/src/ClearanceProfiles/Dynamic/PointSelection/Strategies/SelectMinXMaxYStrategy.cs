/*
 * Reduces the base and extended points to the corner of their bounding box with the smallest X and
 * the largest Y. With no extended points the base point comes back unchanged.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies
{
    internal sealed class SelectMinXMaxYStrategy : IPointSelectionStrategy
    {
        public Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint)
        {
            var minX = basePoint.X;
            var maxY = basePoint.Y;

            foreach (var p in extendedPoints)
            {
                minX = System.Math.Min(minX, p.X);
                maxY = System.Math.Max(maxY, p.Y);
            }

            return new Point2D(minX, maxY);
        }
    }
}
