/*
 * Runs step-by-step rail detection inside the 3D analysis view. It holds the active page, the
 * primary track, the accepted results and the predicted track, and drives the camera and the
 * OpenGL overlay from them. Clicks on scan points go to the active page. Detection runs on a
 * worker task through a RailDetector built from every loaded point set. Each result passes through
 * UpdateDetectionResult, which predicts the track again, refreshes the overlay and moves the
 * camera. Reset clears all of this and returns to the start page, and the lazily created commands
 * get this instance to act on.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Core.RailDetection.Predict;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Camera;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector
{
    public class TrackDetectorTool : AvalonToolBase, IAnalysisAvalonTool, IOpenGlObject
    {
        /// <summary>
        /// Passed to the base constructor as the content id of this tool.
        /// </summary>
        private const string AvalonContentId = "TrackDetectorTool";

        /// <summary>
        /// The viewModel for all point clouds
        /// </summary>
        public PointCloud3DViewModel PointCloud3DViewModel { get; }

        /// <summary>
        /// The settings
        /// </summary>
        public TrackDetectorSettingsViewModel Settings { get; }

        /// <summary>
        /// Built from Settings; predicts the track ahead from the accepted results, or from a
        /// single result when too few are accepted.
        /// </summary>
        private readonly TrackPredictor _trackPredictor;
        /// <summary>
        /// Draws the predicted track; fed in UpdateDetectionResult and cleared in Reset.
        /// </summary>
        private readonly TrackDetectorOpenGlObject _openGlObject;
        /// <summary>
        /// Destinated track
        /// </summary>
        public BSplineTrack PrimaryTrack
        {
            get => _primaryTrack;
            // Reference check skips redundant notifications; only OnPrimaryTrackChangedAsync
            // assigns this.
            private set { if (_primaryTrack == value) return; _primaryTrack = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Page is currently busy
        /// </summary>
        public bool IsBusy { get => _isBusy; set { if (_isBusy != value) { _isBusy = value; OnPropertyChanged(); } } }
        /// <summary>
        /// The current page content
        /// </summary>
        public ITrackDetectionPage PageContent
        {
            // While no page is stored, every read builds a new StartPageViewModel, so calls made
            // on it do not persist; the constructor stores a page, so normally the stored one is
            // returned.
            get => _pageContent ?? new StartPageViewModel(this);
            private set { _pageContent = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Last detection result
        /// </summary>
        public DetectionResult? DetectionResult
        {
            get => _detectionResult;
            private set
            {
                if(_detectionResult != value)
                {
                    _detectionResult = value;
                    OnPropertyChanged();
                    // HasValidResult and HasErrorResult are computed from this value, so their
                    // bindings must be notified together with it.
                    OnPropertyChanged(nameof(HasValidResult));
                    OnPropertyChanged(nameof(HasErrorResult));
                }
            }
        }

        /// <summary>
        /// Last detection result
        /// </summary>
        public DetectionResult? DetectionResultSelection
        {
            get => _detectionResultSelection;
            set
            {
                if (_detectionResultSelection != value)
                {
                    _detectionResultSelection = value;
                    OnPropertyChanged();
                    // Picking a result in the list makes it the current result and moves the
                    // camera to it; clearing the selection to null leaves the current result as it
                    // is.
                    if (value != null)
                    {
                        Logger.InfoFormat($"Selection changed, focus onto {value}");
                        // UpdateDetectionResult sets the selection back to null later, which does
                        // not undo this because null is skipped above.
                        DetectionResult = value;
                        UpdateCamera(value.LocalTrackData);
                    }
                }
            }
        }

        /// <summary>
        /// Last result is valid
        /// </summary>
        public bool HasValidResult => DetectionResult != null && DetectionResult.IsValid;
        /// <summary>
        /// Last result has an error
        /// </summary>
        public bool HasErrorResult => DetectionResult != null && DetectionResult.HasError;
        /// <summary>
        /// Already accepted results
        /// </summary>
        public ObservableCollection<DetectionResult> TrackData { get; }
        /// <summary>
        /// Predicted track
        /// </summary>
        public BSplineTrack? EstimatedTrack
        {
            get => _estimatedTrack;
            private set
            {
                if (_estimatedTrack != value)
                {
                    _estimatedTrack = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Knot of last valid prediction
        /// </summary>
        public double EstimatedTrackLastDataKnot { get; private set; }
        /// <summary>
        /// Knot of first prediction
        /// </summary>
        public double EstimatedTrackPredictionKnot { get; private set; }

        /// <summary>
        /// Settings must exist before TrackPredictor, which is built from it; the event
        /// subscription comes last, once every field it uses is set.
        /// </summary>
        public TrackDetectorTool(PointCloud3DViewModel pointCloud3DViewModel) : base(AvalonContentId)
        {
            PointCloud3DViewModel = pointCloud3DViewModel;
            Settings = new TrackDetectorSettingsViewModel();
            TrackData = new ObservableCollection<DetectionResult>();
            PageContent = new StartPageViewModel(this);

            _trackPredictor = new TrackPredictor(Settings);
            _openGlObject = new TrackDetectorOpenGlObject(this);

            //Events
            Settings.DetectionInvalidated += OnDetectionInvalidated;
        }

        #region life cycle
        /// <inheritdoc />
        public ValueTask OnProjectLoadedAsync(GedoScan2Project project)
        {
            Logger.Info("Loading Project...");
            // Project-specific settings are loaded when a project opens and released when it
            // closes.
            return Settings.OnProjectLoadedAsync(project);
        }

        /// <inheritdoc />
        public ValueTask OnProjectClosingAsync()
        {
            return Settings.OnProjectClosedAsync();
        }

        /// <summary>
        /// The current active analysis
        /// </summary>
        public IAnalysis3D ActiveAnalysis { get; set; }

        /// <inheritdoc />
        public ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
        {
            // Only the primary track of the newly active analysis is used; trackInfo and the
            // camera orientation are ignored.
            return OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
        }

        /// <inheritdoc />
        public ValueTask OnToolDeactivatedAsync()
        {
            //deactivate object
            Reset();
            // Reset already aims the camera; ResetCamera also switches to orthogonal projection
            // when the tool is hidden.
            ResetCamera();
            return ValueTask.CompletedTask;
        }
        /// <inheritdoc />
        public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack? primaryLink)
        {
            if (primaryLink != null)
            {
                // The five-second time span is handed to GetTrackAsync.
                PrimaryTrack = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
            }
            else
            {
                PrimaryTrack = null;
            }
            // Pages are notified after PrimaryTrack is set, so they read the new value.
            PageContent.NotifyPrimaryTrackHasChanged();
        }

        /// <inheritdoc />
        public async ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
        {
            // Ignored while a detection runs or when there is no pick; returning true still lets
            // the click continue, as at the end.
            if (IsBusy || pickingResult == null) return true;

            // A failed AppArmor check returns false, unlike the ignored cases above.
            if (!AppArmor.Check(202u)) return false;
            // Only left and right clicks reach the page; other buttons fall through to true.
            if (pickingResult.MouseButton == MouseButton.Left || pickingResult.MouseButton == MouseButton.Right)
            {
                // ConfigureAwait(true) resumes on the UI thread, which the bound properties need.
                await PageContent.UpdateAsync(pickingResult).ConfigureAwait(true);
            }
            return true; //continue
        }
        #endregion life cycle

        /// <summary>
        /// The parameter must be a boxed TrackDetectionPage; FromPrimary and ExtendExisting need a
        /// primary track and Free does not. Other values throw, and a null parameter fails on the
        /// unboxing cast.
        /// </summary>
        private bool StartDetectionCanExecute(object? obj)
        {
            if (!AppArmor.Check(202u)) return false;
            return ((TrackDetectionPage)obj!) switch
            {
                TrackDetectionPage.FromPrimary => PrimaryTrack != null,
                TrackDetectionPage.Free => true,
                TrackDetectionPage.ExtendExisting => PrimaryTrack != null,
                _ => throw new ArgumentException($"invalid: {obj}")
            };
        }

        private void StartDetectionExecute(object? obj)
        {
            // Starting any mode discards the current result and every accepted result.
            DetectionResult = null;
            TrackData.Clear();
            switch ((TrackDetectionPage)obj!)
            {
                case TrackDetectionPage.FromPrimary:
                    SetPageState(TrackDetectionPage.FromPrimary);
                    return;
                case TrackDetectionPage.Free:
                    SetPageState(TrackDetectionPage.Free);
                    return;
                case TrackDetectionPage.ExtendExisting:
                    SetPageState(TrackDetectionPage.ExtendExisting);
                    return;
                default:
                    throw new ArgumentException($"invalid: {obj}");
            }
        }

        private void ResetExecute(object? parameter)
        {
            // Asks only when more than five results are accepted: with 6, any answer but Yes keeps
            // everything; with 5 or fewer the reset is immediate.
            if(TrackData.Count > 5)
            {
                string title = Localizer.Get("TrackDetectorTool/ConfirmResetTitle");
                if (Dialogs.Show(Localizer.Get("TrackDetectorTool/ConfirmResetMessage"), title, MessageBoxButton.YesNo, MessageBoxImage.Question, null) != MessageBoxResult.Yes)
                    return;
            }
            Reset();
        }

        #region exposed commands

        /// <summary>
        /// Each command is created on first read and cached. Start detection listens on
        /// PrimaryTrack because its CanExecute depends on it.
        /// </summary>
        public CommandBase StartDetectionCommand => _startDetectionCommand ??= new DelegateCommand(StartDetectionExecute, StartDetectionCanExecute).ListenOn(this, vm => vm.PrimaryTrack);
        public CommandBase ResetCommand => _resetCommand ??= new DelegateCommand(ResetExecute);
        public CommandBase AcceptCommand => _acceptCommand ??= new AcceptDetectedTrackItemCommand(this);
        public CommandBase UndoCommand => _undoCommand ??= new UndoDetectedTrackItemCommand(this);
        public CommandBase FindRailsCommand => _findRailsCommand ??= new FindRailsCommand(this);
        public CommandBase ToggleCameraCommand => _toggleCameraCommand ??= new ToggleCameraCommand(this);
        public CommandBase SaveTrackCommand => _saveTrackCommand ??= new SaveDetectedTrackCommand(this);
        public CommandBase ExportDataCommand => _exportDataCommand ??= new ExportDetectedTrackDataCommand(this);
        //manual corrections
        public CommandBase ShiftLeftCommand => ManualCorrectionCommand.Get(this, ManualCorrectionMode.TranslateLeft);
        public CommandBase ShiftRightCommand => ManualCorrectionCommand.Get(this, ManualCorrectionMode.TranslateRight);
        public CommandBase ShiftUpCommand => ManualCorrectionCommand.Get(this, ManualCorrectionMode.TranslateUp);
        public CommandBase ShiftDownCommand => ManualCorrectionCommand.Get(this, ManualCorrectionMode.TranslateDown);
        public CommandBase GaugeUpCommand => ManualCorrectionCommand.Get(this, ManualCorrectionMode.GaugeUp);
        public CommandBase GaugeDownCommand => ManualCorrectionCommand.Get(this, ManualCorrectionMode.GaugeDown);
        public CommandBase InclinationUpCommand => ManualCorrectionCommand.Get(this, ManualCorrectionMode.InclinationUp);
        public CommandBase InclinationDownCommand => ManualCorrectionCommand.Get(this, ManualCorrectionMode.InclinationDown);
        #endregion exposed commands

        #region exposed methods
        /// <summary>
        /// Sets the new page state
        /// </summary>
        /// <param name="page">specifies the page to switch to</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public void SetPageState(TrackDetectionPage page)
        {
            // Every switch builds a new page view model, so the state of the previous page is
            // dropped; ResetPage maps to RegularDetectionPageViewModel.
            switch (page)
            {
                case TrackDetectionPage.StartPage:
                    PageContent = new StartPageViewModel(this);
                    break;
                case TrackDetectionPage.FromPrimary:
                    PageContent = new PageFromPrimaryTrackViewModel(this);
                    break;
                case TrackDetectionPage.Free:
                    PageContent = new PageFreeViewModel(this);
                    break;
                case TrackDetectionPage.ExtendExisting:
                    PageContent = new PageContinueTrackViewModel(this);
                    break;
                case TrackDetectionPage.ResetPage:
                    PageContent = new RegularDetectionPageViewModel(this);
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(page), page, null);
            }
        }

        /// <summary>
        /// Combines the point sets of all loaded clouds with Settings and the accepted results, so
        /// each detection sees what has been accepted so far.
        /// </summary>
        internal RailDetector GetDetector()
        {
            // ToArray fixes the set of clouds at the moment the detector is built.
            var workingPoints = PointCloud3DViewModel.PointCloudModels.Select(s => s.SdePointSet).ToArray();
            return new RailDetector(workingPoints, Settings, TrackData);
        }

        #endregion exposed methods

        /// <summary>
        /// Sets the busy flag and a placeholder result for the target, so the view shows the target
        /// while detection runs off the UI thread.
        /// </summary>
        internal async Task DetectRailsAsync(LocalTrackData target, bool autoCamToTrack)
        {
            IsBusy = true;
            //switch to busy state
            DetectionResult = new DetectionResult(target, 0.0);
            try
            {
                // The detector is created and disposed on the worker thread; ConfigureAwait(true)
                // returns to the UI thread before bound properties are touched.
                var result = await Task.Run(() =>
                {
                    using var detector = GetDetector();
                    return detector.DetectRailsAt(target, true);
                }).ConfigureAwait(true);
                // If detection throws, this update is skipped and the placeholder stays the
                // current result, while finally still clears IsBusy.
                UpdateDetectionResult(result, autoCamToTrack);
            }
            finally
            {
                //reset from busy state
                IsBusy = false;
            }
        }

        /// <summary>
        /// With updateTrackAndCamera false only the result is replaced. Otherwise the prediction,
        /// the overlay and the camera are updated first, from accepted results with
        /// Settings.NumberOfKnotsForPrediction, or from this result when that returns null.
        /// </summary>
        internal void UpdateDetectionResult(DetectionResult? result, bool updateTrackAndCamera = true)
        {
            if (updateTrackAndCamera)
            {
                //update everything
                EstimatedTrack = _trackPredictor.PredictTrack(TrackData, Settings.NumberOfKnotsForPrediction, out var lastStation, out var predictionStart) //this will return null with less than 2 data points
                        ?? _trackPredictor.PredictTrack(result, out lastStation, out predictionStart); //use current result as fallback

                //set station
                EstimatedTrackLastDataKnot = lastStation;
                // The last data knot and the prediction start are kept so that UpdateCamera and
                // the overlay can tell measured track from predicted track.
                EstimatedTrackPredictionKnot = predictionStart;

                //notify
                _openGlObject.UpdateTrack(EstimatedTrack, lastStation, predictionStart);

                // Runs after EstimatedTrack is set, because UpdateCamera reads it.
                UpdateCamera(result?.LocalTrackData);

                //reset flat projection on failure once
                if (result != null && result.Issue == TrackDetectionIssue.POINTS_FLAT_ON_VECTOR_PLANE)
                {
                    // Comes after UpdateCamera, which may have chosen perspective, so orthogonal
                    // wins for this issue.
                    PointCloud3DViewModel.CameraProjectionMode = CameraProjectionMode.Orthogonal;
                }
            }
            //at last
            DetectionResult = result;
            // Cleared last, so that a stale list selection does not move the camera again.
            DetectionResultSelection = null;
        }

        /// <summary>
        /// With no prediction the camera follows the primary track, at the projected station when
        /// the target projects onto it, then falls back to the target point and finally to the free
        /// camera. With a prediction it follows that track at the target's station, or centres on
        /// the target when the projection is invalid, or goes to the prediction start when there is
        /// no target.
        /// </summary>
        private void UpdateCamera(LocalTrackData? target)
        {
            //update camera
            BSplineTrack? track = EstimatedTrack;
            if (track is null)
            {
                // TryProject maps the target centre onto the primary track to get the camera
                // station.
                if (PrimaryTrack != null && target != null && PrimaryTrack.TryProject(true, target.TrackCenter, true, out var result))
                {
                    PointCloud3DViewModel.EnableTrackCamera(PrimaryTrack, result.LocalStation);
                    PointCloud3DViewModel.CameraProjectionMode = CameraProjectionMode.Perspective;
                }
                else if (PrimaryTrack != null)
                {
                    PointCloud3DViewModel.EnableTrackCamera(PrimaryTrack);
                }
                else if (target != null)
                {
                    PointCloud3DViewModel.CenterOnCustomPoint(target.TrackCenter, target.CoordinateSystemForward);
                }
                else
                {
                    PointCloud3DViewModel.EnableFreeCamera();
                }
            }
            else
            {
                if (target != null)
                {
                    // The target centre is projected onto the predicted track and not onto the
                    // primary track.
                    var result = track.LocalTrackProjection.Project(target.TrackCenter, true);
                    if (result.IsValid())
                    {
                        Logger.Info($"Follow estimated track with camera");
                        PointCloud3DViewModel.EnableTrackCamera(track, result.LocalStation);
                    }
                    else
                    {
                        Logger.Warn($"Follow result out of track with camera");
                        PointCloud3DViewModel.CenterOnCustomPoint(target.TrackCenter);
                    }
                }
                else
                {
                    Logger.Warn($"Camera target invalid, switch to prediction perspective");
                    // With no target the camera goes to the knot where prediction begins.
                    var eval = track.EvaluateAtParametric(EstimatedTrackPredictionKnot);
                    PointCloud3DViewModel.CameraProjectionMode = CameraProjectionMode.Orthogonal;
                    PointCloud3DViewModel.EnableTrackCamera(track, eval.LocalStation);
                }
            }
        }

        /// <summary>
        /// Hides the base Reset. It restores the state the constructor leaves, clears the
        /// prediction knots to 0 and expands the settings panel.
        /// </summary>
        internal new void Reset()
        {
            DetectionResult = null;
            DetectionResultSelection = null;
            TrackData.Clear();
            EstimatedTrack = null;
            _openGlObject.Reset();
            EstimatedTrackLastDataKnot = EstimatedTrackPredictionKnot = 0.0;
            PageContent = new StartPageViewModel(this);
            Settings.IsExpanded = true;
            //reset camera
            if (PrimaryTrack != null)
            {
                PointCloud3DViewModel.EnableTrackCamera(PrimaryTrack);
            }
            else
            {
                PointCloud3DViewModel.EnableFreeCamera();
            }
            // Runs after the track or free camera is chosen, so that it resets the mode just
            // selected.
            PointCloud3DViewModel.ResetCamera();
        }

        private void ResetCamera()
        {
            // The projection is only changed while the tool is hidden; a visible tool keeps its
            // current projection.
            if (!IsVisible)
            {
                PointCloud3DViewModel.CameraProjectionMode = CameraProjectionMode.Orthogonal;
            }
            if (PrimaryTrack is not null)
            {
                PointCloud3DViewModel.EnableTrackCamera(PrimaryTrack);
                return;
            }
            PointCloud3DViewModel.EnableFreeCamera();
        }
        #region IOpenGlObject / visualization

        /// <inheritdoc />
        public void Draw(SharpGL.OpenGL gl, Point3D cameraOffset)
        {
            // Draws nothing unless the tool is both visible and selected. The page is drawn first
            // and the track overlay after it.
            if (!IsVisible || !IsSelected) return;
            //child elements
            (PageContent as IOpenGlObject)?.Draw(gl, cameraOffset);
            //OpenGL object
            _openGlObject.Draw(gl, cameraOffset);
        }
        #endregion IOpenGlObject / visualization
        #region events

        /// <summary>
        /// A change in settings reruns FindRails only when a result exists and the command can run,
        /// so an idle tool does not start detecting.
        /// </summary>
        private void OnDetectionInvalidated(object? sender, EventArgs ea)
        {
            if(FindRailsCommand.CanExecute(null) && DetectionResult != null)
            {
                FindRailsCommand.Execute(null);
            }
        }

        #endregion events

        #region member fields

        /// <summary>
        /// Shared by all instances and named after this class.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(nameof(TrackDetectorTool));

        private BSplineTrack? _primaryTrack;
        private DetectionResult? _detectionResult;
        private DetectionResult? _detectionResultSelection;
        private bool _isBusy;
        private BSplineTrack? _estimatedTrack;
        //page content
        private ITrackDetectionPage? _pageContent;

        //commands
        private CommandBase? _startDetectionCommand;
        private CommandBase? _resetCommand;
        private CommandBase? _acceptCommand;
        private CommandBase? _undoCommand;
        private CommandBase? _findRailsCommand;
        private CommandBase? _toggleCameraCommand;
        private CommandBase? _saveTrackCommand;
        private CommandBase? _exportDataCommand;
        #endregion member fields
    }
}
