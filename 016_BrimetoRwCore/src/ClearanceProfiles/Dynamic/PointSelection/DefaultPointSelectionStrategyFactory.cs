/*
 * Chooses, for each vertex of a closed profile polygon, the strategy that reduces that vertex's
 * extended copies to one point. The constructor needs at least three vertices and caches the
 * polygon's total winding number. Create fetches the vertex and its cyclic neighbours through
 * GetPoints and turns the two adjacent edges into outward normals through GetNormals. It then
 * picks min, max or average per axis from the signs of the summed normals. Create is virtual;
 * GetPoints and GetNormals are the protected helpers it relies on.
 */
using System;
using System.IO;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection.Strategies;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection
{
    public class DefaultPointSelectionStrategyFactory : IPointSelectionStrategyFactory
    {
        /// <summary>
        /// Rows of vertex coordinates, stored by reference. Later changes to the caller's array
        /// change what Create sees.
        /// </summary>
        private readonly double[][] _profilePoints;
        /// <summary>
        /// Computed once here. GetNormals accepts only 1 or -1, so any other value makes every
        /// Create call throw.
        /// </summary>
        private readonly int _windingNumber;

        public DefaultPointSelectionStrategyFactory(double[][] profilePoints)
        {
            _profilePoints = profilePoints ?? throw new ArgumentNullException();
            var numPoints = profilePoints.Length;
            if (numPoints < 3) throw new ArgumentException($"invalid profile with {numPoints} points");
            _windingNumber = ClearanceProfileBase.PolygonTotalWindingNumber(_profilePoints);
        }

        public virtual IPointSelectionStrategy Create(int index)
        {
            // get previous, this and next points of the profile
            GetPoints(index, out var prev, out var @this, out var next);

            // get the normals of the edges before and after the given point, rotated according to the
            // winding direction of the profile so that they point outside of it
            GetNormals(prev, @this, next, out Vector2D normal0, out Vector2D normal1);

            // the normal outside of the given point doesn't necessarily point in any of the four directions:
            // left, right, up or down. it may form an angle and point left/up, left/down, right/up or right/down
            // below, we compute the sum of the two normals to determine which of those four directions it
            // points to
            var sumX = normal0.X + normal1.X;
            // Only the signs matter, not the lengths. Example: normals (-1,0) and (0,1) sum to
            // (-1,1), left and up, which selects the min-X max-Y strategy.
            var sumY = normal0.Y + normal1.Y;

            if (sumX < 0.0)
            {
                // pointing left
                if (sumY < 0.0)
                {
                    // point is on the bottom left
                    return new SelectMinXMinYStrategy();
                }

                if (sumY > 0.0)
                {
                    // point is on the top left
                    return new SelectMinXMaxYStrategy();
                }

                // point is on the left
                return new SelectMinXAvgYStrategy();
            }

            if (sumX > 0.0)
            {
                // pointing right
                if (sumY < 0.0)
                {
                    // point is on the bottom right
                    return new SelectMaxXMinYStrategy();
                }

                if (sumY > 0.0)
                {
                    // point is on the top right
                    return new SelectMaxXMaxYStrategy();
                }

                // point is on the right
                return new SelectMaxXAvgYStrategy();
            }

            // Reached only when sumX is exactly zero, for instance when both normals point
            // straight up or straight down.
            if (sumY < 0.0)
            {
                // point is on the bottom
                return new SelectAvgXMinYStrategy();
            }

            // If sumY is zero as well, the two normals cancel exactly and the base point is kept.
            if (sumY > 0.0)
            {
                // point is on the top
                return new SelectAvgXMaxYStrategy();
            }

            // shouldn't even happen
            return new SelectBasePointStrategy();
        }

        /// <summary>
        /// Indices wrap around the polygon. With 5 vertices, index 0 gets prev 4 and next 1, and
        /// index 4 gets next 0. Adding numPoints before the modulo keeps prev from going negative,
        /// since % in C# keeps the dividend's sign.
        /// </summary>
        protected void GetPoints(int index, out Point2D prev, out Point2D @this, out Point2D next)
        {
            var numPoints = _profilePoints.Length;
            if (index < 0 || index >= numPoints) throw new ArgumentOutOfRangeException(nameof(index));
            prev = new Point2D(_profilePoints[(index + numPoints - 1) % numPoints]);
            @this = new Point2D(_profilePoints[index]);
            next = new Point2D(_profilePoints[(index + 1) % numPoints]);
        }

        /// <summary>
        /// Rotates both edge vectors so they face outward. A winding number of -1 uses the
        /// counterclockwise perpendicular and +1 the clockwise one, so the choice must match the
        /// polygon's orientation or Create picks the opposite corner.
        /// </summary>
        protected void GetNormals(Point2D prev, Point2D @this, Point2D next, out Vector2D normal0, out Vector2D normal1)
        {
            switch (_windingNumber)
            {
                case -1:
                    normal0 = new Vector2D(prev, @this).PerpendicularCounterClockwise();
                    normal1 = new Vector2D(@this, next).PerpendicularCounterClockwise();
                    break;
                case 1:
                    normal0 = new Vector2D(prev, @this).PerpendicularClockwise();
                    normal1 = new Vector2D(@this, next).PerpendicularClockwise();
                    break;
                default:
                    throw new InvalidDataException($"polygon's winding number is {_windingNumber}");
            }
        }
    }
}
