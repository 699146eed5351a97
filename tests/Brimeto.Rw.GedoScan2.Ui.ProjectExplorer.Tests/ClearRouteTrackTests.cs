using System.Linq;
using System.Reflection;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Export2D;
using Brimeto.Rw.IO.GedoRecTrackData;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// The track values CopyToExportGroupViewModel stores for a ClearRoute entry when a profile is
/// copied into a ClearRoute export group.
/// </summary>
public class ClearRouteTrackTests
{
    /// <summary>
    /// A straight 10 m track, inclined 0.002 (3 mm of cant on the 1.5 m base), on a longer
    /// chainage line that starts 5 m before it at station 500: local stations 0 to 10 lie at
    /// internal stations 505 to 515.
    /// </summary>
    private static BSplineTrack Track()
    {
        var data = new RecTrackData(1.435, 1.5, "line");
        for (var i = 0; i <= 10; i++)
        {
            data.Add(new RecTrackDataRow((i + 1).ToString(), "", 1000 + i, 2000, 300, 1.435, 0.002, i, Side.Left, Side.Left));
        }

        var chainageLine = new ChainageLine(Enumerable.Range(0, 21).Select(i => new Point3D(995 + i, 2000, 300)), 500, 520);
        return new BSplineTrack(data.CreateTrack(1).LocalTrack, chainageLine);
    }

    [Fact]
    public void CantIsTakenAtTheLocalStationOfTheSection()
    {
        var track = Track();
        var expected = -track.EvaluateAtLocalStation(2).GetSignedCant() * 1000;

        var cant = (double)typeof(CopyToExportGroupViewModel)
            .GetMethod("ClearRouteCant", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [2.0, track])!;

        Assert.NotEqual(0, expected, 6);
        Assert.Equal(expected, cant, 6);
    }
}
