/*
 * Turns clicks in a 3D point cloud into registered reference points, and keeps the point list, the
 * forms and the on-screen markers in step. A click goes to the handler for the selected target
 * mode. When that handler's busy flag drops, its target coordinates, measurement, detected shape
 * and state are copied into the measurement display, the add-point form and DetectionState. The
 * active analysis supplies the point list, and its collection and selection events rebuild two
 * marker arrays that Draw renders, with selected points larger and brighter. CSV import either
 * maps columns through a dialog or, with Shift held, rebuilds points from station and offsets
 * along the primary track, skipping duplicates in both cases.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using SharpGL;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.RegisteredPoints.Export;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.RegisteredPoints.Settings;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.AddRegisteredPointForm;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.RegisteredPointColumnSelector;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using LogManager = log4net.LogManager;
using Point3D = Brimeto.Rw.Core.VectorMath.Point3D;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.RegisteredPoints;

/// <summary>
/// Allows selecting checkerboards or other targets in PointCloud3D to create registered points.
/// </summary>
public class RegisteredPointsTool : AvalonToolBase, IAnalysisAvalonTool, IAppSettingsAware, IOpenGlObject
{
    private const string AvalonToolContentId = "RegisteredPoints";
    private static readonly log4net.ILog Logger = LogManager.GetLogger(nameof(RegisteredPointsTool));

    /// <summary>
    /// There is one handler per target type, each bound to the first mode of its type in
    /// Settings.RegisteredModes. All three receive the same point cloud and track, so switching
    /// modes needs no re-wiring.
    /// </summary>
    private readonly CheckerBoardHandler _checkerBoardHandler;
    private readonly SphereHandler _sphereHandler;
    private readonly PlaneHandler _planeHandler;

    private CommandBase? _importCsvCommand;
    private CommandBase? _exportToCsvCommand;
    /// <summary>
    /// Holds the shape found by the last finished detection, which Draw renders. It is cleared on
    /// each new click and on a mode change, so an old shape is not shown against a new target.
    /// </summary>
    private IOpenGlObject? _detectedObject;
    private string _pointNumber;

    private IAnalysis3D? _activeAnalysis;
    private PointCloud3DViewModel? _pointCloud;
    private BSplineTrack? _currentTrack;
    private DetectionState _detectionState;

    private bool _renderRegisteredPointsText;
    /// <summary>
    /// These marker arrays are rebuilt whenever the list or the selection changes, and
    /// DrawRegisteredPoints reads them. They are replaced whole rather than modified, so a draw
    /// already iterating an array keeps the old one. Deactivation empties them.
    /// </summary>
    private OpenGl3DMarker[] _renderingPointsCopy = [];
    private OpenGl3DMarker[] _renderingSelectedPointsCopy = [];
    /// <summary>
    /// These are squared camera distances up to which marker labels are drawn: 2500 lets selected
    /// labels show out to 50 units and 625 limits unselected ones to 25. Unselected markers get 0
    /// instead when label rendering is off in AppSettings.
    /// </summary>
    private const double TextMaxRenderingDistanceSquaredSelected = 2_500.0;
    private const double TextMaxRenderingDistanceSquaredNotSelected = 625.0;

    public RegisteredPointsTool(PointCloud3DViewModel pointCloud) : base(AvalonToolContentId)
    {
        RegisteredPointsListVm = new RegisteredPointsListViewModel(this);
        Settings = new RegisteredPointSettings();
        Settings.PropertyChanged += OnRegisteredPointSettingsChanged;
        AddPointForm = new AddRegisteredPointFormViewModel();
        ExtendedMeasurement = new ExtendedMeasurementViewModel();

        // First() throws if Settings holds no mode of the given type, so RegisteredPointSettings
        // must provide all three.
        _checkerBoardHandler = new CheckerBoardHandler(Settings.RegisteredModes.OfType<CheckerBoardMode>().First());
        _sphereHandler = new SphereHandler(Settings.RegisteredModes.OfType<SphereMode>().First());
        _planeHandler = new PlaneHandler(Settings.RegisteredModes.OfType<PlaneMode>().First());
        // All three handlers report through one callback, and OnDetectionFinished reads the
        // handler of the currently selected mode rather than the sender.
        _checkerBoardHandler.IsBusyChanged += OnDetectionFinished;
        _sphereHandler.IsBusyChanged += OnDetectionFinished;
        _planeHandler.IsBusyChanged += OnDetectionFinished;

        // Assigned through the property so the handlers get the cloud too; the backing field is
        // still null here, so the equality check lets the assignment through.
        PointCloud = pointCloud;

        DetectionState = DetectionState.Start;

        // The flag is seeded from the current defaults, and OnSettingsChanged updates it
        // afterwards.
        _renderRegisteredPointsText = AppSettings.Default.RenderRegisteredPointsText;
        AppSettings.Register(this);
    }

    public IAnalysis3D? ActiveAnalysis
    {
        get => _activeAnalysis;
        set
        {
            _activeAnalysis = value;
            OnPropertyChanged();

            // Unsubscribe all events to previous registered points
            if (RegisteredPointsListVm.RegisteredPoints is not null)
            {
                RegisteredPointsListVm.RegisteredPoints.CollectionChanged -= OnPointListChanged;
                RegisteredPointsListVm.SelectionChanged -= OnSelectedPointsChanged;
            }

            // This is null when no analysis is active, and ImportCsvCanExecute then returns false.
            RegisteredPointsListVm.RegisteredPoints = value?.RegisteredPointList.RegisteredPoints;

            // Subscribe events to new registered points
            if (RegisteredPointsListVm.RegisteredPoints is not null)
            {
                RegisteredPointsListVm.RegisteredPoints.CollectionChanged += OnPointListChanged;
                RegisteredPointsListVm.SelectionChanged += OnSelectedPointsChanged;
            }

            // Raised after the swap so bindings read the new list and its subscriptions are
            // already in place.
            OnPropertyChanged("RegisteredPointsListVm");

            AddPointForm.AnalysisNode = value;
        }
    }

    /// <summary>
    /// Rebuilds the marker arrays on a thread-pool thread, then loads the primary track. The
    /// trackInfo and camera arguments are not used.
    /// </summary>
    public async ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
    {
        await Task.Run(UpdateOpenGlRenderingCopies);

        await OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
    }

    /// <summary>
    /// Drops the selection and both marker arrays, so no registered points are drawn until the next
    /// activation rebuilds them.
    /// </summary>
    public ValueTask OnToolDeactivatedAsync()
    {
        RegisteredPointsListVm.ResetSelection();
        _renderingPointsCopy = [];
        _renderingSelectedPointsCopy = [];

        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Waits up to five seconds for the track, and the CurrentTrack setter pushes the result to all
    /// three handlers. A null link clears the track, which makes OnPointSelected return null after
    /// centering.
    /// </summary>
    public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack? primaryLink)
    {
        if (primaryLink is not null)
            CurrentTrack = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
        else
            CurrentTrack = null;
    }

    /// <summary>
    /// Returns false without acting while a detection runs or while the selected mode's settings
    /// have errors. Otherwise it returns the handler's own result, and the outcome reaches the UI
    /// later through IsBusyChanged and OnDetectionFinished. A mode outside the three known types
    /// shows the clicked point directly as a success.
    /// </summary>
    public async ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel? measurement)
    {
        // are we currently busy, or have an invalid target, then exit
        if (IsBusy || Settings.SelectedMode.HasErrors)
            return false;

        _detectedObject = null;

        switch (Settings.SelectedMode)
        {
            case CheckerBoardMode:
            {
                return await _checkerBoardHandler.UpdateAsync(pickingResult, measurement);
            }

            case SphereMode:
            {
                return await _sphereHandler.UpdateAsync(pickingResult, measurement);
            }

            case PlaneMode:
            {
                return await _planeHandler.UpdateAsync(pickingResult, measurement);
            }

            default:
            {
                DetectionState = DetectionState.Success;
                UpdateDisplayedPoint(pickingResult, measurement);
                return false;
            }
        }
    }

    public RegisteredPointsListViewModel RegisteredPointsListVm { get; }

    public RegisteredPointSettings Settings { get; }

    public AddRegisteredPointFormViewModel AddPointForm { get; }

    public ExtendedMeasurementViewModel ExtendedMeasurement { get; }

    /// <summary>
    /// The derived flags are raised together with the state so bindings on StartState, FailedState
    /// and SuccessState re-evaluate.
    /// </summary>
    public DetectionState DetectionState
    {
        get => _detectionState;
        set
        {
            if (_detectionState != value)
            {
                _detectionState = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(StartState));
                OnPropertyChanged(nameof(FailedState));
                OnPropertyChanged(nameof(SuccessState));
            }
        }
    }

    public bool SuccessState => DetectionState == DetectionState.Success;

    public bool StartState => DetectionState == DetectionState.Start;

    /// <summary>
    /// Every state other than Start and Success counts as a failure.
    /// </summary>
    public bool FailedState => DetectionState != DetectionState.Start && DetectionState != DetectionState.Success;

    public PointCloud3DViewModel? PointCloud
    {
        get => _pointCloud;
        set
        {
            if (_pointCloud == value)
                return;

            _pointCloud = value;
            _sphereHandler.PointCloud3D = value;
            _checkerBoardHandler.PointCloud3D = value;
            _planeHandler.PointCloud3D = value;
        }
    }

    public BSplineTrack? CurrentTrack
    {
        get => _currentTrack;
        private set
        {
            if (_currentTrack == value)
                return;

            _currentTrack = value;

            _sphereHandler.CurrentTrack = _currentTrack;
            _checkerBoardHandler.CurrentTrack = _currentTrack;
            _planeHandler.CurrentTrack = _currentTrack;
        }
    }

    public string PointNumber
    {
        get => _pointNumber;
        set
        {
            if (_pointNumber == value)
                return;

            _pointNumber = value; OnPropertyChanged();
        }
    }

    /// <summary>
    /// Reflects only the handler of the currently selected mode.
    /// </summary>
    public bool IsBusy => GetCurrentHandler()?.IsBusy ?? false;

    /// <summary>
    /// Updates all forms to the currently selected registered point, or NULL if the selection isn't a registered point.
    /// </summary>
    /// <param name="perpendicularToCant">True if the measurement is perpendicular to cant, false if it's a radial measurement.</param>
    /// <returns>A measurement to be used in further calculations or NULL if no measurement could be created.</returns>
    public MeasurementViewModel? OnPointSelected(bool perpendicularToCant)
    {
        // When more than one point is selected, no measurement is returned and the forms are left
        // as they are.
        if (RegisteredPointsListVm.NumberOfSelectedPoints > 1)
            return null;

        // get first selected point
        var selectedPoints = RegisteredPointsListVm.SelectedPoints.Take(2).ToArray();

        // With nothing selected, the forms are reset and the state goes back to Start.
        if (selectedPoints.Length != 1)
        {
            DetectionState = DetectionState.Start;

            AddPointForm.MeasuredPoint = Point3D.Undefined;
            ExtendedMeasurement.Update(null, null);
            AddPointForm.Measurement = null;

            return null;
        }

        var selectedPoint = selectedPoints[0].Point;

        // Centers the view on the point even when no measurement follows.
        PointCloud?.CenterOnCustomPoint(selectedPoint);

        var track = CurrentTrack;
        var alignmentName = ActiveAnalysis?.PrimaryTrack?.Name;

        // Without a track or a named primary alignment the point is still centered, but the forms
        // are not touched.
        if (track is null || alignmentName is null)
            return null;

        MeasurementViewModel? measurement = null;
        // Built as a left click without modifiers, the same form that OnDetectionFinished builds
        // for detected targets.
        var pickingResult = new PickingResultViewModel(selectedPoint, ModifierKeys.None, MouseButton.Left);

        // If projection onto the track fails, measurement stays null and ExtendedMeasurement
        // receives only the point.
        if (track.TryProject(true, selectedPoint, true, out var trackProjectionResult))
        {
            measurement = new MeasurementViewModel(alignmentName, trackProjectionResult, true, perpendicularToCant, track);
        }

        ExtendedMeasurement.Update(pickingResult, measurement);
        // The caller receives ExtendedMeasurement.Measurement as it stands after Update.
        measurement = ExtendedMeasurement.Measurement;

        DetectionState = DetectionState.Success;

        AddPointForm.MeasuredPoint = selectedPoint;
        AddPointForm.Measurement = ExtendedMeasurement.GetRegisteredMeasurement();

        return measurement;
    }

    /// <summary>
    /// Any mode other than checkerboard or plane maps to the sphere handler, including one that
    /// reaches the default branch of OnScanPointClickAsync.
    /// </summary>
    protected IHandler? GetCurrentHandler() => Settings.SelectedMode switch
    {
        CheckerBoardMode => _checkerBoardHandler,
        PlaneMode => _planeHandler,
        _ => _sphereHandler
    };

    /// <summary>
    /// Created on first access and then cached in the field.
    /// </summary>
    public CommandBase ImportCsvCommand => _importCsvCommand
                                           ??= new DelegateCommand(ImportCsvExecute, ImportCsvCanExecute)
                                               .ListenOn(RegisteredPointsListVm, vm => vm.RegisteredPoints);

    public ICommand ExportRegisteredPointsCommand => _exportToCsvCommand ??= new ExportRegisteredPointsCommand(this);

    /// <summary>
    /// Shared by direct clicks and finished detections. The measurement display takes the pick
    /// first, then the add-point form takes the point (Undefined when there is no pick) and the
    /// registered measurement from ExtendedMeasurement.
    /// </summary>
    private void UpdateDisplayedPoint(PickingResultViewModel? pickingResult, MeasurementViewModel? measurement)
    {
        ExtendedMeasurement.Update(pickingResult, measurement);
        AddPointForm.MeasuredPoint = pickingResult?.Point ?? Point3D.Undefined;
        AddPointForm.Measurement = ExtendedMeasurement.GetRegisteredMeasurement();
    }

    private bool ImportCsvCanExecute(object parameter) => RegisteredPointsListVm.RegisteredPoints is not null;

    private void ImportCsvExecute(object parameter)
    {
        // Shift is read before the file dialog opens, so it only needs to be held when the command
        // is invoked.
        var shiftIsDown = Keyboard.Modifiers == ModifierKeys.Shift;

        if (!Dialogs.OpenFile("CSV Files|*.csv", out var csvFile))
            return;

        // This unit applies to values read through the column-selector path and comes from the
        // current ASCII export style for distances.
        var csvDefaultUnit = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance).Unit;

        try
        {
            var track = _activeAnalysis?.PrimaryTrack;

            IEnumerable<RegisteredPoint>? points;

            // Shift together with a loaded primary track selects the relative import; otherwise
            // the column selector dialog maps the columns.
            if (shiftIsDown && track?.Track is not null)
            {
                points = ImportRelativePoints(csvFile);
            }
            else
            {
                var dialog = new RegisteredPointColumnSelectorDialog(csvFile) { Owner = Application.Current.MainWindow };

                // Cancelling the dialog returns before anything is imported or written.
                if (dialog.ShowDialog() == true)
                    points = dialog.ViewModel.ReorderPoints(csvDefaultUnit);
                else
                    return;
            }

            if (points is not null)
                ImportRegisteredPoints(points);
        }
        catch (Exception e)
        {
            // Any failure is logged and shown as invalid data, and execution continues to the
            // write below.
            Logger.Error("bad format", e);
            var header = Localizer.Get("InvalidDataException/Header");
            Dialogs.Show(Localizer.Get("InvalidDataException/Message"), header, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // Inform command it can or cannot be executed now
        OnPropertyChanged("IsEmpty");

        // Serialize all registered points
        ActiveAnalysis.RegisteredPointList.WriteRegisteredPoints();
    }

    /// <summary>
    /// A point is skipped when its number or its coordinates equal an existing entry, including
    /// points added earlier in the same import. For example, 10 rows with 2 clashes add 8 points
    /// and report 2 with the plural text.
    /// </summary>
    private void ImportRegisteredPoints(IEnumerable<RegisteredPoint> points)
    {
        var numberOfInvalidPoints = 0;

        foreach (var registeredPoint in points)
        {
            if (RegisteredPointsListVm.RegisteredPoints.Any(r => registeredPoint.PointNumber == r.PointNumber || registeredPoint.Point == r.Point))
            {
                numberOfInvalidPoints += 1;
                continue;
            }

            RegisteredPointsListVm.RegisteredPoints.Add(registeredPoint);

            // New non-empty codes are offered in the form's code list.
            if (!AddPointForm.Codes.Contains(registeredPoint.Code) && !string.IsNullOrEmpty(registeredPoint.Code))
                AddPointForm.Codes.Add(registeredPoint.Code);
        }

        if (numberOfInvalidPoints != 0)
        {
            var message = Localizer.Get("DuplicatePointImportDialog/Message1") + numberOfInvalidPoints;

            // Chooses the singular or plural ending for the count.
            if (numberOfInvalidPoints == 1)
                message += Localizer.Get("DuplicatePointImportDialog/Message3");
            else
                message += Localizer.Get("DuplicatePointImportDialog/Message2");

            var header = Localizer.Get("DuplicatePointImportDialog/Header");
            Dialogs.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// A null argument keeps the current flag and just reapplies it. Only unselected markers
    /// change, since selected ones always use the fixed 2500 limit.
    /// </summary>
    public void OnSettingsChanged(AppSettings? settings)
    {
        if (settings is not null)
            _renderRegisteredPointsText = settings.RenderRegisteredPointsText;

        var unselectedPointTextRenderingDist = _renderRegisteredPointsText ? TextMaxRenderingDistanceSquaredNotSelected : 0;

        foreach (var renderingPoint in _renderingPointsCopy)
            renderingPoint.TextMaxRenderingDistanceSquared = unselectedPointTextRenderingDist;
    }

    /// <summary>
    /// Only a change of SelectedMode clears the detected shape, both forms and the state; other
    /// setting changes leave the current detection on screen.
    /// </summary>
    private void OnRegisteredPointSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(Settings.SelectedMode))
            return;

        _detectedObject = null;

        ExtendedMeasurement.Measurement = null;
        ExtendedMeasurement.PickingResult = null;

        AddPointForm.Measurement = null;
        AddPointForm.MeasuredPoint = Point3D.Undefined;

        DetectionState = DetectionState.Start;
    }

    /// <summary>
    /// While the current handler is busy, only IsBusy is re-announced. Once it is idle, the
    /// handler's target, measurement, shape and state are copied out.
    /// </summary>
    private void OnDetectionFinished(object? sender, EventArgs args)
    {
        if (!IsBusy)
        {
            var handler = GetCurrentHandler()!;
            UpdateDisplayedPoint(new PickingResultViewModel(handler.TargetCoordinates, ModifierKeys.None, MouseButton.Left), handler.Measurement);
            _detectedObject = handler.GetGlObject();
            DetectionState = handler.State;
        }

        OnPropertyChanged(nameof(IsBusy));
    }

    private void OnPointListChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        //in case we add a point with the same name as the point in the entry form, we do this disgusting thing
        var activePtNo = AddPointForm.PointNumber;

        // If an added point takes the number typed in the form, the form picks another number so
        // the next add does not collide.
        if (e.NewItems?.OfType<RegisteredPoint>().Any(point => point.PointNumber == activePtNo) == true)
            AddPointForm.EnsureUniquePointNumber();

        // Any change to the list rebuilds both marker arrays.
        UpdateOpenGlRenderingCopies();
    }

    private void OnSelectedPointsChanged(object? sender, EventArgs e) => UpdateOpenGlRenderingCopies();

    /// <summary>
    /// Selected markers get the fixed 2500 label limit and all other points 625 or 0. Except uses
    /// default equality and also drops repeated entries, so a selected point is not drawn twice.
    /// </summary>
    private void UpdateOpenGlRenderingCopies()
    {
        var rp = RegisteredPointsListVm?.RegisteredPoints;

        if (rp is null)
        {
            _renderingPointsCopy = [];
            _renderingSelectedPointsCopy = [];
            return;
        }

        var unselectedPointTextRenderingDist = _renderRegisteredPointsText ? TextMaxRenderingDistanceSquaredNotSelected : 0;
        var selectedRP = RegisteredPointsListVm?.SelectedPoints?.ToArray() ?? [];

        _renderingSelectedPointsCopy = selectedRP.Select(s => CreateMarker(s, true, TextMaxRenderingDistanceSquaredSelected)).ToArray();
        _renderingPointsCopy = rp.Except(selectedRP).Select(s => CreateMarker(s, false, unselectedPointTextRenderingDist)).ToArray();
    }

    /// <summary>
    /// The label is the point number, followed by the code in parentheses when the code is not
    /// blank; for example, number 12 with code S1 becomes "12 (S1)". Selected markers pass 0.7 as
    /// the third argument and others 1.0, and the remaining style arguments are shared.
    /// </summary>
    internal static OpenGl3DMarker CreateMarker(RegisteredPoint rp, bool isSelected, double textDistSq)
    {
        var ptString = string.IsNullOrWhiteSpace(rp.Code) ? rp.PointNumber : rp.PointNumber + " (" + rp.Code + ")";

        return isSelected
            ? new OpenGl3DMarker(rp.Point, ptString, 0.7, 0.5, "Arial", 2f)
            {
                // Squared distance up to which the text will be rendered.
                TextMaxRenderingDistanceSquared = textDistSq,
            }
            : new OpenGl3DMarker(rp.Point, ptString, 1.0, 0.5, "Arial", 2f)
            {
                // Squared distance up to which the text will be rendered.
                TextMaxRenderingDistanceSquared = textDistSq,
            };
    }

    /// <summary>
    /// Each row needs at least 14 fields. Rows that are short, unparsable, off the track or fail
    /// projection are skipped without being reported. Column 0 holds the point number and column 4
    /// the code, and all points share one creation time.
    /// </summary>
    private IEnumerable<RegisteredPoint> ImportRelativePoints(string csvFile)
    {
        var track = _activeAnalysis?.PrimaryTrack?.Track;
        ArgumentNullException.ThrowIfNull(track, nameof(track));
        var alignmentName = _activeAnalysis!.PrimaryTrack!.Name;
        using var reader = new CsvStreamReader(csvFile);
        reader.GuessFieldSeparatorAndNumberFormat();
        var nfi = NumberFormatInfo.InvariantInfo;
        var creationTime = DateTime.Now;

        foreach (var items in reader.ReadCsvItems())
        {
            if (items.Length < 14)
                continue;

            var ptNo = items[0];
            var code = items[4];

            // 6 => Station, 11 => ReferencePoint system, 12 => Dist, 13 => Orthoment
            var stationString = items[6].Replace(',', '.');
            var referencePointString = items[11];
            var distString = items[12].Replace(',', '.');
            var orthomentString = items[13].Replace(',', '.');

            // The reference-system text must name a MeasurementReferencePoint member, and
            // Enum.TryParse also accepts its numeric value.
            if (!Enum.TryParse(referencePointString, out MeasurementReferencePoint referencePoint)
                || !double.TryParse(stationString, nfi, out var stationValue)
                || !double.TryParse(distString, nfi, out var distance)
                || !double.TryParse(orthomentString, nfi, out var orthoment))
            {
                continue;
            }

            var station = new Station(stationValue);

            // A station outside the track skips the row.
            if (!track.TryEvaluateAtGlobalStation(station, out var trackInfo))
                continue;

            // Distance and orthoment are applied from the track centre or from the 3D axis,
            // depending on the reference system. Any other parsed value throws, which ends the
            // import through the caller's catch.
            var relativePoint = referencePoint switch
            {
                MeasurementReferencePoint.ProjectedPointPerpendicularToAlignment => trackInfo.TransformPointFromCenter(distance, orthoment),
                MeasurementReferencePoint.ProjectedPointOnAlignmentAxis3D => trackInfo.TransformPointFromAxis3D(distance, orthoment),
                _ => throw new NotSupportedException(referencePoint.ToString())
            };

            // The rebuilt point is projected again to get the measurement stored with it.
            if (!track.TryProject(true, relativePoint, true, out var projectionResult))
                continue;

            var measurement = new RegisteredMeasurement(alignmentName, referencePoint, projectionResult, true);

            yield return new RegisteredPoint(ptNo, relativePoint, code, measurement, creationTime);
        }
    }

    /// <summary>
    /// Draws nothing unless the tool is both visible and selected. The live measurement goes first,
    /// then the detected shape, then the markers.
    /// </summary>
    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        if (!IsVisible || !IsSelected || gl is null)
            return;

        ExtendedMeasurement.Draw(gl, cameraOffset);

        _detectedObject?.Draw(gl, cameraOffset);

        DrawRegisteredPoints(gl, cameraOffset);
    }

    private void DrawRegisteredPoints(OpenGL gl, Point3D cameraOffset)
    {
        var rpsel = _renderingSelectedPointsCopy ?? [];
        var rp = _renderingPointsCopy ?? [];

        // Unselected markers are drawn first in darker green at size 16, and selected ones after
        // them in full green at 18.
        OpenGl3DMarker.DrawManyWithCommonStyle(gl, cameraOffset, 0.0f, 0.75f, 0.0f, rp, 16.0f);
        OpenGl3DMarker.DrawManyWithCommonStyle(gl, cameraOffset, 0.0f, 1.0f, 0.0f, rpsel, 18.0f);
    }
}
