/*
 * Represents one left/right checkerboard pair and its check on every scanner. Pairs come from
 * matching left and right targets by track station. Each pair holds one ScanCalibrationTestData
 * per device, with the primary device first, and re-raises their Status changes as its own
 * aggregate Status. The measured deviations can also be turned into a corrected copy of the scan
 * geometry.
 */
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;

public sealed class ScanCalibrationTest : ViewModelBase {
    /// <summary>
    /// Pairs every left checkerboard point with each right one whose station lies within
    /// maxStationDistance, so a point can appear in several pairs. With a limit of 1.5, a left
    /// point at 100 and right points at 99.5, 101.2 and 103 give two pairs, with 99.5 and 101.2.
    /// Nothing is yielded when a side has no checkerboard or the limit is not positive.
    /// </summary>
    public static IEnumerable<(PointStatistics A, PointStatistics B)> EnumeratePairs ( IReadOnlyList<PointStatistics> points, double maxStationDistance ) {
        var sortedL = points
            .Where ( w => w.TrackSide == Side.Left && w.DrawingInfo is CheckerBoardOpenGl )
            .OrderBy ( o => o.TrackInternalStation )
            .ToList ();
        var sortedR = points
            .Where ( w => w.TrackSide == Side.Right && w.DrawingInfo is CheckerBoardOpenGl )
            .OrderBy ( o => o.TrackInternalStation ).ToList ();

        if ( sortedL.Count == 0 || sortedR.Count == 0 || maxStationDistance <= 0 )
            yield break;

        foreach ( var pointL in sortedL ) {
            var stationL = pointL.TrackInternalStation;
            foreach ( var pointR in sortedR.Where ( w => Math.Abs ( w.TrackInternalStation - stationL ) <= maxStationDistance ) )
                yield return (pointL, pointR);
        }
    }

    /// <summary>
    /// Lazily creates one test per pair from EnumeratePairs; all tests share the tracks, the
    /// geometry and the command.
    /// </summary>
    public static IEnumerable<ScanCalibrationTest> Enumerate ( IReadOnlyList<PointStatistics> points, int primaryDeviceId, double maxStationDistance, BSplineTrack localImuTrack, BSplineTrackWithSyncPoints? globalImuTrack, ScanGeometry scanGeometry, Side fixedSide, AvailableScanDevice[] devices, FocusOrPickPointCommand focusOrPickPointCommand ) {
        foreach ( var (pointL, pointR) in EnumeratePairs ( points, maxStationDistance ) )
            yield return new ( primaryDeviceId, pointL, pointR, localImuTrack, globalImuTrack, scanGeometry, fixedSide, devices, focusOrPickPointCommand );
    }

    private ScanCalibrationTest ( int primaryDeviceId, PointStatistics pointL, PointStatistics pointR, BSplineTrack localImuTrack, BSplineTrackWithSyncPoints? globalImuTrack, ScanGeometry scanGeometry, Side fixedSide, AvailableScanDevice[] devices, FocusOrPickPointCommand focusOrPickPointCommand ) {
        PointL = pointL ?? throw new ArgumentNullException ( nameof ( pointL ) );
        PointR = pointR ?? throw new ArgumentNullException ( nameof ( pointR ) );
        LocalImuTrack = localImuTrack ?? throw new ArgumentNullException ( nameof ( localImuTrack ) );
        GlobalImuTrack = globalImuTrack ?? throw new ArgumentNullException ( nameof ( globalImuTrack ) );
        ScanGeometry = scanGeometry ?? throw new ArgumentNullException ( nameof ( scanGeometry ) );
        FixedSide = fixedSide;

        // DeviceData holds NumberOfDevices entries: the primary device at index 0, then the other
        // devices by ascending DeviceId.
        var n = scanGeometry.NumberOfDevices;
        DeviceData = new ScanCalibrationTestData[n];
        var pName = Array.Find ( devices, f => f.DeviceId == primaryDeviceId )?.Name;
        DeviceData[0] = ScanCalibrationTestData.Create ( primaryDeviceId, true, pName, pointL, pointR, globalImuTrack, scanGeometry, fixedSide, focusOrPickPointCommand );
        var index = 1;
        foreach ( var device in scanGeometry.Devices.Where ( w => w.DeviceId != primaryDeviceId ).OrderBy ( o => o.DeviceId ) ) {
            var cName = Array.Find ( devices, f => f.DeviceId == device.DeviceId )?.Name;
            DeviceData[index++] = ScanCalibrationTestData.Create ( device.DeviceId, false, cName, pointL, pointR, globalImuTrack, scanGeometry, fixedSide, focusOrPickPointCommand );
        }
        // A Status change on any device is re-raised as this pair's Status.
        foreach ( var d in DeviceData )
            d.PropertyChanged += DeviceDataPropertyChanged;
    }

    public PointStatistics PointL { get; }

    public PointStatistics PointR { get; }

    public BSplineTrack LocalImuTrack { get; }

    public BSplineTrackWithSyncPoints? GlobalImuTrack { get; }

    public ScanGeometry ScanGeometry { get; }

    public Side FixedSide { get; }

    public ScanCalibrationTestData[] DeviceData { get; }

    /// <summary>
    /// The largest ScanCalibrationTestStatus value over all devices.
    /// </summary>
    public ScanCalibrationTestStatus Status => DeviceData.Select ( s => s.Status ).Max ();

    /// <summary>
    /// Builds a projector from the local IMU track onto the device's scanner plane relative to the
    /// track, using FixedSide.
    /// </summary>
    public LocalTrackPlaneProjection CreateScanProjectorForLocalTrack ( int deviceId ) {
        var scanPlane = ScanGeometry.ComputeRelativeScannerPlane ( deviceId );
        return new ( LocalImuTrack.LocalTrack, scanPlane, FixedSide );
    }

    /// <summary>
    /// Returns a cloned geometry with each device's calibration corrected by its measured deltas.
    /// Devices and data are both sorted by DeviceId so that index i pairs them. The method throws
    /// if any device's data is incomplete or the IDs do not line up.
    /// </summary>
    public ScanGeometry CreatePseudoCalibratedScanGeometry () {
        var geometry = ScanGeometry.Clone ( false );
        var n = geometry.NumberOfDevices;

        var cDevices = geometry.Devices.OrderBy ( o => o.DeviceId ).ToArray ();
        var cData = DeviceData.OrderBy ( o => o.DeviceId ).ToArray ();

        if ( n != cDevices.Length || n != cData.Length )
            throw new ApplicationException ( "invalid device data" );

        // A single timestamp is shared by every device and configuration written in this call.
        var now = DateTime.Now;
        for ( var i = 0; i < n; i++ ) {
            var device = cDevices[i];
            var data = cData[i];
            if ( !data.IsComplete )
                throw new InvalidOperationException ( $"calibration data is incomplete" );
            if ( device.DeviceId != data.DeviceId )
                throw new ApplicationException ( "invalid DeviceId" );
            ApplyCalibration ( device, data, now );
            // The configuration entry with the same device and config name gets the same
            // correction; a missing list or entry is skipped.
            ApplyCalibration ( Array.Find ( geometry.Configurations ?? [], f => f.DeviceId == device.DeviceId && f.ConfigName == device.ConfigName ), data, now );
        }
        return geometry;
    }

    public override string ToString ()
        => string.Join ( " | ", DeviceData.Select ( s => s.ToString () ) );

    /// <summary>
    /// Subtracts the deltas: a ScannerCalibrationY of 0.120 with DeltaSv 0.004 becomes 0.116, and Z
    /// is corrected by DeltaShz in the same way.
    /// </summary>
    private static void ApplyCalibration ( ScanGeometryDevice? device, ScanCalibrationTestData data, DateTime now ) {
        if ( device is null )
            return;

        device.ScannerCalibrationDate = now;
        device.ScannerCalibrationY -= data.DeltaSv;
        device.ScannerCalibrationZ -= data.DeltaShz;
    }

    private void DeviceDataPropertyChanged ( object? sender, System.ComponentModel.PropertyChangedEventArgs e ) {
        if ( e.PropertyName == nameof ( ScanCalibrationTestData.Status ) )
            OnPropertyChanged ( nameof ( ScanCalibrationTest.Status ) );
    }
}
