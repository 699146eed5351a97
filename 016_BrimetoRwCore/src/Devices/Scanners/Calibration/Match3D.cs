/*
 * Pairs a reference point with its matching measured point in an immutable object for calibration.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Scanners.Calibration
{
    internal sealed class Match3D
    {
        public Match3D(Point3D refPoint, Point3D measPoint)
        {
            RefPoint = refPoint;
            MeasPoint = measPoint;
        }

        public Point3D RefPoint { get; }
        public Point3D MeasPoint { get; }
    }
}
