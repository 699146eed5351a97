/*
 * Builds clearance profiles whose outlines mix straight and arc edges, computing their bounds from
 * the vertices and arc extents before handing them to ClearanceProfileBase. The inside test and
 * the distance both work on the raw vertices, so arcs are handled as arcs rather than through the
 * linearized copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles
{
    public class PolyLineClearanceProfile : ClearanceProfileBase
    {
        /// <summary>
        /// Rejects a null list, a null vertex, or a vertex that is neither two nor five values
        /// long. The bounds are gathered before the base constructor checks the count. The list is
        /// copied into a new array, but the vertex arrays inside it are still the caller's.
        /// </summary>
        public static IClearanceProfile Create(string filename, IList<double[]> vertices)
        {
            if (vertices == null) { throw new ArgumentNullException(); }

            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;

            for (var i = 0; i < vertices.Count; i++)
            {
                var v = vertices[i];

                if (v == null)
                {
                    throw new ArgumentException("profile point is null");
                }

                if (v.Length == 2)
                {
                    minX = Math.Min(minX, v[0]);
                    maxX = Math.Max(maxX, v[0]);
                    minY = Math.Min(minY, v[1]);
                    maxY = Math.Max(maxY, v[1]);
                }
                else if (v.Length == 5)
                {
                    var centerX = v[2];
                    var centerY = v[3];
                    var bulgeOrRadius = v[4];

                    var rotationCW = bulgeOrRadius < 0.0 ? RotationDirection.Clockwise
                        : RotationDirection.Counterclockwise;

                    // An arc ends at the next vertex, and the last vertex wraps to the first, so a
                    // closing arc is measured too. Using the arc's own bounds catches a bulge that
                    // reaches beyond both endpoints.
                    var nextOrd = vertices[unchecked(i + 1) % vertices.Count];

                    var arc = new Arc2D(
                        new Point2D(centerX, centerY),
                        new Point2D(v[0], v[1]),
                        new Point2D(nextOrd[0], nextOrd[1]),
                        rotationCW);

                    var bounds = arc.GetBounds();

                    minX = Math.Min(minX, bounds.MinX);
                    maxX = Math.Max(maxX, bounds.MaxX);
                    minY = Math.Min(minY, bounds.MinY);
                    maxY = Math.Max(maxY, bounds.MaxY);
                }
                else
                {
                    throw new ArgumentException(
                        "profile point dimension is " + v.Length +
                        ", but expected dimension is two/five.");
                }
            }

            var minMax = new Bounds2D(minX, minY, maxX, maxY);
            return new PolyLineClearanceProfile(filename, vertices.ToArray(), minMax);
        }

        private PolyLineClearanceProfile(string filename, double[][] vertices, Bounds2D bounds)
            : base(filename, vertices, bounds)
        {
        }

        /// <summary>
        /// The bounds check rejects far points cheaply. Any non-zero winding counts as inside, so
        /// both clockwise and counterclockwise outlines work.
        /// </summary>
        public override bool IsPointInside(double x, double y, double localChainage)
        {
            if (Bounds.DoesNotContain(x, y))
            {
                return false;
            }

            return PolyWindWithBulge(x, y, Points) != 0;
        }

        public override double ComputeDistanceToProfile(double x, double y, double localChainage)
        {
            int _;
            return DistanceToProfile(x, y, Points, out _);
        }
    }
}
