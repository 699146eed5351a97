/*
 * Checks LongRunningOperation through a subclass that counts to 1000 and calls UpdateProgress on
 * each step. One test awaits RunAsync and inspects the collected progress values; the other starts
 * with a token that is already cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Wpf.Core.Commands;
using Xunit;

namespace Brimeto.Rw.Wpf.Core.Tests;

public class LongRunningOperationTests
{
    /// <summary>
    /// Records each report at once on the calling thread. Progress&lt;int&gt; posts reports through
    /// a synchronization context or the thread pool, so its reports could arrive after RunAsync has
    /// completed.
    /// </summary>
    private sealed class SyncProgress : IProgress<int>
    {
        public List<int> Reports { get; } = new();

        public void Report(int value) => Reports.Add(value);
    }

    private sealed class CountingOperation : LongRunningOperation<int>
    {
        public CountingOperation(IProgress<int> progress) : base(progress)
        {
        }

        protected override int DoRun(CancellationToken token)
        {
            int done = 0;
            for (int i = 0; i < 1000; i++)
            {
                token.ThrowIfCancellationRequested();
                UpdateProgress(i, 1000);
                done++;
            }

            return done;
        }
    }

    [Fact]
    public async Task RunReportsEachPercentOnceAndReturnsResult()
    {
        var progress = new SyncProgress();

        int result = await new CountingOperation(progress).RunAsync(CancellationToken.None);

        Assert.Equal(1000, result);
        // UpdateProgress is called 1000 times with i from 0 to 999, yet only 100 reports are
        // expected, one per percent from 0 to 99, so a repeated percentage is not reported again.
        Assert.Equal(100, progress.Reports.Count);
        Assert.Equal(0, progress.Reports[0]);
        Assert.Equal(99, progress.Reports[^1]);
    }

    [Fact]
    public async Task CancelledTokenStopsTheRun()
    {
        using var cts = new CancellationTokenSource();
        cts.Cancel();

        // The token is cancelled before the run, so ThrowIfCancellationRequested fires on the
        // first step; ThrowsAnyAsync also accepts derived types such as TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new CountingOperation(null).RunAsync(cts.Token));
    }
}
