/*
 * Finds sleeper stations between a user-chosen start and end station on the primary track, then
 * builds five reference points around the track axis at each station from configured lateral and
 * height offsets. Each reference point is moved onto a plane fitted to nearby cloud points,
 * projected back onto the track and written to CSV. FindStationValuesAsync must run before
 * measuring, because it fills the station array that GetPoints reads and that enables the measure
 * command; the combined analysis command runs both steps in sequence. Detected stations and failed
 * plane fits are kept in collections that Draw renders as markers. The five offsets live in one
 * semicolon-separated application setting that is read and written by index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SharpGL;
using SharpGL.SceneGraph;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.SleeperDetection;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.SmoothnessInspector.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.SmoothnessInspector;

public class SmoothnessInspectorTool : AvalonToolBase, IAnalysisAvalonTool, IOpenGlObject
{
    private const string AvalonToolContentId = "SmoothnessInspector";
    private BSplineTrack _primaryTrack;
    /// <summary>
    /// Points whose plane fit failed, keyed by the point number from GetPoints; Draw uses that
    /// number as the label of a red marker, and only FindStationValuesAsync clears it.
    /// </summary>
    private readonly Dictionary<string, Point3D> _failedPoints;
    /// <summary>
    /// Marker positions for the detected sleeper stations, drawn in light green with the label "p".
    /// </summary>
    private readonly List<Point3D> _points;
    /// <summary>
    /// Local stations from the last detection run; while it is null or empty,
    /// MeasureSmoothnessCanExecute returns false.
    /// </summary>
    private double[] _stations;

    /// <summary>
    /// Both collections are created here and never replaced, so Draw can iterate them at any time.
    /// </summary>
    public SmoothnessInspectorTool(PointCloud3DViewModel pointCloud) : base(AvalonToolContentId)
    {
        PointCloud = pointCloud;
        _points = new();
        _failedPoints = new Dictionary<string, Point3D>();
        StationRange = StationRangeSelectionViewModel.GetOrCreate();
        FileInspection = new(this);
    }

    public IAnalysis3D ActiveAnalysis { get; set; }

    /// <summary>
    /// Activation only refreshes the primary track; the track info and camera arguments are not
    /// used.
    /// </summary>
    public ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
        => OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);

    public ValueTask OnToolDeactivatedAsync()
    {
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// The track is fetched with a five-second timeout; a null link clears PrimaryTrack, which
    /// disables every command that depends on it.
    /// </summary>
    public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
    {
        if (primaryLink != null)
        {
            PrimaryTrack = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
        }
        else
        {
            PrimaryTrack = null;
        }
    }

    public PointCloud3DViewModel PointCloud { get; }

    public StationRangeSelectionViewModel StationRange { get; }

    public BSplineTrack PrimaryTrack
    {
        get => _primaryTrack;
        private set
        {
            _primaryTrack = value;
            // The change notification matters because the commands re-evaluate CanExecute through
            // ListenOn(PrimaryTrack).
            OnPropertyChanged();
        }
    }

    public FileInspectionViewModel FileInspection { get; }

    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy != value)
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Each Offset pair maps to one entry of the offset setting, with index 0 to 4 for offsets 1 to
    /// 5; a setter keeps the other component as it was read back and rewrites the entry with two
    /// decimals, so setting 1.234 makes the getter return 1.23.
    /// </summary>
    public double Offset1Lateral
    {
        get => ReadOffset(0).Lateral;
        set
        {
            var offset = ReadOffset(0);
            if (!offset.Lateral.Equals(value))
            {
                WriteOffset(0, new(value, offset.Height));
                OnPropertyChanged();
            }
        }
    }

    public double Offset1Height
    {
        get => ReadOffset(0).Height;
        set
        {
            var offset = ReadOffset(0);
            if (!offset.Height.Equals(value))
            {
                WriteOffset(0, new(offset.Lateral, value));
                OnPropertyChanged();
            }
        }
    }

    public double Offset2Lateral
    {
        get => ReadOffset(1).Lateral;
        set
        {
            var offset = ReadOffset(1);
            if (!offset.Lateral.Equals(value))
            {
                WriteOffset(1, new(value, offset.Height));
                OnPropertyChanged();
            }
        }
    }

    public double Offset2Height
    {
        get => ReadOffset(1).Height;
        set
        {
            var offset = ReadOffset(1);
            if (!offset.Height.Equals(value))
            {
                WriteOffset(1, new(offset.Lateral, value));
                OnPropertyChanged();
            }
        }
    }

    public double Offset3Lateral
    {
        get => ReadOffset(2).Lateral;
        set
        {
            var offset = ReadOffset(2);
            if (!offset.Lateral.Equals(value))
            {
                WriteOffset(2, new(value, offset.Height));
                OnPropertyChanged();
            }
        }
    }

    public double Offset3Height
    {
        get => ReadOffset(2).Height;
        set
        {
            var offset = ReadOffset(2);
            if (!offset.Height.Equals(value))
            {
                WriteOffset(2, new(offset.Lateral, value));
                OnPropertyChanged();
            }
        }
    }

    public double Offset4Lateral
    {
        get => ReadOffset(3).Lateral;
        set
        {
            var offset = ReadOffset(3);
            if (!offset.Lateral.Equals(value))
            {
                WriteOffset(3, new(value, offset.Height));
                OnPropertyChanged();
            }
        }
    }

    public double Offset4Height
    {
        get => ReadOffset(3).Height;
        set
        {
            var offset = ReadOffset(3);
            if (!offset.Height.Equals(value))
            {
                WriteOffset(3, new(offset.Lateral, value));
                OnPropertyChanged();
            }
        }
    }

    public double Offset5Lateral
    {
        get => ReadOffset(4).Lateral;
        set
        {
            var offset = ReadOffset(4);
            if (!offset.Lateral.Equals(value))
            {
                WriteOffset(4, new(value, offset.Height));
                OnPropertyChanged();
            }
        }
    }

    public double Offset5Height
    {
        get => ReadOffset(4).Height;
        set
        {
            var offset = ReadOffset(4);
            if (!offset.Height.Equals(value))
            {
                WriteOffset(4, new(offset.Lateral, value));
                OnPropertyChanged();
            }
        }
    }

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        // Markers are drawn only while the tool is both visible and selected.
        if (!IsVisible || !IsSelected)
        {
            return;
        }

        foreach (var point in _failedPoints)
        {
            new OpenGl3DMarker(point.Value, point.Key, 0.1, 0.5, "Arial", 2f)
            {
                Color = new GLColor(1, 0.1f, 0.1f, 1)
            }.Draw(gl, cameraOffset);
        }

        foreach (var point in _points)
        {
            new OpenGl3DMarker(point, "p", 0.1, 0.5, "Arial", 2f)
            {
                Color = new GLColor(0.8f, 1, 0.4f, 1)
            }.Draw(gl, cameraOffset);
        }
    }

    private AsyncCommandBase _startSmoothnessInspectionCommand;
    /// <summary>
    /// Created lazily; CanExecute is re-evaluated when PrimaryTrack or StationRange.HasErrors
    /// changes.
    /// </summary>
    public AsyncCommandBase StartSmoothnessInspection =>
        _startSmoothnessInspectionCommand ??=
            new DelegateAsyncCommand(StartSmoothnessInspectionExecuteAsync, StartSmoothnessInspectionCanExecute, nameof(StartSmoothnessInspection))
                .ListenOn(this, vm => vm.PrimaryTrack)
                .ListenOn(StationRange, vm => vm.HasErrors);

    private bool StartSmoothnessInspectionCanExecute(object parameter)
    {
        return PrimaryTrack != null && !StationRange.HasErrors;
    }

    private async Task StartSmoothnessInspectionExecuteAsync(object parameter, CancellationToken token)
    {
        try
        {
            // IsBusy is reset in finally, so an exception or a cancellation still leaves the tool
            // idle.
            IsBusy = true;
            await FindStationValuesAsync(token);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task FindStationValuesAsync(CancellationToken ct)
    {
        // The track is taken into a local, so a PrimaryTrack change during the awaits cannot
        // switch tracks in the middle of a run.
        var track = PrimaryTrack;
        var pointSets = PointCloud.PointCloudModels.Select(s => s.SdePointSet);
        // The detector is built before the range check, and the using declaration disposes it on
        // the early return as well.
        using var detector = new SleeperDetector(track, pointSets);
        _failedPoints.Clear();
        _points.Clear();
        var internalStart = StationRange.InternalStartStation;
        var internalEnd = StationRange.InternalEndStation;
        // The range must lie inside the track's internal stations and must be ordered; for
        // example, start 120 with end 100 is rejected, and nothing is detected.
        if (internalStart < track.InternalBeginStation || internalEnd > track.InternalEndStation ||
            internalStart > internalEnd)
        {
            Dialogs.Show(Localizer.Get("StationErrorMessage"), Localizer.Get("StationErrorHeader"), MessageBoxButton.OK, MessageBoxImage.Error);
            _stations = null;
            MeasureSmoothnessCommand.RaiseCanExecuteChanged();
            return;
        }

        // Detection runs on a pool thread; the token goes to Task.Run and also to the detector, so
        // it can stop a run that has already started.
        await Task.Run(() => detector.RunDetection(internalStart, internalEnd, ct), ct);
        foreach (var station in detector.StationsInBetween)
        {
            var info = track.EvaluateAtLocalStation(station);
            // The marker sits 0.04 along the right direction from the left rail's inner edge and
            // 0.31 below it.
            var point = info.LeftRailAtInnerEdge + 0.04 * info.DirectionRight - 0.31 * info.DirectionUpwards;
            _points.Add(point);
        }

        // MeasureSmoothnessCommand listens only on PrimaryTrack, so it must be told here that the
        // stations changed.
        _stations = detector.StationsInBetween.ToArray();
        MeasureSmoothnessCommand.RaiseCanExecuteChanged();
    }

    private AsyncCommandBase _measureSmoothnessCommand;
    public AsyncCommandBase MeasureSmoothnessCommand =>
        _measureSmoothnessCommand ??=
            new DelegateAsyncCommand(MeasureSmoothnessExecuteAsync, MeasureSmoothnessCanExecute, nameof(MeasureSmoothnessCommand))
                .ListenOn(this, vm => vm.PrimaryTrack);

    private bool MeasureSmoothnessCanExecute(object parameter)
    {
        // A detection run that found at least one station is required.
        return PrimaryTrack != null && _stations is { Length: > 0 };
    }

    private async Task MeasureSmoothnessExecuteAsync(object parameter, CancellationToken ct)
    {
        var track = PrimaryTrack;
        // The file dialog comes first; if it is cancelled or there is no track, the method returns
        // before IsBusy is set.
        if (!ExportDialog.ExportFile("CSV files|*.csv", out var filename) || track == null)
        {
            return;
        }

        try
        {
            IsBusy = true;
            // Reference points are built on the calling thread; plane fitting happens per point in
            // GetMeasurementsAsync, and the export runs on a pool thread.
            var refPoints = GetPoints(track);
            var measurements = await GetMeasurementsAsync(refPoints, ct);
            await Task.Run(() => Export(filename, measurements), ct);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Points are numbered from 1 in station order with five per station, so the station at
    /// zero-based position k owns keys 5k+1 to 5k+5; the second station gets "6" to "10". These
    /// keys become the CSV point numbers and the labels of failed markers.
    /// </summary>
    private Dictionary<string, Point3D> GetPoints(BSplineTrack track)
    {
        var referencePoints = new Dictionary<string, Point3D>();

        var index = 1;
        foreach (var station in _stations)
        {
            var info = track.EvaluateAtLocalStation(station);
            foreach (var point in GetReferencePoints(info))
            {
                referencePoints.Add(index.ToString(), point);
                index++;
            }
        }

        return referencePoints;
    }


    /// <summary>
    /// Each point is axis + lateral × right + height × up; an offset of (0.5, -0.2) gives a point
    /// 0.5 to the right of the axis and 0.2 below it. Each Offset property reparses the setting
    /// string on every access.
    /// </summary>
    private IEnumerable<Point3D> GetReferencePoints(ILocalTrackInfo info)
    {
        var axis = info.GetTrackAxis3D();
        var dirRight = info.DirectionRight;
        var dirUp = info.DirectionUpwards;

        yield return axis + dirRight * Offset1Lateral + dirUp * Offset1Height;
        yield return axis + dirRight * Offset2Lateral + dirUp * Offset2Height;
        yield return axis + dirRight * Offset3Lateral + dirUp * Offset3Height;
        yield return axis + dirRight * Offset4Lateral + dirUp * Offset4Height;
        yield return axis + dirRight * Offset5Lateral + dirUp * Offset5Height;
    }

    internal async Task<List<RegisteredPoint>> GetMeasurementsAsync(Dictionary<string, Point3D> refPoints, CancellationToken ct)
    {
        var track = PrimaryTrack;
        var trackName = ActiveAnalysis?.PrimaryTrack?.Name;
        // The plane fit radius comes from the application setting that is also used for picked
        // points.
        PlaneMode settings = new()
        {
            OptionsFieldValue = AppSettings.Default.FitPickedPointToPlaneRadius
        };
        var handler = new PlaneHandler(settings);

        var pointSets = PointCloud.PointCloudModels.Select(s => s.SdePointSet).ToArray();

        List<RegisteredPoint> measurements = new();
        // Points are fitted one at a time; a cancellation stops the loop and returns the
        // measurements made so far.
        foreach (var refPoint in refPoints)
        {
            if (ct.IsCancellationRequested)
            {
                break;
            }

            var plane = await Task.Run(() => handler.FitPlane(refPoint.Value, pointSets, out _), ct);
            Point3D point;
            if (plane != null)
            {
                // The reference point moves along the plane normal by its signed distance, which
                // places it on the fitted surface.
                var signedDistance = plane.SignedDistance(refPoint.Value);
                point = refPoint.Value - signedDistance * plane.NormalVector;
            }
            else
            {
                // A failed point is recorded for drawing and left out of the export.
                _failedPoints[refPoint.Key] = refPoint.Value;
                continue;
            }

            // The point on the surface is projected onto the track, and the result is registered
            // as a centerline-referenced measurement.
            var trackInfo = track.Project(true, point, true);
            var measurement =
                new RegisteredMeasurement(trackName, MeasurementReferencePoint.OnCenterline, trackInfo, true);
            measurements.Add(new(refPoint.Key, point, measurement, DateTime.Now));
        }

        return measurements;
    }

    internal void Export(string filename, List<RegisteredPoint> measurements)
    {
        // A null filename or a null list writes nothing.
        if (filename == null || measurements == null)
        {
            return;
        }

        var trackName = ActiveAnalysis?.PrimaryTrack?.Name;
        // The two CSV settings items and the station format are passed to the writer unchanged.
        var csvSettings = AppSettings.Default.GetCsvExportSettings();
        var format = WpfCoreSettings.Default.GlobalStationFormat;
        var lengthUnit = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.PositionLength);
        var rotationUnit = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Position);
        using var writer = new RegisteredPointsWriterWithMeasurements(filename, lengthUnit,
            rotationUnit, csvSettings.Item1, csvSettings.Item2, format);

        foreach (var point in measurements)
        {
            var m = point.Measurement;
            // One row per measurement; the second column is always empty, and the remaining
            // columns are taken from the projected track values.
            writer.Write(point.PointNumber, "", point.Point, trackName, m.GlobalStation, m.SignedCant, m.Gauge, m.ReferenceType.ToString(), m.CenterlineOffsetPerpendicular, m.CenterlineOffsetVerticalUp, m.NearOffsetPerpendicular, m.NearOffsetVerticalUp, m.HeightOffsetToGradient, m.HeightRefRail);
        }
    }

    private AsyncCommandBase _smoothnessAnalysisCommand;
    /// <summary>
    /// Unlike StartSmoothnessInspection, this command follows StationRange validation through
    /// ListenOnValidationErrors.
    /// </summary>
    public AsyncCommandBase SmoothnessAnalysisCommand =>
        _smoothnessAnalysisCommand ??=
            new DelegateAsyncCommand(SmoothnessAnalysisExecuteAsync, SmoothnessAnalysisCanExecute, nameof(SmoothnessAnalysisCommand))
                .ListenOn(this, vm => vm.PrimaryTrack)
                .ListenOnValidationErrors(StationRange);

    private bool SmoothnessAnalysisCanExecute(object parameter)
    {
        return PrimaryTrack != null && !StationRange.HasErrors;
    }

    private async Task SmoothnessAnalysisExecuteAsync(object parameter, CancellationToken ct)
    {
        var track = PrimaryTrack;
        if (!ExportDialog.ExportFile("CSV files|*.csv", out var filename) || track == null)
        {
            return;
        }

        try
        {
            IsBusy = true;

            // The token is checked before each stage. If it is already cancelled, Task.Run below
            // does not start the export, and the await throws OperationCanceledException; the
            // finally block still clears IsBusy.
            if (!ct.IsCancellationRequested)
            {
                await FindStationValuesAsync(ct);
                if (_stations == null)
                {
                    return;
                }
            }
            
            var measurements = new List<RegisteredPoint>();

            if (!ct.IsCancellationRequested)
            {
                var refPoints = GetPoints(track);
                measurements = await GetMeasurementsAsync(refPoints, ct);
            }
            
            // If FindStationValuesAsync rejects the range, the method returns above, so no
            // stations from an earlier run are exported.
            await Task.Run(() => Export(filename, measurements), ct);
        }
        finally
        {
            IsBusy = false;
        }
    }
    
    private DelegateCommand _cancelCommand;
    public CommandBase CancelCommand
    {
        get => _cancelCommand ??= new(CancelExecute, nameof(CancelCommand));
    }

    private void CancelExecute(object parameter)
    {
        // One cancel button stops whichever of the tool's four async commands is running.
        SmoothnessAnalysisCommand.Cancel();
        MeasureSmoothnessCommand.Cancel();
        StartSmoothnessInspection.Cancel();
        FileInspection.MeasureCommand.Cancel();
    }

    /// <summary>
    /// The setting holds entries of the form "lateral,height" joined by ';', and they are parsed
    /// with the invariant culture; index i must exist in the string.
    /// </summary>
    private static CoordinateOffsetViewModel ReadOffset(int i)
    {
        var settings = AppSettings.Default.SmoothnessInspectionOffsets.Split(';')[i].Split(',');
        return new(double.Parse(settings[0], NumberStyles.Any, CultureInfo.InvariantCulture),
            double.Parse(settings[1], NumberStyles.Any, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Only entry i is replaced, written with two decimals in the invariant culture; the other
    /// entries are joined back unchanged.
    /// </summary>
    private static void WriteOffset(int i, CoordinateOffsetViewModel offset)
    {
        var data = AppSettings.Default.SmoothnessInspectionOffsets.Split(';');
        data[i] = string.Format(CultureInfo.InvariantCulture, "{0:0.00},{1:0.00}", offset.Lateral, offset.Height);
        AppSettings.Default.SmoothnessInspectionOffsets = string.Join(";", data);
    }
}
