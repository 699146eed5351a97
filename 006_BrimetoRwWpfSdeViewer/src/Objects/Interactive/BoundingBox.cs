/*
 * Box-shaped hit volume given by one corner and three edge vectors, tested against a line by
 * intersecting each of its six faces and checking that the hit lies inside the face. Callers get
 * back the line parameter of the nearest face hit.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive
{
	public class BoundingBox
	{
        public Point3D _lowerLeft;
        public Vector3D _right;
        public Vector3D _forward;
        public Vector3D _up;

        public BoundingBox(Point3D lowerLeft, Vector3D right, Vector3D forward, Vector3D up)
        {
            _lowerLeft = lowerLeft;
            _forward = forward;
            _right = right;
            _up = up;
        }

        public bool TryGetIntersection(Line3D line, out double smallestW)
        {
            int intersections = 0;
            // Stays at double.MaxValue when nothing is hit.
            smallestW = double.MaxValue;

            foreach ((Point3D pointOnThePlan, Vector3D axis1, Vector3D axis2) in EnumeratePlanes())
            {
                if (TryIntersectPlane(line, pointOnThePlan, axis1, axis2, out double currentW))
                {
                    smallestW = System.Math.Min(smallestW, currentW);
                    intersections++;
                    // A straight line crosses a convex box through at most two faces, so two hits
                    // end the search.
                    if(intersections == 2)
                    {
                        return true;
                    }
                }
            }

            return intersections > 0;
        }

        private IEnumerable<(Point3D pointOnThePlan, Vector3D axis1, Vector3D axis2)> EnumeratePlanes()
        {
            yield return (_lowerLeft, _forward, _right);
            yield return (_lowerLeft, _forward, _up);
            yield return (_lowerLeft, _right, _up);

            // This is the corner opposite _lowerLeft; its faces use negated edges so they still
            // span the box.
            Point3D upperRight = _lowerLeft + _forward + _up + _right;
            yield return (upperRight, -_forward, -_right);
            yield return (upperRight, -_forward, -_up);
            yield return (upperRight, -_right, -_up);
        }

        private bool TryIntersectPlane(Line3D line, Point3D p, Vector3D v1, Vector3D v2, out double w)
        {
            //first find intersection of line with the plane (then, to answer the question, we need to check if the intersection point is within borders of visible part of the plane or not)
            var plane = new Plane3D(p, v1, v2);
            var pointOfIntersection = plane.Intersect(line);

            //intersection should be within borders spanned by both axes
            var v = new Vector3D(p, pointOfIntersection);

            // These are offsets along each normalized edge, which equal face coordinates when the
            // two edges are perpendicular; the strict bounds reject hits exactly on an edge.
            var (x, y) = (v.DotProduct(v1.Normalize()), v.DotProduct(v2.Normalize()));
            if (x > 0 && x < v1.Length() && y > 0 && y < v2.Length())
            {
                // Line parameter from projecting the hit offset onto the direction: with the line
                // starting at X 1, direction X 2 and the hit at X 5, w is 2.
                w = new Vector3D(line.Point, pointOfIntersection).DotProduct(line.Direction) / line.Direction.DotProduct(line.Direction);
                return true;
            }
            w = double.NaN;
            return false;
        }
    }
}
