/*
 * Groups three angles, Slope, Slew and Hz, with a Vector3D DeltaOffset. The fields are readonly
 * and are set only by the constructor, so a default instance holds default values.
 */
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
    public struct EstimationError
    {
        public readonly Angle Slope;
        public readonly Angle Slew;
        public readonly Angle Hz;
        public readonly Vector3D DeltaOffset;

        public EstimationError(Angle slope, Angle slew, Angle hz, Vector3D deltaOffset)
        {
            this.Slope = slope;
            this.Slew = slew;
            this.Hz = hz;
            this.DeltaOffset = deltaOffset;
        }
    }
}
