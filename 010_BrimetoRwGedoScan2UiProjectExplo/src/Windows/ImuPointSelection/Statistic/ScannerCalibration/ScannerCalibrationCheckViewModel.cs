/*
 * Drives the cross-check of scanner calibration inside the point selection dialog.
 * InitializeFromPrimaryDevicePointSelectionAsync builds the left/right checkerboard pairs from the
 * main view model's point statistics. It then makes each other device visible in turn, waits for
 * rendering, and runs automatic checkerboard detection at both points of every pair. Each detected
 * target is projected into that device's scan plane and stored on the device's
 * ScanCalibrationTestData. Hand picks go through OnSdePointPickedAsync to the same detection path,
 * which requires the main view model's visible device to match the device being processed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.PatternMatching.Checkerboard;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.CheckerBoard;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;

public sealed class ScannerCalibrationCheckViewModel : ViewModelBase {
    private static readonly ILog Logger = LogManager.GetLogger ( "ScannerCalibrationCheckViewModel" );
    /// <summary>
    /// Rendering waits allow 15 s after a full device switch during automatic detection and 1 s
    /// when only centering the view on a point.
    /// </summary>
    private const int SwitchDeviceRenderingTimeoutInMs = 15000;
    private const int WaitForOpenGlContextTimeoutInMs = 1000;
    private readonly ImuPointSelectionDialogViewModel _mainViewModel;
    private readonly CheckerBoardDetectionTool _checkerBoardDetectionTool;
    private AvailableScanDevice _selectedDevice;
    private ScanCalibrationTest? _selectedPointPair;
    private FocusOrPickPointCommand? _focusOrPickPointCommand;
    private UpdateScanGeometryCommand? _updateScanGeometryCommand;
    /// <summary>
    /// Largest station distance allowed between a left and a right target for them to form a pair;
    /// it is read once, at construction.
    /// </summary>
    private readonly double _maxStationDifference = AppSettings.Default.ImsPointSelectionCalibCheckMaxStationDifference;

    /// <summary>
    /// The main view model's visible device must be one of the scan geometry's devices, because
    /// Single throws otherwise; that device becomes both the primary and the initially selected
    /// device.
    /// </summary>
    public ScannerCalibrationCheckViewModel ( ImuPointSelectionDialogViewModel mainViewModel, ScanGeometry scanGeometry, CheckerBoardDetectionTool checkerBoardDetectionTool ) {
        _mainViewModel = mainViewModel ?? throw new ArgumentNullException ( nameof ( mainViewModel ) );
        _checkerBoardDetectionTool = checkerBoardDetectionTool ?? throw new ArgumentNullException ( nameof ( checkerBoardDetectionTool ) );
        ScanGeometry = scanGeometry ?? throw new ArgumentNullException ( nameof ( scanGeometry ) );
        AvailableDevices = AvailableScanDevice.Create ( scanGeometry.Devices );
        PrimaryDevice = AvailableDevices.Single ( s => s.DeviceId == mainViewModel.VisibleDeviceId );
        _selectedDevice = PrimaryDevice;
        ScanCalibrationPairs = new();
    }

    /// <summary>
    /// True when at least one left/right checkerboard pair lies within the allowed station
    /// distance; Any stops the lazy enumeration at the first pair found.
    /// </summary>
    public bool CanExecute ()
        => ScanCalibrationTest.EnumeratePairs ( _mainViewModel.PointStatisticsList.StatisticsList, _maxStationDifference ).Any ();

    /// <summary>
    /// Rebuilds all pairs and auto-detects targets on every non-primary device with a positive ID.
    /// IsBusy is cleared in finally, so an exception during switching or detection does not leave
    /// the list busy.
    /// </summary>
    public async ValueTask InitializeFromPrimaryDevicePointSelectionAsync () {
        _mainViewModel.PointStatisticsList.IsBusy = true;
        try {
            ScanCalibrationPairs.Clear ();
            // The track with sync points is built off the UI thread and becomes the global IMU
            // track of every pair.
            var pImuTrack = await Task.Run ( () => _mainViewModel.TryCreateTrackWithSyncPoints () ); // compute in background

            var primaryDeviceId = PrimaryDevice.DeviceId;
            foreach ( var pair in ScanCalibrationTest.Enumerate ( _mainViewModel.PointStatisticsList.StatisticsList, primaryDeviceId, _maxStationDifference, _mainViewModel.LocalImuTrack, pImuTrack, ScanGeometry, Side.Left, AvailableDevices, FocusOrPickPointCommand ) )
                ScanCalibrationPairs.Add ( pair );
            SelectedPointPair = ScanCalibrationPairs.FirstOrDefault ();

            foreach ( var device in AvailableDevices.Where ( w => w.DeviceId > 0 && w.DeviceId != primaryDeviceId ) ) {
                Logger.InfoFormat ( "Switch visible scans for auto-detection on device #{0} '{1}'", device.DeviceId, device.Name );
                var progressCount = ScanCalibrationPairs.Count * 2;
                // Setting SelectedDevice switches the visible scans, and the wait lets rendering
                // finish before detection runs on this device's data. TryDetectCheckerBoardAsync
                // throws if the visible device differs.
                SelectedDevice = device;
                await _mainViewModel.PointCloudViewModel.WaitForOpenGlRenderingThreadsAsync ( SwitchDeviceRenderingTimeoutInMs );

                for ( var i = 0; i < ScanCalibrationPairs.Count; i++ ) {
                    var pair = ScanCalibrationPairs[i];

                    // left
                    Logger.InfoFormat ( "auto-detect checker board for '{0}' #{1}", pair.PointL.PointId, device.DeviceId );
                    // Progress counts two steps per pair and restarts for each device. With 5
                    // pairs, progressCount is 10, so pair 2 reports 40 before its left point and
                    // 50 before its right point.
                    _mainViewModel.PointStatisticsList.Progress = (int) Math.Round ( 200.0 * i / progressCount );
                    // A failed detection only logs and returns false, so the loop moves on to the
                    // next point.
                    await TryDetectCheckerBoardAsync ( pair, device.DeviceId, true, pair.PointL.LocalCoordinate );

                    // right
                    Logger.InfoFormat ( "auto-detect checker board for '{0}' #{1}", pair.PointR.PointId, device.DeviceId );
                    _mainViewModel.PointStatisticsList.Progress = (int) Math.Round ( 100.0 * ( 2 * i + 1 ) / progressCount );
                    await TryDetectCheckerBoardAsync ( pair, device.DeviceId, false, pair.PointR.LocalCoordinate );
                } // for ScanCalibrationPairs
            } // foreach scanner device

            // back to first device
            SelectedDevice = AvailableDevices[0];
        }
        finally {
            _mainViewModel.PointStatisticsList.IsBusy = false;
        }
    }

    /// <summary>
    /// Switches the visible scans back to the primary device.
    /// </summary>
    public void PrepareForOtherStage () {
        SelectedDevice = PrimaryDevice;
    }

    public ScanGeometry ScanGeometry { get; }

    public bool IsMultiScanDevice => AvailableDevices.Length > 1;

    public AvailableScanDevice[] AvailableDevices { get; }

    public AvailableScanDevice PrimaryDevice { get; }

    public AvailableScanDevice SelectedDevice {
        get => _selectedDevice;
        // Null and re-selection of the same DeviceId are ignored, so the scan display only
        // switches on a real change; the check compares IDs, not instances.
        set {
            if ( value is null )
                return;
            var deviceId = value.DeviceId;
            if ( deviceId == _selectedDevice.DeviceId )
                return;
            _selectedDevice = value;
            OnPropertyChanged ();
            _mainViewModel.ShowLocalScansForDevice ( deviceId );
        }
    }

    public ObservableCollection<ScanCalibrationTest> ScanCalibrationPairs { get; }

    /// <summary>
    /// Moves the PropertyChanged subscription from the old pair to the new one, so only the
    /// selected pair can raise IsScanGeometryUpdateRecommended changes.
    /// </summary>
    public ScanCalibrationTest? SelectedPointPair {
        get => _selectedPointPair;
        set {
            if ( _selectedPointPair is not null )
                _selectedPointPair.PropertyChanged -= SelectedPointPairOnPropertyChanged;
            _selectedPointPair = value;
            OnPropertyChanged ();
            OnPropertyChanged ( nameof ( IsScanGeometryUpdateRecommended ) );
            if ( value is not null ) {
                value.PropertyChanged += SelectedPointPairOnPropertyChanged;
                Logger.InfoFormat ( "Selected pair {0}", value );
            }
        }
    }

    private void SelectedPointPairOnPropertyChanged ( object? sender, PropertyChangedEventArgs e ) {
        if ( e.PropertyName == nameof ( ScanCalibrationTest.Status ) )
            OnPropertyChanged ( nameof ( IsScanGeometryUpdateRecommended ) );
    }

    /// <summary>
    /// A geometry update is recommended only for a selected pair whose status is Warning or Error
    /// and none of whose devices is tilted.
    /// </summary>
    public bool IsScanGeometryUpdateRecommended {
        get {
            var pair = SelectedPointPair;
            if ( pair is null )
                return false;
            if ( pair.DeviceData.Any ( a => a.IsTiltedDevice ) )
                return false;
            return pair.Status is ScanCalibrationTestStatus.Warning or ScanCalibrationTestStatus.Error;
        }
    }

    /// <summary>
    /// Created on first use and shared by every pair built during initialization.
    /// </summary>
    public FocusOrPickPointCommand FocusOrPickPointCommand
        => _focusOrPickPointCommand ??= new ( _mainViewModel );

    public CommandBase UpdateScanGeometryCommand
        => _updateScanGeometryCommand ??= new ( _mainViewModel );

    /// <summary>
    /// Makes the device visible, centers the point cloud on the point's track projection and waits
    /// up to one second for rendering.
    /// </summary>
    internal Task CenterOnPointForDeviceAsync ( PointStatistics point, int deviceId ) {
        var device = Array.Find ( AvailableDevices, d => d.DeviceId == deviceId )!;
        SelectedDevice = device;
        _mainViewModel.PointCloudViewModel.CenterOnLocalChainageWithTarget ( point.TrackProjection! );
        return _mainViewModel.PointCloudViewModel.WaitForOpenGlRenderingThreadsAsync ( WaitForOpenGlContextTimeoutInMs );
    }

    /// <summary>
    /// Prepares the detector for one point of a pair and runs it on the given device. With
    /// fixTargetHeightAndDepth and a known track projection, the start coordinate is first moved by
    /// the target offsets. It goes up by the height offset and sideways by the lateral offset: a
    /// left point with lateral offset 0.2 moves 0.2 against DirectionRight, and a right point moves
    /// 0.2 along it.
    /// </summary>
    internal Task<bool> TryDetectCheckerBoardAsync ( ScanCalibrationTest pair, int deviceId, bool firstPoint, Point3D localCoordinate, bool fixTargetHeightAndDepth = true ) {
        var point = firstPoint ? pair.PointL : pair.PointR;
        UpdateCheckerBoardSettingsForPoint ( point );

        // if it is a existing checker-board, use target offset
        if ( fixTargetHeightAndDepth && point.TrackProjection != null ) {
            // adapt coordinate
            var h = point.TargetOffsetHeight;
            localCoordinate += new Vector3D ( 0, 0, h );

            var l = point.TrackSide switch {
                Side.Left => -point.TargetOffsetLateral,
                Side.Right => point.TargetOffsetLateral,
                _ => 0,
            };
            localCoordinate += l * point.TrackProjection.DirectionRight;
        }

        // scan projector
        var projector = pair.CreateScanProjectorForLocalTrack ( deviceId );

        // The result is written into this device's data, so the device must belong to the pair and
        // be the visible one; otherwise the call throws.
        var deviceData = Array.Find ( pair.DeviceData, d => d.DeviceId == deviceId );
        if ( deviceData is null || _mainViewModel.VisibleDeviceId != deviceData.DeviceId )
            throw new InvalidOperationException ();

        return TryDetectCheckerBoardAsync ( deviceData, firstPoint, localCoordinate, projector );
    }

    /// <summary>
    /// Copies the point's target height and lateral offset into the shared detection tool settings,
    /// plus the edge length when the point is drawn as a checkerboard.
    /// </summary>
    private void UpdateCheckerBoardSettingsForPoint ( PointStatistics point ) {
        var tool = _checkerBoardDetectionTool;
        var settings = tool.Settings;
        settings.TargetHeightFieldValue  = point.TargetOffsetHeight;
        settings.TargetLateralFieldValue = point.TargetOffsetLateral;
        if ( point.DrawingInfo is CheckerBoardOpenGl targetPlateOpenGl )
            settings.OptionsFieldValue = targetPlateOpenGl.EdgeLength;
    }

    /// <summary>
    /// Simulates a left click at the coordinate to run the shared detection tool, then projects the
    /// found target onto the device's scan plane. The projection is stored as point 1 for the left
    /// point and point 2 for the right point. A failed detection or projection returns false and
    /// leaves the data unchanged.
    /// </summary>
    private async Task<bool> TryDetectCheckerBoardAsync ( ScanCalibrationTestData deviceData, bool firstPoint, Point3D localCoordinate, LocalTrackPlaneProjection projector ) {
        // detection
        var checkerBoardTool = _checkerBoardDetectionTool;
        var mouseResult = new PickingResultViewModel ( localCoordinate, ModifierKeys.None, MouseButton.Left );

        try {
            await checkerBoardTool.UpdateAsync ( mouseResult, null );
            if ( checkerBoardTool.CheckerBoardState != CheckerBoardDetectorResult.Success ) {
                Logger.WarnFormat ( "CheckerBoard detection failed: {0}", checkerBoardTool.CheckerBoardState );
                return false;
            }

            // just to be sure, we try to project
            if ( !projector.TryProject ( checkerBoardTool.CheckerBoard.Target, out var projection ) ) {
                Logger.Warn ( "CheckerBoard projection after detection failed" );
                return false;
            }

            if ( firstPoint ) {
                Logger.InfoFormat ( "CheckerBoard detection assigned for '{0}'", deviceData.RefPoint1.Id );
                deviceData.LocalPoint1Projection = projection;
            }
            else {
                Logger.InfoFormat ( "CheckerBoard detection assigned for '{0}'", deviceData.RefPoint2.Id );
                deviceData.LocalPoint2Projection = projection;
            }
            return true;
        }
        finally {
            // The tool is reset on every exit, so neither a result nor a failure carries over to
            // the next detection.
            _checkerBoardDetectionTool.Reset ();
        }
    }

    /// <summary>
    /// A hand pick is ignored for the primary device, for negative device IDs, and when it lies
    /// farther than 1.0 from every pair point. Otherwise detection runs at the picked coordinate
    /// without applying target offsets.
    /// </summary>
    public async Task OnSdePointPickedAsync ( PickingResultViewModel? pick ) {
        if ( pick is null )
            return;

        var device = SelectedDevice;
        if ( device == PrimaryDevice || device.DeviceId < 0 ) {
            Logger.DebugFormat ( "Ignore point picking for device #{0} {1}", device.DeviceId, device.Name );
            return;
        }

        _mainViewModel.PointStatisticsList.IsBusy = true;
        var coordinate = pick.Point;
        try {
            // find nearest point pair
            ScanCalibrationTest? nearest = ScanCalibrationPairs.MinBy ( m => Math.Min ( m.PointL.LocalCoordinate.SquaredDistance ( coordinate ), m.PointR.LocalCoordinate.SquaredDistance ( coordinate ) ) );
            if ( nearest is null )
                return;
            var isLeft = nearest.PointL.LocalCoordinate.SquaredDistance ( coordinate ) < nearest.PointR.LocalCoordinate.SquaredDistance ( coordinate );
            var point = isLeft ? nearest.PointL : nearest.PointR;
            var distance = point.LocalCoordinate.Distance ( coordinate );

            Logger.InfoFormat ( "Nearest point is '{0}' at d={1:F3}m", point.PointId, distance );
            if ( distance > 1.0 )
                return; // user mistake - ignore

            UpdateCheckerBoardSettingsForPoint ( point );
            await TryDetectCheckerBoardAsync ( nearest, device.DeviceId, isLeft, coordinate, false );
        }
        finally {
            _mainViewModel.PointStatisticsList.IsBusy = false;
        }
    }
}
