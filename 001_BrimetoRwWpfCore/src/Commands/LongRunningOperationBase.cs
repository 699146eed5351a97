/*
 * Converts an index into a truncated percentage of maxIndex and forwards it only when it changed,
 * so a tight loop sends at most one report per percent step instead of one per item. A null
 * callback turns reporting off.
 */
using System;

namespace Brimeto.Rw.Wpf.Core.Commands;

/// <summary>
/// An operation which supports cooperative cancellation.
/// </summary>
public abstract class LongRunningOperationBase
{
    private readonly IProgress<int> _progressCallback;
    private int _lastProgress;

    protected LongRunningOperationBase(IProgress<int> progressCallback)
    {
        _progressCallback = progressCallback;
        // -1 matches no real percentage, so the first report, including 0, is always forwarded.
        _lastProgress = -1;
    }

    protected void UpdateProgress(int index, int maxIndex)
    {
        // For example, indices 5 and 9 of 1000 both give 0 and produce one report; index 10 gives
        // 1.
        int progress = (int)(100.0 * index / maxIndex);
        UpdateProgress(progress);
    }

    protected void UpdateProgress(long index, long maxIndex)
    {
        int progress = (int)(100.0 * index / maxIndex);
        UpdateProgress(progress);
    }

    private void UpdateProgress(int progress)
    {
        if (_progressCallback == null)
        {
            return;
        }

        if (progress == _lastProgress)
        {
            return;
        }

        _lastProgress = progress;
        _progressCallback.Report(progress);
    }
}
