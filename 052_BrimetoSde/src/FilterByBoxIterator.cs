/*
 * Runs a box filter plus a custom callback filter over a source cloud on a thread-pool thread, and
 * hands the filtered points to the caller in chunks. The engine calls CustomFilterCallback once
 * per chunk. Each chunk is converted with the selector into a T array and pushed into a bounded
 * queue, which blocks the engine thread when the consumer falls behind. The caller reads the queue
 * through EnumerateChunks, and the enumeration ends when the worker marks the queue complete.
 * Dispose sets a cancellation flag that the next callback reports back to the engine, then waits
 * for the worker to finish before releasing the queue, the event and the custom filter.
 */
namespace Brimeto.Sde;

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;

#pragma warning disable IDE0079
#pragma warning disable CA2213
public sealed class FilterByBoxIterator<T> : IDisposable
{
    /// <summary>
    /// Gets the size of the queue used for data exchange between SDE and managed code.
    /// </summary>
    public const int QueueSize = 16;

    private readonly FilterByBox _box;
    private readonly FilterCustom _filterCustom;
    private readonly Cloud _source;
    private readonly BlockingCollection<T[]> _queue;
    private readonly Func<CustomFilterPoint, T> _selector;
    private readonly ManualResetEventSlim _sdeCompletedEvent;
    private volatile bool _isCancellationRequested;
    private volatile bool _isStarted;

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterByBoxIterator{T}"/> class.
    /// </summary>
    /// <param name="box">The bounding box that is used to filter the points.</param>
    /// <param name="sourceCloud">The cloud that one or multiple points are taken from.</param>
    /// <param name="selector">A function that extracts from a <see cref="CustomFilterPoint"/> the data needed for further processing.</param>
    public FilterByBoxIterator(FilterByBox box, Cloud sourceCloud, Func<CustomFilterPoint, T> selector)
    {
        _box = box;
        _source = sourceCloud;
        // With capacity QueueSize, Add in the callback blocks once 16 chunks are waiting to be
        // consumed, which bounds memory use.
        _queue = new BlockingCollection<T[]>(QueueSize);
        _selector = selector ?? throw new ArgumentNullException(nameof(selector));
        _sdeCompletedEvent = new ManualResetEventSlim();

        // The custom filter holds a delegate to CustomFilterCallback, so the engine calls back
        // into this instance for each chunk.
        _filterCustom = new FilterCustom(CustomFilterCallback);
    }

    /// <summary>
    /// Filters one or multiple points from a cloud.
    /// </summary>
    /// <returns>An enumerator over the selected points.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IEnumerable<T[]> EnumerateChunks()
    {
        if (_queue.IsAddingCompleted)
        {
            throw new InvalidOperationException("don't call twice");
        }

        // Filtering runs on a pool thread. Each step of the returned consuming enumerable blocks
        // until a chunk arrives or adding is completed.
        _isStarted = true;
        ThreadPool.QueueUserWorkItem(ThreadPoolAction);
        return _queue.GetConsumingEnumerable();
    }

    private void ThreadPoolAction(object? state)
    {
        try
        {
            // Both filters go to a single Cloud constructor. The resulting cloud and its output
            // cloud are discarded, because only the chunks delivered to the callback are used.
            Filter[] filters = [_box, _filterCustom];
            using var result = new Cloud(_source, filters, SdePointSource.None,
                out Cloud outputCloud);
            outputCloud.Dispose();
        }
        finally {
            // Completing adding in finally ends the consumer's enumeration even when the engine
            // throws. Setting the event releases a waiting Dispose.
            _queue.CompleteAdding();
            _sdeCompletedEvent.Set();
        }
    }

    private SdeCallbackResult CustomFilterCallback(CustomFilterPoint[] arr, long count)
    {
        Func<CustomFilterPoint, T> factory = _selector;
        // The array holds exactly count entries, one per point the engine filled in this chunk.
        T[] outputArray = new T[count];
        for (int i = 0; i < count; i++)
        {
            CustomFilterPoint p = arr[i];
            outputArray[i] = factory(p);
        }

        _queue.Add(outputArray);
        // Once Dispose has set the flag, returning UserRequest asks the engine to stop after this
        // chunk, although this chunk has already been queued.
        return _isCancellationRequested == false ? SdeCallbackResult.Success : SdeCallbackResult.UserRequest;
    }

    public void Dispose()
    {
        _isCancellationRequested = true;
        // Waits for the worker's finally block, so the queue is not disposed while the callback or
        // CompleteAdding may still be using it.
        if (_isStarted)
        {
            // Drains the remaining chunks so a callback blocked in Add can return and see the flag.
            foreach (var _ in _queue.GetConsumingEnumerable())
            {
            }

            _sdeCompletedEvent.Wait();
        }
        _queue.Dispose();
        _sdeCompletedEvent.Dispose();
        _filterCustom.Dispose();
    }
}
