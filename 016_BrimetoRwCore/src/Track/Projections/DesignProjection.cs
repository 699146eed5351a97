/*
 * Holds one candidate projection onto design geometry: its squared distance from the query point,
 * the projected point, and the tangent at that point.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Projections
{
    internal struct DesignProjection
    {
        /// <summary>
        /// Sentinel whose double.MaxValue distance loses every smaller-than comparison against a
        /// real candidate; the private constructor refuses any other value.
        /// </summary>
        internal static DesignProjection Invalid = new DesignProjection(double.MaxValue);

        internal readonly double DistanceSquared;
        internal readonly Point3D TargetPoint;
        internal readonly Vector3D Tangent;

        internal DesignProjection(double distanceSquared, Point3D targetPoint, Vector3D tangent)
        {
            DistanceSquared = distanceSquared;
            TargetPoint = targetPoint;
            Tangent = tangent;
        }

        private DesignProjection(double invalid)
        {
            if (!invalid.Equals(double.MaxValue))
            {
                throw new System.NotSupportedException();
            }

            DistanceSquared = invalid;
            TargetPoint = Point3D.Undefined;
            Tangent = Vector3D.Undefined;
        }
    }
}
