/*
 * Builds render lists synchronously on the caller's thread and hands them to the renderer in
 * order. When a request mixes RenderingOrder 0 and 1 items, a list holding only the order-1 models
 * is queued first, followed by the full list. GetRenderList limits the queue to two lists. It then
 * runs a countdown, the initial loading phase, during which it keeps returning the head without
 * removing it; after that it advances one list per call. Reinitialize restarts the countdown with
 * a shorter value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Brimeto.Sde;

namespace Brimeto.Rw.Wpf.SdeViewer.Internal;

internal class SdeFastRenderListManager : ISdeRenderListManager
{
    private static readonly ILog Logger = LogManager.GetLogger(nameof(SdeFastRenderListManager));

    private readonly Queue<List> _renderingQueue;
    /// <summary>
    /// Counts GetRenderList calls left in the initial loading phase: 6 after construction and 4
    /// after Reinitialize.
    /// </summary>
    private int _initialLoadingPhase = 6;

    private readonly object _lock = new();

    public SdeFastRenderListManager()
    {
        _renderingQueue = new Queue<List>(3);
    }

    public void Reinitialize()
    {
        _initialLoadingPhase = 4;
    }

    public long ScanPointsOnDisplay { get; private set; }

    public List GetRenderList(out bool updatesAreQueued)
    {
        lock (_lock)
        {
            // Keeps at most the two newest lists, for example the partial and full lists from one
            // mixed request.
            while (_renderingQueue.Count > 2)
            {
                _renderingQueue.Dequeue();
            }

            if (_renderingQueue.Count == 0)
            {
                updatesAreQueued = false;
                ScanPointsOnDisplay = 0;
                return new List();
            }

            if (_initialLoadingPhase > 0)
            {
                // During the phase between rendering lower and higher priorities there is no need to initial loading.
                if (_renderingQueue.Count == 1)
                {
                    Logger.Debug("Initial loading useless, skip it");
                    _initialLoadingPhase = 0;
                    updatesAreQueued = false;
                    var only = _renderingQueue.Peek();
                    ScanPointsOnDisplay = only.PointCount;
                    return only;
                }

                Logger.DebugFormat("Initial Loading {0}", _initialLoadingPhase);
                // Each call uses up one step. With two lists queued and a value of 6, the next six
                // calls return the head (the order-1 list) and report updates as queued.
                _initialLoadingPhase--;
                updatesAreQueued = true;
                var result = _renderingQueue.Peek();
                ScanPointsOnDisplay = result.PointCount;
                return result;
            }

            // Dequeue hands out the older list and leaves the newer one. On the next call Count is
            // 1, so that list is only peeked and stays in the queue.
            if (_renderingQueue.Count > 1)
            {
                updatesAreQueued = true;
                var older = _renderingQueue.Dequeue();
                ScanPointsOnDisplay = older.PointCount;
                return older;
            }

            updatesAreQueued = false;
            var queued = _renderingQueue.Peek();
            ScanPointsOnDisplay = queued.PointCount;
            return queued;
        }
    }

    public void QueueUpdateTask(SdeRenderModel[] items)
    {
        lock (_lock)
        {
            // Empty or null input replaces everything at once with a single empty list.
            if (items == null || items.Length == 0)
            {
                _renderingQueue.Clear();
                _renderingQueue.Enqueue(new List());
                return;
            }

            if (HasMixedRenderingPriorities(items))
            {
                // Given the check in HasMixedRenderingPriorities, RenderingOrder > 0 means order 1
                // here.
                var lower = new List(items.Where(w => w.RenderingOrder > 0).Select(s => s.SdeModel));
                _renderingQueue.Enqueue(lower);
            }

            var selection = new List(items.Select(s => s.SdeModel));
            _renderingQueue.Enqueue(selection);
        }
    }

    /// <summary>
    /// Returns true as soon as both order 0 and order 1 have been seen. Any other order throws
    /// NotSupportedException, but only if it is reached before a mix is found; for example, orders
    /// [1, 1, 0, 5] return true at the 0 without ever reaching the 5.
    /// </summary>
    private static bool HasMixedRenderingPriorities(IEnumerable<SdeRenderModel> items)
    {
        int orderZero = 0;
        int orderOne = 0;
        foreach (var item in items)
        {
            switch (item.RenderingOrder)
            {
                case 0:
                    if (orderOne > 0)
                    {
                        return true;
                    }
                    orderZero++;
                    break;
                case 1:
                    if (orderZero > 0)
                    {
                        return true;
                    }
                    orderOne++;
                    break;
                default:
                    throw new NotSupportedException(item.RenderingOrder.ToString());
            }
        }

        return orderZero > 0 && orderOne > 0;
    }
}
