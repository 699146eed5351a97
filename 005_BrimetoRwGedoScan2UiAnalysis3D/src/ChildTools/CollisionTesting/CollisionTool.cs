/*
 * Runs as a docked 3D-analysis tool that keeps the clearance envelope, the range-marker triangles
 * and the collision results in step with the project, the primary track, the camera station and
 * the selected profiles. Project and track callbacks pass the database and current track into
 * ClearanceSelection. Range, profile and position changes recompute cached vertex arrays, and Draw
 * renders those arrays each frame. The test itself runs in RunCollisionTestCommand and reports
 * back through Status, Progress, Collisions, CollisionClusters and SdeCollisionModel. While Status
 * is not Ready, progress reports move the envelope along the range in place of the camera
 * position. Any profile or track change clears the results, and a single cancel command covers the
 * test and the profile loaders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using SharpGL;
using SharpGL.Enumerations;
using log4net;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.CollisionTesting;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting.Commands;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.Helper3DViews;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using static Brimeto.Rw.Wpf.SdeViewer.Objects.OpenGlExtensions;
using SdeDatabase = Brimeto.Sde.Database;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting
{
    /// <summary>
    /// Serves both as the view model of the docked tool and as an OpenGL object, so the same
    /// instance owns the results and renders the overlay.
    /// </summary>
    public class CollisionTool : AvalonToolBase, IAnalysisAvalonTool, IOpenGlObject, IAppSettingsAware, ISettingsAware
    {
        /// <summary>
        /// AvalonContentId is a constant, so it is already set here even though it is declared
        /// below; the logger and the docked content share that name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(AvalonContentId);

        private const string AvalonContentId = "CollisionTool";

        /// <summary>
        /// Outline colours for the static and dynamic envelopes, loaded from ColorSettings in the
        /// constructor and on every later colour-settings change.
        /// </summary>
        private Color _clearanceColor;
        private Color _dynamicClearanceColor;

        private readonly PointCloud3DViewModel _pointCloud3DViewModel;
        private readonly HelperTool3DViewModel _helperTool3D;

	    private SdeDatabase _sdeDatabase;

        /// <summary>
        /// Holds the user's raw choice; CloudCache reports it only while CloudCacheAllowed holds.
        /// </summary>
        private bool _cloudCache;
        private AsyncCommandBase _runCollisionTestCommand;
        private CommandBase _collisionToolCancelCommand;
        private CommandBase _saveCollisionCloudCommand;
        private CommandBase _exportCollisionsToCsvCommand;
        private CommandBase _clearCollisionsCommand;
        private CollisionStatus _status = CollisionStatus.Ready;
        private SdeRenderModel _sdeCollisionModel;
        private int _progress;
        /// <summary>
        /// Backing field that OnPrimaryTrackPositionChangedAsync writes directly, which skips the
        /// setter's position broadcast.
        /// </summary>
        private CollisionTestResultItem _selectedCollisionCluster;
        /// <summary>
        /// Last station reported by the view, kept even while busy, so that UpdateVertices places
        /// the envelope there and not at the range start.
        /// </summary>
        private ITrackInfo _cameraStation;
        /// <summary>
        /// Depth test applied before the envelopes are drawn; read from AppSettings at construction
        /// and again on each settings change.
        /// </summary>
        private DepthFunction _openGlDepthFunc;

        /// <summary>
        /// Six corners of two marker triangles: indexes 0 to 2 mark the range start and 3 to 5 the
        /// range end; Draw renders them as GL triangles.
        /// </summary>
        private readonly double[][] _triangleVertices = new[]
        {
            new double[3], new double[3], new double[3], new double[3], new double[3], new double[3]
        };
        /// <summary>
        /// Envelope outlines in world coordinates for the current station; each is null when no
        /// static or no dynamic profile is selected.
        /// </summary>
        private double[][] _clearanceVertices;
        private double[][] _clearanceDynVertices;

public CollisionTool(PointCloud3DViewModel pointCloud3DViewModel, HelperTool3DViewModel helperTool3D)
            : base(AvalonContentId)
        {
            _pointCloud3DViewModel = pointCloud3DViewModel;
            _helperTool3D = helperTool3D;

            Collisions = new ObservableCollection<CollisionTestResultItem>();
            CollisionClusters = new ObservableCollection<CollisionTestResultItem>();

            // station range selection
            StationRange = StationRangeSelectionViewModel.GetOrCreate();

            // ActiveAnalysis is read through a delegate, so the analysis current at call time is
            // used, and dynamic-clearance progress is routed into Progress.
            ClearanceSelection = ClearanceProfileSelectionViewModel.CreateFor3DAnalysis(() => ActiveAnalysis,
                new Progress<int>(i => Progress = i));
            ClearanceSelection.SelectedClearanceProfileChanged += OnSelectedClearanceProfileChanged;
            ClearanceSelection.SelectedDynamicClearanceProfileChanged += OnSelectedClearanceProfileChanged;
            // While a dynamic profile is being calculated Status is not Ready, so IsBusy is true
            // and position changes stop moving the envelope.
            ClearanceSelection.DynamicClearanceCalculationStarted +=
                (_, _) => Status = CollisionStatus.LoadingDynamicClearance;
            ClearanceSelection.DynamicClearanceCalculationCompleted += (_, _) => Status = CollisionStatus.Ready;

            _openGlDepthFunc = (DepthFunction)AppSettings.Default.RenderingDepthFunc;
            AppSettings.Register(this);

            // Moving the range rebuilds the markers and the envelope; any change to the loaded
            // clouds re-notifies CloudCacheAllowed, whose estimate depends on those clouds.
            StationRange.StationRangeChanged += (_, _) => UpdateVertices();
            ((ObservableCollection<SdeRenderModel>)_pointCloud3DViewModel.PointCloudModels).CollectionChanged +=
                (_, _) => OnPropertyChanged(nameof(CloudCacheAllowed));

            ((ISettingsAware)this).OnSettingsChanged(BaseSettings<ColorSettings>.Instance);
            // The preceding call loads the colours once; registering here delivers later colour
            // changes.
            BaseSettings<ColorSettings>.Register(this);
        }

        /// <inheritdoc />
        public ValueTask OnProjectLoadedAsync(GedoScan2Project project)
        {
            Logger.Info("Loading Project...");
            SdeDatabase = project.Database;
            ClearanceSelection.Initialize();
            return ValueTask.CompletedTask;
        }

        /// <inheritdoc />
        public async ValueTask OnProjectClosingAsync()
        {
            try
            {
                // A running test is cancelled and awaited with a limit of 2000 so that it stops
                // before the database is released; if it is still busy, the exception skips
                // clearing SdeDatabase and the profiles and ends only in the error log.
                if (IsBusy)
                {
                    Logger.Warn($"Project is closing while collision tool is busy ({Status} @ {Progress}%)..."
                        + " trying to abort before database gets disposed");
                    await RunCollisionTestCommand.CancelAndWaitAsync(2000);
                }
                if (IsBusy) throw new InvalidOperationException(
                    "Failed to cancel collision test while project is closing");
                SdeDatabase = null;
                ClearanceSelection.Clear();
            }
            catch (Exception e)
            {
                Logger.Error("ProjectClosing failed", e);
            }
        }

        /// <inheritdoc />
        public event EventHandler<TrackCollisionsChangedEventArgs> TrackCollisionsChanged;

        public void RaiseTrackCollisionsChanged(TrackCollisionsChangedEventArgs args)
        {
            Logger.DebugFormat("TrackCollisionsChanged: {0}", args);
            // The sender is always null, so handlers must rely on the args alone.
            TrackCollisionsChanged?.Invoke(null, args);
        }

        /// <inheritdoc />
        public IAnalysis3D ActiveAnalysis { get; set; }

        /// <inheritdoc />
        public async ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo,
            CameraChangedEventArgs cameraOrientation)
        {
            // The track is set first, so ClearanceSelection already holds the new track when the
            // envelope is rebuilt for the camera position.
            await OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
            await OnPrimaryTrackPositionChangedAsync(null, trackInfo);
        }

        /// <inheritdoc />
        public ValueTask OnToolDeactivatedAsync()
        {
            // Cancels running work first, then drops the results and removes the collision cloud
            // from both 3D views.
            CollisionToolCancelCommand.Execute(null);
            ClearCollisionCommandExecute();
            return ValueTask.CompletedTask;
        }

        /// <inheritdoc />
        public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
        {
            // Results belong to the previous track, so they are cleared before the new track is
            // fetched with a 5-second limit; a null link leaves no current track.
            ClearCollisionCommandExecute();

            if (primaryLink != null)
                ClearanceSelection.CurrentTrack = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
            else
                ClearanceSelection.CurrentTrack = null;
        }

        /// <inheritdoc />
        public ValueTask OnPrimaryTrackPositionChangedAsync(object sender, ITrackInfo trackInfo)
        {
            _cameraStation = trackInfo;

            // While busy, the Progress setter controls the envelope position, so only the station
            // is recorded.
            if (IsBusy || trackInfo == null)
                return ValueTask.CompletedTask;

            UpdateClearanceVertices(trackInfo);

            // Picks the first cluster that contains the station, or null; writing the field skips
            // the setter, so no position message is sent back through TrackMessageBus.
            _selectedCollisionCluster = CollisionClusters.FirstOrDefault(f => f.Contains(trackInfo.LocalStation));
            OnPropertyChanged(nameof(SelectedCollisionCluster));

            return ValueTask.CompletedTask;
        }

        public SdeDatabase SdeDatabase
        {
            get => _sdeDatabase;
            set
            {
                if (_sdeDatabase != value)
                {
                    _sdeDatabase = value;
                    OnPropertyChanged(nameof(SdeDatabase));
                }
            }
        }

        public StationRangeSelectionViewModel StationRange { get; }
        public ClearanceProfileSelectionViewModel ClearanceSelection { get; }

        public double InternalStartStation => StationRange.InternalStartStation;

        public double InternalEndStation => StationRange.InternalEndStation;

        /// <summary>
        /// Caching is offered only above 20: an estimate of 25 enables it, while exactly 20 does
        /// not.
        /// </summary>
        public bool CloudCacheAllowed => _pointCloud3DViewModel.EstimatedPercentageOfCachedPoints > 20;

        public bool CloudCache
        {
            // If the estimate drops to 20 or below, the getter returns false while _cloudCache
            // keeps the user's choice.
            get => CloudCacheAllowed && _cloudCache;
            set
            {
                if (_cloudCache != value)
                {
                    _cloudCache = value;
                    OnPropertyChanged(nameof(CloudCache));
                }
            }
        }

        /// <summary>
        /// Every state other than Ready counts as busy, including loading a dynamic profile.
        /// </summary>
        public bool IsBusy => Status != CollisionStatus.Ready;

        public CollisionStatus Status
        {
            get => _status;
            set
            {
                if (_status != value)
                {
                    Logger.Info($"Status {value}");
                    _status = value;
                    OnPropertyChanged(nameof(Status));
                    OnPropertyChanged(nameof(IsBusy));
                    // The cancel command's availability follows the busy state, so its CanExecute
                    // is re-queried.
                    CollisionToolCancelCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress == value) return;
                _progress = value;
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(IsIndeterminate));
                // Negative values still update the bindings and make IsIndeterminate true, but
                // they skip logging and the envelope move.
                if (value < 0) return;
                Logger.InfoFormat("Progress {0,3}%", value);
                var track = StationRange.Track;
                if (Status == CollisionStatus.Running && track != null)
                {
                    var internalStartStation = InternalStartStation;
                    var internalEndStation = InternalEndStation;
                    // Interpolates the envelope position across the range and clamps it to the
                    // track: start 100, end 300 and progress 25 give completion 0.25 and station
                    // 150; a value beyond the track end is held at InternalEndStation.
                    var completion = (double)value / 100;
                    var targetStation = ((1 - completion) * internalStartStation) + (completion * internalEndStation);
                    targetStation = Math.Max(track.InternalBeginStation, Math.Min(targetStation, track.InternalEndStation));
                    UpdateClearanceVertices(track.EvaluateAtInternalStation(targetStation));
                }
            }
        }

        /// <summary>
        /// True at 0 and for negative progress, so the bar shows as indeterminate until the first
        /// positive report.
        /// </summary>
        public bool IsIndeterminate => Progress <= 0;

        public SdeRenderModel SdeCollisionModel
        {
            get => _sdeCollisionModel;
            set
            {
                // The collision cloud is shown in both the main and the helper 3D views, so the
                // old one leaves both before the new one joins both.
                if (_sdeCollisionModel != null)
                {
                    _pointCloud3DViewModel.Remove(_sdeCollisionModel);
                    _helperTool3D.PointCloud3DViewModel.Remove(_sdeCollisionModel);
                }
                _sdeCollisionModel = value;
                if (value != null)
                {
                    _pointCloud3DViewModel.Add(value);
                    _helperTool3D.PointCloud3DViewModel.Add(value);
                }
                else
                {
                    // Clearing the model also tells listeners to drop the single collision set
                    // with an empty name.
                    var args = TrackCollisionsChangedEventArgs.ResetSingle(string.Empty);
                    RaiseTrackCollisionsChanged(args);
                }
                OnPropertyChanged(nameof(SdeCollisionModel));
            }
        }

        public ObservableCollection<CollisionTestResultItem> Collisions { get; }
        public ObservableCollection<CollisionTestResultItem> CollisionClusters { get; }

        public CollisionTestResultItem SelectedCollisionCluster
        {
            get => _selectedCollisionCluster;
            set
            {
                if (_selectedCollisionCluster != value)
                {
                    _selectedCollisionCluster = value;
                    OnPropertyChanged(nameof(SelectedCollisionCluster));

                    // Choosing a cluster moves the shared position to its peak chainage; with no
                    // track, or when evaluation fails, the selection changes but the view stays
                    // where it is.
                    var track = StationRange.Track;
                    if (value == null || track == null) return;

                    if (!track.TryEvaluateAtLocalStation(value.PeakLocalChainage, out var stationInfo)) return;

                    TrackMessageBus.RaiseCurrentPositionChanged(this, stationInfo);
                }
            }
        }

        /// <summary>
        /// Each command is created on first access and then reused; the cancel command is also
        /// reached from the Status setter.
        /// </summary>
        public AsyncCommandBase RunCollisionTestCommand =>
            _runCollisionTestCommand ??= new RunCollisionTestCommand(this, _pointCloud3DViewModel);

        public CommandBase CollisionToolCancelCommand =>
            _collisionToolCancelCommand ??= new CancelAsyncCommand(CancelableCommands);

        /// <summary>
        /// The test plus the profile-loading commands, all cancelled together by one command.
        /// </summary>
        private IEnumerable<AsyncCommandBase> CancelableCommands
        {
            get
            {
                yield return RunCollisionTestCommand;
                yield return ClearanceSelection.LoadNorraviaDynamicClearanceCommand;
                yield return ClearanceSelection.LoadCustomFunctionClearanceCommand;
                yield return ClearanceSelection.SelectWagonCompositionsCommand;
            }
        }

        public CommandBase SaveCollisionCloudCommand =>
            _saveCollisionCloudCommand ??= new SaveCollisionCloudCommand(this, _pointCloud3DViewModel);

        public CommandBase ExportCollisionsToCsvCommand =>
            _exportCollisionsToCsvCommand ??= new ExportCollisionsToCsvCommand(this);

        public ICommand ClearCollisionsCommand =>
            _clearCollisionsCommand ??= new DelegateCommand(ClearCollisionCommandExecute, ClearCollisionCommandCanExecute)
                .ListenOn(this, vm => vm.SdeCollisionModel);

        private bool ClearCollisionCommandCanExecute(object parameter) => SdeCollisionModel != null;

        /// <summary>
        /// Also called on deactivation and on track or profile changes; setting Progress to 0 turns
        /// the bar indeterminate.
        /// </summary>
        internal void ClearCollisionCommandExecute(object parameter = null)
        {
            SdeCollisionModel = null;
            Collisions.Clear();
            CollisionClusters.Clear();
            Progress = 0;
        }

        #region Rendering

            /// <summary>
            /// A new profile invalidates earlier results, and the envelope vertices are rebuilt for
            /// it.
            /// </summary>
            private void OnSelectedClearanceProfileChanged(object sender, EventArgs e)
            {
                ClearCollisionCommandExecute();
                UpdateVertices();
            }

            /// <summary>
            /// Draws the markers filled, then outlined in the clearance colour, then the envelopes
            /// as closed loops; the static outline is drawn in the clearance colour still set from
            /// the triangle outline.
            /// </summary>
            public void Draw(OpenGL gl, Point3D cameraOffset)
            {
                if (!IsVisible || gl == null) return;

                // Half-transparent fill: 255 / 2 gives 127.
                const byte alpha = byte.MaxValue / 2;
                gl.LineWidth(1);

                gl.Color((byte)255, (byte)100, (byte)0, alpha);
                gl.PolygonMode(FaceMode.FrontAndBack, SharpGL.Enumerations.PolygonMode.Filled);
                gl.Begin(BeginMode.Triangles);
                foreach (var vec in _triangleVertices)
                    gl.Vertex(vec, cameraOffset);
                gl.End();
                gl.Color(_clearanceColor);
                gl.PolygonMode(FaceMode.FrontAndBack, SharpGL.Enumerations.PolygonMode.Lines);
                gl.Begin(BeginMode.Triangles);
                foreach (var vec in _triangleVertices)
                    gl.Vertex(vec, cameraOffset);
                gl.End();

                // Set after the markers are drawn, so it governs only the envelope lines below.
                gl.DepthFunc(_openGlDepthFunc);

                // Without a static profile nothing further is drawn, even when a dynamic one is
                // selected.
                if (_clearanceVertices == null) return;

                gl.Begin(BeginMode.LineLoop);
                foreach (var point in _clearanceVertices)
                    gl.Vertex(point, cameraOffset);
                gl.End();

                if (_clearanceDynVertices != null)
                {
                    gl.Color(_dynamicClearanceColor);
                    gl.Begin(BeginMode.LineLoop);
                    foreach (var point in _clearanceDynVertices)
                        gl.Vertex(point, cameraOffset);
                    gl.End();
                }
            }

            /// <summary>
            /// Rebuilds the markers from the range ends, then the envelopes at the camera station
            /// or, if none is known yet, at the range start.
            /// </summary>
            private void UpdateVertices()
            {
                var fromInfo = StationRange.StartInfo;
                var toInfo = StationRange.EndInfo;

                // Without both ends, the markers collapse to the origin and the envelopes are left
                // unchanged.
                if (fromInfo == null || toInfo == null)
                {
                    foreach (var v in _triangleVertices)
                        v[0] = v[1] = v[2] = 0;
                    return;
                }
                else
                {
                    _triangleVertices[0] = fromInfo.LeftRailAtInnerEdge.ToArray();
                    _triangleVertices[1] = fromInfo.RightRailAtInnerEdge.ToArray();
                    // The apex sits 0.3 gauge ahead of the start centre, pointing into the range;
                    // a gauge of 1.435 puts it 0.4305 along DirectionForward. The end triangle's
                    // apex points backwards, also into the range.
                    _triangleVertices[2] = (fromInfo.TrackCenter + 0.3 * fromInfo.Gauge * fromInfo.DirectionForward).ToArray();

                    _triangleVertices[3] = toInfo.LeftRailAtInnerEdge.ToArray();
                    _triangleVertices[4] = toInfo.RightRailAtInnerEdge.ToArray();
                    _triangleVertices[5] = (toInfo.TrackCenter - 0.3 * toInfo.Gauge * toInfo.DirectionForward).ToArray();
                }

                UpdateClearanceVertices(_cameraStation ?? fromInfo);
            }

            /// <summary>
            /// A dynamic profile is linearised for the given station; the static profile has a
            /// single linearised form.
            /// </summary>
            private void UpdateClearanceVertices(ITrackInfo fromInfo)
            {
                var clearanceProfile = ClearanceSelection.SelectedClearanceProfile;
                _clearanceVertices = clearanceProfile != null ? ProfileToOpenGlVertices(clearanceProfile.Linearized, fromInfo) : null;
                var dynamicClearanceProfile = ClearanceSelection.SelectedDynamicClearanceProfile;
                _clearanceDynVertices = dynamicClearanceProfile != null ? ProfileToOpenGlVertices(dynamicClearanceProfile.GetLinearizedProfileForRendering(fromInfo.LocalStation), fromInfo) : null;
            }

            /// <summary>
            /// Maps each profile point (lateral, vertical) onto the track cross-section plane:
            /// (0.5, 2.0) becomes TrackCenter + 0.5 DirectionRight + 2.0 DirectionUpwards.
            /// </summary>
            private static double[][] ProfileToOpenGlVertices(double[][] profilePoints, ILocalTrackInfo trackInfo)
            {
                var count = profilePoints.Length;
                var glPoints = new List<double[]>(count);

                var center = trackInfo.TrackCenter;
                var direction = trackInfo.DirectionRight;
                var orientation = trackInfo.DirectionUpwards;

                for (var index = 0; index < count; index++)
                {
                    var point = profilePoints[index];
                    var y = point[0];
                    var z = point[1];
                    var glPoint = center + y * direction + z * orientation;
                    glPoints.Add(glPoint.ToArray());
                }

                return glPoints.ToArray();
            }

            #region Settings management

            /// <inheritdoc />
            public void OnSettingsChanged(AppSettings settings)
            {
                // A null settings object leaves the current depth function unchanged.
                if (settings != null)
                {
                    _openGlDepthFunc = (DepthFunction)settings.RenderingDepthFunc;
                }
            }

            /// <inheritdoc />
            void ISettingsAware.OnSettingsChanged<T>(BaseSettings<T> settings)
            {
                // The argument is not read; the colours always come from the shared ColorSettings
                // instance and are copied into WPF colours channel by channel.
                var cacs = BaseSettings<ColorSettings>.Instance.Analysis3DClearanceColor;
                _clearanceColor = Color.FromArgb(cacs.A, cacs.R, cacs.G, cacs.B);

                var dccs = BaseSettings<ColorSettings>.Instance.Analysis3DDynamicClearanceColor;
                _dynamicClearanceColor = Color.FromArgb(dccs.A, dccs.R, dccs.G, dccs.B);
            }

            #endregion

        #endregion
    }

}
