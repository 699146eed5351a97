/*
 * Turns a count of completed loop iterations into whole percentages of a known maximum, and
 * forwards a value only when it rises above the last one sent.
 */
using System;

namespace Brimeto.Rw.Core.Utils.Progress
{
    /// <summary>
    /// provides means of reporting foreach progress
    /// </summary>
    public sealed class EnumeratorProgress
    {
        readonly IProgress<int> _progressCallback;
        readonly long _maximum;

        /// <summary>
        /// Starts at −1 so that the first update is reported even when it rounds to 0.
        /// </summary>
        int _lastProgress = -1;
        long _current;

        /// <summary>
        /// Creates a new <see cref="EnumeratorProgress"/> that 
        /// takes the expected maximum number of iterations.
        /// </summary>
        /// <param name="progressCallback">Provides integer value between 0–100 to be called on each progress update. Only increasing values are reported.</param>
        /// <param name="maximum">Number of loop iterations expect to be performed.</param> 
        public EnumeratorProgress(IProgress<int> progressCallback, int maximum) : this (progressCallback, (long)maximum)
        {
        }

        /// <summary>
        /// Creates a new <see cref="EnumeratorProgress"/> that takes the expected maximum number of iterations.
        /// </summary>
        /// <param name="progressCallback">Provides integer value between 0–100 to be called on each progress update. Only increasing values are reported.</param>
        /// <param name="maximum">Number of loop iterations expect to be performed.</param> 
        public EnumeratorProgress(IProgress<int> progressCallback, long maximum)
        {
            _progressCallback = progressCallback ?? throw new ArgumentNullException(nameof(progressCallback));
            _maximum = maximum;
        }

        /// <summary>
        /// Increments the progress by one iteration. Then calls the progress delegate if the integer 0–100 progress value increases.
        /// </summary>
        public void Update()
        {
            long localNumber = ++_current;
            // Rounds to the nearest percent; with maximum 3 the three updates report 33, 67 and
            // 100, and with maximum 1000 several early updates round to 0 but only the first is
            // sent. Calls beyond maximum give values above 100.
            int progress = (int)Math.Round(100d * localNumber / _maximum);
            if (progress <= _lastProgress) { return; }
            _lastProgress = progress;
            _progressCallback.Report(progress);
        }
    }
}
