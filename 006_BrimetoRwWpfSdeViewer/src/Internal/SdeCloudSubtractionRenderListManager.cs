/*
 * Builds render lists on thread-pool threads. When scan clouds (Default source) arrive together
 * with external clouds (Co2A, Co2R or FrxB), each scan cloud is replaced by a model that subtracts
 * the merged external clouds from it. QueueUpdateTask stores the input and schedules one worker
 * per call. A worker gives up when a newer request is already waiting, and publishes its list only
 * if no later task id was handed out while it was building. GetRenderList, called by the renderer,
 * discards all but the newest published list. Queue and counter access goes through _lock, while
 * the subtraction itself is serialized by a static lock shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Brimeto.Sde;

namespace Brimeto.Rw.Wpf.SdeViewer.Internal;

internal class SdeCloudSubtractionRenderListManager : ISdeRenderListManager
{
    private static readonly ILog Logger = LogManager.GetLogger(nameof(SdeCloudSubtractionRenderListManager));
    /// <summary>
    /// Static, so only one subtraction runs at a time across every instance of this manager.
    /// </summary>
    private static readonly object SDECloudSubtractionLock = new();
    private readonly Queue<List> _renderingQueue;
    private readonly Queue<SdeRenderModel[]> _taskQueue;

    private readonly object _lock = new();
    /// <summary>
    /// Number of scheduled workers that have not finished yet; a value above zero is reported to
    /// the renderer as pending updates.
    /// </summary>
    private int _activeTasks;
    /// <summary>
    /// Incremented each time a worker takes a request; a worker whose id is no longer the latest
    /// discards its result.
    /// </summary>
    private int _taskId;

    public SdeCloudSubtractionRenderListManager()
    {
        _taskQueue = new Queue<SdeRenderModel[]>(2);
        _renderingQueue = new Queue<List>(2);

        // Seeded with an empty list so that Peek in GetRenderList always has something to return
        // before the first worker finishes.
        _renderingQueue.Enqueue(new List());
    }

    public long ScanPointsOnDisplay { get; private set; }

    public List GetRenderList(out bool updatesAreQueued)
    {
        lock (_lock)
        {
            // Older published lists are dropped so that only the newest remains; at least one is
            // always left.
            while (_renderingQueue.Count > 1)
            {
                _renderingQueue.Dequeue();
            }

            updatesAreQueued = _activeTasks > 0;
            var result = _renderingQueue.Peek();
            ScanPointsOnDisplay = result.PointCount;
            return result;
        }
    }

    public void Reinitialize()
    {
    }

    public void QueueUpdateTask(SdeRenderModel[] items)
    {
        lock (_lock)
        {
            _taskQueue.Enqueue(items);
            _activeTasks++;
        }

        // Workers dequeue in FIFO order, so each one takes the oldest pending request rather than
        // the one passed here.
        System.Threading.ThreadPool.QueueUserWorkItem(ThreadPoolWorkCallback);
    }

    private void ThreadPoolWorkCallback(object? state)
    {
        // The delay gives rapid successive calls time to enqueue. For example, if three requests
        // arrive within 50 ms, the first two workers find a later item still queued and return,
        // and only the third builds a list.
        System.Threading.Thread.Sleep(50);
        SdeRenderModel[] renderModels;
        int taskId;
        List rendering;

        lock (_lock)
        {
            renderModels = _taskQueue.Dequeue();
            taskId = ++_taskId;
            if (_taskQueue.Count > 0)
            {
                _activeTasks--;
                return; // Skip, since another rendering update is pending
            }
        }

        try
        {
            rendering = CreateRenderingList(renderModels, taskId);
        }
        catch (Exception ex)
        {
            // A failed build publishes an empty list, provided this task is still the latest,
            // instead of leaving the previous list on screen.
            rendering = new List();
            Logger.Error($"Update[{taskId}] failed", ex);
        }

        lock (_lock)
        {
            _activeTasks--;
            // A later worker received a higher id while this one was building, so this result is
            // out of date.
            if (_taskId != taskId)
            {
                return; // Skip, since another rendering update is already queued
            }
            // Null comes from the stale-task check inside CreateRenderingList.
            if (rendering is not null)
            {
                _renderingQueue.Enqueue(rendering);
            }
        }
    }

    /// <summary>
    /// Splits the models by source. An unknown source throws NotSupportedException, which the
    /// worker catches and logs. External models are always appended after the scan models, in both
    /// branches.
    /// </summary>
    private List CreateRenderingList(SdeRenderModel[] renderModels, int taskId)
    {
        if (renderModels == null || renderModels.Length == 0)
        {
            return new List();
        }

        var clouds = new List<SdeRenderModel>(renderModels.Length);
        var externals = new List<SdeRenderModel>(renderModels.Length);
        foreach (var renderModel in renderModels)
        {
            var source = renderModel.Source;
            switch (source)
            {
                case SdeRenderSource.Default:
                    clouds.Add(renderModel);
                    break;

                case SdeRenderSource.Co2A:
                case SdeRenderSource.Co2R:
                case SdeRenderSource.FrxB:
                    externals.Add(renderModel);
                    break;

                default:
                    throw new NotSupportedException(renderModel.Source.ToString());
            }
        }

        var renderList = new List();

        // Subtraction only happens when both groups are present; otherwise the scan models are
        // used unchanged.
        if (externals.Count == 0 || clouds.Count == 0)
        {
            clouds.ForEach(item => renderList.Add(item.SdeModel));
        }
        else
        {
            lock (SDECloudSubtractionLock)
            {
                // Checked again after acquiring the static lock, because waiting for another
                // subtraction may have let a newer request arrive.
                if (taskId != _taskId)
                {
                    return null; // Skip, since another rendering update is already queued
                }

                // All external point sets are merged into one cloud so that each scan cloud is
                // subtracted against it only once.
                var externalMergedCloud = new Cloud(externals.Select(s => s.SdePointSet));
                var subOp = new SdeCloudSubtractionOperator
                {
                    RecomputeBoundingBox = false
                };

                foreach (var source in clouds)
                {
                    // The subtracted cloud is wrapped in a new Model, so the source's colour mode,
                    // blending and point size are copied across explicitly.
                    var model = new Model(new Cloud(new Cloud(new IMergeablePointSet[] { source.SdePointSet }), externalMergedCloud, subOp));
                    model.SetColorMode(source.ColorMode);
                    model.SetBlending(source.Brightness, source.Contrast, source.BlendingFactor);
                    model.SetPointSize((SdePointSize)source.ScanPointSize);
                    renderList.Add(model);
                }
            }
        }

        externals.ForEach(item => renderList.Add(item.SdeModel));
        return renderList;
    }
}
