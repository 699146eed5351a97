/*
 * The sleepers found along one track. The rule set reports potential sleeper blobs; their
 * projections onto the track are sorted by station, and blobs whose stations lie closer together
 * than a sleeper is wide are merged into one sleeper. The spacing of the sleeper centers gives the
 * distance quartiles.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.eCognition.Rail;

public sealed class RailClassificationSleeperGroup
{
    /// <summary>
    /// Blobs whose stations differ by less than this belong to the same sleeper.
    /// </summary>
    private const double MaxSleeperWidth = 0.3;

    private RailClassificationSleeperGroup(int trackIndex, BSplineTrack track, IReadOnlyList<RailClassificationSleeperItem> sleeperItems)
    {
        TrackIndex = trackIndex;
        Track = track;
        SleeperItems = sleeperItems;
        SleeperDistanceQuartiles = new Quartiles(sleeperItems.Zip(sleeperItems.Skip(1), (a, b) => b.CenterProjection.InternalStation - a.CenterProjection.InternalStation));
    }

    public int TrackIndex { get; }

    public BSplineTrack Track { get; }

    public IReadOnlyList<RailClassificationSleeperItem> SleeperItems { get; }

    public Quartiles SleeperDistanceQuartiles { get; }

    public bool HasData => SleeperItems.Count > 0;

    public static RailClassificationSleeperGroup Create(int trackIndex, BSplineTrack track, IEnumerable<ITrackProjectionResult> projections)
    {
        List<RailClassificationSleeperItem> items = new();
        List<ITrackProjectionResult> current = new();
        foreach (ITrackProjectionResult projection in projections.OrderBy(p => p.InternalStation))
        {
            if (current.Count > 0 && projection.InternalStation - current[0].InternalStation >= MaxSleeperWidth)
            {
                items.Add(new RailClassificationSleeperItem(items.Count, current.ToArray()));
                current.Clear();
            }
            current.Add(projection);
        }
        if (current.Count > 0)
        {
            items.Add(new RailClassificationSleeperItem(items.Count, current.ToArray()));
        }

        return new RailClassificationSleeperGroup(trackIndex, track, items);
    }
}

/// <summary>
/// One sleeper: the projections of its blobs, sorted by station, and the one nearest their mean
/// station as its center.
/// </summary>
public sealed class RailClassificationSleeperItem
{
    internal RailClassificationSleeperItem(int sleeperIndex, ITrackProjectionResult[] sleeperProjections)
    {
        SleeperIndex = sleeperIndex;
        SleeperProjections = sleeperProjections;
        double meanStation = sleeperProjections.Average(p => p.InternalStation);
        CenterProjection = sleeperProjections.MinBy(p => Math.Abs(p.InternalStation - meanStation))!;
    }

    public int SleeperIndex { get; }

    public ITrackProjectionResult[] SleeperProjections { get; }

    public ITrackProjectionResult CenterProjection { get; }
}
