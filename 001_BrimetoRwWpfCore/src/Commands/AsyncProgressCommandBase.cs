/*
 * Base for async commands that report percent progress through an IProgress<int>. It turns a
 * current/max pair into a truncated percentage and forwards it only when it differs from the last
 * value sent. The four overloads cover the int and long mixes and share the same calculation.
 */
using System;

namespace Brimeto.Rw.Wpf.Core.Commands;

public abstract class AsyncProgressCommandBase : AsyncCommandBase
{
    private readonly IProgress<int> _progressCallback;
    /// <summary>
    /// Starts at 0, so a first report of 0 percent is not forwarded.
    /// </summary>
    private int _lastProgress;

    protected AsyncProgressCommandBase(IProgress<int> progressCallback)
    {
        _progressCallback = progressCallback;
    }

    protected void UpdateProgress(int current, int max)
    {
        // The division is done in double and then truncated, e.g. current 3 and max 7 give 42.
        int progress = (int)(100.0 * current / max);
        UpdateProgressInternal(progress);
    }

    protected void UpdateProgress(long current, int max)
    {
        int progress = (int)(100.0 * current / max);
        UpdateProgressInternal(progress);
    }

    protected void UpdateProgress(int current, long max)
    {
        int progress = (int)(100.0 * current / max);
        UpdateProgressInternal(progress);
    }

    protected void UpdateProgress(long current, long max)
    {
        int progress = (int)(100.0 * current / max);
        UpdateProgressInternal(progress);
    }

    private void UpdateProgressInternal(int progress)
    {
        if (progress != _lastProgress)
        {
            _lastProgress = progress;
            _progressCallback.Report(progress);
        }
    }
}
