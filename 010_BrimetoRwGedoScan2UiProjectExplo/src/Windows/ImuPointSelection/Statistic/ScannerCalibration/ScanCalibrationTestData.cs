/*
 * Checks one scan device by comparing two offsets between two reference points. The design offset
 * is the points projected into the device's scanner plane along the IMU local track. The actual
 * offset comes from the measured projections. Create builds the projection from the track, the
 * device's relative scanner plane and the fixed side. Only the primary device receives measured
 * projections from the point statistics; other devices start incomplete. Assigning
 * LocalPoint1Projection or LocalPoint2Projection later re-raises every derived value. Offsets are
 * expressed along right, forward and up directions averaged from both projections. Status grades
 * the height and station errors.
 */
using System;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;
using Brimeto.Rw.IO;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;

public sealed class ScanCalibrationTestData : ViewModelBase
{
    private readonly Vector3D _deviceOrientationFw;
    private readonly Vector3D _deviceOrientationUp;

    private ILocalTrackPlaneProjectionResult _localPoint1Projection;
    private ILocalTrackPlaneProjectionResult _localPoint2Projection;

    public static ScanCalibrationTestData Create(int deviceId, bool primaryDevice, string deviceName, PointStatistics pointL, PointStatistics pointR, BSplineTrackWithSyncPoints globalImuTrack,
        ScanGeometry scanGeometry, Side fixedSide, FocusOrPickPointCommand focusOrPickPointCommand)
    {
        // A null on either side throws, and both cases name pointL.
        if (pointL is null || pointR is null)
        {
            throw new ArgumentNullException(nameof(pointL));
        }

        ArgumentNullException.ThrowIfNull(globalImuTrack);
        // An empty device list is also reported as ArgumentNullException.
        if (scanGeometry is null || !scanGeometry.Devices.Any())
        {
            throw new ArgumentNullException(nameof(scanGeometry));
        }

        var refPoint1 = new ReferencePoint(pointL.PointId, pointL.ReferencePoint);
        var refPoint2 = new ReferencePoint(pointR.PointId, pointR.ReferencePoint);

        var planeL = scanGeometry.ComputeRelativeScannerPlane(deviceId);
        // The orientation comes from the uncalibrated forward transform. Columns 2 and 3 of this
        // matrix are later used as the device's forward and up axes.
        var cal = scanGeometry.ForwardTransform(includingIntrinsicRotation: false, deviceId).Transformation;

        var projection = new LocalTrackPlaneProjection(globalImuTrack.Track.LocalTrack, planeL, fixedSide);
        // TryProject results are not checked. A null projection makes DeltaRefPoint
        // Vector3D.Undefined.
        projection.TryProject(refPoint1.Point, out var refPoint1Projection);
        projection.TryProject(refPoint2.Point, out var refPoint2Projection);

        if (primaryDevice)
        {
            return new ScanCalibrationTestData(deviceId, deviceName, cal, true, fixedSide, focusOrPickPointCommand, refPoint1, refPoint2, refPoint1Projection, refPoint2Projection, pointL.ScanProjection,
                pointR.ScanProjection);
        }
        else
        {
            return new ScanCalibrationTestData(deviceId, deviceName, cal, false, fixedSide, focusOrPickPointCommand, refPoint1, refPoint2, refPoint1Projection, refPoint2Projection, null, null);
        }
    }

    private ScanCalibrationTestData(int deviceId, string deviceName, Matrix3D orientation, bool primaryDevice, Side fixedSide, FocusOrPickPointCommand focusOrPickPointCommand, ReferencePoint refPoint1,
        ReferencePoint refPoint2, ILocalTrackPlaneProjectionResult refPoint1Projection, ILocalTrackPlaneProjectionResult refPoint2Projection, ILocalTrackPlaneProjectionResult localPoint1Projection,
        ILocalTrackPlaneProjectionResult localPoint2Projection)
    {
        DeviceId = deviceId;
        DeviceName = deviceName;

        _deviceOrientationFw = orientation.Column(2);
        _deviceOrientationUp = orientation.Column(3);

        IsPrimaryDevice = primaryDevice;

        var fwGlobalZ = Vector3D.DotProduct(Vector3D.ZAxis, _deviceOrientationFw);
        // A device counts as tilted when its forward axis has a global Z component above sin 5° ≈
        // 0.0872. Example: forward (0.995, 0, 0.0998) gives 0.0998 > 0.0872, so the device is
        // tilted.
        IsTiltedDevice = Math.Abs(fwGlobalZ) > Math.Sin(Math.PI / 180.0 * 5.0);

        FixedSide = fixedSide;

        FocusOrPickPointCommand = focusOrPickPointCommand ?? throw new ArgumentNullException(nameof(focusOrPickPointCommand));
        RefPoint1 = refPoint1;
        RefPoint2 = refPoint2;
        RefPoint1Projection = refPoint1Projection;
        RefPoint2Projection = refPoint2Projection;
        DeltaRefPoint = GetRelativeOffset(refPoint1Projection, refPoint2Projection);

        _localPoint1Projection = localPoint1Projection;
        _localPoint2Projection = localPoint2Projection;
    }

    public int DeviceId { get; }
    public string DeviceName { get; }

    public bool IsPrimaryDevice { get; }

    public bool IsTiltedDevice { get; }

    public Side FixedSide { get; }

    public ReferencePoint RefPoint1 { get; }
    public ReferencePoint RefPoint2 { get; }
    public ILocalTrackPlaneProjectionResult RefPoint1Projection { get; }
    public ILocalTrackPlaneProjectionResult RefPoint2Projection { get; }
    public Vector3D DeltaRefPoint { get; }

    public bool IsComplete => IsComplete1 && IsComplete2 && RefPoint1Projection is not null && RefPoint2Projection is not null;
    public bool IsComplete1 => LocalPoint1Projection is not null;
    public bool IsComplete2 => LocalPoint2Projection is not null;
    public bool IsCompleteAndNotTilted => IsComplete && !IsTiltedDevice;

    public ScanCalibrationTestStatus Status
    {
        get
        {
            // Incomplete data returns early, so the NaN errors of an incomplete test never reach
            // the thresholds.
            if (!IsComplete) return ScanCalibrationTestStatus.Incomplete;

            var dH = Math.Abs(DeltaHeightError);
            var dX = Math.Abs(DeltaStationError);
            // Error when |height error| ≥ 0.01 or |station error| ≥ 0.010. Warning when the height
            // error lies in [0.005, 0.01). Station has no separate warning band, and lateral error
            // is not graded. Example: dH 0.007 with dX 0.003 gives Warning.
            if (dH >= 0.01 || dX >= 0.010)
            {
                return ScanCalibrationTestStatus.Error;
            }

            if (dH >= 0.005 || dX >= 0.010)
            {
                return ScanCalibrationTestStatus.Warning;
            }

            return ScanCalibrationTestStatus.Ok;
        }
    }

    /// <summary>
    /// Stays Vector3D.Undefined until both measured projections are set.
    /// </summary>
    public Vector3D DeltaLocalPoint => GetRelativeOffset(LocalPoint1Projection, LocalPoint2Projection);

    public ILocalTrackPlaneProjectionResult LocalPoint1Projection
    {
        get => _localPoint1Projection;
        set
        {
            _localPoint1Projection = value;
            OnPropertyChanged();
            NotifyRelatedPropertiesChanged();
        }
    }

    public ILocalTrackPlaneProjectionResult LocalPoint2Projection
    {
        get => _localPoint2Projection;
        set
        {
            _localPoint2Projection = value;
            OnPropertyChanged();
            NotifyRelatedPropertiesChanged();
        }
    }

    /// <summary>
    /// Every derived value is computed on read, so each must be announced here, or bound views keep
    /// stale numbers after a projection is assigned.
    /// </summary>
    private void NotifyRelatedPropertiesChanged()
    {
        OnPropertyChanged(nameof(DeltaLateralActual));
        OnPropertyChanged(nameof(DeltaLateralError));
        OnPropertyChanged(nameof(DeltaStationActual));
        OnPropertyChanged(nameof(DeltaStationError));
        OnPropertyChanged(nameof(DeltaHeightActual));
        OnPropertyChanged(nameof(DeltaHeightError));
        OnPropertyChanged(nameof(DeltaShz));
        OnPropertyChanged(nameof(DeltaSv));
        OnPropertyChanged(nameof(DeltaLocalPoint));

        OnPropertyChanged(nameof(IsComplete));
        OnPropertyChanged(nameof(IsComplete1));
        OnPropertyChanged(nameof(IsComplete2));
        OnPropertyChanged(nameof(Status));
    }

    public double DeltaLateralDesign => DeltaRefPoint.X;

    /// <summary>
    /// NaN until both measured points exist. The matching error then becomes NaN too.
    /// </summary>
    public double DeltaLateralActual => IsComplete ? DeltaLocalPoint.X : double.NaN;

    public double DeltaLateralError => DeltaLateralActual - DeltaLateralDesign;

    public double DeltaStationDesign => DeltaRefPoint.Y;

    public double DeltaStationActual => IsComplete ? DeltaLocalPoint.Y : double.NaN;

    /// <summary>
    /// Example: design 2.000 with actual 2.012 gives 0.012, which makes Status return Error.
    /// </summary>
    public double DeltaStationError => DeltaStationActual - DeltaStationDesign;

    public double DeltaHeightDesign => DeltaRefPoint.Z;

    public double DeltaHeightActual => IsComplete ? DeltaLocalPoint.Z : double.NaN;

    public double DeltaHeightError => DeltaHeightActual - DeltaHeightDesign;

    /// <summary>
    /// Signed angle from the design offset to the measured offset about the device up axis. DeltaSv
    /// below uses the forward axis instead.
    /// </summary>
    public double DeltaShz => IsComplete ? Vector3D.SignedAngle(DeltaRefPoint, DeltaLocalPoint, _deviceOrientationUp) : double.NaN;

    public double DeltaSv => IsComplete ? Vector3D.SignedAngle(DeltaRefPoint, DeltaLocalPoint, _deviceOrientationFw) : double.NaN;

    /// <summary>
    /// A new context is built on every read, pairing the reference point id with this device id.
    /// </summary>
    public PickPointCommandContext PickPointContext1 => new(RefPoint1.Id, DeviceId);
    public PickPointCommandContext PickPointContext2 => new(RefPoint2.Id, DeviceId);

    public FocusOrPickPointCommand FocusOrPickPointCommand { get; }

    /// <summary>
    /// Uses invariant culture, forced signs and up to six decimals, for example "#2 Left
    /// calY+0.0012 calZ-0.0005". Note that the negated DeltaSv and DeltaShz are printed.
    /// </summary>
    public override string ToString()
    {
        if (IsComplete)
        {
            // This is good for csv: "+dx;-dy"
            return string.Format(NumberFormatInfo.InvariantInfo,
                "#{0} {1} calY{2:+0.######;-0.######} calZ{3:+0.######;-0.######}",
                DeviceId, DeviceName,
                -DeltaSv, -DeltaShz);
        }

        return string.Format(NumberFormatInfo.InvariantInfo, "#{0} {1} incomplete", DeviceId, DeviceName);
    }

    /// <summary>
    /// Each direction is the normalized half-sum of both projections' directions. The p1→p2
    /// position delta is then dotted with each averaged axis. Example: with the axes matching the
    /// world axes, delta (0.1, 2.0, 0.05) gives (0.1, 2.0, 0.05). Either input being null returns
    /// Vector3D.Undefined.
    /// </summary>
    private static Vector3D GetRelativeOffset(ILocalTrackPlaneProjectionResult p1, ILocalTrackPlaneProjectionResult p2)
    {
        if (p1 is null || p2 is null)
        {
            return Vector3D.Undefined;
        }

        var inwards =0.5 * p1.DirectionRight  +0.5 * p2.DirectionRight;
        inwards = Vector3D.Normalize(inwards);
        var forwards = 0.5 * p1.DirectionForward + 0.5 * p2.DirectionForward;
        forwards = Vector3D.Normalize(forwards);
        var upwards = 0.5 * p1.DirectionUpwards + 0.5 * p2.DirectionUpwards;
        upwards = Vector3D.Normalize(upwards);

        // mean right, mean forward, mean upwards of p1 and p2, 
        // project all points to this mean plane
        var posDelta = new Vector3D(p1.OriginalPoint, p2.OriginalPoint);
        var dx = Vector3D.DotProduct(inwards, posDelta);
        var dy = Vector3D.DotProduct(forwards, posDelta);
        var dz = Vector3D.DotProduct(upwards, posDelta);

        return new Vector3D(dx, dy, dz);
    }
}
