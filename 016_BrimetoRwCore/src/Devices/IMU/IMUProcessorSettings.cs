/*
 * Holds the processing options passed to IMUProcessorData. Default returns a new instance on each
 * call, so changing it never alters other callers' settings.
 */
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.IMU.Processing.Internal;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU
{
  public sealed class IMUProcessorSettings
  {
    public double IMUTrackPointMinDistance = 1;
    public double MaxPauseLevelingAngle = 0.3141592653589793;



    public static IMUProcessorSettings Default { get { return new IMUProcessorSettings(); } }
  }
}
