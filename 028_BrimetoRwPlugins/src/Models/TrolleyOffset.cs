/*
 * Scores one candidate offset between the trolley and scanner clocks. The constructor shifts every
 * trolley signal by the offset and pairs it with the nearest scanner time. Pairs within one second
 * count as matches, and from those it estimates a linear drift around the source signal and
 * measures the remaining error. The result can then map any trolley time to scanner time. Times
 * are treated as microseconds, and the error is reported in milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brimeto.Rw.Plugins.Models
{
    public struct TrolleyOffset
    {
        /// <summary>
        /// A shifted trolley time matches when it lies less than this many microseconds, one
        /// second, from its nearest scanner time.
        /// </summary>
        public const double MatchThresholdInMicroSeconds = 1000000;
        /// <summary>
        /// Drift estimates are clamped to ±0.1 percent, which is at most 1 ms of correction per
        /// second away from the drift center.
        /// </summary>
        public const double MaximumDriftFactor = 0.001;
        private const double MicroToMilliseconds = 0.001;

        internal TrolleyOffset(
            long offset, TrolleyTriggerSignal source, TrolleyTriggerSignal[] trolleySignals, long[] scannerTriggerTimes)
        {
            Offset = offset;
            // The signal that produced the offset lands exactly on a scanner time, so drift is
            // measured as a slope away from it.
            DriftCenter = source.TimeStamp; // drift around the actual trigger timestamp

            TotalNumberOfTriggerSignals = trolleySignals.Length;

            int numSyncedSignals = 0;
            var matches = new List<long>();
            double driftSum = 0;
            double absTimeDiffSum = 0;
            foreach (var signal in trolleySignals)
            {
                long trolleyTime = signal.TimeStamp;
                long trolleyTimeWithOffset = trolleyTime + offset;
                long scannerTimeClosest = ClosestTimestamp(trolleyTimeWithOffset, scannerTriggerTimes);
                double signalsDiff = trolleyTimeWithOffset - scannerTimeClosest;

                if (IsMatch(signalsDiff))
                {
                    numSyncedSignals++;
                    matches.Add(trolleyTime);

                    long deltaFromDrift = signal.TimeStamp - DriftCenter;
                    // The source signal, and any signal with the same timestamp, carry no slope
                    // information and are skipped here, though they still count as matches.
                    if (deltaFromDrift != 0)
                    {
                        // calculate slope from current signal
                        var absDrift = Math.Abs(deltaFromDrift);
                        // Example: a signal 10,000,000 µs after the center that lands 1000 µs
                        // early has diff -1000 and slope 0.0001; weighting by distance lets far
                        // signals dominate the average.
                        var slope = -signalsDiff / deltaFromDrift;
                        driftSum += absDrift * slope;
                        absTimeDiffSum += absDrift;
                    }
                }
            }

            // With no usable slopes, for instance when there is only a single match, the drift is
            // zero.
            var driftAverage = absTimeDiffSum > 0 ? driftSum / absTimeDiffSum : 0;
            DriftFactor = driftAverage < -MaximumDriftFactor
                ? -MaximumDriftFactor
                : driftAverage > MaximumDriftFactor ? MaximumDriftFactor : driftAverage;
            MatchingNumberOfSignals = numSyncedSignals;

            // With fewer than two matches the error is NaN.
            if (numSyncedSignals < 2)
            {
                RootMeanSquaredError = double.NaN;
            }
            else
            {
                // Calc RMSE
                var squaredSum = 0d;
                foreach (var trolleyTime in matches)
                {
                    // Residuals are measured after drift is applied, and each corrected time may
                    // pick a different nearest scanner time than before.
                    var trolleyTimeWithOffset = TrolleyTime2ScannerTime(trolleyTime, offset, DriftCenter, DriftFactor);
                    var scannerTimeClosest = ClosestTimestamp(trolleyTimeWithOffset, scannerTriggerTimes);

                    double diff = trolleyTimeWithOffset - scannerTimeClosest;
                    squaredSum += diff * diff;
                }

                RootMeanSquaredError = Math.Sqrt(squaredSum / numSyncedSignals) * MicroToMilliseconds; // convert to milliseconds
            }
        }

        /// <summary>
        /// Calculates (approximates) the scanner time from the given trolley counter time.
        /// </summary>
        /// <seealso cref="Brimeto.Rw.Plugins.Models.TrolleyTriggerSignal.TimeStamp"/>
        /// <param name="trolleyTime">The trolley counter time.</param>
        public long TrolleyTime2ScannerTime(long trolleyTime)
        {
            return TrolleyTime2ScannerTime(trolleyTime, Offset, DriftCenter, DriftFactor);
        }

        public long Offset { get; }

        public long DriftCenter { get; }

        public double DriftFactor { get; }

        public int MatchingNumberOfSignals { get; }

        public int TotalNumberOfTriggerSignals { get; }

        public double RootMeanSquaredError { get; }

        public override string ToString()
        {
            // Drift below one part per million is left out of the text form.
            if (Math.Abs(DriftFactor) < 1e-6)
            {
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:+#;-#}µs ({1}/{2} matches, RMSE={3:F4}ms): f(t)=t{0:+#;-#}",
                    Offset, MatchingNumberOfSignals, TotalNumberOfTriggerSignals, RootMeanSquaredError);
            }

            return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:+#;-#}µs, {1:P4} drift ({2}/{3} matches, RMSE={4:F4}ms): f(t)=t{0:+#;-#}{1:+0.######;-0.######}*(t{5:+#;-#})",
                    Offset, DriftFactor, MatchingNumberOfSignals, TotalNumberOfTriggerSignals, RootMeanSquaredError, -DriftCenter);
        }

        private static bool IsMatch(double timeDifferenceMicroSeconds)
        {
            return Math.Abs(timeDifferenceMicroSeconds) < MatchThresholdInMicroSeconds;
        }

        private static long TrolleyTime2ScannerTime(long trolleyTime, long offset, long driftCenter, double driftFactor)
        {
            var trolleyTimeDiff = trolleyTime - driftCenter;
            // Example: offset 500, center 1,000,000, factor 0.0001 and trolley time 11,000,000
            // give 10,000,000 × 0.0001 = 1000, so the result is 11,001,500; the drift term is
            // truncated toward zero.
            var offsetFromDrift = (long) (driftFactor * trolleyTimeDiff);
            return trolleyTime + offset + offsetFromDrift;
        }

        private static long ClosestTimestamp(long target, long[] times)
        {
            // Linear search over an unsorted array, which must be non-empty; on ties the earlier
            // entry wins.
            var bestMatch = times[0];
            var bestDiff = Math.Abs(bestMatch - target);
            for (int i = 1; i < times.Length; i++)
            {
                var candidate = times[i];
                var candidateDiff = Math.Abs(candidate - target);

                if (candidateDiff < bestDiff)
                {
                    bestMatch = candidate;
                    bestDiff = candidateDiff;
                }
            }

            return bestMatch;
        }
    }
}
