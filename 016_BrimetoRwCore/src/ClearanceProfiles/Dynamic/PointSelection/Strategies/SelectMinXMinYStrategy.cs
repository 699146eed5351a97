/*
 * Reduces the base and extended points to the corner of their bounding box with the smallest X and
 * the smallest Y. With no extended points the base point comes back unchanged.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies
{
    internal sealed class SelectMinXMinYStrategy : IPointSelectionStrategy
    {
        public Point2D Select(IEnumerable<Point2D> extendedPoints, Point2D basePoint)
        {
            var minX = basePoint.X;
            var minY = basePoint.Y;

            foreach (var p in extendedPoints)
            {
                minX = System.Math.Min(minX, p.X);
                minY = System.Math.Min(minY, p.Y);
            }

            return new Point2D(minX, minY);
        }
    }
}
