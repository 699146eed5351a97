/*
 * Records when an instrument trigger fired and the odometer count at that moment. InterpolateFrom
 * takes the trigger time reported by the later of two consecutive raw messages. It then linearly
 * interpolates the odometer count between the two messages' timestamps and their counts.
 */
using System;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.Interpolation;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    public readonly struct IMUTriggerSignal
    {
        public readonly int TriggerTimestampMs;

        /// <summary>
        /// Odometer count (nanoseconds) at the trigger moment (projected from instrument messages)
        /// </summary>
        public readonly int OdometerRaw;

        /// <summary>
        /// Delta odometer between tracked (prev) and projected (next) instrument messages, as nanoseconds
        /// </summary>
        public readonly int DeltaOdometerRaw;

        public IMUTriggerSignal(int triggerTimestampMs, int odometerRaw, int deltaOdometerRaw)
        {
            TriggerTimestampMs = triggerTimestampMs;
            this.OdometerRaw = odometerRaw;
            this.DeltaOdometerRaw = deltaOdometerRaw;
        }

        public static IMUTriggerSignal InterpolateFrom(ImuRawDataMessage prev, ImuRawDataMessage next)
        {
            // arbitrary: 1) next, 2) prev
            var currentTriggerMs = next.LastTriggerMs;
            var prevTriggerMs = prev.TimestampMs; 
            var prevOdoCount = prev.OdometerRaw;
            var nextTriggerMs = next.TimestampMs; 
            var nextOdoCount = next.OdometerRaw;

            // Throws when the later message reports no new trigger, or when both messages share a
            // timestamp, which would leave a zero interpolation interval.
            if (prev.LastTriggerMs == currentTriggerMs || prevTriggerMs == nextTriggerMs)
            {
                throw new InvalidOperationException();
            }

            // For example, prev at 1000 ms with count 500, next at 1010 ms with 600 and a trigger
            // at 1004 ms give 540 and a delta of 100. The interpolated value is rounded to the
            // nearest integer, with ties going to the even value.
            var odo = (int)Math.Round(Interpolation.Functions.LinearInterpolation.Interpolate(currentTriggerMs, prevTriggerMs, nextTriggerMs, prevOdoCount, nextOdoCount));
            return new IMUTriggerSignal(currentTriggerMs, odo, nextOdoCount - prevOdoCount);
        }

        public override string ToString()
        {
            return TriggerTimestampMs.ToString();
        }
    }
}
