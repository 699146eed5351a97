/*
 * Tests TrackCameraMode on a straight 200 m track built from 41 points spaced 5 m apart.
 * InitializeTrack places the camera at a station, MoveToInternal steps it along and clamps it at
 * the track end, and point picking puts the eye on the track looking forward.
 */
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.SdeViewer.Camera.Modes;
using Xunit;

namespace Brimeto.Rw.Wpf.SdeViewer.Tests;

public class TrackCameraModeTests
{
    /// <summary>A straight, level track running north from (0, 0, 0) to (0, 200, 0).</summary>
    private static BSplineTrack StraightTrack()
    {
        var data = Enumerable.Range(0, 41)
            .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
            .ToList();
        var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
        return new BSplineTrack(local, new ChainageLine(data.Select(d => new Point3D(d.Easting, d.Northing, d.Elevation)), 1000, 1200));
    }

    [Fact]
    public void CameraStepsAlongTheTrackAndStopsAtItsEnd()
    {
        var track = StraightTrack();
        var mode = new TrackCameraMode(false, true);
        mode.InitializeTrack(track, track.LocalBeginStation + 50);
        var start = mode.TrackInfo!.InternalStation;
        // Station LocalBeginStation + 50 lies 50 m north of the start, so the target's Y is 50.
        Assert.Equal(50, mode.CameraParameters.Target.Y, 3);

        mode.MoveToInternal(start + 10);
        Assert.Equal(start + 10, mode.TrackInfo!.InternalStation, 6);
        Assert.Equal(60, mode.CameraParameters.Target.Y, 3);

        // A station 100 past the end is clamped: the camera stops at InternalEndStation, where Y
        // is 200.
        mode.MoveToInternal(track.InternalEndStation + 100);
        Assert.Equal(track.InternalEndStation, mode.TrackInfo!.InternalStation, 6);
        Assert.Equal(200, mode.CameraParameters.Target.Y, 3);
    }

    [Fact]
    public void PointPickingCameraStartsAtTheTrackCentreLookingAlongTheTrack()
    {
        var track = StraightTrack();
        var mode = new TrackCameraMode(false, true) { PointPickingMode = true };

        mode.InitializeTrack(track, track.LocalBeginStation + 50);

        // In point picking the eye, not the target, sits at the station, and the target lies
        // farther north along the track.
        Assert.Equal(50, mode.CameraParameters.Eye.Y, 3);
        Assert.True(mode.CameraParameters.Target.Y > 50);
    }
}
