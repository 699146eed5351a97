/*
 * Result of IMU processing, made up of the trolley IMU data points, the IMU track, the distant
 * reference points and the measured IMU points.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Devices.IMU.Processing;

namespace Brimeto.Rw.Core.Devices.IMU.Merge
{
    public interface IImuProcessingResult
    {
        List<TrolleyIMUDataPoint> Data { get; }
        IMUTrack IMUTrack { get; }
        List<DistantReferencePoint> ReferencePoints { get; }
        MeasuredImuPoint[] MeasuredPoints { get; }
    }
}
