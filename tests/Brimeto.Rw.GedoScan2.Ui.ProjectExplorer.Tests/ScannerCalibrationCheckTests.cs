using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Scanner calibration cross-check of the IMU point selection (W10): one device's test of two
/// reference points, graded from the measured points against the design offsets. The factory needs
/// the point statistics (WPF brushes), so the test data is built as the factory builds it.
/// </summary>
public class ScannerCalibrationCheckTests
{
    private static BSplineTrack StraightTrack()
    {
        var data = Enumerable.Range(0, 41)
            .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
            .ToList();
        var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
        return new BSplineTrack(local, new ChainageLine(data.Select(d => d.GetPoint()), 1000, 1200));
    }

    [Fact]
    public void AReferencePointOffTheTrackLeavesTheTestIncomplete()
    {
        var track = StraightTrack();
        var geometry = ScanGeometry.FromTemplate(ScannerType.Velnonor);
        var deviceId = geometry.Devices.First().DeviceId;
        var projection = new LocalTrackPlaneProjection(track.LocalTrack, geometry.ComputeRelativeScannerPlane(deviceId), Side.Left);

        // both points are measured in the scans, but the second reference point lies beyond the
        // end of the track and has no design projection
        var refPoint1 = new ReferencePoint("S1", new Point3D(-2, 50, 1));
        var refPoint2 = new ReferencePoint("S2", new Point3D(-2, 5000, 1));
        projection.TryProject(refPoint1.Point, out var refPoint1Projection);
        projection.TryProject(refPoint2.Point, out var refPoint2Projection);
        Assert.True(projection.TryProject(new Point3D(-2, 50, 1), out var local1));
        Assert.True(projection.TryProject(new Point3D(-2, 55, 1), out var local2));
        Assert.NotNull(refPoint1Projection);
        Assert.Null(refPoint2Projection);

        var command = (FocusOrPickPointCommand)RuntimeHelpers.GetUninitializedObject(typeof(FocusOrPickPointCommand));
        var orientation = geometry.ForwardTransform(false, deviceId).Transformation;
        var test = (ScanCalibrationTestData)typeof(ScanCalibrationTestData)
            .GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single()
            .Invoke(new object[] { deviceId, "top", orientation, true, Side.Left, command, refPoint1, refPoint2, refPoint1Projection, refPoint2Projection, local1, local2 });

        Assert.False(test.IsComplete);
        Assert.Equal(ScanCalibrationTestStatus.Incomplete, test.Status);
    }
}
