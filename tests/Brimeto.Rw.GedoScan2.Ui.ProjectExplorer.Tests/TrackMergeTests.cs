using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Merge;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TrackMergeVerification;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Track merge dialog: two straight tracks overlapping by 4 m are merged with each strategy the
/// dialog offers, as its plot and OK do (TrackMerge.CreateTrack, GetMergeInfo).
/// </summary>
public class TrackMergeTests
{
    private static TrackSegment Segment(string id, double start)
    {
        var data = Enumerable.Range(0, 21)
            .Select(i => new TrackDataPoint(0, start + 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
            .ToList();
        var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
        return new TrackSegment(id, new BSplineTrack(local, new ChainageLine(data.Select(d => d.GetPoint()), start, start + 100)));
    }

    [Fact]
    public void EachStrategyOfTheDialogMergesAtItsOwnPoint()
    {
        Assert.True(TrackMerge.TryCreate(Segment("A", 0), Segment("B", 96), new TrackMergeSettings(), out var merge));

        // the first track kept whole joins at its end, the second at its start, the mix between
        var joins = TrackMergeVerificationViewModel.AvailableStrategies.Select(strategy =>
        {
            var track = merge.CreateTrack(strategy);
            Assert.Equal(196, track.LocalTrack.ReferenceSpline.Length(), 1);
            return merge.GetMergeInfo(track, strategy).TrackCenter.Y;
        });
        Assert.Equal(new[] { 100.0, 96.0, 98.0 }, joins.Select(y => System.Math.Round(y, 1)));
        // the dialog's list prints the names the merge code uses
        Assert.Equal(new[] { "PreferLeftTrack", "PreferRightTrack", "StandardSymmetric" },
            TrackMergeVerificationViewModel.AvailableStrategies.Select(s => s.ToString()));
    }
}
