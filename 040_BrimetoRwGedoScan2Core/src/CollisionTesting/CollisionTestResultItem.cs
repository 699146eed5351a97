/*
 * Holds the collision count, the deepest collision and its chainage for one chainage interval of a
 * scan, and merges such intervals into clusters. An item starts from the two-argument constructor
 * with its peak at the interval midpoint. AddCollision raises the count and moves the peak to each
 * deeper point. FixChainage later evaluates the track at the interval ends and the peak to attach
 * internal and global stations. CreateClusters walks the items in order, groups runs whose
 * boundaries touch, and folds each run into one item that spans the whole run, while the JSON
 * constructor restores every value at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core.InversePointCloudTransform;

namespace Brimeto.Rw.GedoScan2.Core.CollisionTesting;

/// <summary>
///     Stores the results of the collision test in a certain interval
/// </summary>
public sealed class CollisionTestResultItem
{
    /// <summary>
    ///     Creates a CollisionTestResult for the specified interval.  
    ///     This constructor is required to restore instances from JSON.
    /// </summary>
    /// <param name="rasterLocalChainageFrom">left interval boundary</param>
    /// <param name="rasterLocalChainageTo">right intervall boundary</param>
    /// <param name="peakLocalChainage">center / max collision local chainage</param>
    /// <param name="numberCollisions">number of collisions</param>
    /// <param name="collisionDepth">maximum collision depth</param>
    /// <param name="hasInternalStation">whether the internal stations are defined</param>
    /// <param name="rasterStartInternalStation">internal station start</param>
    /// <param name="rasterEndInternalStation">internal station end</param>
    /// <param name="peakInternalStation">internal station peak</param>
    /// <param name="rasterStartGlobalStation">global station start</param>
    /// <param name="rasterEndGlobalStation">global station end</param>
    /// <param name="peakGlobalStation">global station peak</param>
    [JsonConstructor]
    public CollisionTestResultItem(
        double rasterLocalChainageFrom,
        double rasterLocalChainageTo,
        double peakLocalChainage,
        int numberCollisions,
        double collisionDepth,
        bool hasInternalStation,
        double rasterStartInternalStation,
        double rasterEndInternalStation,
        double peakInternalStation,
        Station rasterStartGlobalStation,
        Station rasterEndGlobalStation,
        Station peakGlobalStation
    )
    {
        RasterLocalChainageFrom = rasterLocalChainageFrom;
        RasterLocalChainageTo = rasterLocalChainageTo;
        PeakLocalChainage = peakLocalChainage;
        NumberCollisions = numberCollisions;
        CollisionDepth = collisionDepth;
        HasInternalStation = hasInternalStation;
        RasterStartInternalStation = rasterStartInternalStation;
        RasterEndInternalStation = rasterEndInternalStation;
        PeakInternalStation = peakInternalStation;
        RasterStartGlobalStation = rasterStartGlobalStation;
        RasterEndGlobalStation = rasterEndGlobalStation;
        PeakGlobalStation = peakGlobalStation;
    }

    /// <summary>
    ///     Creates a CollisionTestResult for the specified interval.  
    /// </summary>
    /// <param name="rasterFrom">left interval boundary</param>
    /// <param name="rasterTo">right intervall boundary</param>
    public CollisionTestResultItem(double rasterFrom, double rasterTo)
    {
        RasterLocalChainageFrom = rasterFrom;
        RasterLocalChainageTo = rasterTo;
        // Until a deeper collision arrives, the peak sits at the interval midpoint; e.g. 10.0 to
        // 10.5 gives 10.25. CollisionDepth starts at 0, so only a depth above zero moves the peak
        // away from the midpoint.
        PeakLocalChainage = (rasterFrom + rasterTo) / 2;
    }

    /// <summary>
    /// The station values live in separate backing fields so the getters below can hide them while
    /// HasInternalStation is false, or fall back from global to internal stations.
    /// </summary>
    private double _rasterStartInternalStation;
    private double _rasterEndInternalStation;
    private double _peakInternalStation;
    private Station _rasterStartGlobalStation;
    private Station _rasterEndGlobalStation;
    private Station _peakGlobalStation;

    /// <summary>
    ///     Max collision depth of points in this range
    /// </summary>
    public double CollisionDepth { get; private set; }

    /// <summary>
    ///     The local chainage where the max collision depth is achieved
    /// </summary>
    public double PeakLocalChainage { get; private set; }

    /// <summary>
    ///     Size of the interval
    /// </summary>
    [JsonIgnore]
    public double RasterSize => RasterLocalChainageTo - RasterLocalChainageFrom;

    /// <summary>
    ///     Left interval boundary
    /// </summary>
    public double RasterLocalChainageFrom { get; }

    /// <summary>
    ///     Right interval boundary
    /// </summary>
    public double RasterLocalChainageTo { get; }

    /// <summary>
    ///     Number of points in this range that are outside of the reference frame
    /// </summary>
    public int NumberCollisions { get; private set; }

    /// <summary>
    ///     Wether the internal (Alignmentstation) properties are specified
    /// </summary>
    public bool HasInternalStation { get; set; }

    /// <summary>
    ///     Internal station at the start of the interval
    /// </summary>
    public double RasterStartInternalStation
    {
        // Returns 0 while HasInternalStation is false, so a value set before the flag is raised
        // stays hidden; the two internal-station getters below follow the same rule.
        get => HasInternalStation ? _rasterStartInternalStation : default;
        set => _rasterStartInternalStation = value;
    }

    /// <summary>
    ///     Internal station at the end of the interval
    /// </summary>
    public double RasterEndInternalStation
    {
        get => HasInternalStation ? _rasterEndInternalStation : default;
        set => _rasterEndInternalStation = value;
    }

    /// <summary>
    ///     Internal station at the point of collision
    /// </summary>
    public double PeakInternalStation
    {
        get => HasInternalStation ? _peakInternalStation : default;
        set => _peakInternalStation = value;
    }

    /// <summary>
    ///     Global station at the start of the interval
    /// </summary>
    public Station RasterStartGlobalStation
    {
        // A default Station counts as unset, and the getter then builds a Station from the
        // internal station. That internal station is itself 0 while HasInternalStation is false,
        // so an unfixed item reports a station built from 0.
        get => !_rasterStartGlobalStation.Equals(default) ? _rasterStartGlobalStation : new Station(RasterStartInternalStation);
        set => _rasterStartGlobalStation = value;
    }

    /// <summary>
    ///     Global station at the end of the interval
    /// </summary>
    public Station RasterEndGlobalStation
    {
        get => !_rasterEndGlobalStation.Equals(default) ? _rasterEndGlobalStation : new Station(RasterEndInternalStation);
        set => _rasterEndGlobalStation = value;
    }

    /// <summary>
    ///     Global station at the point of collision
    /// </summary>
    public Station PeakGlobalStation
    {
        get => !_peakGlobalStation.Equals(default) ? _peakGlobalStation : new Station(PeakInternalStation);
        set => _peakGlobalStation = value;
    }

    /// <summary>
    ///     Registers the collision of the given point in this instance.
    /// </summary>
    /// <param name="p">point in collision</param>
    /// <param name="depth">collision depth of the point</param>
    public void AddCollision(Point2DWithLocalChainage p, double depth)
    {
        // Every registered point is counted, whatever its depth; only the peak tracking below
        // depends on the depth.
        NumberCollisions++;
        // The comparison is strictly greater, so on equal depth the earlier point keeps the peak,
        // and depths of zero or below only raise the count.
        if (depth > CollisionDepth)
        {
            CollisionDepth = depth;
            PeakLocalChainage = p.LocalChainage;
        }
    }

    /// <summary>
    ///     Tests whether the intervals of two collision results
    ///     touch each other
    /// </summary>
    /// <param name="other">other collision test result to test neighborship</param>
    /// <returns>whether one interval ends where the other one starts</returns>
    public bool IsNeighborOf(CollisionTestResultItem other)
    {
        if (other == null)
        {
            return false;
        }

        // Touching is tested in both directions with a 1e-10 tolerance so that computed raster
        // boundaries still match. E.g. [10.0, 10.5] and [10.5, 11.0] are neighbours, while
        // overlapping intervals or intervals with a gap are not.
        return Math.Abs(RasterLocalChainageFrom - other.RasterLocalChainageTo) < 1e-10 ||
               Math.Abs(RasterLocalChainageTo - other.RasterLocalChainageFrom) < 1e-10;
    }

    /// <summary>
    ///     Test whether the given 1D point is within the collision test result y range
    /// </summary>
    /// <param name="localChainage">local chainage to test ownership</param>
    /// <returns>whether the given y lies within the nominal y range</returns>
    public bool Contains(double localChainage)
    {
        // Both bounds are inclusive, so a chainage on a shared boundary is contained by both
        // adjacent items.
        return RasterLocalChainageFrom <= localChainage && localChainage <= RasterLocalChainageTo;
    }

    /// <summary>
    ///     Makes results comparable for unit tests.
    /// </summary>
    /// <returns>Descriptive string</returns>
    public override string ToString()
    {
        return $"{NumberCollisions} collisions @ {PeakLocalChainage:0.###}m";
    }

    /// <summary>
    ///     Updates a vanilla raster result item with global and internal station information
    /// </summary>
    /// <param name="track">reference track</param>
    /// <returns>a copy of this object with internal and global station information stored</returns>
    /// <exception cref="InvalidOperationException">if the information is already stored</exception>
    internal CollisionTestResultItem FixChainage(BSplineTrack track)
    {
        ArgumentNullException.ThrowIfNull(track);

        // The method may run only once per instance, because it writes the stations into this item
        // and raises HasInternalStation; a second call throws.
        if (HasInternalStation)
        {
            throw new InvalidOperationException("global chainage is already set");
        }

        var trackFrom = track.LocalBeginStation;
        var trackTo = track.LocalEndStation;
        // Only the peak must lie on the track; the interval ends are clamped instead, so an
        // interval that overhangs a track end is shortened rather than rejected. E.g. track 0..100
        // with interval 99.5..100.5 and peak 99.8 gives bounds 99.5..100.
        if (PeakLocalChainage < trackFrom || PeakLocalChainage > trackTo)
        {
            throw new InvalidOperationException($"local collision chainage {PeakLocalChainage} out of range [{trackFrom}:{trackTo}]");
        }

        var from = Math.Clamp(RasterLocalChainageFrom, trackFrom, trackTo);
        var to = Math.Clamp(RasterLocalChainageTo, trackFrom, trackTo);

        // Stations are evaluated at the clamped bounds, so the evaluation never goes past the
        // track ends.
        var ci1 = track.EvaluateAtLocalStation(from);
        var ci2 = track.EvaluateAtLocalStation(to);
        var ciMax = track.EvaluateAtLocalStation(PeakLocalChainage);

        // This instance is updated as well, but it keeps its unclamped chainage bounds; only the
        // returned copy carries the clamped ones.
        RasterStartInternalStation = ci1.InternalStation;
        RasterEndInternalStation = ci2.InternalStation;
        PeakInternalStation = ciMax.InternalStation;
        RasterStartGlobalStation = ci1.GlobalStation;
        RasterEndGlobalStation = ci2.GlobalStation;
        PeakGlobalStation = ciMax.GlobalStation;
        HasInternalStation = true;

        // The copy is built through the full constructor, so its stations are stored directly and
        // HasInternalStation is already true.
        return new CollisionTestResultItem
        (
            from,
            to,
            PeakLocalChainage,
            NumberCollisions,
            CollisionDepth,
            true,
            ci1.InternalStation,
            ci2.InternalStation,
            ciMax.InternalStation,
            ci1.GlobalStation,
            ci2.GlobalStation,
            ciMax.GlobalStation
        );
    }

    /// <summary>
    ///     Clusters raster result items by combining all immediate neighbors
    /// </summary>
    /// <param name="items">individual raster results</param>
    /// <returns>Sequence of combined cluster items</returns>
    public static IEnumerable<CollisionTestResultItem> CreateClusters(IEnumerable<CollisionTestResultItem> items)
    {
        // Items must arrive sorted by chainage, because only consecutive items are compared; a
        // neighbour that follows a non-touching item starts a new cluster. The method is lazy, so
        // the source is read only as clusters are taken.
        var cluster = new List<CollisionTestResultItem>();
        CollisionTestResultItem? last = null;
        foreach (var item in items)
        {
            // The first item always opens the current cluster, and each later item joins it when
            // it touches the item before it. E.g. [0,1], [1,2], [3,4] yields a cluster 0..2 and
            // then a cluster 3..4.
            if (last == null || item.IsNeighborOf(last))
            {
                cluster.Add(item);
            }
            else
            {
                if (cluster.Count > 0)
                {
                    yield return CreateClusterResult(cluster);
                    // The list can be cleared and reused because CreateClusterResult has already
                    // copied every value it needs out of it.
                    cluster.Clear();
                }

                cluster.Add(item);
            }

            last = item;
        }

        // add leftovers, if any
        if (cluster.Count > 0)
        {
            // The last run never meets a non-neighbour, so it is emitted here; an empty input
            // yields no clusters.
            yield return CreateClusterResult(cluster);
        }
    }

    /// <summary>
    /// Folds a run into one item. The outer bounds and their stations come from the items with the
    /// smallest start and the largest end, the peak and its stations come from the deepest item,
    /// and the collision counts are summed.
    /// </summary>
    private static CollisionTestResultItem CreateClusterResult(List<CollisionTestResultItem> cluster)
    {
        if (cluster.Count == 0)
        {
            throw new ArgumentException(cluster.ToString(), nameof(cluster));
        }

        // The infinite seeds make the first item win every comparison. If no item has a depth
        // above negative infinity, the NaN peak values stay in place.
        var leftMin = double.PositiveInfinity;
        var rightMax = double.NegativeInfinity;
        var localChainageMaxC = double.NegativeInfinity;
        var localChainageMax = double.NaN;
        var internalStationLeft = double.NaN;
        var internalStationRight = double.NaN;
        var internalStationMaxC = double.NaN;
        Station globalStationLeft = new();
        Station globalStationRight = new();
        Station globalStationMaxC = new();
        int numberCollisions = 0;

        foreach (var item in cluster)
        {
            // Start bound and start stations are taken together from the same item, so they always
            // describe the same point.
            if (item.RasterLocalChainageFrom < leftMin)
            {
                leftMin = item.RasterLocalChainageFrom;
                internalStationLeft = item.RasterStartInternalStation;
                globalStationLeft = item.RasterStartGlobalStation;
            }

            if (item.RasterLocalChainageTo > rightMax)
            {
                rightMax = item.RasterLocalChainageTo;
                internalStationRight = item.RasterEndInternalStation;
                globalStationRight = item.RasterEndGlobalStation;
            }

            // The comparison is strictly greater, so on equal depth the first item in the run
            // keeps the peak; e.g. depths 0.02, 0.05, 0.05 take the peak from the second item.
            if (item.CollisionDepth > localChainageMaxC)
            {
                localChainageMaxC = item.CollisionDepth;
                localChainageMax = item.PeakLocalChainage;
                internalStationMaxC = item.PeakInternalStation;
                globalStationMaxC = item.PeakGlobalStation;
            }

            // E.g. members with 3, 0 and 7 collisions give a cluster count of 10.
            numberCollisions += item.NumberCollisions;
        }

        // The merged item is marked as having internal stations, so its stations read back exactly
        // as gathered from the members.
        return new CollisionTestResultItem
        (
            leftMin,
            rightMax,
            localChainageMax,
            numberCollisions,
            localChainageMaxC,
            true,
            internalStationLeft,
            internalStationRight,
            internalStationMaxC,
            globalStationLeft,
            globalStationRight,
            globalStationMaxC
        );
    }
}
