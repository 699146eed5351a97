/*
 * Drives the dialog in which reference targets are picked in scan point clouds and matched to fix
 * points to sync the IMU track. The constructor checks the measurement node's raw and preprocessed
 * data and takes the trolley dataset with the lowest key. It then builds the ImuService and
 * settings panel, restoring earlier local coordinates when all of them are defined, and sets up
 * the 3D view with the track, both detection tools, measured track point markers and scans. Picks
 * in the view are routed by the statistics list's stage: a Shift pick recentres the camera, the
 * calibration stage goes to the calibration check, and the picking stage runs checkerboard or
 * plane detection whose result or failure status is pushed into the statistics list. Adding or
 * deleting points locks settings, refreshes the navigator's reference points and sets a changed
 * flag that the close check reads. Callers can then build the synced track, collect storable
 * graphics and ask whether the dialog may close without a prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using log4net;
using Microsoft.Win32;
using SharpGL.SceneGraph;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.PatternMatching.Checkerboard;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.CheckerBoard;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.CheckerBoard;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.PlaneDetectionTool;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.TrackNavigator;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection
{
    /// <summary>
    /// Central view model of the dialog; it owns the settings panel, 3D view, navigator,
    /// calibration check and statistics list, and relays events between them.
    /// </summary>
    public sealed class ImuPointSelectionDialogViewModel : ViewModelBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(ImuPointSelectionDialogViewModel));

        /// <summary>
        /// Trolley data taken under the lowest device key of the preprocessed dataset; it is handed
        /// to MergeImuTrackWithSyncPoints when the synced track is built.
        /// </summary>
        private readonly TrolleyData _trolleyData;
        /// <summary>
        /// Local measurement node resolved from the parent node; it supplies the scans shown, the
        /// ScanGeometry property and the mother node used by the close check and
        /// GetImuMeasurementNode.
        /// </summary>
        private readonly MeasurementNodeViewModel _localNode;
        /// <summary>
        /// Both detection tools are added to the 3D view and receive pick results; which one runs
        /// depends on Settings.SelectedPickingType.
        /// </summary>
        private readonly CheckerBoardDetectionTool _checkerBoardTool;
        private readonly PlaneToolViewModel _planeDetectionTool;

        /// <summary>
        /// Backing field of CurrentStationInMeters.
        /// </summary>
        private double _currentStation;
        /// <summary>
        /// Set when points are added or deleted and cleared right after the initial points are
        /// loaded, so restored points never count as unsaved changes.
        /// </summary>
        private bool _statisticsChanged;

        /// <summary>
        /// Command fields stay null until their properties are first read, and each command is then
        /// created once.
        /// </summary>
        private CommandBase? _nextStageCommand;
        private CommandBase? _prevStageCommand;

        private CommandBase? _resetCameraCommand;
        private CommandBase? _syncCommand;

        /// <exception cref="InvalidOperationException">No measured raw data given</exception>
        /// <exception cref="InvalidOperationException">No measured preprocessing data given</exception>
        /// <exception cref="InvalidOperationException">The preprocessing data does not contain any trolley data</exception>
        public ImuPointSelectionDialogViewModel(ParentMeasurementNodeViewModel node,
                                                LinkedFixPointSelection? previousSelection)
        {
            // Null checks come first because every later step reads the node.
            ArgumentNullException.ThrowIfNull(node);

            Logger.InfoFormat("Initializingn with node: {0}", node.Header);

            ImportedRawData? merged = node.RawData;
            // The explicit cast throws InvalidCastException when the preprocessed data is not a
            // ScanDataBase.
            ScanDataBase? preprocessingData = (ScanDataBase?)node.PreprocessedData;

            if (merged == null)
            {
                throw new InvalidOperationException("no raw data found");
            }

            if (preprocessingData == null)
            {
                throw new InvalidOperationException("No preprocessing data found");
            }

            IReadOnlyDictionary<int, TrolleyData>? trolleyDataset = preprocessingData.TrolleyData;
            // A null dataset and an empty dataset are both rejected, so Keys.Min below always has
            // a key to work on.
            if (trolleyDataset == null || trolleyDataset.Count == 0)
            {
                throw new InvalidOperationException("no trolley data found");
            }

            // The lowest key picks the dataset; keys {2, 0, 5} select 0, and that same index later
            // filters the scans shown and builds the plane projection.
            int index = trolleyDataset.Keys.Min();
            _trolleyData = trolleyDataset[index];

            // The geometry of the preprocessed data wins, then the raw data's geometry, and an
            // ArgumentException is thrown when neither has one.
            ScanGeometry geometry = preprocessingData.Scanner ??
                                    merged.Scanner ??
                                    throw new ArgumentException("ScanGeometry not loaded?");

            _localNode = MeasurementsService.GetLocalMeasurementNode(node);
            BSplineTrack localImuTrack = _localNode.TrackNode.Track ?? throw new InvalidDataException("The node does not contain imu tracks");
            LocalImuTrack = localImuTrack;
            // The station starts at the track's internal begin station; the setter raises a change
            // only when the value moves by more than 1E-6.
            CurrentStationInMeters = localImuTrack.InternalBeginStation;

            // fix points
            if (previousSelection?.LocalCoordinates == null || previousSelection.LocalCoordinates.Any(p => p.Value.IsUndefined))
            {
                // A fresh service is used when there is no earlier selection or any stored local
                // coordinate is undefined; the panel's default fix point node is then applied
                // explicitly, since none was passed to the service.
                ImuService = new ImuService(null, merged, null, true);
                Settings = new ImuPointSettingsPanelViewModel(ImuService, null);
                ImuService.ChangeFixPointNode(Settings.SelectedFixPointNode);
            }
            else
            {
                // The earlier fix point file is found by matching its header, and the stored local
                // coordinates are copied into a new dictionary for the service.
                FixPointsNodeViewModel restored = ProjectExplorerTool.Instance
                                                                     .FixPointsRootNode
                                                                     .FixPointFiles
                                                                     .FirstOrDefault(f => f.Header == previousSelection!.FixPointNodeHeader)!;
                Dictionary<string, LocalPointWithTarget> previousPoints = previousSelection!.LocalCoordinates!.ToDictionary(k => k.Key, v => v.Value);
                ImuService = new ImuService(restored, merged, previousPoints, true);
                Settings = new ImuPointSettingsPanelViewModel(ImuService, restored);
            }

            // Subscribing only after Settings exists; any property change on the panel clears the
            // current pick.
            Settings.PropertyChanged += OnSettingsChanged;
            Settings.FixPointSelectionChanged += OnFixPointSelectionChanged;

            // 3d view
            Logger.InfoFormat("Initializing 3D view");
            AppSettings settings = AppSettings.Default;
            // Shading and far plane come from the application settings when the view is built.
            PointCloudViewModel = new PointCloud3DViewModel
                                  {
                                          ShadingMode = settings.RenderingAmbientShading ? SdeShadingMode.Ambient : SdeShadingMode.None,
                                          FarPlaneDistance = AppSettings.Default.RenderingFarPlaneDistance
                                  };

            // all scanner selection tools
            _checkerBoardTool = new CheckerBoardDetectionTool(PointCloudViewModel, Settings.CheckerBoardSettings) { CurrentTrack = localImuTrack };
            // Both tools share the same 3D view and the local IMU track.
            _planeDetectionTool = new PlaneToolViewModel(Settings.PlaneSettings, PointCloudViewModel, localImuTrack);

            // The track camera, track drawing and tools are set up before scans are loaded and the
            // pick and chainage events are hooked.
            PointCloudViewModel.EnableTrackCamera(localImuTrack);
            PointCloudViewModel.Add(new BSplineTrackOpenGlObject(localImuTrack, ColorSettings.Instance.Analysis3DPrimaryTrackColor, ColorSettings.Instance.Analysis3DSecondaryTrackColor, true, true));
            PointCloudViewModel.PointPickingMode = true;
            PointCloudViewModel.Add(_checkerBoardTool);
            PointCloudViewModel.Add(_planeDetectionTool);
            PointCloudViewModel.InvertCameraRotation = settings.InvertCameraRotation;

            PointCloudViewModel.SelectedSdePointChanged += OnSelectedSdePointChanged;
            PointCloudViewModel.CameraChainageChanged += OnChainageChanged;

            // Only scans of the device whose trolley data was chosen are shown at first.
            ShowLocalScansForDevice(index);

            // Now get all the measured imu points
            GLColor color = new GLColor(0.4f, 1.0f, 0.4f, 1.0f);
            // Each track-type measured point becomes a green labelled marker placed at the left
            // inner rail edge, plus half the gauge along DirectionRight, plus 0.5 along
            // DirectionUp; a gauge of 1.435 puts it 0.7175 to the right of that edge.
            foreach (MeasuredImuPoint point in ImuService.PrimalTrack.MeasuredPoints.Where(w => w.Type == MeasurementPointType.TrackPoint))
            {
                // take middle of all three coordinates and create point
                // this gives a nicer position
                Point3D center = point.LeftRailInnerEdge
                                 + point.IMUData.Gauge * 0.5 * point.DirectionRight
                                 + 0.5 * point.DirectionUp;

                // The label holds the localized type name, then the ID when present, then the code
                // only when it differs from the ID; PointNo "12" with Code "12" shows no code
                // line, while Code "A" adds "Code: A".
                string label = $"{Localizer.Get("MeasurementPointType/TrackPoint")}\n";
                if (!string.IsNullOrEmpty(point.PointNo))
                {
                    label += $"ID: {point.PointNo}\n";
                }

                if (!string.IsNullOrEmpty(point.Code))
                {
                    if (string.IsNullOrEmpty(point.PointNo)
                        || point.Code != point.PointNo)
                    {
                        label += $"Code: {point.Code}";
                    }
                }

                OpenGl3DMarker marker = new OpenGl3DMarker(center, label, 0.2, 0.2, "Arial", 2.0f)
                                        {
                                                Color = color
                                        };
                PointCloudViewModel.Add(marker);
            }

            // The navigator gets the track, service and view so it can move the camera and list
            // reference points.
            TrackNavigator = new TrackNavigatorViewModel(localImuTrack, ImuService, PointCloudViewModel);
            TrackNavigator.PropertyChanged += OnTrackNavigationChanged;

            // The calibration check receives this view model, the chosen geometry and the
            // checkerboard tool, and is used while the statistics list is in the calibration
            // stage.
            ScannerCalibrationCheck = new ScannerCalibrationCheckViewModel(this, geometry, _checkerBoardTool);

            Brimeto.Rw.Core.Side side = ImuService.PrimalTrack.FixedSide;
            // The projection uses the fixed side of the primal track and the same device index
            // that chose the trolley data.
            LocalTrackPlaneProjection planeProjection = new LocalTrackPlaneProjection(localImuTrack.LocalTrack, geometry, side, index);

            // The statistics list's events drive the locking, navigator refresh and changed flag
            // handled below.
            PointStatisticsList = new PointStatisticsListViewModel(ImuService, localImuTrack, planeProjection, Settings, ScannerCalibrationCheck);
            PointStatisticsList.SelectionChanged += OnPointSelectionChanged;
            PointStatisticsList.NewPointAdded += OnPointAdded;
            PointStatisticsList.PointDeleted += OnPointDeleted;
            PointStatisticsList.PointActivationChanged += OnPointActivationChanged;

            MeasurementNodeViewModel? selectedLocal = node.Nodes.FirstOrDefault(n => n.IsSelected);

            // The id is the parent header, or the header plus "-" and the selected child's header;
            // a parent "A" with selected child "B" gives "A-B".
            string fixPointId = node.Header;
            if (selectedLocal != null)
            {
                fixPointId += "-" + selectedLocal.Header;
            }

            // restore all points from previous state
            PointStatisticsList.LoadInitialPoints(fixPointId);
            // Loading the initial points may raise add events that set the flag, so it is cleared
            // again here.
            _statisticsChanged = false;

            // The list is added to the 3D view after its initial points are loaded.
            PointCloudViewModel.Add(PointStatisticsList);

            Logger.InfoFormat("Done initializing view model");
        }

        /// <summary>
        /// Replaces the shown point clouds with the scans of one device; a negative id such as -1
        /// shows the scans of all devices.
        /// </summary>
        internal void ShowLocalScansForDevice(int deviceId)
        {
            AppSettings settings = AppSettings.Default;
            Database database = GedoScan2Project.Current.Database;

            // Clearing first makes a device switch replace the scans rather than add to them.
            PointCloudViewModel.PointCloudModels.Clear();

            IEnumerable<ScanNodeViewModel> localScans = _localNode.Scans.Where(w => deviceId < 0 || w.DeviceId == deviceId);

            foreach (ScanNodeViewModel scanNode in localScans)
            {
                // Each scan is loaded from the current project's database and wrapped in a render
                // model with the brightness, contrast, blending and point size from the
                // application settings.
                Model model = new Model(database.GetScan(scanNode.ScanId));
                // Scans are drawn in rebalanced colour when colour rendering is on, otherwise by
                // intensity.
                SdeColorMode colorMode = settings.RenderingScansWithColor ? SdeColorMode.RebalancedColor : SdeColorMode.IntensityColor;

                SdeRenderModel renderModel = new SdeRenderModel(model,
                                                                settings.RenderingBrightness,
                                                                settings.RenderingContrast,
                                                                settings.RenderingBlendingFactor,
                                                                settings.RenderingScanPointSize,
                                                                colorMode);

                PointCloudViewModel.Add(renderModel);
            }

            VisibleDeviceId = deviceId;
            // The setter is private and raises nothing, so the change is announced here.
            OnPropertyChanged(nameof(VisibleDeviceId));
        }

        /// <summary>
        /// Shared with the settings panel, navigator and statistics list, which all receive the
        /// same instance.
        /// </summary>
        internal ImuService ImuService { get; }

        public int VisibleDeviceId { get; private set; }

        public ImuPointSettingsPanelViewModel Settings { get; }

        public PointCloud3DViewModel PointCloudViewModel { get; }

        public TrackNavigatorViewModel TrackNavigator { get; }

        public PointStatisticsListViewModel PointStatisticsList { get; }

        public ScannerCalibrationCheckViewModel ScannerCalibrationCheck { get; }

        public BSplineTrack LocalImuTrack { get; }

        /// <summary>
        /// Read from the local node's scanner view model on every access.
        /// </summary>
        public ScanGeometry ScanGeometry => _localNode.ScannerViewModel.ScanGeometry;

        /// <summary>
        /// Values closer than 1E-6 are treated as equal; setting 100.0000005 while at 100.0 changes
        /// nothing and raises no event.
        /// </summary>
        public double CurrentStationInMeters
        {
            get => _currentStation;
            set
            {
                if (Math.Abs(_currentStation - value) > 1E-6)
                {
                    _currentStation = value;
                    OnPropertyChanged(nameof(CurrentStationInMeters));
                }
            }
        }

        /// <summary>
        /// Handles a pick in the 3D view; a null picking result is ignored.
        /// </summary>
        private async void OnSelectedSdePointChanged(object? sender, SelectedSdePointChangedEventArgs args)
        {
            if (args.PickingResult == null)
            {
                return;
            }

            PickingResultViewModel pickingResult = new PickingResultViewModel(args.PickingResult);

            // A Shift pick only projects the picked point onto the track and centres the camera
            // there; no detection runs and nothing is stored.
            if (pickingResult.ModifierKeys == ModifierKeys.Shift)
            {
                if (LocalImuTrack.TryProject(false, pickingResult.Point, true, out ITrackProjectionResult? projectionInfo))
                {
                    PointCloudViewModel.CenterOnLocalChainage(projectionInfo.LocalStation);
                }

                return;
            }

            // During the calibration stage the pick goes to the calibration check and not to
            // target detection.
            if (PointStatisticsList.UserInterfaceStage == ImuPointSelectionStage.ScannerCalibrationCheck)
            {
                await ScannerCalibrationCheck.OnSdePointPickedAsync(pickingResult);
                return;
            }

            // Any stage other than point picking ignores the pick.
            if (PointStatisticsList.UserInterfaceStage != ImuPointSelectionStage.PointPicking)
            {
                return;
            }

            Logger.InfoFormat("Trying to fit new picking result: {0}", pickingResult);

            // The list is marked busy and its selection cleared before detection; the finally
            // block clears the busy flag even when detection throws.
            PointStatisticsList.IsBusy = true;
            PointStatisticsList.SelectedPoints = null;

            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                await StartDetectionAsync(pickingResult);
                sw.Stop();
                Logger.DebugFormat("CheckerboardDetection done after {0:F3}s", sw.Elapsed.TotalSeconds);
            }
            finally
            {
                PointStatisticsList.IsBusy = false;
            }
        }

        /// <summary>
        /// Chooses the detection tool from the selected picking type and then pushes its outcome
        /// into the statistics list.
        /// </summary>
        private async Task StartDetectionAsync(PickingResultViewModel pickingResult)
        {
            switch (Settings.SelectedPickingType)
            {
                case PointPickingType.CheckerBoard:
                    Logger.InfoFormat("Using checkerboard detection");
                    // Invalid checkerboard settings reset the tool and leave the statistics list
                    // as it is.
                    if (Settings.CheckerBoardSettings.HasErrors)
                    {
                        Logger.InfoFormat("Checkerboard setting are invalid.");
                        _checkerBoardTool.Reset();
                        return;
                    }

                    await _checkerBoardTool.UpdateAsync(pickingResult, measurement: null);
                    OnCheckerBoardUpdated();
                    break;
                // Direct selection is handled by the plane tool.
                case PointPickingType.DirectSelection:
                    Logger.InfoFormat("Using Plane detection");
                    await _planeDetectionTool.UpdateAsync(pickingResult, measurement: null);
                    OnPlaneUpdated();
                    break;
                case PointPickingType.Sphere:
                    // Sphere picking throws, as does any unknown type; the exception reaches the
                    // caller after the busy flag has been cleared.
                    throw new NotSupportedException("spheres are not supported");
                default:
                    throw new InvalidOperationException("The selected point picking option is unknown");
            }
        }

        /// <summary>
        /// A found checkerboard becomes a SelectedLocalPoint in the list; otherwise the detector's
        /// state is turned into a selection status.
        /// </summary>
        private void OnCheckerBoardUpdated()
        {
            if (_checkerBoardTool.CheckerBoard != null)
            {
                Logger.InfoFormat("Fit succeeded with target: {0}", _checkerBoardTool.CheckerBoard.Target);
                SelectedLocalPoint point = SelectedLocalPoint.CreateFrom(_checkerBoardTool);
                PointStatisticsList.UpdateLocalPoint(point);
            }
            else if (_checkerBoardTool.CheckerBoardState != CheckerBoardDetectorResult.checkerboard)
            {
                Logger.InfoFormat("Fit unsuccessfull with status: {0}", _checkerBoardTool.CheckerBoardState);
                LocalPointSelectionStatus status;
                switch (_checkerBoardTool.CheckerBoardState)
                {
                    case CheckerBoardDetectorResult.low_correspondence:
                        status = LocalPointSelectionStatus.LowCorrespondence;
                        break;

                    case CheckerBoardDetectorResult.not_enough_points:
                        status = LocalPointSelectionStatus.NotEnoughPoints;
                        break;

                    case CheckerBoardDetectorResult.not_planar:
                        status = LocalPointSelectionStatus.NotPlanar;
                        break;

                    case CheckerBoardDetectorResult.bad_reflection:
                        status = LocalPointSelectionStatus.BadReflection;
                        break;

                    // Not a checkerboard and any other state both map to ShapeDetectionFailed.
                    case CheckerBoardDetectorResult.not_a_checkerboard:
                    default:
                        status = LocalPointSelectionStatus.ShapeDetectionFailed;
                        break;
                }

                PointStatisticsList.UpdateLocalPoint(status);
            }
        }

        /// <summary>
        /// Mirrors OnCheckerBoardUpdated for the plane tool; a NotChecked state leaves the list
        /// unchanged.
        /// </summary>
        private void OnPlaneUpdated()
        {
            if (_planeDetectionTool.PlaneHandler.Plane != null)
            {
                Logger.InfoFormat("Fit succeeded with target: {0}", _planeDetectionTool.Target);
                SelectedLocalPoint point = SelectedLocalPoint.CreateFrom(_planeDetectionTool);
                PointStatisticsList.UpdateLocalPoint(point);
            }
            else if (_planeDetectionTool.PlaneHandler.State != DetectionState.NotChecked)
            {
                LocalPointSelectionStatus status;

                switch (_planeDetectionTool.PlaneHandler.State)
                {
                    case DetectionState.NotEnoughPoints:
                        status = LocalPointSelectionStatus.NotEnoughPoints;
                        break;
                    case DetectionState.NotPlanar:
                        status = LocalPointSelectionStatus.NotPlanar;
                        break;

                    // Every plane state other than not enough points or not planar reports
                    // ShapeDetectionFailed.
                    default:
                        status = LocalPointSelectionStatus.ShapeDetectionFailed;
                        break;
                }

                PointStatisticsList.UpdateLocalPoint(status);
            }
        }

        /// <summary>
        /// Every settings property change, whatever its name, clears the current pick.
        /// </summary>
        private void OnSettingsChanged(object? sender, PropertyChangedEventArgs e)
        {
            ResetPointSelection();
        }

        /// <summary>
        /// Clears the pick: the checkerboard tool is reset, the list shows NoPointSelected and its
        /// selection is cleared.
        /// </summary>
        private void ResetPointSelection()
        {
            // Remove all lines/point pick effect by calling reset AND redrawing
            _checkerBoardTool.Reset();
            PointStatisticsList.UpdateLocalPoint(LocalPointSelectionStatus.NoPointSelected);
            PointStatisticsList.SelectedPoints = null;
        }

        /// <summary>
        /// After a point is added the pick is cleared, and the fix point and design track choices
        /// are locked whenever the list holds any point.
        /// </summary>
        private void OnPointAdded(object? sender, ImuPointChangedEventArgs args)
        {
            Thread.Sleep(50);
            ResetPointSelection();
            Settings.FixPointSelectionLocked = PointStatisticsList.StatisticsList.Any();
            Settings.DesignTracksLocked = PointStatisticsList.StatisticsList.Any();
            TrackNavigator.UpdateReferencePoints();
            _statisticsChanged = true;
        }

        /// <summary>
        /// After a delete the navigator is refreshed and the fix point lock is recomputed, so it is
        /// lifted once the list is empty.
        /// </summary>
        private void OnPointDeleted(object? sender, EventArgs args)
        {
            TrackNavigator.UpdateReferencePoints();
            Settings.FixPointSelectionLocked = PointStatisticsList.StatisticsList.Any();
            _statisticsChanged = true;
        }

        /// <summary>
        /// Activation changes refresh the navigator but do not set the changed flag.
        /// </summary>
        private void OnPointActivationChanged(object? sender, ImuPointChangedEventArgs args)
        {
            TrackNavigator.UpdateReferencePoints();
        }

        /// <summary>
        /// Centres the camera on the first selected point; nothing happens when nothing is
        /// selected, the coordinate is undefined or the projection fails.
        /// </summary>
        private void OnPointSelectionChanged(object? sender, EventArgs e)
        {
            PointStatistics? selectedPoint = PointStatisticsList.SelectedPoints?.FirstOrDefault();

            if (selectedPoint == null)
            {
                return;
            }

            Point3D local = selectedPoint.LocalCoordinate;
            if (local.IsUndefined)
            {
                return;
            }

            if (LocalImuTrack.TryProject(true, local, true, out ITrackProjectionResult? projection))
            {
                PointCloudViewModel.CenterOnLocalChainageWithTarget(projection);
            }
        }

        /// <summary>
        /// Keeps the station and the navigator position in step with the camera as it moves along
        /// the track.
        /// </summary>
        private void OnChainageChanged(object? sender, CameraChainageChangedEventArgs args)
        {
            CurrentStationInMeters = args.TrackInfo.InternalStation;
            TrackNavigator.CurrentPosition = args.TrackInfo;
        }

        /// <summary>
        /// Every navigator property change removes the preview first; only a changed track point or
        /// reference point moves the camera and clears the pick.
        /// </summary>
        private void OnTrackNavigationChanged(object? sender, PropertyChangedEventArgs e)
        {
            ImuService.RemovePreview();

            switch (e.PropertyName)
            {
                case nameof(TrackNavigator.SelectedTrackPoint):
                    PointCloudViewModel.CenterOnLocalChainage(TrackNavigator.SelectedTrackPoint!.LocalStation);
                    ResetPointSelection();
                    break;
                case nameof(TrackNavigator.SelectedReferencePoint):
                    {
                        OnTrackNavigationReferencePointSelected();
                        ResetPointSelection();

                        break;
                    }
            }
        }

        /// <summary>
        /// Moves the camera to the chosen reference point: it looks up the global point, transforms
        /// it to local, projects it, shifts it by the target height and lateral offset, projects
        /// again and centres; any failed step returns silently.
        /// </summary>
        private void OnTrackNavigationReferencePointSelected()
        {
            string? name = TrackNavigator.SelectedReferencePoint;

            if (name == null || !ImuService.InputReferencePointList!.ReferencePoints.TryGetValue(name, out Point3D global))
            {
                return;
            }

            // The search text is set before the transform, so the list is filtered even when the
            // later steps fail.
            PointStatisticsList.DynamicSearch.SearchText = name;

            if (!ImuService.TryTransformToLocal(global, out Point3D local))
            {
                return;
            }

            if (!LocalImuTrack.TryProject(true, local, true, out ITrackProjectionResult? trackPoint))
            {
                return;
            }

            // The direction to the track centre is taken from the unshifted point.
            Vector3D dirToTrackCenter = new Vector3D(local, trackPoint.TrackCenter);

            // now move camera in UP direction, so that height of the closest sync point is considered
            local += Settings.CheckerBoardSettings.TargetHeightFieldValue * Vector3D.ZAxis;

            // move camera slightly towards track center, so that lateral offset of the closest sync point is considered
            local += dirToTrackCenter.ScaleToLength(_checkerBoardTool.Settings.TargetLateralFieldValue);

            // With height 1.2 and lateral 0.3 the point moves 1.2 up the Z axis and 0.3 toward the
            // track centre before this second projection.
            if (!LocalImuTrack.TryProject(true, local, true, out trackPoint))
            {
                return;
            }

            // With fewer than two statistics the camera is reset and centred on the station only;
            // otherwise it is centred with the target.
            if (PointStatisticsList.StatisticsList.Count < 2)
            {
                // we do not show a target, so we have to reset the camera, so it is not zoomed in too much
                PointCloudViewModel.ResetCamera();
                PointCloudViewModel.CenterOnLocalChainage(trackPoint.LocalStation);
            }
            else
            {
                PointCloudViewModel.CenterOnLocalChainageWithTarget(trackPoint);
            }
        }

        /// <summary>
        /// Refits the service against the newly chosen fix point node on a BackgroundWorker, and
        /// the list stays busy meanwhile.
        /// </summary>
        private void OnFixPointSelectionChanged(object? sender, EventArgs e)
        {
            PointStatisticsList.IsBusy = true;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object? _, DoWorkEventArgs args)
                             {
                                 // The fit status from ChangeFixPointNode becomes the worker's
                                 // result.
                                 args.Result = ImuService.ChangeFixPointNode(Settings.SelectedFixPointNode);
                             };

            worker.RunWorkerCompleted
                    += delegate(object? _, RunWorkerCompletedEventArgs args)
                       {
                           // A null result throws inside the completion handler.
                           if (args.Result == null)
                           {
                               throw new ApplicationException();
                           }

                           // Ok and NoData both count as success; any other status shows an error
                           // and returns to the previously selected node with its lock set.
                           if ((ImuFitStatus)args.Result != ImuFitStatus.Ok
                               && (ImuFitStatus)args.Result != ImuFitStatus.NoData)
                           {
                               Dialogs.Show(Localizer.Get("IMSFittingErrorDialog/Message"),
                                            Localizer.Get("IMSFittingErrorDialog/Header"),
                                            MessageBoxImage.Error);

                               if (Settings.PreviouslySelectedFixPointNode == null)
                               {
                                   throw new InvalidOperationException(
                                                                       "Cannot revert fix point selection its likely that the IMS fit failed with all available options");
                               }

                               Settings.PreviouslySelectedFixPointNode.LockMode = true;
                               Settings.SelectedFixPointNodeWithLock = Settings.PreviouslySelectedFixPointNode;
                               return;
                           }

                           // On success the list gets the new node's reference points, then the
                           // navigator is refreshed and the busy flag cleared.
                           PointStatisticsList.UpdateReferencePoints(Settings.SelectedFixPointNode?.ReferencePoints!);
                           TrackNavigator.UpdateReferencePoints();

                           PointStatisticsList.IsBusy = false;
                       };

            worker.RunWorkerAsync();
        }

        #region commands

        /// <summary>
        /// Both stage commands act on the statistics list; the bool gives the direction, true for
        /// forward.
        /// </summary>
        public ICommand NextStageCommand => _nextStageCommand ??= new ChangeStageCommand(PointStatisticsList, true);

        public ICommand PrevStageCommand => _prevStageCommand ??= new ChangeStageCommand(PointStatisticsList, false);

        public ICommand StartImuSynchronizationCommand =>
                _syncCommand ??= new StartImuSynchronizationCommand(this);

        /// <summary>
        /// Created once on first access, like the other commands.
        /// </summary>
        public CommandBase ResetCameraCommand => _resetCameraCommand
                                                 ?? (_resetCameraCommand = new DelegateCommand(ResetCameraExecute, $"{nameof(ResetCameraCommand)}"));

        /// <summary>
        /// Resets the camera, then re-enables the track camera at the navigator's current station
        /// when both the track and the position are known.
        /// </summary>
        private void ResetCameraExecute(object parameter)
        {
            BSplineTrack? track = LocalImuTrack;
            ITrackInfo? info = TrackNavigator.CurrentPosition;

            PointCloudViewModel.ResetCamera();

            if (track != null && info != null)
            {
                PointCloudViewModel.EnableTrackCamera(track, info.LocalStation);
            }
        }

        #endregion

        /// <summary>
        /// Returns null unless the service holds more than one reference point and the list is
        /// acceptable; a single reference point gives null.
        /// </summary>
        public BSplineTrackWithSyncPoints? TryCreateTrackWithSyncPoints()
        {
            bool hasPoints = ImuService?.ReferencePoints is { Count: > 1 };
            bool pointsAreAccepted = PointStatisticsList.IsAcceptable;
            if (!hasPoints || !pointsAreAccepted)
            {
                return null;
            }

            return ImuService!.MergeImuTrackWithSyncPoints(_trolleyData);
        }

        // This method calls a CheckerBoard not only for CheckerBoards but for all GraphicType
        public Dictionary<string, StoredPointGraphics> GetStorableGraphics()
        {
            // Keyed by point id; Dictionary.Add throws ArgumentException if two statistics share
            // an id. Points drawn as neither a checkerboard nor a plane are skipped, and each
            // stored entry gets the selected design track name.
            Dictionary<string, StoredPointGraphics> checkerBoards = new Dictionary<string, StoredPointGraphics>();

            foreach (PointStatistics pointStatistics in PointStatisticsList.StatisticsList)
            {
                StoredPointGraphics? checkerBoard;
                switch (pointStatistics.DrawingInfo)
                {
                    case CheckerBoardOpenGl c:
                        checkerBoard = c.GetStorableCheckerBoard();
                        break;
                    case PlaneOpenGl c:
                        checkerBoard = c.GetStorable();
                        break;
                    default:
                        checkerBoard = null;
                        break;
                }

                if (checkerBoard != null)
                {
                    checkerBoard.DesignTrackName = Settings.SelectedDesignTrackName;
                    checkerBoards.Add(pointStatistics.PointId, checkerBoard);
                }
            }

            return checkerBoards;
        }

        public ParentMeasurementNodeViewModel GetImuMeasurementNode()
        {
            // The parent node of the local node, which the close check also reads.
            return _localNode.MotherNode;
        }

        /// <summary>
        /// Zoom shortcuts for the navigator; they act only while Shift is the sole modifier held.
        /// </summary>
        public void KeyPress(KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.Shift)
            {
                return;
            }

            // Plus or numpad add zooms in, and minus or numpad subtract zooms out, each only when
            // its command can execute.
            bool zoomingIn = (e.Key == Key.OemPlus || e.Key == Key.Add) && TrackNavigator.ZoomInTrackNavigatorCommand.CanExecute("+");
            if (zoomingIn)
            {
                TrackNavigator.ZoomInTrackNavigatorCommand.Execute("+");
                return;
            }

            bool zoomingOut = (e.Key == Key.OemMinus || e.Key == Key.Subtract) && TrackNavigator.ZoomOutTrackNavigatorCommand.CanExecute("-");
            if (zoomingOut)
            {
                TrackNavigator.ZoomOutTrackNavigatorCommand.Execute("-");
            }
        }

        /// <summary>
        /// Returns true when the parent has no selected child with a fix point selection, or when
        /// no point has been added or deleted since loading.
        /// </summary>
        public bool CloseImuPointSelectionWithoutMessage()
        {
            LinkedFixPointSelection? selection = _localNode.MotherNode.Nodes.FirstOrDefault(n => n.IsSelected)?.FixPointSelection;

            // if there is no selection, we have just added a measurement node, so there can be no unsaved changes
            // alternatively we can check if the statistic list has undone points
            return selection == null || !_statisticsChanged;
        }
    }
}
