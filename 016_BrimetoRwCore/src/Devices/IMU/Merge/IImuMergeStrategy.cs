/*
 * Combines a list of IMU data segments into one B-spline track, following the given merge
 * settings.
 */
using Brimeto.Rw.Core.Track;
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Devices.IMU.Merge
{
    public interface IImuMergeStrategy
    {
        BSplineTrack Merge(IList<ImuDataSegment> segments, ImuMergeSettings settings);
    }
}
