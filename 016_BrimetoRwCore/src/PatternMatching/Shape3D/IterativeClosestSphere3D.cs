/*
 * Fits a sphere of known radius to measured points by translation alone. The sphere stays at the
 * centre estimate and each moved point is projected radially onto it. The centre in the points'
 * own frame is recovered as the estimate minus the accumulated Translation.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.PatternMatching.Shape3D
{
    public class IterativeClosestSphere3D : IterativeClosestShape3D
    {
        public IterativeClosestSphere3D(Point3D[] sourcePoints, double radius, Point3D centerEstimate)
            : base(sourcePoints, Matrix3D.Identity, new Vector3D(0.0, 0.0, 0.0))
        {
            RotationIsFixed = true;
            Radius = radius;
            _initialCenter = centerEstimate;
        }

        private readonly Point3D _initialCenter;
        public double Radius { get; }


        public Point3D Center => _initialCenter - Translation;
        

        protected override Point3D GetClosestPointOnShape(Point3D srcPoint)
        {
            var delta = new Vector3D(_initialCenter, srcPoint);
            if (delta.SquaredLength() > 1e-10)
            {
                return _initialCenter + delta.ScaleToLength(Radius);
            }
            // A point exactly at the centre has no direction, so it is paired with the +Z pole.
            return _initialCenter + Vector3D.ZAxis.ScaleToLength(Radius);
        }
    }
}
