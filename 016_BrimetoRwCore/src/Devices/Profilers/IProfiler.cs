/*
 * A profiler device with a name and version, plus flags that classify measurement errors.
 */
using Brimeto.Rw.Core.VectorMath;

using System;

namespace Brimeto.Rw.Core.Devices.Profilers
{
    /// <summary>
    /// A profier that can be picked up by a trolley.
    /// </summary>
    public interface IProfiler : IPickUpee
    {
        string Name { get; }
        Version Version { get; }
    }

    [Flags]
    public enum MeasurementErrorType
    {
        /// <summary>
        /// Unknown is 0, the empty flag set; Angle is 1 and Distance is 2, so both together give 3.
        /// </summary>
        Unknown,
        Angle,
        Distance
    };
}
