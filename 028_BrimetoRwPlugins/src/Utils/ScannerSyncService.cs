/*
 * Finds the time offset that maps trolley trigger timestamps onto scanner trigger timestamps.
 * Every distinct difference between a scanner time and a trolley time becomes a candidate.
 * TrolleyOffset scores each candidate against all signals, and the best one wins on match count,
 * then RMSE, then drift. When no candidate matches more than one signal, a fixed pairing of early
 * signals is used instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Plugins.Models;

namespace Brimeto.Rw.Plugins.Utils
{
    public static class ScannerSyncService
    {
        public static TrolleyOffset ComputeTrolleyOffset(TrolleyTriggerSignal[] trolleySignals,
            long[] scannerTriggerTimes)
        {
            Logger.Info("Computing Trolley-Scanner Time Difference...");

            if (trolleySignals == null)
            {
                throw new ArgumentNullException(nameof(trolleySignals));
            }

            if (trolleySignals.Length == 0)
            {
                throw new ArgumentException("trolleySignals is empty");
            }

            if (scannerTriggerTimes == null)
            {
                throw new ArgumentNullException(nameof(scannerTriggerTimes));
            }

            if (scannerTriggerTimes.Length == 0)
            {
                throw new ArgumentException("scannerTriggerTimes is empty");
            }

            Logger.Info("Trolley Signals : {0}", string.Join(", ",
                trolleySignals.Select(s => s.ToString()).ToArray()));
            Logger.Info("Scanner Triggers: {0}", string.Join(", ",
                scannerTriggerTimes.Select(s => s.ToString(CultureInfo.InvariantCulture)).ToArray()));
            // Cost grows quickly: n×m candidates, each costing another n×m comparisons to score.
            var offsets = ComputeAllPossibleOffsets(trolleySignals, scannerTriggerTimes);

            // Sort by: 
            //   1) descending matching signals
            //   2) ascending root mean square 
            //   3) ascending drift
            offsets = offsets
                .OrderByDescending(o1 => o1.MatchingNumberOfSignals)
                .ThenBy(o2 => o2.RootMeanSquaredError)
                .ThenBy(o3 => o3.DriftFactor)
                .ToList();

            foreach (var candidate in offsets.Take(20))
            {
                Logger.Debug(candidate.ToString());
            }

            // Never empty here, since both arrays were checked to be non-empty and every pair
            // yields a candidate; RMSE is NaN only below two matches, so NaN is only ever ranked
            // against other NaN values of the same match count.
            var offset = offsets.First();

            // More than one match? Then it's a good fit...
            if (offset.MatchingNumberOfSignals > 1)
            {
                return offset;
            }

            // Return the third signal and third scanner time (or the first ones if there are fewer)
            var iTrolleySignal = trolleySignals.Length >= 3 ? 2 : 0;
            // The index is chosen separately for each array: two signals with four times pairs
            // signals[0] with times[2], and five of each pairs signals[2] with times[2].
            var iScannerTime = scannerTriggerTimes.Length >= 3 ? 2 : 0;
            var trolleySignal = trolleySignals[iTrolleySignal];
            var scannerTime = scannerTriggerTimes[iScannerTime];
            return new TrolleyOffset(scannerTime - trolleySignal.TimeStamp, trolleySignal, trolleySignals,
                scannerTriggerTimes);
        }

        private static List<TrolleyOffset> ComputeAllPossibleOffsets(TrolleyTriggerSignal[] trolleySignals,
            long[] scannerTriggerTimes)
        {
            var hashes = new HashSet<long>();
            var offsets = new List<TrolleyOffset>();

            foreach (var trolleySignal in trolleySignals)
            {
                foreach (var time in scannerTriggerTimes)
                {
                    // Example: trolley times 100 and 200 with scanner times 1100 and 1200 give
                    // 1000, 1100 and 900, then 1000 again, which is skipped.
                    var offsetCandidate = time - trolleySignal.TimeStamp;
                    // The HashSet keeps only the first pairing that yields a given offset, so that
                    // signal becomes the candidate's drift center.
                    if (hashes.Add(offsetCandidate))
                    {
                        offsets.Add(new TrolleyOffset(
                            offsetCandidate, trolleySignal, trolleySignals, scannerTriggerTimes));
                    }
                }
            }

            return offsets;
        }
    }
}
