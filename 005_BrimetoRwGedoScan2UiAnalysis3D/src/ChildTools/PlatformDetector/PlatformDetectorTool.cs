/*
 * Lets the user fit a platform edge to a clicked point cloud location, collect accepted fits in a
 * list and save that list as a named, feature-coded shape tracing line on the active analysis. A
 * click goes through OnScanPointClickAsync to DetectPlatformAsync, which asks the processor for a
 * fit and stores it in _currentResult; UpdateCurrentResult then refreshes the point display and
 * the command states. _currentResult is shared state that almost every change clears, including
 * the track, the analysis, detection settings, project closing and deactivation, so a stale fit
 * can never be added. In automatic sampling, adding a result asks the processor for the next
 * coordinate along the track and detects again, chaining fits until one stops the loop.
 */
#nullable enable

using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using SharpGL;
using SharpGL.Enumerations;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Exceptions;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Track.Lines;

using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Extensions;

using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

using Brimeto.Rw.GedoScan2.Core.PlatformDetection;

using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

using Brimeto.Rw.GedoScan2.Ui.Analysis3D.Helper3DViews;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.Settings;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ToolDialogs;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ResultsList;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.PointDisplay;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector;

public class PlatformDetectorTool : AvalonToolBase, IAnalysisAvalonTool, IOpenGlObject, ISettingsAware
{
    private const double            HelperCameraDefaultDistance     = 1.0;
    private const string            AvalonPlatformDetectorContentId = "PlatformDetectorTool";
    private static readonly ILog    Logger                          = LogManager.GetLogger(AvalonPlatformDetectorContentId);
    private System.Windows.Media.Color _contourColor;
    private AsyncCommandBase        _addToListCommand;
    private PlatformDetectionResult _currentResult;
    private readonly HelperTool3DViewModel _helperTool;
    private IShapeTracingLine _currentLine;
    private readonly PlatformDetectionProcessor _processor;
    private BSplineTrack            _currentTrack;
    private bool                    _isBusy;
    private CommandBase             _switchCameraModeCommand;
    private CommandBase             _saveLineCommand;

    public PlatformDetectorTool(PointCloud3DViewModel pointCloud3DViewModel, HelperWindow3DViewModel helperWindow, 
        HelperTool3DViewModel helperTool)
        : base(AvalonPlatformDetectorContentId)
    {
        PointCloud = pointCloud3DViewModel;
        HelperWindow = helperWindow;
        _helperTool = helperTool;
        ExtendedMeasurement = new ExtendedMeasurementViewModel();
        Settings = new PlatformDetectorSettings(ExtendedMeasurement);
        // The command properties are created lazily here; PointCloud and Settings must already be
        // assigned because those commands subscribe to them with ListenOn.
        Results = new ResultsListViewModel(Settings)
        {
            AddToListCommand = AddToListCommand,
            SwitchCameraModeCommand = SwitchCameraModeCommand,
            SaveCommand = SaveLineCommand
        };
        PointsDisplay = new PointDisplayViewModel(ExtendedMeasurement);
        PointsDisplay.Status = PlatFormDetectorIssue.NoErrors;
        BusyContent = new PlatformDetectorBusyContent();
        _processor = new PlatformDetectionProcessor(Settings, Results);
        ((ISettingsAware)this).OnSettingsChanged(BaseSettings<ColorSettings>.Instance);     
        // Following the camera and showing the helper tool are kept mutually exclusive through
        // these two handlers.
        _helperTool.VisibilityChanging += OnHelperToolVisibilityChanged;
        Results.CameraFollowChanged += CameraSettingsChanged;
        Settings.PropertyChanged += SettingsChanged;
        BaseSettings<ColorSettings>.Register(this);
    }

    public ValueTask OnProjectLoadedAsync(GedoScan2Project project) => Settings.OnProjectLoadedAsync();

    public ValueTask OnProjectClosingAsync()
    {
        // Clearing the fit and re-querying AddToListCommand disables adding, so no point from the
        // closing project can reach the list.
        _currentResult = null;
        AddToListCommand.RaiseCanExecuteChanged();
        Results.OnProjectClosing();
        Settings.OnProjectClosing();
        return ValueTask.CompletedTask;
    }

    public IAnalysis3D ActiveAnalysis
    {
        get => Results.ActiveAnalysis;
        set {
            // The reference check stops reassigning the same analysis from resetting the line
            // name, feature codes and current fit.
            if (ReferenceEquals(Results.ActiveAnalysis, value)) return;
            Results.ActiveAnalysis = value;
            Settings.SetFeatureCodes(value);
            // Must come after ActiveAnalysis is set, because GenerateLineName reads the existing
            // line names from it.
            Settings.LineName = GenerateLineName();
            _currentResult = null;
            AddToListCommand.RaiseCanExecuteChanged();
        }
    }

    public ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation) => 
        OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);

    public ValueTask OnToolDeactivatedAsync()
    {
        // Turns off camera following and resets the list, fit, name and feature code, so the next
        // activation starts with an empty, unsaved line.
        Results.CameraFollow = false;
        _currentResult = null;
        AddToListCommand.RaiseCanExecuteChanged();
        _currentLine = null; 
        PointsDisplay.Clear();
        Results.ResetPoints();
        Results.Results.Clear();
        Settings.LineName = GenerateLineName();
        Settings.SelectedFeatureCode = Settings.FeatureCodes.FirstOrDefault();
        Results.CameraFollow = false;
        return ValueTask.CompletedTask;
    }

    public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
    {
        if (primaryLink is not null)
        {
            // Waits at most five seconds for the track; the setter then clears the current fit and
            // passes the track to the results list.
            CurrentTrack = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
        }
        else
        {
            CurrentTrack = null;
        }
    }

    public async ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
    {
        // Missing track or platform geometry is shown as a status and still returns true, so the
        // click counts as handled even though nothing was fitted.
        if (CurrentTrack is null)
        {
            PointsDisplay.Status = PlatFormDetectorIssue.NoTrackProjectionError;
            return true;
        }

        if (Settings.SelectedPlatform is null)
        {
            PointsDisplay.Status = PlatFormDetectorIssue.NoPlatformGeometrySelected;
            return true;
        }

        if (pickingResult is null)
        {
            return true;
        }

        switch (pickingResult.MouseButton)
        {
            // A left or right click returns false when AppArmor.Check(202) fails; any other button
            // also reaches the final return false.
            case MouseButton.Left when !AppArmor.Check(202):
            case MouseButton.Right when !AppArmor.Check(202):
                return false;
            case MouseButton.Left:
            case MouseButton.Right:
                // The previous fit is dropped before the new detection, so a failed detection
                // never leaves an older result addable.
                _currentResult = null;
                AddToListCommand.RaiseCanExecuteChanged();
                {
                    Logger.InfoFormat("Fit Platform with Geometry {0} and pickining result {1}", Settings.SelectedPlatform.Name, pickingResult.Point);

                    await DetectPlatformAsync(pickingResult.Point);
                }
                return true;
        }

        return false;
    }

    public PointCloud3DViewModel PointCloud { get; }

    public HelperWindow3DViewModel HelperWindow { get; }

    public PlatformDetectorBusyContent BusyContent { get; }

    public PlatformDetectorSettings Settings { get; }
    
    public PointDisplayViewModel PointsDisplay { get; }
    
    public ExtendedMeasurementViewModel ExtendedMeasurement { get; }

    public ResultsListViewModel Results { get; }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (_isBusy == value)
            {
                return;
            }

            // BusyContent.StartNew runs on every real change of the flag, both entering and
            // leaving the busy state.
            BusyContent.StartNew();

            _isBusy = value;
            OnPropertyChanged();
        }
    }
    
    public BSplineTrack CurrentTrack
    {
        get => _currentTrack;
        private set
        {
            // Any new track makes the current fit invalid, since its chainage and projection
            // belong to the previous track.
            if (ReferenceEquals(value, _currentTrack)) return;
            _currentTrack = value;
            _currentResult = null;
            AddToListCommand.RaiseCanExecuteChanged();
            Results.CurrentTrack = _currentTrack;
        }
    }

    internal void ShowLine(IShapeTracingLine shapeTracingLine)
    {
        // Nothing happens when AppArmor.Check(202) fails or the line has no analysis; otherwise
        // the list is emptied and the line is remembered so saving can later replace or rename it.
        if (!AppArmor.Check(202) || shapeTracingLine?.Analysis3D is null) return;
        Results.ResetPoints();
        Results.Results.Clear();
        _currentLine = shapeTracingLine;

        Logger.Info($"Opening shape tracing line {shapeTracingLine.Header}");
        if (!shapeTracingLine.Analysis3D.LinkedTracks.Any())
        {
            Dialogs.Show(Localizer.Get("ShapeTracingLineNoTracksFound/Message"),
                Localizer.Get("ShapeTracingLineNoTracksFound/Header"), MessageBoxButton.OK, MessageBoxImage.Error);
            Logger.Warn("No tracks found for Shape tracing line display");
            return;
        }

        ILinkedTrack primaryTrack = shapeTracingLine.Analysis3D.PrimaryTrack;
        if (primaryTrack?.Track is null) return;

        CurrentTrack = primaryTrack.Track;
        if (shapeTracingLine.ShapeTracingLine is null) return;

        // Every stored coordinate is projected onto the primary track to rebuild its measurement;
        // the first point that cannot be projected ends the loop, leaving the points projected so
        // far in the list.
        foreach (Point3D point in shapeTracingLine.ShapeTracingLine.Coordinates)
        {
            if (!_currentTrack.TryProject(true, point, true, out ITrackProjectionResult projection))
            {
                Dialogs.Show(Localizer.Get("ShapeTracingLineCannotProject/Message") + shapeTracingLine.TrackHeader,
                    Localizer.Get("ShapeTracingLineCannotProject/Header"), MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Warn($"Cannot project parts of the shape tracing line {shapeTracingLine.Header} onto track {primaryTrack.Name}");
                return;
            }
            var measurement = new MeasurementViewModel(primaryTrack.Name, projection, true, primaryTrack.Track, ExtendedMeasurement.SelectedMeasurementMode);
            Results.Results.Add(new DetectionResultContainer(point, measurement));
        }
        // Setting the same track again changes nothing because the setter compares references;
        // only name and feature code are then taken over from the loaded line.
        CurrentTrack = primaryTrack.Track;
        Settings.LineName = shapeTracingLine.Header;
        Settings.SelectedFeatureCode = shapeTracingLine.ShapeTracingLine.FreatureCode;
    }

    private async Task DetectPlatformAsync(Point3D userSelectedPoint)
    {
        try
        {
            IsBusy = true;

            if (CurrentTrack is null)
            {
                throw new DataException("No track to align Platform");
            }

            // The processor reports a failed fit as null, so everything after it is guarded by the
            // null check.
            _currentResult = await _processor.DetectPlatformAsync(userSelectedPoint, PointCloud, CurrentTrack);
            UpdateExtendedMeasurement();
            AddToListCommand.RaiseCanExecuteChanged();
            if (_currentResult is not null)
            {
                UpdateCurrentResult();
                // Confidence is a fraction and ConfidenceLimit a percentage: with confidence 0.82
                // and a limit of 75, 82 > 75 adds the point, while 0.70 gives 70 and stops the
                // chain. A cancel request on the busy content also stops it.
                if (Settings.SelectedSamplingMode == PlatformSamplingMode.AutomaticSampling && _currentResult.Confidence * 100 > Settings.ConfidenceLimit && !BusyContent.CancelationSource.IsCancellationRequested)
                {
                    // The execute method is called directly, not through the command, and may in
                    // turn call DetectPlatformAsync again for the next sampled coordinate.
                    await AddToListExecuteAsync(this, CancellationToken.None);
                }
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void UpdateExtendedMeasurement()
    {
        if (_currentResult == null)
        {
            ExtendedMeasurement.Reset();
            return;
        }

        var displayPoint = _currentResult.Coordinates;

        // A synthetic left click at the fitted point lets the extended measurement panel treat the
        // fit like a point the user clicked.
        var dummyPickResult = new PickingResultViewModel(displayPoint, ModifierKeys.None, MouseButton.Left);

        // The track for this panel is looked up through the active analysis's primary linked
        // track, and its name labels the measurement.
        var linkedTrack = ActiveAnalysis?.LinkedTracks?.FirstOrDefault(f => f.IsPrimaryTrack);
        var track = linkedTrack?.Track;

        if (track is null || !track.TryProject(true, displayPoint, true, out ITrackProjectionResult trackResult))
        {
            // Without a track or projection the panel still receives the point, only without a
            // measurement.
            ExtendedMeasurement.Update(dummyPickResult, null);
            return;
        }

        var currentFullMeasurement = new MeasurementViewModel(linkedTrack.Name, trackResult, true, track, ExtendedMeasurement.SelectedMeasurementMode);
        ExtendedMeasurement.Update(dummyPickResult, currentFullMeasurement);
    }

    private void UpdateCurrentResult()
    {
        PointsDisplay.ResultingPoint = _currentResult.Coordinates;
        if (Results.CameraFollow)
        {
            FocusCamera();
        }

        // A fit under 50 % confidence that reported no error is downgraded to InvalidDetection,
        // which AddToListCanExecute rejects; fits that already carry an error keep it.
        if (_currentResult.Confidence < 0.5 && _currentResult.Status == PlatFormDetectorIssue.NoErrors)
        {
            _currentResult.Status = PlatFormDetectorIssue.InvalidDetection;
        }

        PointsDisplay.Status = _currentResult.Status;
        PointsDisplay.Confidence = _currentResult.Confidence;
        Logger.InfoFormat("Fit ended with status {0} and result {1} with confidence {2}", _currentResult.Status, _currentResult.Coordinates, _currentResult.Confidence);
        // Both command states depend on _currentResult, so they are re-queried after every new
        // fit.
        AddToListCommand.RaiseCanExecuteChanged();
        SwitchCameraModeCommand.RaiseCanExecuteChanged();
    }

    // Listen to any setting changes
    // Except changed errors as a result of the changes
    // Except The Display property as it is only formatting and does not need reprocessing
    private void SettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(Settings.SelectedSamplingMode) &&
            e.PropertyName != nameof(Settings.UseAutoSampling) &&
            e.PropertyName != nameof(Settings.SamplingDepth) &&
            e.PropertyName != nameof(Settings.Display) &&
            e.PropertyName != nameof(Settings.Errors) &&
            e.PropertyName != nameof(Settings.HasErrors) &&
            e.PropertyName != nameof(Settings.HasNoErrors))
        {
            _currentResult = null;
            AddToListCommand.RaiseCanExecuteChanged();
            PointsDisplay.Clear();
        }

        if (e.PropertyName == nameof(Settings.Display))
        {
            // The results list adopts the measurement mode currently chosen in the extended
            // measurement panel whenever the display setting changes.
            Results.MeasurementMode = ExtendedMeasurement.SelectedMeasurementMode;
        }

        // Saving depends on settings such as line name and errors, so its state is re-queried
        // after every settings change.
        SaveLineCommand.RaiseCanExecuteChanged();
    }

    private void OnHelperToolVisibilityChanged(object sender, EventArgs e)
    {
        if (_helperTool.IsVisible)
        {
            Results.CameraFollow = false;
        }
    }

    private void CameraSettingsChanged(object sender, EventArgs e)
    {
        if (Results.CameraFollow)
        {
            // Following shows the fit in the helper window: the helper tool is hidden, this tool
            // is added as a drawn object, the chainage is coupled to the main cloud and the camera
            // starts at distance 1.0 before centring on the fit.
            _helperTool.IsVisible = false;
            HelperWindow.WindowTitle = Localizer.Get("HelperWindow3D/PlatformDetectorTitle");
            HelperWindow.IsActive = true;
            HelperWindow.PointCloud3DViewModel.Add(this);
            HelperWindow.CoupleChainage(PointCloud);
            HelperWindow.PointCloud3DViewModel.SetDistanceToTarget(HelperCameraDefaultDistance);
            FocusCamera();
        }
        else
        {
            // Turning following off undoes those steps, so this tool stops drawing into the helper
            // window.
            HelperWindow.DecoupleChainage();
            HelperWindow.IsActive = false;
            HelperWindow.PointCloud3DViewModel.Remove(this);
        }
    }

    private void FocusCamera()
    {
        var result = _currentResult;
        var track = CurrentTrack;
        // Without a track, a fit, or with a fit that could not be projected onto the track, there
        // is nothing to centre on.
        if (track is null || result is null || result.Status == PlatFormDetectorIssue.NoTrackProjectionError) return;

        if (!track.TryProject(true, _currentResult.Coordinates, true, out ITrackProjectionResult projectionResult))
        {
            return;
        }

        // The projection is cast to the local result type the views centre on, and both views move
        // to the same place.
        HelperWindow.PointCloud3DViewModel.CenterOnLocalChainageWithTarget((ILocalTrackProjectionResult)projectionResult);
        PointCloud.CenterOnLocalChainageWithTarget((ILocalTrackProjectionResult)projectionResult);
    }

    private string GenerateLineName()
    {
        if (ActiveAnalysis == null) return string.Empty;
        string[] existingLineNames = ActiveAnalysis.ShapeTracingLines.Select(l => l.Header).ToArray();
        // Counting starts at the number of existing lines and goes up until a free name is found:
        // with "Line_0" and "Line_2" present, count 2 gives a taken name, so the result is
        // "Line_3" (using the localized prefix).
        int count = existingLineNames.Length;
        string lineName = null;
        while (lineName == null || existingLineNames.Contains(lineName))
        {
            lineName = $"{Localizer.Get("OverheadLineTool/Line")}_{count}";
            count++;
        }
        return lineName;
    }

    #region Drawing
    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        // Drawing happens only while the tool is visible and selected.
        if (!IsVisible || !IsSelected || gl is null)
        {
            return;
        }

        gl.LineWidth(1.0f);
        gl.Color(_contourColor);
        gl.Begin(BeginMode.LineStrip);
        // Sorting by InternalStation makes the line strip follow the track order, whatever order
        // the points were added in.
        foreach (var item in Results.Results.OrderBy(o => o.Measurement.InternalStation))
        {
            var vertex = item.Result;
            gl.Vertex(vertex - cameraOffset);
        }
        gl.End();

        // The fitted shape and the extended measurement are drawn only when the current fit has a
        // shape.
        if (_currentResult?.Shape == null)
            return;

        // The fitted raster is drawn red, half transparent and thicker than the contour so it
        // stands out against the list line.
        gl.Color(255, 0, 0, 127);
        gl.LineWidth(3f);
        gl.Begin(BeginMode.LineStrip);
        foreach (var item in _currentResult.RasterPoints3D())
        {
            gl.Vertex(item - cameraOffset);
        }
        gl.End();
        ExtendedMeasurement.Draw(gl, cameraOffset);
    }
    #endregion // Drawing

    void ISettingsAware.OnSettingsChanged<T>(BaseSettings<T> settings)
    {
        // The passed settings object is not used; the colour is always read from the global colour
        // settings instance.
        var color = Core.Settings.BaseSettings<ColorSettings>.Instance.Analysis3DContourColor;
        _contourColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    public AsyncCommandBase AddToListCommand => _addToListCommand ??= new DelegateAsyncCommand(AddToListExecuteAsync, AddToListCanExecute, nameof(AddToListCommand));
    /// <summary>
    /// Adding needs AppArmor.Check(202), an error-free fit and no list entry with exactly the same
    /// coordinates, so the same fit can't be added twice.
    /// </summary>
    private bool AddToListCanExecute(object parameter) => AppArmor.Check(202) &&
                                                          _currentResult is not null &&
                                                          _currentResult.Status == PlatFormDetectorIssue.NoErrors &&
                                                          Results.Results.FirstOrDefault(p => p.Result.Equals(_currentResult.Coordinates)) == null;
    private async Task AddToListExecuteAsync(object parameter, CancellationToken token)
    {
        Logger.InfoFormat("Adding Point {0} with chainage {1} to point list", _currentResult.Coordinates, _currentResult.Chainage);
        Results.AddResult(_currentResult);
        Results.RemoveResultCommand.RaiseCanExecuteChanged();
        // A new point means the list differs from what was last saved.
        Results.AllPointsExported = false;
        AddToListCommand.RaiseCanExecuteChanged();
        SwitchCameraModeCommand.RaiseCanExecuteChanged();

        if (Settings.UseAutoSampling)
        {
            // Asks the processor for the coordinate where the next sample along the track should
            // be fitted; an undefined coordinate ends automatic sampling without re-querying
            // SaveLineCommand.
            var nextChainage = _processor.GetNextCoordinate(CurrentTrack, _currentResult);

            if (nextChainage.IsUndefined)
            {
                return;
            }

            Logger.InfoFormat("Fit Platform with Geometry {0} and pickining result {1}", Settings.SelectedPlatform.Name, nextChainage);

            await DetectPlatformAsync(nextChainage);
        }

        SaveLineCommand.RaiseCanExecuteChanged();
    }

    public CommandBase SwitchCameraModeCommand => _switchCameraModeCommand ??= 
                                                  new DelegateCommand(SwitchCameraModeExecute, SwitchCameraModeCanExecute, nameof(SwitchCameraModeCommand))
                                                  .ListenOn(this, vm => vm.Results)
                                                  .ListenOn(PointCloud, vm => vm.IsDirty);
    /// <summary>
    /// Camera following needs something to look at, either a fit or list points, and is disabled
    /// while the point cloud is dirty.
    /// </summary>
    private bool SwitchCameraModeCanExecute(object parameter) => (_currentResult is not null || Results.Results.Any()) && !PointCloud.IsDirty;
    private void SwitchCameraModeExecute(object parameter) => Results.CameraFollow = !Results.CameraFollow;

    public CommandBase SaveLineCommand => _saveLineCommand ??=
        new DelegateCommand(SaveLineExecute, SaveLineCanExecute, nameof(SaveLineCommand))
            .ListenOn(Settings, vm => vm.LineName)
            .ListenOn(Settings, vm => vm.HasErrors);
    /// <summary>
    /// A line needs more than three points, i.e. at least four, a non-empty name and no settings
    /// errors.
    /// </summary>
    private bool SaveLineCanExecute(object parameter) => Results.Results.Count > 3 &&
                                                         !string.IsNullOrEmpty(Settings.LineName) &&
                                                         !Settings.HasErrors;
    private void SaveLineExecute(object parameter)
    {
        if (ActiveAnalysis.ShapeTracingLines.Any(s => s.Header == Settings.LineName))
        {
            // The overwrite question is skipped when the name belongs to the line that was opened
            // for editing, since saving it replaces that line on purpose.
            if (_currentLine is null || _currentLine.Header != Settings.LineName)
                if (Dialogs.Show(Localizer.Get("ShapeTracingLineExistsDialog/Message"),
                        Localizer.Get("ShapeTracingLineExistsDialog/Header"), MessageBoxButton.YesNo,
                        MessageBoxImage.Warning) == MessageBoxResult.No)
                    return;
        }
        ILinkedTrack primaryTrack = ActiveAnalysis.PrimaryTrack;
        try
        {
            // Points are ordered along the track and deduplicated before only their coordinates
            // are stored; the constructor may throw InvalidPointException, handled below.
            var line = new ShapeTracingLine(Results.Results.OrderBy(r => r.Measurement.InternalStation).Distinct().Select(p => p.Result).ToArray(), Settings.SelectedFeatureCode, primaryTrack?.Name);
            // When an opened line is saved under a new name the old entry is removed; as this
            // follows the construction above, a failing line leaves the stored lines untouched.
            if (_currentLine is not null && _currentLine.Header != Settings.LineName)
            {
                LinesService.RemoveShapeTracingLine(_currentLine.Header, ActiveAnalysis.Header);
            }
            LinesService.WriteShapeTracingLine(line, ActiveAnalysis.Header, Settings.LineName);
            Results.AllPointsExported = true;
            // After saving the tool hides itself and switches to the object registration tool, which lists the saved lines.
            IsSelected = false;
            IsVisible = false;
            Mediator.ShowTool(ShowAnalysis3DToolRequest.Tool.ObjectRegistrationTool);
        }
        catch (InvalidPointException e)
        {
            // The exception gives the offending point, its index and the cause, which are logged
            // before the user sees a generic failure dialog.
            Logger.Warn($"Failed to create spline invalid point {e.Point} at index {e.PointIndex}. Reason: {e.Cause}");
            Dialogs.Show(Localizer.Get("PlatformDetectorTool/SaveLineFailedMessage"),
                Localizer.Get("PlatformDetectorTool/SaveLineFailedHeader"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
