/*
 * Pairs a track centre point with the rail length accumulated from its segment start, while
 * chainage is built.
 */
namespace JalneLin.Common.Solvalix
{
    using Brimeto.Rw.Core.VectorMath;

    internal struct ChainagePointWithLength
    {
        internal readonly double RelativeLength;
        internal readonly Point3D Point;

        public ChainagePointWithLength(double relativeLength, Point3D point)
        {
            this.RelativeLength = relativeLength;
            this.Point = point;
        }
    }
}
