/*
 * An immutable holder pairing a 3D coordinate offset with a coordinate and a millisecond
 * timestamp. All three values are set once in the constructor.
 */
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Projections;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    public class IMUReferencePointInfo
    {
        public CoordinateOffset3D Offset { get; private set; }

        public Point3D Coordinate { get; private set; }

        public int TimeStampMs { get; private set; }

        public IMUReferencePointInfo(CoordinateOffset3D offset, Point3D coordinate, int timeStampMs)
        {
            this.Offset = offset;
            this.Coordinate = coordinate;
            this.TimeStampMs = timeStampMs;
        }
    }
}
