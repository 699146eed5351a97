/*
 * Builds straight design tracks from evenly spaced points along x at a fixed y offset and checks
 * three things: the distance between tracks, the limit on track length and how point names are
 * spelled in the final track data.
 */
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// The track tab of the calibration import wizard: straight design tracks read from .gtd files.
/// </summary>
public class CalibrationTrackImportTests
{
    /// <summary>
    /// The y offset places tracks side by side; Track("T2", 3, ...) runs parallel to a track at y =
    /// 0, 3 m away.
    /// </summary>
    private static CalibrationGtdTrackViewModel Track(string name, double y, double length, params string[] pointNumbers)
    {
        var data = new RecTrackData(1.435, 1.5, name);
        for (int i = 0; i < pointNumbers.Length; i++)
        {
            double x = length * i / (pointNumbers.Length - 1);
            data.Add(new RecTrackDataRow(pointNumbers[i], "", x, y, 0, 1.435, 0, x, Side.Left, Side.Left));
        }

        return new CalibrationGtdTrackViewModel(name + ".gtd", data);
    }

    [Fact]
    public void DistanceBetweenTwoParallelTracksIsTheirOffset()
    {
        var first = Track("T1", 0, 10, "P1", "P2");
        var second = Track("T2", 3, 10, "P3", "P4");

        Assert.Equal(3, first.Distance(second), 6);
        Assert.Equal(10, first.Length, 6);
    }

    [Fact]
    public void TrackLongerThanFifteenMetresIsRefused()
    {
        var ok = Track("T1", 0, 15, "P1", "P2");
        // 15 m passes and 15.5 m fails, so the refusal limit lies between those two lengths.
        var tooLong = Track("T2", 0, 15.5, "P1", "P2");

        ok.ValidateAll();
        tooLong.ValidateAll();

        // HasErrors is read only after ValidateAll has run on each track.
        Assert.False(ok.HasErrors);
        Assert.True(tooLong.HasErrors);
    }

    [Fact]
    public void FinalDataTakesTheSpellingOfTheTrolleySyncPoints()
    {
        var track = Track("T1", 0, 10, "p1", "p2", "p3");
        ITrolleySynchronizationItem[] syncItems =
        [
            new TrolleySynchronizationPoint("P1", 0, 0),
            new TrolleySynchronizationPoint("p3", 10, 10),
        ];

        var final = track.GetFinalData(syncItems);

        // p1 matches P1 regardless of case and takes the trolley's spelling; p2 has no sync item
        // and keeps its own; p3 already matches.
        Assert.Equal(new[] { "P1", "p2", "p3" }, final.Data.Select(r => r.PointNumber).ToArray());
    }
}
