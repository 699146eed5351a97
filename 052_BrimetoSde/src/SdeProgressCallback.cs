/*
 * Adapts an IProgress<int> and a CancellationToken into a native progression callback that reports
 * rounded percentages and asks the native operation to stop once cancellation is requested.
 */
using System;
using System.Threading;

namespace Brimeto.Sde
{
    public sealed class SdeProgressCallback
    {
        private readonly IProgress<int> _progress;
        private readonly CancellationToken _ct;

        public SdeProgressCallback(IProgress<int> progress,
                                   CancellationToken ct)
        {
            _progress = progress ?? throw new ArgumentNullException(nameof(progress));
            _ct = ct;

            // The delegate is created once and kept in a property, so every caller passes the same
            // instance.
            SdeProgressionDelegate = SdeCallback;
        }

        public ProgressionDelegate SdeProgressionDelegate { get; }

        public SdeCallbackResult SdeCallback(double percentage, IntPtr userData)
        {
            // Math.Round uses banker's rounding here: 42.5 reports 42, 43.5 reports 44.
            int progress = (int)Math.Round(percentage);
            _progress.Report(progress);

            return _ct.IsCancellationRequested ? SdeCallbackResult.StopExecution : SdeCallbackResult.Continue;
        }
    }
}
