/*
 * Holds one parameter value along a spline together with the position and tangent found there.
 * RefineLinearization measures deviation from the line through Point along Tangent.
 */
namespace Brimeto.Rw.Core.Interpolation.Parametric.Internal
{
    using Brimeto.Rw.Core.VectorMath;

    /// <summary>
    ///  LinearizationPoint stores position and tangent
    ///  for a specific point (t) along a spline
    /// </summary>
    internal struct LinearizationPoint
    {
        internal readonly double T;
        internal readonly Point3D Point;
        internal readonly Vector3D Tangent;

        internal LinearizationPoint(double t, Point3D point, Vector3D tangent)
        {
            T = t;
            Point = point;
            Tangent = tangent;
        }
    }
}
