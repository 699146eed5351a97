/*
 * Operations that run their work on the thread pool with cooperative cancellation, one without a
 * result and one with a result. RunAsync first reports 0 percent on the caller's thread, then
 * starts DoRun through Task.Run with the same token. DoRun must check the token itself to stop
 * early.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.Rw.Wpf.Core.Commands;

/// <summary>
/// An operation which supports cooperative cancellation.
/// </summary>
public abstract class LongRunningOperation : LongRunningOperationBase
{
    protected abstract void DoRun(CancellationToken token);

    protected LongRunningOperation(IProgress<int> progressCallback) : base(progressCallback)
    {
    }

    public Task RunAsync(CancellationToken token)
    {
        UpdateProgress(0, 100);
        // Because the token also goes to Task.Run, a token that is already cancelled yields a
        // cancelled task and DoRun never runs.
        return Task.Run(() => DoRun(token), token);
    }
}

/// <summary>
/// An operation which supports cooperative cancellation.
/// </summary>
public abstract class LongRunningOperation<T> : LongRunningOperationBase
{
    protected abstract T DoRun(CancellationToken token);

    protected LongRunningOperation(IProgress<int> progressCallback) : base(progressCallback)
    {
    }

    public Task<T> RunAsync(CancellationToken token)
    {
        UpdateProgress(0, 100);
        return Task.Run(() => DoRun(token), token);
    }
}
