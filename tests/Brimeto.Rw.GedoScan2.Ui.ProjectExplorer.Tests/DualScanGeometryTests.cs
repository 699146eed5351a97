using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.FixDualScanGeometry;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// The dual-scan geometry fix: one target picked in the top and in the bottom cloud.
/// </summary>
public class DualScanGeometryTests
{
    private static BSplineTrack StraightTrack()
    {
        var data = Enumerable.Range(0, 41)
            .Select(i => new TrackDataPoint(0, 5.0 * i, 0, 0, 1.435, Side.Left, Side.Left))
            .ToList();
        var local = new LocalBSplineTrack(data, BSplineTrackSource.Brimeto, 1.435, 1.5, 0, double.NaN);
        return new BSplineTrack(local, new ChainageLine(data.Select(d => d.GetPoint()), 1000, 1200));
    }

    // The dialog relates the top pick to device 0 and the bottom pick to device 1 and hands both
    // to the correction (FixDualScanGeometryResultViewModel.UpdateResult); its view model needs
    // the WPF runtime, so the same calls are made here.
    private static ScanGeometry Corrected(FixDualScanGeometryMode mode)
    {
        var geometry = ScanGeometry.FromTemplate(ScannerType.BrimetoGX50);
        var track = StraightTrack();
        // the bottom scanner sees the same target 2 cm higher than the top scanner
        Assert.True(PointRelativeToScanner.TryCreate(0, geometry, track, new Point3D(2.5, 100, 1.5), out var top));
        Assert.True(PointRelativeToScanner.TryCreate(1, geometry, track, new Point3D(2.5, 100, 1.52), out var bottom));
        Assert.True(PointRelativeToScanner.TryCalculateCorrection(top, bottom, mode, out var modified));
        return modified;
    }

    private static bool Changed(ScanGeometryDevice a, ScanGeometryDevice b) =>
        !(a.ScannerCalibrationX.Equals(b.ScannerCalibrationX) && a.ScannerCalibrationY.Equals(b.ScannerCalibrationY)
          && a.ScannerCalibrationZ.Equals(b.ScannerCalibrationZ) && a.ScannerRotationX.Equals(b.ScannerRotationX)
          && a.ScannerRotationY.Equals(b.ScannerRotationY) && a.ScannerRotationZ.Equals(b.ScannerRotationZ));

    [Fact]
    public void BothModeCorrectsBothDevices()
    {
        var original = ScanGeometry.FromTemplate(ScannerType.BrimetoGX50);
        var modified = Corrected(FixDualScanGeometryMode.Both);

        Assert.True(Changed(original[0], modified[0]));
        Assert.True(Changed(original[1], modified[1]));
    }

    [Fact]
    public void SingleModeCorrectsOnlyTheTopDevice()
    {
        var original = ScanGeometry.FromTemplate(ScannerType.BrimetoGX50);
        var modified = Corrected(FixDualScanGeometryMode.Single);

        Assert.True(Changed(original[0], modified[0]));
        Assert.False(Changed(original[1], modified[1]));
    }
}
