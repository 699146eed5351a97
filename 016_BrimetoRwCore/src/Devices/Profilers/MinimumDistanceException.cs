/*
 * Exception reporting a reading shorter than a required minimum, keeping both the limit and the
 * measured value; the profiler's calibration throws it with MinimumMeasuringDistance.
 */
#region

using System;

#endregion

namespace Brimeto.Rw.Core.Devices.Profilers
{
    /// <summary>
    ///     Exception when the measured distance is below a given threshold.
    /// </summary>
    public class MinimumDistanceException : Exception
    {
        /// <summary>
        ///     Gets the minimum distance.
        /// </summary>
        /// <value>
        ///     The minimum distance.
        /// </value>
        public double MinimumDistance { get; protected set; } = Double.NaN;

        /// <summary>
        ///     Gets the measured distance.
        /// </summary>
        /// <value>
        ///     The measured distance.
        /// </value>
        public double MeasuredDistance { get; protected set; } = Double.NaN;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MinimumDistanceException" /> class.
        /// </summary>
        /// <param name="minimumDistance">The minimum distance that was break.</param>
        /// <param name="measuredDistance">The measured distance, which is smaller than minimum.</param>
        public MinimumDistanceException(double minimumDistance, double measuredDistance)
        {
            // Both values are set only here, so the NaN initialisers are always replaced by the
            // constructor arguments.
            MinimumDistance = minimumDistance;
            MeasuredDistance = measuredDistance;
        }
    }
}
