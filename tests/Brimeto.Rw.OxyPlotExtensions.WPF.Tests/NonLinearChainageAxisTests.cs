/*
 * Tests that a chainage axis labels internal stations with global stations across a station
 * equation. The track is 200 m long, so the axis range follows its internal stations, 1000 to
 * 1200. Values past the station equation are shown with the 50 m gap added, and values outside the
 * track give an empty label.
 */
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.OxyPlotExtensions.WPF.Axes;
using Xunit;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Tests;

public class NonLinearChainageAxisTests
{
    static NonLinearChainageAxisTests()
    {
        // the axis takes its default station format from the application settings
        Brimeto.Rw.Wpf.Core.WpfCoreSettings.Load(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NonLinearChainageAxisTests.settings"));
    }

    /// <summary>
    /// A straight track of 200 m whose chainage runs 1000 to 1250 with a gap of 50 m at 1100:
    /// internal station 1050 is global 1100.
    /// </summary>
    private static BSplineTrack TrackWithStationEquation()
    {
        var data = Enumerable.Range(0, 41)
            .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
            .ToList();
        var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
        // Station 1100 carries the -50 offset; the other offsets are zero.
        var chainage = new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)),
            new[] { 1000.0, 1100.0, 1250.0 }, new[] { 0.0, -50.0, 0.0 });
        return new BSplineTrack(local, chainage);
    }

    [Fact]
    public void LabelsShowGlobalStationsAcrossTheStationEquation()
    {
        var axis = new NonLinearChainageAxis { Track = TrackWithStationEquation(), StationFormat = GlobalStationFormat.Metric };

        // Minimum and Maximum are internal stations and cover the 200 m of track.
        Assert.Equal(1000, axis.Minimum);
        Assert.Equal(1200, axis.Maximum);
        // Contains is used so the test only needs the number to appear in the label text.
        Assert.Contains("1040", axis.FormatValue(1040));
        // Internal 1060 is 10 m past internal 1050, which is global 1100, so the label shows 1110.
        Assert.Contains("1110", axis.FormatValue(1060));
        // 1201 is past the track end, so no label is drawn.
        Assert.Equal(string.Empty, axis.FormatValue(1201));
    }
}
