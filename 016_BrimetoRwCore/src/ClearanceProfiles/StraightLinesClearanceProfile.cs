/*
 * Builds clearance profiles from straight edges only, testing points with the plain winding number
 * from ClearanceProfileBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles
{
    public class StraightLinesClearanceProfile : ClearanceProfileBase
    {
        /// <summary>
        /// Every vertex must be a non-null pair, and the bounds are the min and max of their
        /// coordinates. The vertices are copied into a new array before the base constructor checks
        /// that there are at least three.
        /// </summary>
        public static IClearanceProfile Create(string filename, IList<double[]> vertices)
        {
            if (vertices == null) { throw new ArgumentNullException(); }

            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;

            foreach (var v in vertices)
            {
                if (v == null)
                {
                    throw new ArgumentException("profile point is null");
                }

                if (v.Length != 2)
                {
                    throw new ArgumentException(
                        "profile point dimension is " + v.Length +
                        ", but expected dimension is two.");
                }

                minX = Math.Min(minX, v[0]);
                maxX = Math.Max(maxX, v[0]);
                minY = Math.Min(minY, v[1]);
                maxY = Math.Max(maxY, v[1]);
            }

            var minMax = new Bounds2D(minX, minY, maxX, maxY);
            return new StraightLinesClearanceProfile(filename, vertices.ToArray(), minMax);
        }

        private StraightLinesClearanceProfile(string filename, double[][] vertices, Bounds2D bounds)
            : base(filename, vertices, bounds)
        {
        }

        /// <summary>
        /// Points outside the bounds return false without the winding pass. Any non-zero winding
        /// counts as inside, whichever way the outline runs.
        /// </summary>
        public override bool IsPointInside(double x, double y, double localChainage)
        {
            if (Bounds.DoesNotContain(x, y))
            {
                return false;
            }

            return PolyWind(x, y, Points) != 0;
        }

        /// <summary>
        /// Distance to the nearest edge; the closest edge index is discarded.
        /// </summary>
        public override double ComputeDistanceToProfile(double x, double y, double localChainage)
        {
            int _;
            return DistanceToProfile(x, y, Points, out _);
        }
    }
}
