/*
 * Lets the SDE point engine call back for each chunk of points. The callback transforms every raw
 * X/Y/Z point into a chainage-based point, marks it inside or outside through the predicate,
 * writes that flag back into the engine's point list, and queues the transformed chunk. A
 * long-running background task drains the queue and hands each chunk to the post-processing
 * action, so post-processing does not hold up the engine. CompletePostProcessingAsync ends the
 * queue and returns that task, and Delete ends and disposes the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Core.InversePointCloudTransform;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Core.CollisionTesting;

/// <summary>
///     Custom SDE filter that classifies points and post-processes them in a background task
/// </summary>
public class SdeCustomFilter : FilterCustom
{
    private readonly Task _task;
    private readonly Action<Point2DWithLocalChainage[], bool[]> _postProcessing;
    private readonly SdeFilterCallback2 _callback;

    public SdeCustomFilter(
        Func<double, double, double, Point2DWithLocalChainage> transform,
        Predicate<Point2DWithLocalChainage> filter,
        Action<Point2DWithLocalChainage[], bool[]> postProcessing,
        CancellationToken ct) 
        : this(new SdeFilterCallback2(transform, filter, ct))
    {
        _postProcessing = postProcessing;
        // The task starts only after _postProcessing is assigned, so the consumer never runs
        // without it. It blocks on the queue until chunks arrive or adding is completed.
        _task = Task.Factory.StartNew(() => RunProcessingInBackgroundTask(ct), TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// The chained constructor creates the callback first so that the base class receives its
    /// delegate and the queue exists before the consumer task starts.
    /// </summary>
    internal SdeCustomFilter(SdeFilterCallback2 callback) 
        : base(new CustomFilterDelegate(callback.SdeCallback))
    {
        _callback = callback;
    }

    /// <summary>
    ///     Completes the internal producer-consumer queue and waits for any remaining elements to the
    ///     processed by the background consuming task.
    /// </summary>
    public Task CompletePostProcessingAsync()
    {
        var queue = _callback.PostProcessingQueue;
        if (queue != null)
        {
            // After CompleteAdding, the consumer loop ends once the queue is drained, so awaiting
            // the returned task waits for every chunk already queued.
            queue.CompleteAdding();
            return _task;
        }
        return Task.CompletedTask;
    }

    private void RunProcessingInBackgroundTask(CancellationToken ct)
    {
        try
        {
            // GetConsumingEnumerable blocks between chunks. It ends when adding is completed and
            // the queue is empty, and it throws when the token is cancelled.
            foreach (var res in _callback.PostProcessingQueue.GetConsumingEnumerable(ct))
            {
                _postProcessing(res.Points, res.IsInside);
            }
        }
        catch (OperationCanceledException)
        {
            // no action, no exception. thanks.
        }
    }

    protected override void Delete()
    {
        base.Delete();

        var queue = _callback.PostProcessingQueue;
        queue.CompleteAdding();
        queue.Dispose();
    }

    internal class SdeFilterCallback2
    {
        private readonly Func<double, double, double, Point2DWithLocalChainage> _transform;
        private readonly Predicate<Point2DWithLocalChainage> _filter;
        private readonly CancellationToken _cancellationToken;

        internal SdeFilterCallback2(
            Func<double, double, double, Point2DWithLocalChainage> transform, 
            Predicate<Point2DWithLocalChainage> filter,
            CancellationToken ct)
        {
            _transform = transform;
            _filter = filter;
            _cancellationToken = ct;
            PostProcessingQueue = new BlockingCollection<CustomFilterPostProcessingItem>();
        }

        internal BlockingCollection<CustomFilterPostProcessingItem> PostProcessingQueue { get; }

        /// <summary>
        /// The engine calls this once per chunk with count valid entries. pointList is changed in
        /// place, which is how the engine learns which points passed the filter.
        /// </summary>
        internal SdeCallbackResult SdeCallback(CustomFilterPoint[] pointList, long count)
        {
            // treat cancellation
            if (_cancellationToken.IsCancellationRequested)
            {
                // tell remall to abort
                return SdeCallbackResult.SdeCancelPointSet;
            }

            // Fresh arrays are made for each chunk because they pass to the queue and are read
            // later by the consumer on another thread.
            var points = new Point2DWithLocalChainage[count];
            var isInside = new bool[count];
            // isInside starts all false, so only points that pass the predicate need an explicit
            // true.
            for (var i = 0; i < count; i++)
            {
                var p = pointList[i]; // even small structs are more efficient as local vars due to reference mechanics
                points[i] = _transform(p.X, p.Y, p.Z);
                if (_filter(points[i]))
                {
                    isInside[i] = true;
                    pointList[i].IsTrue = SdeBool.True;
                }
                else
                {
                    pointList[i].IsTrue = SdeBool.False;
                }
            }
            
            // transfer result to the background post-processing task
            PostProcessingQueue.Add(new CustomFilterPostProcessingItem(points, isInside));

            // check cancellation again after the expensive work
            return _cancellationToken.IsCancellationRequested
                // tell remall to abort
                ? SdeCallbackResult.SdeCancelPointSet
                // more pointsets to process
                : SdeCallbackResult.SdeTrue;
        }
    }
        
    internal class CustomFilterPostProcessingItem
    {
        public CustomFilterPostProcessingItem(
            Point2DWithLocalChainage[] points,
            bool[] isInside)
        {
            // The two arrays must stay index-aligned, since IsInside[i] describes Points[i] for
            // the post-processing action.
            if (points.Length != isInside.Length)
            {
                throw new ArgumentException(points.Length + " " + isInside.Length);
            }
            Points = points;
            IsInside = isInside;
        }
            
        public Point2DWithLocalChainage[] Points { get; }

        public bool[] IsInside { get; }
    }
}
