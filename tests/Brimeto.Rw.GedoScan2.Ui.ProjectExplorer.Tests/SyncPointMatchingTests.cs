/*
 * Tests the chained rows of the sync point matching list: each TrolleyTrackMatchItem is built with
 * the row before it, and the rows work out their odometer difference, their duplicate checks and
 * their error state from that chain. The tests cover disabling a row, duplicate odometer and
 * identifier values, and updating rows without a track.
 */
using System;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Matching;
using Brimeto.Rw.IO.Trolley.Items;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// The matching list of the synchronization settings: trolley sync points chained row by row.
/// </summary>
public class SyncPointMatchingTests
{
    /// <summary>
    /// Wraps a trolley sync point, with the given identifier and odometer and 0 as its second
    /// argument, as a matching list entry.
    /// </summary>
    private static SynchronizationPoint Point(string id, double odometer)
        => new(new TrolleySynchronizationPoint(id, 0, odometer));

    [Fact]
    public void DeltaOdometerSkipsDisabledRows()
    {
        var a = new TrolleyTrackMatchItem(Point("A", 100));
        var b = new TrolleyTrackMatchItem(Point("B", 130), a);
        var c = new TrolleyTrackMatchItem(Point("C", 150), b);

        Assert.Null(a.DeltaOdometer);
        // With every row enabled, C's previous row is B, so its delta is 150 - 130 = 20; A has no
        // previous row and so no delta.
        Assert.Equal(20, c.DeltaOdometer!.Value, 6);

        // Disabling B makes C link back to A, the nearest enabled row, so the delta becomes 150 -
        // 100 = 50.
        b.IsItemEnabled = false;

        Assert.Same(a, c.PreviousItem);
        Assert.Equal(50, c.DeltaOdometer!.Value, 6);
    }

    [Fact]
    public void ChainRejectsDuplicateOdometerAndDuplicateIdentifier()
    {
        var a = new TrolleyTrackMatchItem(Point("A", 100));
        var b = new TrolleyTrackMatchItem(Point("B", 130), a);

        // The odometer 130 is already used by B, so the constructor refuses the new row.
        Assert.Throws<ArgumentException>(() => new TrolleyTrackMatchItem(Point("C", 130), b));
        // The odometer 160 is new, so the exception comes from the identifier: "a" clashes with
        // "A", and the check ignores case.
        Assert.Throws<ArgumentException>(() => new TrolleyTrackMatchItem(Point("a", 160), b));
    }

    [Fact]
    public void WithoutTrackAnEnabledRowIsNotMatchedAndADisabledRowHidesIt()
    {
        var a = new TrolleyTrackMatchItem(Point("A", 100));
        var b = new TrolleyTrackMatchItem(Point("B", 130), a);

        // Without a track, the enabled row A reports an error and no match, while the disabled row
        // B reports no error.
        a.Update(null, null);
        b.IsItemEnabled = false;
        b.Update(null, null);

        Assert.True(a.HasError);
        Assert.False(a.HasMatch);
        Assert.False(b.HasError);
    }
}
