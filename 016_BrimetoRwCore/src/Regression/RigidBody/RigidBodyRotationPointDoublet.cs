/*
 * Holds one source-to-target point correspondence with a weight. The points are fixed after
 * construction, while Weight stays settable so that weighting steps can lower or zero it.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Regression.RigidBody
{
    public class RigidBodyRotationPointDoublet
    {
        public double Weight { get; set; }
        public Point3D SourcePoint { get; private set; }
        public Point3D TargetPoint { get; private set; }

        public RigidBodyRotationPointDoublet(double weight, Point3D sourcePoint, Point3D targetPoint)
        {
            Weight = weight;
            SourcePoint = sourcePoint;
            TargetPoint = targetPoint;
        }
    }
}
