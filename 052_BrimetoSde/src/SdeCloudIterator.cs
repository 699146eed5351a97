/*
 * Presents a cloud's points as a single-pass enumerator: it runs a custom filter over the cloud on
 * a pool thread and hands each chunk the engine supplies to the consumer. Two events form a
 * handshake. The engine callback waits until the consumer has used up the previous chunk, stores
 * the new chunk and signals that data is available, while MoveNext waits for that signal once its
 * current chunk is exhausted. When the filtering pass ends, the worker marks the iteration
 * completed and releases the waiting consumer. The instance is its own enumerator, so it can be
 * enumerated only once and Reset is not supported.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

namespace Brimeto.Sde;

public sealed class SdeCloudIterator : IEnumerator<CustomFilterPoint>, IEnumerable<CustomFilterPoint>
{
    private readonly Cloud _pointCloud;
    private readonly SdePointSource _pointSource;
    private readonly FilterCustom _filterCustom;
    private readonly ManualResetEventSlim _dataAvailable;
    private readonly ManualResetEventSlim _dataConsumed;
    private readonly ManualResetEventSlim _workerCompleted;

    private CustomFilterPoint[]? _currentItems;
    private long _currentCount;
    private int _currentIndex;
    private bool _cancellationRequested;
    private bool _completed;

    public SdeCloudIterator(Cloud pointCloud, SdePointSource pointSource = SdePointSource.None)
    {
        _pointCloud = pointCloud ?? throw new ArgumentNullException(nameof(pointCloud));
        _pointSource = pointSource;

        _dataAvailable = new ManualResetEventSlim(false);
        // Starts set so that the first callback does not wait for a consumer.
        _dataConsumed = new ManualResetEventSlim(true);
        _workerCompleted = new ManualResetEventSlim(false);

        _filterCustom = new FilterCustom(NativeCallback);
        // For an empty cloud no worker is started and the iterator is complete from the start.
        if (pointCloud.PointCount == 0)
        {
            _completed = true;
            _dataConsumed.Set();
            _workerCompleted.Set();
            return;
        }
        _ = ThreadPool.UnsafeQueueUserWorkItem(ThreadPoolWorkItem, null);
    }

    public CustomFilterPoint Current { get; private set; }

    object IEnumerator.Current => Current;

    public bool MoveNext()
    {
        if (_currentIndex >= _currentCount)
        {
            // Example: with a 500-point chunk, indexes 0 to 499 are served directly, and the 501st
            // call waits for the next chunk.
            if (WaitForNativeCallback() == false) { return false; }
        }

        var item = _currentItems![_currentIndex++];
        Current = item;
        return true;
    }

    private bool WaitForNativeCallback()
    {
        // A chunk stored after MoveNext looked, or just before the pass completed, is served
        // first.
        if (_completed) return _currentIndex < _currentCount;

        // Resetting before setting _dataConsumed keeps an earlier signal from ending the wait too
        // soon. The callback then stores the next chunk and sets _dataAvailable.
        _dataAvailable.Reset();
        if (_currentIndex < _currentCount) return true;
        _dataConsumed.Set();
        _dataAvailable.Wait();
        return _currentIndex < _currentCount;
    }

    private SdeCallbackResult NativeCallback(CustomFilterPoint[] chunk, long chunkFillCount)
    {
        if (_cancellationRequested)
        {
            return SdeCallbackResult.UserRequest;
        }

        _dataConsumed.Wait();
        _currentItems = chunk;
        _currentIndex = 0;
        _currentCount = chunkFillCount;

        // An empty chunk leaves _dataConsumed set, so the consumer keeps waiting and the next
        // callback proceeds at once.
        if (chunkFillCount > 0)
        {
            _dataConsumed.Reset();
            _dataAvailable.Set();
        }

        return _cancellationRequested == false
            ? SdeCallbackResult.Success
            : SdeCallbackResult.UserRequest;
    }

    public void Reset() => throw new System.NotSupportedException();

    public IEnumerator<CustomFilterPoint> GetEnumerator() => this;

    IEnumerator IEnumerable.GetEnumerator() => this;

    private void ThreadPoolWorkItem(object? obj)
    {
        try
        {
            using var filteredCloud = new Cloud(_pointCloud, _filterCustom, _pointSource, out Cloud filteredCloudOut);
            filteredCloudOut.Dispose(); 
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex);
        }
        finally
        {
            _completed = true;
            _dataAvailable.Set();
            _workerCompleted.Set();
        }
    }

    #region IDisposable

    void IDisposable.Dispose()
    {
        // The cancellation flag makes later callbacks return UserRequest. Setting both events
        // releases any thread blocked in the handshake, and the events and the filter are
        // disposed only once the worker has ended the filtering pass.
        _cancellationRequested = true;
        _completed = true;
        _dataConsumed.Set();
        _dataAvailable.Set();
        _currentItems = null;

        _workerCompleted.Wait();
        _dataAvailable.Dispose();
        _dataConsumed.Dispose();
        _filterCustom.Dispose();
    }

    #endregion
}
