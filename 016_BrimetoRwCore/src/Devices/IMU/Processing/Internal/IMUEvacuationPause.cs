/*
 * Pairs pause start and pause end points of interest into numbered evacuation pauses and checks
 * each pair. Only valid pause points are considered, in array order. Each start must be closed by
 * an end before the next start appears. The constructor reads a user-entered odometer offset from
 * the end point's code. It rejects pauses without a positive duration and pauses with a negative
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Brimeto.Rw.Core.Devices.IMU.Processing.Internal
{
    internal sealed class IMUEvacuationPause
    {
        internal static IEnumerable<IMUEvacuationPause> EnumeratePauses(IMUPreprocessorPointOfInterest[] pois)
        {
            if (pois == null)
            {
                throw new ArgumentNullException(nameof(pois));
            }

            // Holds the open start until its end arrives. A start still open when the array runs
            // out yields no pause.
            IMUPreprocessorPointOfInterest start = null;

            var pauseIndex = 0;

            foreach (var poi in pois.Where(w => w.IsPause && w.IsValid))
            {
                if (poi == null)
                {
                    throw new InvalidDataException();
                }

                // Point types other than pause start and pause end are passed over.
                switch (poi.Type)
                {
                    case Rw.Core.IMU.Models.Measurements.MeasurementPointType.MeasurementPauseStart:
                        if (start != null)
                        {
                            throw new InvalidDataException("two subsequent evacuation pause start points");
                        }
                        start = poi;

                        break;
                    case Rw.Core.IMU.Models.Measurements.MeasurementPointType.MeasurementPauseEnd:
                        if (start == null)
                        {
                            throw new InvalidDataException("evacuation pause end without prior start point");
                        }

                        var end = poi;

                        // Indexes count from 0 in the order the pauses are closed.
                        yield return new IMUEvacuationPause(pauseIndex++, start, end);
                        start = null;

                        break;
                }
            }
        }

        private IMUEvacuationPause(int index, IMUPreprocessorPointOfInterest start, IMUPreprocessorPointOfInterest end)
        {
            PauseIndex = index;
            Start = start ?? throw new ArgumentNullException(nameof(start));
            End = end ?? throw new ArgumentNullException(nameof(end));

            var invariant = NumberFormatInfo.InvariantInfo;

            // A code that does not parse as an invariant-culture number counts as 0. For example,
            // "12.5" gives 12.5 m, while a non-numeric code gives 0.
            UserDefinedOdometerOffset = double.TryParse(end.Code, NumberStyles.Float, invariant, out var offset) ? offset : 0;

            // The exception message comes from ToString, which shows index, duration and offset.
            // The offset is already set by this point.
            if (DurationSeconds <= 0 || double.IsNaN(DurationSeconds))
            {
                throw new InvalidDataException(this.ToString());
            }

            //No distance should be negative
            if (UserDefinedOdometerOffset < 0 || double.IsNaN(UserDefinedOdometerOffset))
            {
                throw new InvalidDataException(this.ToString());
            }
        }

        public int PauseIndex { get; }
        public IMUPreprocessorPointOfInterest Start { get; }
        public IMUPreprocessorPointOfInterest End { get; }
        public double UserDefinedOdometerOffset { get; }

        /// <summary>
        /// Measured distance across the pause from the unmodified odometer, for comparison with the
        /// user-entered offset.
        /// </summary>
        public double ActualOdometerOffset => End.OriginalData.UnmodifiedOdometer - Start.OriginalData.UnmodifiedOdometer;

        public double DurationSeconds => End.TimestampSeconds - Start.TimestampSeconds;
        public bool PauseWasInterpolated
        {
            get; set;
        }

        /// <summary>
        /// Both bounds are inclusive, and partial overlaps do not count. A pause from 1000 ms to
        /// 5000 ms contains leveling from 1000 ms to 5000 ms, but not leveling that ends at 5001
        /// ms.
        /// </summary>
        public bool Contains(Rw.Core.IMU.Models.Measurements.LevelingData leveling)
        {
            //Note that only INCLUSIVE pauses matter!
            var startMs = this.Start.TimestampMs;
            var endMs = this.End.TimestampMs;
            var firstMs = leveling.FirstTimestampMs;
            return startMs <= firstMs && leveling.LastTimestampMs <= endMs;
        }

        /// <summary>
        /// Produces text such as "P0 12.5s +3m", using invariant number formatting.
        /// </summary>
        public override string ToString()
        {
            var invariant = NumberFormatInfo.InvariantInfo;
            var builder = new StringBuilder();

            builder.Append('P');
            builder.Append(this.PauseIndex);
            builder.Append(' ');
            builder.Append(this.DurationSeconds.ToString(invariant));
            builder.Append('s');
            builder.Append(' ');
            builder.Append('+');
            builder.Append(this.UserDefinedOdometerOffset.ToString(invariant));
            builder.Append('m');

            return builder.ToString();
        }
    }
}
