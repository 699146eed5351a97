/*
 * Checks AsyncEvent's handler bookkeeping. A synchronous handler added twice is removed one
 * registration at a time, so it still runs once per InvokeAsync after the first removal and no
 * longer runs after the second.
 */
using System;
using System.Threading.Tasks;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Xunit;

namespace Brimeto.Rw.Wpf.Core.Tests;

public class AsyncEventTests
{
    [Fact]
    public async Task SynchronousHandlerAddedTwiceIsGoneAfterTwoRemovals()
    {
        var asyncEvent = new AsyncEvent<EventArgs>();
        var calls = 0;
        EventHandler<EventArgs> handler = (_, _) => calls++;

        asyncEvent += handler;
        asyncEvent += handler;
        asyncEvent -= handler;
        await asyncEvent.InvokeAsync(this, EventArgs.Empty);
        Assert.Equal(1, calls);

        asyncEvent -= handler;
        await asyncEvent.InvokeAsync(this, EventArgs.Empty);
        Assert.Equal(1, calls);
    }
}
