/*
 * Tests merged point sets against a clearance profile along one section of the primary track.
 * PrepareTrackPartitionsAsync must run first: it builds the shared inverse transform cache and the
 * source cloud, and returns local chainage breakpoints. Each RunPartialCollisionTestAsync call,
 * given two consecutive breakpoints, first filters the cloud with an oriented box around the
 * profile. It then transforms each point into lateral, height and chainage, and tests it against
 * the profile. Inside points flow to one shared result generator, which AllCollisionItems and
 * CollisionClusters read from.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.InversePointCloudTransform;
using Brimeto.Sde;
using Logger = log4net.ILog;

namespace Brimeto.Rw.GedoScan2.Core.CollisionTesting;

public class CollisionTest
{
    private static readonly Logger Logger = log4net.LogManager.GetLogger(typeof(CollisionTest));
    private readonly IMergeablePointSet[] _sourcePoints;
    private readonly BSplineTrack _primaryTrack;
    private readonly double _internalStartStation;
    private readonly double _internalEndStation;
    private readonly IClearanceProfile _sharedClearanceProfile;
    private readonly bool _cloudCache;
    private readonly IProgress<int> _progressCallback;
    private readonly CancellationToken _cancellationToken;
    private readonly CollisionTestResultGenerator _postProcessor;
    private InverseAffineTransformCache? _sharedTransformCache;
    private Cloud? _sourceCloud;
    /// <summary>
    /// Local chainage range set by PrepareTrackPartitionsAsync from the transform cache; it is used
    /// for progress percentages and for the per-point chainage check.
    /// </summary>
    private double _localStartChainage;
    private double _localEndChainage;
    /// <summary>
    /// Tolerance passed to the oriented box computation around the profile.
    /// </summary>
    private const double ClearanceProfileBoxTolerance = 0.005;

    public CollisionTest(IMergeablePointSet[] pointSets, BSplineTrack primaryTrack, double internalStartStation, double internalEndStation, IClearanceProfile sharedClearanceProfile, bool cloudCache, IProgress<int> progressCallback, CancellationToken cancellationToken)
    {
        _sourcePoints = pointSets;
        _primaryTrack = primaryTrack;
        _internalStartStation = internalStartStation;
        _internalEndStation = internalEndStation;
        _sharedClearanceProfile = sharedClearanceProfile;
        _cloudCache = cloudCache;
        _progressCallback = progressCallback;
        _cancellationToken = cancellationToken;

        // One generator serves every partial run, so results accumulate across all partitions.
        _postProcessor = new CollisionTestResultGenerator(sharedClearanceProfile, primaryTrack);
    }

    public CollisionTestResultItem[] AllCollisionItems => _postProcessor.Results;

    /// <summary>
    /// Clusters are rebuilt from AllCollisionItems on every read.
    /// </summary>
    public CollisionTestResultItem[] CollisionClusters => CollisionTestResultItem.CreateClusters(AllCollisionItems).ToArray();

    public async Task<double[]> PrepareTrackPartitionsAsync(double partLength)
    {
        var sw = Stopwatch.StartNew();
        
        // The cache is built before the partitions because it supplies the local start and end
        // stations.
        _sharedTransformCache = await CreateTransformCacheAsync(_primaryTrack, _internalStartStation, _internalEndStation).ConfigureAwait(false);

        try
        {
            // On cancellation an empty array is returned; the cache is already set but the source
            // cloud stays null, so later partial runs throw.
            _sourceCloud = await Task.Run(() => new Cloud(_sourcePoints), _cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            Logger.Warn("Cancellation requested");
            return Array.Empty<double>();
        }

        _localStartChainage = _sharedTransformCache.LocalStartStation;
        _localEndChainage = _sharedTransformCache.LocalEndStation;

        // Generate track partitions
        var trackPartitions = new List<double>();
        // Requires a positive partLength and a start below the end; otherwise the loop never ends,
        // or the list stays empty and the [^1] index throws. Example: local range 0 to 25.5 with
        // length 10 gives 0, 10, 20.
        for (var chainage = _localStartChainage; chainage < _localEndChainage; chainage += partLength)
        {
            trackPartitions.Add(chainage);
        }

        // Adjust the last partition to match the endChainage
        var lastPartitionEnd = trackPartitions[^1];
        // Continuing the example: the tail 25.5 − 20 = 5.5 is at least 1, so 25.5 is appended (0,
        // 10, 20, 25.5). With an end of 20.5, the tail of 0.5 replaces 20, giving 0, 10, 20.5 so
        // no part is shorter than 1.
        if (_localEndChainage - lastPartitionEnd < 1.0 && trackPartitions.Count > 1)
        {
            trackPartitions[^1] = _localEndChainage;  // Adjust the last value to be exactly endChainage
        }
        else
        {
            trackPartitions.Add(_localEndChainage);   // Add endChainage as the final partition
        }

        sw.Stop();

        Logger.DebugFormat("Prepared {0} track partitions of length {1} in {2}", trackPartitions.Count, partLength, sw.Elapsed);
        return trackPartitions.ToArray();
    }

    private static Task<InverseAffineTransformCache> CreateTransformCacheAsync(BSplineTrack track, double internalStartStation, double internalEndStation)
    {
        return Task.Factory.StartNew(() => new InverseAffineTransformCache(track, internalStartStation, internalEndStation), TaskCreationOptions.LongRunning);
    }

    private static Task<OrientedBoundingBox3D> CreateOrientedBoundingBoxAsync(BSplineTrack track, double localFrom, double localTo, IClearanceProfile profile, double tolerance)
    {
        var fromInfo = track.EvaluateAtLocalStation(localFrom);
        var toInfo = track.EvaluateAtLocalStation(localTo);
        return Task.Factory.StartNew(() => profile.ComputeOientedBoundingBoxAlongTrack(track, (ILocalTrackInfo)fromInfo, (ILocalTrackInfo)toInfo, tolerance), TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Returns null when cancelled, when the source is empty or when nothing collides; otherwise it
    /// returns a cloud of the colliding points.
    /// </summary>
    public async Task<Cloud?> RunPartialCollisionTestAsync(double localStartChainage, double localEndChainage)
    {
        if (_sharedTransformCache is null || _sourceCloud is null)
        {
            throw new InvalidOperationException("transform cache not prepared (PrepareTrackPartitionsAsync)");
        }

        if (_cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        // report progress (pre)
        var progress = 100.0 * (localStartChainage - _localStartChainage) / (_localEndChainage - _localStartChainage);
        _progressCallback.Report((int)progress);

        // parameters
        var orientedBoundingBox3D = await CreateOrientedBoundingBoxAsync(_primaryTrack, localStartChainage, localEndChainage, _sharedClearanceProfile, ClearanceProfileBoxTolerance)
            .ConfigureAwait(false);

        var filterSource = _cloudCache ? SdePointSource.SDE_PS_SRC_CLOUD_CACHE : SdePointSource.SDE_PS_SRC_CLOUD_FILE;
            
        // The box filter runs first as a coarse spatial cut, so the custom filter only transforms
        // and tests points near this partition.
        using var filterByBox = SdeFactory.CreateFilterByBox(orientedBoundingBox3D.Origin.ToArray(), orientedBoundingBox3D.Axis1.ToArray(), orientedBoundingBox3D.Axis2.ToArray(), orientedBoundingBox3D.Axis3.ToArray());
        using var collisionFilter = new SdeCustomFilter(TransformPoint,
            p => FilterPredicate(p) && p.LocalChainage >= localStartChainage && (p.LocalChainage < localEndChainage || localEndChainage >= _localEndChainage),
            _postProcessor.Callback, _cancellationToken);
        var collisionFilters = new Filter[] { filterByBox, collisionFilter };

        var collisionCloud = await ComputeCollisionCloudAsync(collisionFilters, filterSource).ConfigureAwait(false);

        // Awaited before the final progress report, so the generator has received this partition's
        // points by the time the method returns.
        await collisionFilter.CompletePostProcessingAsync().ConfigureAwait(false);

        // report progress (post)
        progress = 100.0 * (localEndChainage - _localStartChainage) / (_localEndChainage - _localStartChainage);
        _progressCallback.Report((int)progress);

        return collisionCloud;
    }

    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private Point2DWithLocalChainage TransformPoint(double x, double y, double z)
    {
        // The null-forgiving cache access relies on RunPartialCollisionTestAsync having checked
        // that PrepareTrackPartitionsAsync ran.
        return _sharedTransformCache!.Transform(new Point3D(x, y, z));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool FilterPredicate(Point2DWithLocalChainage p)
    {
        var chainage = p.LocalChainage;
        // The chainage check uses the whole section's range, not the partition's; the caller's
        // predicate limits points to the current partition.
        if (chainage < _localStartChainage || chainage > _localEndChainage)
        {
            return false;
        }

        return _sharedClearanceProfile.IsPointInside(p.Lateral, p.Height, chainage);
    }

    /// <summary>
    /// Writes each point's distance to the profile into InspectionDistance, in place. n must not
    /// exceed the array length. It returns STOP_FILTER for both a null array and a full pass.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SdeCallbackResult ColorizeCallback(InspectedPoint[] points, long n)
    {
        if (points is null)
        {
            return SdeCallbackResult.SDE_CBR_STOP_FILTER;
        }

        for (var i = 0; i < n; ++i)
        {
            var point = points[i];
            var transformed = TransformPoint(point.X, point.Y, point.Z);
            var distanceToProfile = _sharedClearanceProfile.ComputeDistanceToProfile(transformed.Lateral, transformed.Height, transformed.LocalChainage);
            points[i].InspectionDistance = distanceToProfile;
        }

        return SdeCallbackResult.SDE_CBR_STOP_FILTER;
    }

    private async Task<Cloud?> ComputeCollisionCloudAsync(Filter[] filters, SdePointSource filterSource)
    {
        var sourceCloud = this._sourceCloud!;
        // With the cloud cache the count is an estimate; a zero count skips the filtering
        // entirely.
        var pointCount = _cloudCache ? CloudCacheTools.EstimateCloudCachePointCount(sourceCloud) : sourceCloud.PointCount;
        if (pointCount == 0)
        {
            // source cloud is empty, no collision will be found
            return null;
        }

        var outerCloud = default(Cloud);
        // Only the filtered cloud is kept; the second cloud from the out parameter is disposed
        // straight away.
        var filteredCloud = await Task.Factory.StartNew(() => new Cloud(sourceCloud, filters, filterSource, out outerCloud), TaskCreationOptions.LongRunning)
            .ConfigureAwait(false);
        outerCloud?.Dispose();

        if (filteredCloud == null)
        {
            return null;
        }

        // An empty result is disposed and reported as null, the same as when no cloud was
        // produced.
        if (filteredCloud.PointCount == 0)
        {
            filteredCloud.Dispose();
            return null;
        }

        return filteredCloud;
    }
}
