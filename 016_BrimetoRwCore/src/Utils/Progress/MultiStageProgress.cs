/*
 * Maps several consecutive 0–100 stage reports onto one overall 0–100 scale, giving each stage an
 * equal share, and passes on only values that rise. The caller calls BeginNextStage between
 * stages, and Report scales each value by the current stage.
 */
using System;

namespace Brimeto.Rw.Core.Utils.Progress
{
    /// <summary>
    /// a progress wrapper that supports processing in multiple stages
    /// </summary>
    public sealed class MultiStageProgress : IProgress<int>
    {
        readonly IProgress<int> _internalProgress;
        int _lastValue = -1;

        /// <summary>
        /// creates a new progress instance
        /// </summary>
        /// <param name="handler">an action that is called whenever the progress changes</param>
        /// <param name="numberOfStages">the number of stages processing will have</param>
        public MultiStageProgress(Action<int> handler, int numberOfStages)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            if (numberOfStages < 1)
                throw new ArgumentOutOfRangeException(nameof(numberOfStages));
            // Progress<int> invokes the handler through the synchronization context captured here,
            // so the handler may run asynchronously on that context.
            _internalProgress = new Progress<int>(handler);
            NumberOfStages = numberOfStages;
        }

        /// <summary>
        /// gets the number of stages processing will have
        /// </summary>
        public int NumberOfStages { get; }

        /// <summary>
        /// gets the current processing stage (0-based)
        /// </summary>
        public int CurrentStage { get; private set; }

        /// <summary>
        /// proceeds the processing to the next stage
        /// </summary>
        public void BeginNextStage()
        {
            // No upper limit is enforced here; a report made after advancing past the last stage
            // maps above 100 and throws in Report.
            CurrentStage++;
        }

        /// <summary>
        /// reports progress in current stage (0-100)
        /// </summary>
        public void Report(int value)
        {
            if (value < 0 || value > 100) { throw new ArgumentOutOfRangeException(nameof(value)); }
            // The result is truncated; with 4 stages, stage 1 at 50 gives (100 + 50) / 4 = 37,
            // while with 2 stages, stage 2 at 10 gives 105, which the next check rejects.
            var actual = (int)((100.0 * CurrentStage + value) / NumberOfStages);
            if (actual < 0 || actual > 100) { throw new InvalidOperationException(actual.ToString()); }
            // Repeated or lower values are dropped, so the reported overall value only grows.
            if (actual <= _lastValue) { return; }
            _lastValue = actual;
            _internalProgress.Report(actual);
        }
    }
}
