/*
 * Checks that AsyncProperty runs its completion callback when the wrapped task finishes, even if
 * nothing reads the property. The property starts busy, the task is completed with 7, and the
 * callback must hand that result to a second completion source within five seconds.
 */
using System;
using System.Threading.Tasks;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Xunit;

namespace Brimeto.Rw.Wpf.Core.Tests;

public class AsyncPropertyTests
{
    [Fact]
    public async Task CompletionCallbackRunsWhenNobodyListens()
    {
        // RunContinuationsAsynchronously keeps continuations from running inline on the thread
        // that calls SetResult.
        var work = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        var completed = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

        var property = new AsyncProperty<int>(work.Task, -1, p => completed.TrySetResult(p.Result));
        Assert.True(property.IsBusy);

        work.SetResult(7);

        var first = await Task.WhenAny(completed.Task, Task.Delay(TimeSpan.FromSeconds(5)));
        Assert.Same(completed.Task, first);
        Assert.Equal(7, await completed.Task);
    }
}
