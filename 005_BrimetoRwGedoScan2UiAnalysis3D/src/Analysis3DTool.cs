/*
 * Hosts the 3D analysis view. It owns one shared point-cloud view model and builds every child
 * analysis tool around it, wiring their events so that picks, camera moves and track changes flow
 * back through this class. Project and data-tree messages decide which analysis node is active;
 * choosing one resets the view, loads that node's linked tracks, scans and clouds, and shows the
 * tool, which then activates the visible child tools. A picked point is projected onto the primary
 * track to build a track measurement and, when a clearance profile is chosen, a clearance
 * measurement, and both are offered to the selected child tools. Rendering and toolbar choices are
 * read from and written back to the shared settings objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Microsoft.Extensions.DependencyInjection;

using Brimeto.Bellerio.GedoScanOfficeTool;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core.CollisionTesting;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.GeoTiffTool;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.MapViewTool;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PanoramaViewTool;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Point2PointMeasurement;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.SmoothnessInspector;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.Commands;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.Helper3DViews;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.Core.Services;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Utils;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.Exceptions;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;
using Ext = Brimeto.Sde.Ext;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D
{
    /// <summary>
    /// Dock tool that coordinates all child analysis tools. It also handles the requests to show a
    /// particular child tool or to close an analysis, and in its constructor it subscribes to the
    /// message buses, the mediator and both settings sources.
    /// </summary>
    public sealed class Analysis3DTool : AvalonToolBase, IAppSettingsAware, ISettingsAware, IDisposable, IRequestHandler<ShowAnalysis3DToolRequest>, IRequestHandler<CloseAnalysisRequest>
    {
        /// <summary>
        /// Content id handed to the dock base class for this pane.
        /// </summary>
        private const string Analysis3DContentId = "Analysis3D";
        internal const bool IndirectCalculation = true;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("Analysis3DTool");
        /// <summary>
        /// Interval given to the ThrottledHandler that wraps camera chainage changes; the same
        /// wrapper is detached and reattached around programmatic recentring in
        /// TrackMessageBusOnCurrentPositionChanged.
        /// </summary>
        private static readonly TimeSpan CameraChangedThrottleMilliseconds = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Kept in a field because removing an event handler needs the same delegate instance that
        /// was added, which TrackMessageBusOnCurrentPositionChanged relies on.
        /// </summary>
        private readonly ThrottledHandler<CameraChainageChangedEventArgs> _cameraChainageChangedEventHandler;
        /// <summary>
        /// Gate with a single slot that serialises TryMeasureAsync, since pick events and property
        /// changes can both start a measurement at overlapping times.
        /// </summary>
        private readonly SemaphoreSlim _measuringSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Analysis node whose data is shown. Always set through ActiveAnalysisNode so that the
        /// collection-changed subscription and every child tool follow it.
        /// </summary>
        private IAnalysis3D _activeAnalysisNode;
        private BSplineTrack _primaryTrack;
        /// <summary>
        /// Last track position reported by the camera or by the track bus. It is cleared when the
        /// camera stops following the track or the track is removed.
        /// </summary>
        private ITrackInfo _cameraTrackInfo;
        /// <summary>
        /// Most recent camera event. It is handed to a child tool on activation so the tool can
        /// start from the current view.
        /// </summary>
        private CameraChangedEventArgs _lastCameraOrientation;
        private Database _sdeDatabase;
        private PickingResultViewModel _pickingResult;
        private MeasurementViewModel _measurement;
        private ClearanceMeasurementViewModel _clearanceMeasurement;
        private ICommand _resetViewCommand;
        private ICommand _toggleCameraModeCommand;
        private ICommand _jumpToStationCommand;
        /// <summary>
        /// Mirrors whether any pick or measurement marker is currently shown.
        /// </summary>
        private bool _hideContextMenu;
        /// <summary>
        /// When true, picks produce a clearance measurement instead of a track measurement (while
        /// the collision tool is visible), and the camera recentres on the measured chainage.
        /// </summary>
        private bool _useClearanceMeasurement;

        /// <summary>
        /// Order matters here. The shared view model and the helper views must exist before the
        /// child tools, because most tools take them in their constructors. All tools must exist
        /// before Tools is enumerated to subscribe to their PropertyChanged events.
        /// </summary>
        public Analysis3DTool()
            : base(Analysis3DContentId)
        {
            // Resolved from the service locator only for the map view tool.
            var coordinateSystem = ServiceLocator.Services.GetRequiredService<IGeodeticCoordinateSystem>();
            // Initial shading and far plane come from AppSettings; later changes arrive through
            // OnSettingsChanged(AppSettings).
            PointCloud3DViewModel = new PointCloud3DViewModel { ShadingMode = AppSettings.Default.RenderingAmbientShading ? SdeShadingMode.Ambient : SdeShadingMode.None, FarPlaneDistance = AppSettings.Default.RenderingFarPlaneDistance };
            HelperTool = new HelperTool3DViewModel();
            HelperWindow = new HelperWindow3DViewModel();
            LinkedTracks = new ObservableCollection<LinkedTrackViewModel>();
            // The chainage line tool is the only child tool taken from the service container
            // instead of being constructed here.
            ChainageLineTool = ServiceLocator.Services.GetRequiredService<ChainageLineTool>();
            CollisionTool = new CollisionTool(PointCloud3DViewModel, HelperTool);
            TrainCollisionTestTool = new TrainCollisionTestTool(PointCloud3DViewModel);
            RegisteredPointsTool = new RegisteredPointsTool(PointCloud3DViewModel);
            TrackDetailsTool = new TrackDetailsTool();
            ProfileCreationTool = new ProfileCreationTool(PointCloud3DViewModel);
            TrackDetectorTool = new TrackDetectorTool(PointCloud3DViewModel);
            Point2PointMeasurementTool = new Point2PointMeasurementTool();
            ClassificationTool = new ClassificationTool(PointCloud3DViewModel);
            PlatformDetectorTool = new PlatformDetectorTool(PointCloud3DViewModel, HelperWindow, HelperTool);
            // The overhead line tool receives both the main view model and the helper tool's view
            // model.
            OverheadLineTool = new OverheadLineTool(PointCloud3DViewModel, HelperTool.PointCloud3DViewModel);
            ObjectRegistrationTool = new ObjectRegistrationTool(PointCloud3DViewModel);
            SmoothnessInspectorTool = new SmoothnessInspectorTool(PointCloud3DViewModel);
            CuttingTool = new CuttingTool(PointCloud3DViewModel);
            GeoTiffTool = new GeoTiffTool(PointCloud3DViewModel);
            MapViewTool = new MapViewTool(coordinateSystem);
            PanoramaViewTool = new PanoramaViewTool(PointCloud3DViewModel);
            OrthoPhotoTool = new OrthoPhotoTool(PointCloud3DViewModel);
            DeleteScanPointsTool = new DeleteScanPointsTool(PointCloud3DViewModel);
            // Built like the other tools, but the ground coil tool has no toolbar flag in
            // GetCustomizedToolbar or SetCustomizedToolbar.
            GroundCoilTool = new GroundCoilTool(PointCloud3DViewModel);

            // Registers the track detector and point-to-point tools with the helper tool, and the
            // platform detector with the helper window, as receivers of scan-point clicks.
            HelperTool.RegisterScanPointClickTools(
                TrackDetectorTool,
                Point2PointMeasurementTool
            );
            HelperWindow.RegisterScanPointClickTools(
                PlatformDetectorTool
            );
            // Picks in the main view and in the helper-tool view go to the same handler, so a
            // point chosen in either one feeds TryMeasureAsync.
            HelperTool.PointCloud3DViewModel.SelectedSdePointChanged += PointCloud3DViewModelOnSelectedSdePointChanged;
            PointCloud3DViewModel.SelectedSdePointChanged += PointCloud3DViewModelOnSelectedSdePointChanged;
            // Raw camera changes are handled unthrottled and forwarded to the visible tools;
            // chainage changes go through the throttled wrapper below.
            PointCloud3DViewModel.CameraChanged += PointCloud3DOnCameraChanged;

            _cameraChainageChangedEventHandler = new ThrottledHandler<CameraChainageChangedEventArgs>(PointCloud3DOnCameraChainageChanged, CameraChangedThrottleMilliseconds);
            PointCloud3DViewModel.CameraChainageChanged += _cameraChainageChangedEventHandler;
            // Leaving track-follow mode drops the camera track position, which also resets
            // PrimaryTrackGlobalStation to its default.
            PointCloud3DViewModel.PropertyChanged += (_, ea) =>
            {
                if (ea.PropertyName == nameof(PointCloud3DViewModel.CameraFollowsTrack) && !PointCloud3DViewModel.CameraFollowsTrack)
                {
                    CameraTrackInfo = null;
                }
            };

            // Static and dynamic profile changes share one handler, which updates the ortho-photo
            // settings and, in clearance mode, clears results that are no longer current.
            CollisionTool.ClearanceSelection.SelectedClearanceProfileChanged += ClearanceSelectionOnSelectedClearanceProfileChanged;
            CollisionTool.ClearanceSelection.SelectedDynamicClearanceProfileChanged += ClearanceSelectionOnSelectedClearanceProfileChanged;
            // These child tools notify the track details tool directly through events, without
            // going through this class.
            OrthoPhotoTool.SelectedImageChanged += TrackDetailsTool.OnSelectedImageChanged;
            CollisionTool.TrackCollisionsChanged += TrackDetailsTool.OnTrackCollisionsChanged;
            TrainCollisionTestTool.TrainCollisionsChanged += TrackDetailsTool.OnTrainCollisionsChanged;
            // Selecting a registered point replaces the current measurement with the one the tool
            // builds, honouring the PerpendicularToCant setting.
            RegisteredPointsTool.RegisteredPointsListVm.SelectionChanged += (_, _) =>
            {
                Measurement = RegisteredPointsTool.OnPointSelected(PerpendicularToCant);
            };
            // Any property change on the extended measurement reads its measurement again, so the
            // marker in the view stays in step.
            RegisteredPointsTool.ExtendedMeasurement.PropertyChanged += (_, _) => Measurement = RegisteredPointsTool.ExtendedMeasurement.Measurement;

            // This tool's own property changes drive remeasuring; see OnPropertyChanged(object,
            // PropertyChangedEventArgs).
            PropertyChanged += OnPropertyChanged;
            // Every tool's IsVisible change is routed to ChildToolOnIsVisibleChanged, which
            // activates or deactivates that tool. TrackDeviationTool is part of Tools, so
            // OverheadLineTool.TrackDeviation must be non-null at this point, or subscribing
            // through the cast element throws.
            foreach (INotifyPropertyChanged tool in Tools.Cast<INotifyPropertyChanged>())
            {
                tool.PropertyChanged += ChildToolOnIsVisibleChanged;
            }

            // Registers with the mediator; this class implements the handlers for
            // ShowAnalysis3DToolRequest and CloseAnalysisRequest.
            Mediator.RegisterAnalysis3DTool(this, this);

            // Project and data-tree messages drive the lifecycle: loading sets the database, a
            // selection picks the analysis, and closing resets everything.
            MessageBus.ProjectLoaded += MessageBusOnProjectLoadedAsync;
            MessageBus.ProjectClosing += MessageBusOnProjectClosingAsync;
            MessageBus.Sde3DViewOpening += MessageBusOnSde3DViewOpening;
            MessageBus.DataTreeSelectionChanged += MessageBusOnDataTreeSelectionChangedAsync;
            MessageBus.ScanDataVisibilityChanged += MessageBusOnScanDataVisibilityChanged;
            // Deleting a scan is vetoed while it is rendered; see MessageBusOnPreviewScanDeleted.
            MessageBus.PreviewScanDeleted += MessageBusOnPreviewScanDeleted;

            // Track position changes from any source reach the visible tools and may recentre the
            // camera.
            TrackMessageBus.PrimaryTrackChanged += TrackMessageBusOnPrimaryTrackChanged;
            TrackMessageBus.CurrentPositionChanged += TrackMessageBusOnCurrentPositionChanged;

            // After registering for AppSettings changes, the current mouse, section and rotation
            // settings are pushed into the view model once.
            AppSettings.Register(this);
            PointCloud3DViewModel.CameraScrollStepSize = AppSettings.Default.MouseCameraScrollStepSize;
            // Going through the property setter also forwards the height to the view model's
            // train-driver camera.
            MouseCameraTrainDriverHeight = AppSettings.Default.MouseCameraTrainDriverHeight;
            PointCloud3DViewModel.SectionViewHalfDepth = AppSettings.Default.SectionViewHalfDepth;
            PointCloud3DViewModel.InvertCameraRotation = AppSettings.Default.InvertCameraRotation;

            ((ISettingsAware)this).OnSettingsChanged(BaseSettings<ColorSettings>.Instance);
            BaseSettings<ColorSettings>.Register(this);

            // Restores each child tool's toolbar visibility from the saved ToolBarSettings;
            // SetCustomizedToolbar writes it back when a project closes.
            GetCustomizedToolbar();
        }

        /// <summary>
        /// Copies each tool's saved show-in-toolbar flag into the tool. SetCustomizedToolbar
        /// mirrors this field by field, so a tool added here needs a matching line there.
        /// </summary>
        private void GetCustomizedToolbar()
        {
            ChainageLineTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowChainageLineTool;
            CollisionTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowCollisionTool;
            TrainCollisionTestTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowTrainCollisionTestTool;
            RegisteredPointsTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowRegisteredPointsTool;
            TrackDetailsTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowTrackDetailsTool;
            ProfileCreationTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowProfileCreationTool;
            TrackDetectorTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowTrackDetectorTool;
            Point2PointMeasurementTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowPoint2PointMeasurementTool;
            ClassificationTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowClassificationTool;
            PlatformDetectorTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowPlatformDetectorTool;
            OverheadLineTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowOverheadLineTool;
            ObjectRegistrationTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowObjectRegistrationTool;
            SmoothnessInspectorTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowSmoothnessInspector;
            CuttingTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowCuttingTool;
            GeoTiffTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowGeoTiffTool;
            MapViewTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowMapViewTool;
            PanoramaViewTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowPanoramaViewTool;
            OrthoPhotoTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowOrthoPhotoTool;
            DeleteScanPointsTool.ShowInToolBar = BaseSettings<ToolBarSettings>.Instance.ShowDeleteScanPointsTool;
        }

        /// <summary>
        /// Writes the current toolbar flags back into the shared ToolBarSettings instance; called
        /// at the end of project closing.
        /// </summary>
        private void SetCustomizedToolbar()
        {
            BaseSettings<ToolBarSettings>.Instance.ShowChainageLineTool = ChainageLineTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowCollisionTool = CollisionTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowTrainCollisionTestTool = TrainCollisionTestTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowRegisteredPointsTool = RegisteredPointsTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowTrackDetailsTool = TrackDetailsTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowProfileCreationTool = ProfileCreationTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowTrackDetectorTool = TrackDetectorTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowPoint2PointMeasurementTool = Point2PointMeasurementTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowClassificationTool = ClassificationTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowPlatformDetectorTool = PlatformDetectorTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowOverheadLineTool = OverheadLineTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowObjectRegistrationTool = ObjectRegistrationTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowSmoothnessInspector = SmoothnessInspectorTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowCuttingTool = CuttingTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowGeoTiffTool = GeoTiffTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowMapViewTool = MapViewTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowPanoramaViewTool = PanoramaViewTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowOrthoPhotoTool = OrthoPhotoTool.ShowInToolBar;
            BaseSettings<ToolBarSettings>.Instance.ShowDeleteScanPointsTool = DeleteScanPointsTool.ShowInToolBar;
        }

        public ChainageLineTool ChainageLineTool { get; }

        public CollisionTool CollisionTool { get; }

        public TrainCollisionTestTool TrainCollisionTestTool { get; }

        public RegisteredPointsTool RegisteredPointsTool { get; }

        public TrackDetailsTool TrackDetailsTool { get; }

        public ProfileCreationTool ProfileCreationTool { get; }

        public TrackDetectorTool TrackDetectorTool { get; }

        public Point2PointMeasurementTool Point2PointMeasurementTool { get; }

        public ClassificationTool ClassificationTool { get; }

        public PlatformDetectorTool PlatformDetectorTool { get; }

        public ObjectRegistrationTool ObjectRegistrationTool { get; }

        public OverheadLineTool OverheadLineTool { get; }

        public CuttingTool CuttingTool { get; }

        public GeoTiffTool GeoTiffTool { get; }

        public MapViewTool MapViewTool { get; }

        public PanoramaViewTool PanoramaViewTool { get; }

        /// <summary>
        /// Not a separately built tool: it is the overhead line tool's deviation view model, or
        /// null when that tool is null.
        /// </summary>
        public OverheadLineTrackDeviationViewModel TrackDeviationTool => OverheadLineTool?.TrackDeviation;

        public SmoothnessInspectorTool SmoothnessInspectorTool { get; }

        public OrthoPhotoTool OrthoPhotoTool { get; }

        public DeleteScanPointsTool DeleteScanPointsTool { get; }

        public GroundCoilTool GroundCoilTool { get; }

        /// <summary>
        /// Fixed, ordered list of every child tool, built anew on each enumeration. All broadcast
        /// loops go through it in this order, including project load and close, analysis change,
        /// camera, track and click events, and each loop filters it as needed.
        /// </summary>
        public IEnumerable<IAnalysisAvalonTool> Tools
        {
            get
            {
                yield return HelperTool;
                yield return ChainageLineTool;
                yield return CollisionTool;
                yield return ClassificationTool;
                yield return CuttingTool;
                yield return DeleteScanPointsTool;
                yield return GeoTiffTool;
                yield return GroundCoilTool;
                yield return MapViewTool;
                yield return ObjectRegistrationTool;
                yield return OrthoPhotoTool;
                yield return OverheadLineTool;
                yield return PanoramaViewTool;
                yield return PlatformDetectorTool;
                yield return Point2PointMeasurementTool;
                yield return ProfileCreationTool;
                yield return RegisteredPointsTool;
                yield return SmoothnessInspectorTool;
                yield return TrackDetailsTool;
                yield return TrackDetectorTool;
                yield return TrackDeviationTool;
                yield return TrainCollisionTestTool;
            }
        }

        public PointCloud3DViewModel PointCloud3DViewModel { get; }

        /// <summary>
        /// Backed directly by AppSettings. The setter writes the setting, applies it to the
        /// train-driver camera and raises a notification, even when the value is unchanged.
        /// </summary>
        public double MouseCameraTrainDriverHeight
        {
            get => AppSettings.Default.MouseCameraTrainDriverHeight;
            set
            {
                AppSettings.Default.MouseCameraTrainDriverHeight = value;
                PointCloud3DViewModel.SetTrainDriverCameraHeight(value);
                OnPropertyChanged(nameof(MouseCameraTrainDriverHeight));
            }
        }

        public HelperWindow3DViewModel HelperWindow { get; }

        public HelperTool3DViewModel HelperTool { get; }

        /// <summary>
        /// Project database from which scans, clouds and inspections are loaded; set on project
        /// load and cleared on close.
        /// </summary>
        public Database SdeDatabase
        {
            get => _sdeDatabase;
            private set
            {
                if (_sdeDatabase == value)
                {
                    return;
                }

                _sdeDatabase = value;
                OnPropertyChanged(nameof(SdeDatabase));
            }
        }

        /// <summary>
        /// Switching nodes moves the NodesCollectionChanged subscription from the old node to the
        /// new one and pushes the node to every tool. Null is pushed as well, so the tools drop the
        /// old analysis on reset.
        /// </summary>
        public IAnalysis3D ActiveAnalysisNode
        {
            get => _activeAnalysisNode;
            set
            {
                if (_activeAnalysisNode == value)
                {
                    return;
                }

                // Unsubscribe first so that the old node can no longer change LinkedTracks after
                // the switch.
                if (_activeAnalysisNode != null)
                {
                    _activeAnalysisNode.NodesCollectionChanged -= ActiveAnalysisNodeOnNodesCollectionChanged;
                }

                _activeAnalysisNode = value;
                OnPropertyChanged(nameof(ActiveAnalysisNode));

                foreach (var tool in Tools)
                {
                    tool.ActiveAnalysis = value;
                }

                if (value != null)
                {
                    value.NodesCollectionChanged += ActiveAnalysisNodeOnNodesCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Stored in AppSettings. A change makes OnPropertyChanged rerun TryMeasureAsync, which
        /// projects the picked point perpendicular to the gradient or vertically.
        /// </summary>
        public bool PerpendicularToGradient
        {
            get => AppSettings.Default.PerpendicularToGradient;
            set
            {
                if (AppSettings.Default.PerpendicularToGradient != value)
                {
                    AppSettings.Default.PerpendicularToGradient = value;
                    OnPropertyChanged(nameof(PerpendicularToGradient));
                }
            }
        }

        /// <summary>
        /// Also stored in AppSettings and also triggers remeasuring. It is passed into
        /// MeasurementViewModel and into RegisteredPointsTool.OnPointSelected.
        /// </summary>
        public bool PerpendicularToCant
        {
            get => AppSettings.Default.PerpendicularToCant;
            set
            {
                if (AppSettings.Default.PerpendicularToCant != value)
                {
                    AppSettings.Default.PerpendicularToCant = value;
                    OnPropertyChanged(nameof(PerpendicularToCant));
                }
            }
        }

        /// <summary>
        /// Switching mode drops the pick marker and both measurements, so no result from the other
        /// mode stays on screen.
        /// </summary>
        public bool UseClearanceMeasurement
        {
            get => _useClearanceMeasurement;
            set
            {
                if (_useClearanceMeasurement == value)
                {
                    return;
                }

                _useClearanceMeasurement = value;
                OnPropertyChanged(nameof(UseClearanceMeasurement));
                PickingResult = null;
                Measurement = null;
                ClearanceMeasurement = null;
            }
        }

        /// <summary>
        /// Fixed choices offered for the scan point size; each read returns a new array.
        /// </summary>
        public int[] ScanPointSizes => new[] { 0, 1, 2, 3, 4 };

        /// <summary>
        /// This setter only writes the setting and raises a notification. Render models get point
        /// sizes when they are created and in OnSettingsChanged(AppSettings).
        /// </summary>
        public int ScanPointSize
        {
            get => AppSettings.Default.RenderingScanPointSize;
            set
            {
                if (AppSettings.Default.RenderingScanPointSize != value)
                {
                    AppSettings.Default.RenderingScanPointSize = value;
                    OnPropertyChanged(nameof(ScanPointSize));
                }
            }
        }

        /// <summary>
        /// Setting the track also updates the shared station range selection and switches the
        /// camera. Null turns on the free camera and clears the camera position. Otherwise the
        /// track camera starts at the current measurement's local station if a measurement exists,
        /// or else at its default position. The PropertyChanged for PrimaryTrack also triggers
        /// TryMeasureAsync.
        /// </summary>
        public BSplineTrack PrimaryTrack
        {
            get => _primaryTrack;
            set
            {
                if (_primaryTrack == value)
                {
                    return;
                }

                _primaryTrack = value;
                OnPropertyChanged(nameof(PrimaryTrack));
                StationRangeSelectionViewModel.GetOrCreate().Track = value;
                if (value == null)
                {
                    PointCloud3DViewModel.EnableFreeCamera();
                    CameraTrackInfo = null;
                    return;
                }

                if (Measurement != null)
                {
                    PointCloud3DViewModel.EnableTrackCamera(value, Measurement.LocalStation);
                }
                else
                {
                    PointCloud3DViewModel.EnableTrackCamera(value);
                }

                HelperWindow.SetTrack(value);
            }
        }

        /// <summary>
        /// A change also raises PrimaryTrackGlobalStation, which is derived from this value.
        /// </summary>
        public ITrackInfo CameraTrackInfo
        {
            get => _cameraTrackInfo;
            set
            {
                if (_cameraTrackInfo != value)
                {
                    _cameraTrackInfo = value;
                    OnPropertyChanged(nameof(CameraTrackInfo));
                    OnPropertyChanged(nameof(PrimaryTrackGlobalStation));
                }
            }
        }

        /// <summary>
        /// Global station at the camera, or the default Station when no track position is known.
        /// </summary>
        public Station PrimaryTrackGlobalStation => CameraTrackInfo?.GlobalStation ?? default;

        /// <summary>
        /// Holds one view model for each linked track whose Track is loaded; each view model is
        /// also added to PointCloud3DViewModel.
        /// </summary>
        public ObservableCollection<LinkedTrackViewModel> LinkedTracks { get; }

        /// <summary>
        /// The three marker properties share one pattern. The old object is removed from the main
        /// and helper-tool views, the new one is added to both, and HideContextMenu is recomputed
        /// as true whenever any of the three is set.
        /// </summary>
        public PickingResultViewModel PickingResult
        {
            get => _pickingResult;
            set
            {
                if (_pickingResult == value)
                {
                    return;
                }

                if (_pickingResult != null)
                {
                    PointCloud3DViewModel.Remove(_pickingResult);
                    HelperTool.PointCloud3DViewModel.Remove(_pickingResult);
                }

                _pickingResult = value;
                if (value != null)
                {
                    PointCloud3DViewModel.Add(value);
                    HelperTool.PointCloud3DViewModel.Add(value);
                }

                HideContextMenu = _measurement != null || _clearanceMeasurement != null || _pickingResult != null;
                OnPropertyChanged(nameof(PickingResult));
            }
        }

        public MeasurementViewModel Measurement
        {
            get => _measurement;
            set
            {
                if (_measurement == value)
                {
                    return;
                }

                if (_measurement != null)
                {
                    PointCloud3DViewModel.Remove(_measurement);
                    HelperTool.PointCloud3DViewModel.Remove(_measurement);
                }

                _measurement = value;
                if (value != null)
                {
                    PointCloud3DViewModel.Add(value);
                    HelperTool.PointCloud3DViewModel.Add(value);
                }

                HideContextMenu = _measurement != null || _clearanceMeasurement != null || _pickingResult != null;
                OnPropertyChanged(nameof(Measurement));
            }
        }

        /// <summary>
        /// Besides itself, this setter raises the two properties derived from it,
        /// ShowClearanceMeasurement and ClearanceDistance.
        /// </summary>
        public ClearanceMeasurementViewModel ClearanceMeasurement
        {
            get => _clearanceMeasurement;
            set
            {
                if (_clearanceMeasurement == value)
                {
                    return;
                }

                if (_clearanceMeasurement != null)
                {
                    PointCloud3DViewModel.Remove(_clearanceMeasurement);
                    HelperTool.PointCloud3DViewModel.Remove(_clearanceMeasurement);
                }

                _clearanceMeasurement = value;
                if (value != null)
                {
                    PointCloud3DViewModel.Add(value);
                    HelperTool.PointCloud3DViewModel.Add(value);
                }

                HideContextMenu = _measurement != null || _clearanceMeasurement != null || _pickingResult != null;
                OnPropertyChanged(nameof(ClearanceMeasurement));
                OnPropertyChanged(nameof(ShowClearanceMeasurement));
                OnPropertyChanged(nameof(ClearanceDistance));
            }
        }

        public bool ShowClearanceMeasurement => ClearanceMeasurement != null;

        /// <summary>
        /// Distance text reported by the clearance measurement, or null when there is none.
        /// </summary>
        public string ClearanceDistance => ClearanceMeasurement?.GetDistance();

        /// <summary>
        /// True while any pick or measurement marker is shown; written only by the three marker
        /// setters.
        /// </summary>
        public bool HideContextMenu
        {
            get => _hideContextMenu;
            set
            {
                if (value == _hideContextMenu)
                {
                    return;
                }

                _hideContextMenu = value;
                OnPropertyChanged(nameof(HideContextMenu));
            }
        }

        /// <summary>
        /// Exposed for binding. OnSettingsChanged(AppSettings) raises its PropertyChanged so that
        /// bound controls read the setting again.
        /// </summary>
        public double MouseCameraScrollStepSize
        {
            get => AppSettings.Default.MouseCameraScrollStepSize;
            set
            {
                AppSettings.Default.MouseCameraScrollStepSize = value;
                OnPropertyChanged(nameof(MouseCameraScrollStepSize));
            }
        }

        /// <summary>
        /// Commands are created on first read and cached, except CopyToClipboardCommand, which is
        /// built anew on every read.
        /// </summary>
        public ICommand ResetViewCommand => _resetViewCommand ?? (_resetViewCommand = new DelegateCommand(ResetViewCommandExecute));

        private void ResetViewCommandExecute(object parameter) => PointCloud3DViewModel.ResetCamera();

        public ICommand ToggleCameraModeCommand => _toggleCameraModeCommand ?? (_toggleCameraModeCommand = new ToggleCameraModeCommand(this));

        public ICommand JumpToStationCommand => _jumpToStationCommand ?? (_jumpToStationCommand = new JumpToStationCommand(this));

        public ICommand CopyToClipboardCommand => new CopyToClipboardCommand(this);

        /// <summary>
        /// Stores the new project's database before the tools load, then lets each tool load in
        /// turn, awaiting one before starting the next. Any failure stops the loop and shows the
        /// exception dialog with the log files.
        /// </summary>
        private async ValueTask MessageBusOnProjectLoadedAsync(object sender, ProjectChangedEventArgs args)
        {
            try
            {
                Logger.Info("Loading Project...");
                SdeDatabase = args.Project.Database;
                foreach (var tool in Tools)
                {
                    await tool.OnProjectLoadedAsync(args.Project);
                }
            }
            catch (Exception exception)
            {
                ExceptionDialog.ShowDialog(exception, "railway_support@vendor.example", Appdata.EnumerateLogFiles(true, false));
            }
        }

        /// <summary>
        /// Tears down in a fixed order: reset the view and tools, clear the helper window, drop the
        /// track and markers, release the database, let each tool close, then save the toolbar
        /// flags. A failure skips the remaining tools and the toolbar save, and is only logged.
        /// </summary>
        private async ValueTask MessageBusOnProjectClosingAsync(object sender, ProjectChangedEventArgs args)
        {
            try
            {
                Reset();
                HelperWindow.PointCloud3DViewModel.Clear();
                PrimaryTrack = null;
                Measurement = null;
                ClearanceMeasurement = null;
                PickingResult = null;
                SdeDatabase = null;
                foreach (var tool in Tools)
                {
                    await tool.OnProjectClosingAsync();
                }

                SetCustomizedToolbar();
            }
            catch (Exception exception)
            {
                Logger.Error("error while closing the project", exception);
            }
        }

        /// <summary>
        /// When another 3D view announces it is opening, this one hides; this tool's own
        /// announcement is ignored.
        /// </summary>
        private void MessageBusOnSde3DViewOpening(object sender, CancelEventArgs e)
        {
            if (sender != this)
            {
                IsVisible = false;
            }
        }

        /// <summary>
        /// On show, the helper tool's visibility is restored from the saved setting. The
        /// ortho-photo and panorama tools are enabled only when AppArmor.Check(202u) or
        /// AppArmor.Check(213u) passes and the active analysis has a matching image collection. For
        /// example, a single panorama collection enables only the panorama tool. On hide, the
        /// helper tool's visibility is saved and the helper is then hidden.
        /// </summary>
        protected override void OnVisibleChanged(bool visible)
        {
            // The track details tool is enabled exactly while this view is visible.
            TrackDetailsTool.IsEnabled = IsVisible;
            if (visible)
            {
                HelperTool.IsVisible = AppSettings.Default.ShowHelperWindowWithAnalysis;
                if (ActiveAnalysisNode != null)
                {
                    var showOrthoPhoto = AppArmor.Check(202u) || AppArmor.Check(213u);
                    var imageCollections = ActiveAnalysisNode.ImageCollections.ToArray();
                    OrthoPhotoTool.IsEnabled = showOrthoPhoto && imageCollections.Any(c => !c.IsPanoramaCollection);
                    PanoramaViewTool.IsEnabled = showOrthoPhoto && imageCollections.Any(c => c.IsPanoramaCollection);
                }
            }
            else
            {
                // The value is saved before hiding, because the value read afterwards would always
                // be false.
                AppSettings.Default.ShowHelperWindowWithAnalysis = HelperTool.IsVisible;
                HelperTool.IsVisible = false;
            }

            base.OnVisibleChanged(visible);
        }

        /// <summary>
        /// Adds every tool that is an IOpenGlObject to the main view, and a fixed set of tools to
        /// the helper-tool view as well. Called at the end of UpdateInternalState, after Reset has
        /// emptied both views, so each tool is added once per activation.
        /// </summary>
        private void Initialize()
        {
            foreach (var element in Tools.OfType<IOpenGlObject>())
            {
                PointCloud3DViewModel.Add(element);
            }

            HelperTool.PointCloud3DViewModel.Add(Point2PointMeasurementTool);
            HelperTool.PointCloud3DViewModel.Add(RegisteredPointsTool);
            HelperTool.PointCloud3DViewModel.Add(CollisionTool);
            HelperTool.PointCloud3DViewModel.Add(TrainCollisionTestTool);
            HelperTool.PointCloud3DViewModel.Add(TrackDetectorTool);
        }

        /// <summary>
        /// Hides every visible tool first, which deactivates them through
        /// ChildToolOnIsVisibleChanged. It then clears the markers, tracks and active node and
        /// empties all three views. Setting ActiveAnalysisNode to null also tells every tool that
        /// no analysis is active.
        /// </summary>
        private void Reset()
        {
            foreach (var tool in Tools.Where(w => w.IsVisible))
            {
                tool.IsVisible = false;
            }

            PickingResult = null;
            Measurement = null;
            ClearanceMeasurement = null;
            PrimaryTrack = null;
            LinkedTracks.Clear();
            ActiveAnalysisNode = null;
            PointCloud3DViewModel.Clear();
            HelperTool.PointCloud3DViewModel.Clear();
            HelperWindow.PointCloud3DViewModel.Clear();
        }

        /// <summary>
        /// Runs for every property change of every tool but acts only on IsVisible. A tool is
        /// activated only when it and this view are visible and an analysis is active. In every
        /// other case, including this view being hidden, the tool is deactivated. Hiding the
        /// collision tool also removes the clearance marker.
        /// </summary>
        private async void ChildToolOnIsVisibleChanged(object sender, PropertyChangedEventArgs args)
        {
            try
            {
                if (args.PropertyName != nameof(IsVisible))
                {
                    return;
                }

                var activeAnalysis3DNode = ActiveAnalysisNode;
                var tool = (IAnalysisAvalonTool)sender;
                if (tool.IsVisible && IsVisible && activeAnalysis3DNode != null)
                {
                    Logger.Info("Activate " + tool.ContentId);
                    await tool.OnToolActivatedAsync(activeAnalysis3DNode, CameraTrackInfo, _lastCameraOrientation);
                }
                else
                {
                    Logger.Info("Deactivate " + tool.ContentId);
                    await tool.OnToolDeactivatedAsync();
                }

                if (sender is CollisionTool && !tool.IsVisible)
                {
                    ClearanceMeasurement = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("failed", exception);
                ExceptionDialog.ShowDialog(exception, "railway_support@vendor.example", Appdata.EnumerateLogFiles(true, false));
            }
        }

        /// <summary>
        /// Chooses the analysis to show from the data-tree selection. An empty selection is
        /// ignored. A mixed selection closes the view unless it is one of three allowed pairs:
        /// overhead line with analysis, shape tracing line with analysis, or linked scan with
        /// cloud.
        /// </summary>
        private async ValueTask MessageBusOnDataTreeSelectionChangedAsync(object sender, DataTreeSelectionChangedEventArgs args)
        {
            var selection = args.Selection;
            if (selection.Count == 0)
            {
                return;
            }

            // While visible, the ground coil tool is told about every non-empty selection, before
            // any filtering.
            if (GroundCoilTool.IsVisible)
            {
                GroundCoilTool.OnDataTreeSelectionChanged();
            }

            if (selection.IsMixed
                && selection.SelectedTypes != (DataTreeNodes.OverheadLine | DataTreeNodes.Analysis3DItem)
                && selection.SelectedTypes != (DataTreeNodes.ShapeTracingLine | DataTreeNodes.Analysis3DItem)
                && selection.SelectedTypes != (DataTreeNodes.LinkedScan | DataTreeNodes.Cloud))
            {
                IsVisible = false;
                Reset();
                return;
            }

            // Tools collected here are shown only after the analysis switch, so they activate
            // against the new node.
            var toolsToActivate = new List<AvalonToolBase>();

            IAnalysis3D analysisToActivate;
            switch (selection.SelectedTypes)
            {
                case DataTreeNodes.LinkedScan:
                case DataTreeNodes.Cloud:
                case DataTreeNodes.LinkedScan | DataTreeNodes.Cloud:
                    {
                        // For scan or cloud selections the first item decides, and its parent
                        // analysis becomes active. An item of any other type raises an
                        // ApplicationException carrying the selection text.
                        analysisToActivate = selection.SelectedItems[0] switch
                        {
                            ILinkedScan linkedScan => linkedScan.Parent,
                            IAnalysis3DCloud cloud => cloud.Parent,
                            _ => throw new ApplicationException(selection.ToString())
                        };
                        break;
                    }
                case DataTreeNodes.LinkedTrack:
                    {
                        analysisToActivate = ((ILinkedTrack)selection.SelectedItems[0]).Parent;
                        break;
                    }
                case DataTreeNodes.RegisteredPointList:
                    {
                        analysisToActivate = ((IRegisteredPointList)selection.SelectedItems[0]).Parent;
                        toolsToActivate.Add(RegisteredPointsTool);
                        break;
                    }
                case DataTreeNodes.RegisteredLinesList:
                    {
                        analysisToActivate = ((IRegisteredLinesList)selection.SelectedItems[0]).Parent;
                        if (AppArmor.Check(202u))
                        {
                            toolsToActivate.Add(ObjectRegistrationTool);
                        }

                        break;
                    }
                case DataTreeNodes.OverheadLine | DataTreeNodes.Analysis3DItem:
                case DataTreeNodes.ShapeTracingLine | DataTreeNodes.Analysis3DItem:
                    {
                        // For the mixed pairs the analysis itself is among the selected items; the
                        // result is null if none is.
                        analysisToActivate = selection.SelectedItems.OfType<IAnalysis3D>().FirstOrDefault();
                        break;
                    }
                case DataTreeNodes.OverheadLine:
                    {
                        analysisToActivate = ((IOverheadLine)selection.SelectedItems[0]).Parent;
                        break;
                    }
                case DataTreeNodes.ShapeTracingLine:
                    {
                        // A shape tracing line also opens the platform detector and hands it the
                        // line to show.
                        var shapeTracingLine = (IShapeTracingLine)selection.SelectedItems[0];
                        analysisToActivate = shapeTracingLine.Analysis3D;
                        toolsToActivate.Add(PlatformDetectorTool);
                        PlatformDetectorTool.ShowLine(shapeTracingLine);
                        break;
                    }
                case DataTreeNodes.ImageCollection:
                    {
                        // An image collection opens the panorama or the ortho-photo tool,
                        // depending on its kind, but only when one of the two AppArmor checks
                        // passes.
                        var group = (IImageCollection)selection.SelectedItems[0];
                        analysisToActivate = @group.ParentAnalysis3D;
                        if (AppArmor.Check(202u) || AppArmor.Check(213u))
                        {
                            toolsToActivate.Add(group.IsPanoramaCollection ? PanoramaViewTool : OrthoPhotoTool);
                        }

                        break;
                    }
                case DataTreeNodes.Analysis3DItem:
                    {
                        analysisToActivate = (IAnalysis3D)selection.SelectedItems[0];
                        break;
                    }
                // Any other node type closes the view.
                default:
                    {
                        IsVisible = false;
                        Reset();

                        return;
                    }
            }

            // Only a different analysis triggers the full reload; selecting other items of the
            // current analysis just shows the requested tools. The primary track is handled after
            // UpdateInternalState, so the visible tools receive the linked track.
            if (ActiveAnalysisNode != analysisToActivate)
            {
                UpdateInternalState(analysisToActivate);
                if (analysisToActivate?.PrimaryTrack != null)
                {
                    await OnPrimaryTrackChangedAsync(analysisToActivate.PrimaryTrack);
                }
            }

            // Requested tools take on this view's visibility, so they stay hidden when opening was
            // cancelled.
            foreach (var tool in toolsToActivate)
            {
                tool.IsVisible = IsVisible;
            }
        }

        /// <summary>
        /// Either part of the event may be null; each non-null part is reloaded or removed.
        /// </summary>
        private void MessageBusOnScanDataVisibilityChanged(object sender, ScanDataVisibilityChangedEventArgs args)
        {
            if (args.Scan != null)
            {
                UpdateScanVisibility(args.Scan);
            }

            if (args.Cloud != null)
            {
                UpdateCloudVisibility(args.Cloud);
            }
        }

        /// <summary>
        /// Vetoes deleting a scan while it is rendered in the main view; scans are matched by id.
        /// </summary>
        private void MessageBusOnPreviewScanDeleted(object sender, PreviewScanDeletedEventArgs args)
        {
            var targetId = args.Scan.ScanId;
            if (PointCloud3DViewModel.PointCloudModels.Any(a => a.Id == targetId))
            {
                Logger.InfoFormat("Scan '{0}' (ID {1}) is being displayed currently", args.Scan.Name, targetId);
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Ignored while the view is hidden. A link that is null or no longer the primary track
        /// clears the track.
        /// </summary>
        private async void TrackMessageBusOnPrimaryTrackChanged(object sender, PrimaryTrackChangedEventArgs args)
        {
            try
            {
                if (!IsVisible)
                {
                    return;
                }

                var link = args.PrimaryTrack;
                if (link == null || !link.IsPrimaryTrack)
                {
                    await OnPrimaryTrackChangedAsync(null);
                    return;
                }

                await OnPrimaryTrackChangedAsync(link);
            }
            catch (Exception exception)
            {
                Logger.Error("PrimaryTrackChange failed", exception);
            }
        }

        /// <summary>
        /// Loads the track with a five-second timeout, then tells each visible tool about the link.
        /// The track details tool is always told: when hidden it gets the call here, and when
        /// visible it already got it in the loop.
        /// </summary>
        private async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack link)
        {
            if (link == null)
            {
                PrimaryTrack = null;
            }
            else
            {
                PrimaryTrack = await link.GetTrackAsync(TimeSpan.FromSeconds(5.0));
            }

            foreach (IAnalysisAvalonTool analysisTool in Tools.Where(w => w.IsVisible))
            {
                await analysisTool.OnPrimaryTrackChangedAsync(link);
            }

            if (!TrackDetailsTool.IsVisible)
            {
                await TrackDetailsTool.OnPrimaryTrackChangedAsync(link);
            }
        }

        /// <summary>
        /// Visible tools always get the new position, even when this tool raised it. Only positions
        /// from other sources move the camera, and only in track-follow mode.
        /// </summary>
        private async void TrackMessageBusOnCurrentPositionChanged(object sender, TrackPositionChangedEventArgs args)
        {
            try
            {
                foreach (IAnalysisAvalonTool tool in Tools.Where(w => w.IsVisible))
                {
                    await tool.OnPrimaryTrackPositionChangedAsync(sender, args.CurrentPosition);
                }

                if (sender == this)
                {
                    return;
                }

                var viewModel = PointCloud3DViewModel;
                var info = args.CurrentPosition;
                if (viewModel.CameraFollowsTrack && info != null)
                {
                    CameraTrackInfo = args.CurrentPosition;
                    // The chainage handler is detached while recentring, so this camera move is
                    // not raised again on the bus as a new position coming from this tool.
                    viewModel.CameraChainageChanged -= _cameraChainageChangedEventHandler;
                    viewModel.CenterOnLocalChainage(args.CurrentPosition.LocalStation);
                    viewModel.CameraChainageChanged += _cameraChainageChangedEventHandler;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("OnCurrentPositionChanged failed", exception);
            }
        }

        /// <summary>
        /// Handles a position driven by the camera. It records the position and broadcasts it with
        /// this tool as sender, so TrackMessageBusOnCurrentPositionChanged does not recentre again.
        /// It also drops the clearance marker.
        /// </summary>
        private void PointCloud3DOnCameraChainageChanged(object s, CameraChainageChangedEventArgs args)
        {
            CameraTrackInfo = args.TrackInfo;
            TrackMessageBus.RaiseCurrentPositionChanged(this, args.TrackInfo);
            ClearanceMeasurement = null;
        }

        /// <summary>
        /// Remembers the camera state for later tool activation, then forwards the event to each
        /// visible tool in turn.
        /// </summary>
        private async void PointCloud3DOnCameraChanged(object sender, CameraChangedEventArgs args)
        {
            try
            {
                _lastCameraOrientation = args;
                foreach (IAnalysisAvalonTool tool in Tools.Where(w => w.IsVisible))
                {
                    await tool.OnPointCloudCameraChanged(sender, args);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("PointCloud3DOnCameraChanged failed", exception);
            }
        }

        /// <summary>
        /// Applies the rendering settings to all three views; the helper views get only shading and
        /// section depth. Every existing point-cloud model is updated as well. Scan models also get
        /// a colour mode, attributes when scans are drawn with colour and reflectance otherwise,
        /// while other models keep their mode. The bulk reset events are raised only after all
        /// models are updated.
        /// </summary>
        public void OnSettingsChanged(AppSettings settings)
        {
            ArgumentNullException.ThrowIfNull(settings);

            PointCloud3DViewModel.CameraScrollStepSize = settings.MouseCameraScrollStepSize;
            PointCloud3DViewModel.SectionViewHalfDepth = settings.SectionViewHalfDepth;
            PointCloud3DViewModel.ShadingMode = settings.RenderingAmbientShading ? SdeShadingMode.Ambient : SdeShadingMode.None;
            PointCloud3DViewModel.InvertCameraRotation = settings.InvertCameraRotation;
            PointCloud3DViewModel.FarPlaneDistance = settings.RenderingFarPlaneDistance;
            HelperTool.PointCloud3DViewModel.ShadingMode = settings.RenderingAmbientShading ? SdeShadingMode.Ambient : SdeShadingMode.None;
            HelperTool.PointCloud3DViewModel.SectionViewHalfDepth = settings.SectionViewHalfDepth;
            HelperWindow.PointCloud3DViewModel.ShadingMode = settings.RenderingAmbientShading ? SdeShadingMode.Ambient : SdeShadingMode.None;
            HelperWindow.PointCloud3DViewModel.SectionViewHalfDepth = settings.SectionViewHalfDepth;

            var brightness = settings.RenderingBrightness;
            var contrast = settings.RenderingContrast;
            var blendingFactor = settings.RenderingBlendingFactor;
            var pointSize = settings.RenderingScanPointSize;
            var colorMode = settings.RenderingScansWithColor ? SdeColorMode.Attributes : SdeColorMode.Reflectance;
            foreach (var renderModel in PointCloud3DViewModel.PointCloudModels)
            {
                if (renderModel.Source == SdeRenderSource.Scan)
                {
                    renderModel.SetVisualProperties(brightness, contrast, blendingFactor, pointSize, colorMode);
                }
                else
                {
                    renderModel.SetVisualProperties(brightness, contrast, blendingFactor, pointSize);
                }
            }

            PointCloud3DViewModel.PointCloudModels.RaiseBulkResetEvent();
            HelperTool.PointCloud3DViewModel.PointCloudModels.RaiseBulkResetEvent();
            OnPropertyChanged(nameof(MouseCameraScrollStepSize));
        }

        /// <summary>
        /// The ortho-photo settings always follow the chosen profiles. Existing picks and
        /// measurements are cleared only in clearance-measurement mode.
        /// </summary>
        private void ClearanceSelectionOnSelectedClearanceProfileChanged(object sender, SelectedClearanceChangedEventArgs e)
        {
            OrthoPhotoTool.Settings.ClearanceProfile = e.Clearance;
            OrthoPhotoTool.Settings.DynamicClearanceProfile = e.DynamicClearance;
            if (!UseClearanceMeasurement)
            {
                return;
            }

            PickingResult = null;
            Measurement = null;
            ClearanceMeasurement = null;
        }

        /// <summary>
        /// Ignored when AppArmor.Check(202u) fails or no analysis is active. Only the registered
        /// points and object registration tools can be requested, and any other value throws
        /// NotSupportedException. The tool is shown and selected, so it becomes one of the tools
        /// that TryMeasureAsync offers clicks to.
        /// </summary>
        public Task HandleRequestAsync(ShowAnalysis3DToolRequest request)
        {
            if (!AppArmor.Check(202u) || ActiveAnalysisNode == null)
            {
                return Task.CompletedTask;
            }

            Logger.InfoFormat("Handle {0}({1})", nameof(ShowAnalysis3DToolRequest), request.RequestedTool);
            switch (request.RequestedTool)
            {
                case ShowAnalysis3DToolRequest.Tool.RegisteredPoints:
                    RegisteredPointsTool.IsVisible = true;
                    RegisteredPointsTool.IsSelected = true;
                    break;
                case ShowAnalysis3DToolRequest.Tool.ObjectRegistration:
                    ObjectRegistrationTool.IsVisible = true;
                    ObjectRegistrationTool.IsSelected = true;
                    break;
                default:
                    throw new NotSupportedException(request.RequestedTool.ToString());
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the view only when it is showing the analysis being closed. Analyses are matched
        /// by Header, not by reference.
        /// </summary>
        public Task HandleRequestAsync(CloseAnalysisRequest request)
        {
            var activeAnalysis = ActiveAnalysisNode;
            var analysisToClose = request.Analysis;
            if (IsVisible && activeAnalysis != null && activeAnalysis.Header == analysisToClose.Header)
            {
                IsVisible = false;
                Reset();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns a pick that hit a point into a marker, or clears the marker when nothing was hit,
        /// then measures. TryMeasureAsync's own gate keeps overlapping picks apart.
        /// </summary>
        private async void PointCloud3DViewModelOnSelectedSdePointChanged(object sender, SelectedSdePointChangedEventArgs e)
        {
            if (e.PickingResult != null && e.PickingResult.HasPoint)
            {
                PickingResult = new PickingResultViewModel(e.PickingResult);
            }
            else
            {
                PickingResult = null;
            }

            await TryMeasureAsync();
        }

        /// <summary>
        /// Remeasures the current pick when an input of the measurement changes: either projection
        /// option or the primary track.
        /// </summary>
        private async void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(PerpendicularToCant):
                case nameof(PerpendicularToGradient):
                case nameof(PrimaryTrack):
                    await TryMeasureAsync();
                    break;
            }
        }

        /// <summary>
        /// Switches to a new analysis. When this view is hidden, it first raises Sde3DViewOpening
        /// and gives up if the event comes back cancelled. It then hides and resets, clears the
        /// track-detail collisions, and loads linked tracks, displayed scans and displayed clouds.
        /// Finally it sets the primary track and camera, adds the tool overlays and shows the view.
        /// </summary>
        private void UpdateInternalState(IAnalysis3D selectedAnalysis3DNode)
        {
            if (!IsVisible)
            {
                var cancel = new CancelEventArgs();
                MessageBus.RaiseSde3DViewOpening(this, cancel);
                if (cancel.Cancel)
                {
                    return;
                }
            }

            IsVisible = false;
            Reset();

            TrackDetailsTool.OnTrackCollisionsChanged(this, TrackCollisionsChangedEventArgs.ResetAll());

            ActiveAnalysisNode = selectedAnalysis3DNode;
            if (selectedAnalysis3DNode == null)
            {
                return;
            }

            // Only links whose Track is loaded get a view model; the same filter applies when the
            // node's collection changes.
            foreach (var link in selectedAnalysis3DNode.LinkedTracks.Where(w => w.Track != null))
            {
                var viewModel = new LinkedTrackViewModel(link);
                LinkedTracks.Add(viewModel);
                PointCloud3DViewModel.Add(viewModel);
            }

            foreach (var linkedScan in selectedAnalysis3DNode.LinkedScans.Where(w => w.IsDisplayed))
            {
                UpdateScanVisibility(linkedScan);
            }

            foreach (var cloud in selectedAnalysis3DNode.Clouds.Where(c => c.IsDisplayed))
            {
                UpdateCloudVisibility(cloud);
            }

            if (PrimaryTrack != selectedAnalysis3DNode.PrimaryTrack?.Track)
            {
                PrimaryTrack = selectedAnalysis3DNode.PrimaryTrack?.Track;
            }

            // The track camera is enabled again here, even if the PrimaryTrack setter already did
            // so. Without a track, the camera centres on the whole scene.
            if (PrimaryTrack != null)
            {
                PointCloud3DViewModel.EnableTrackCamera(PrimaryTrack);
            }
            else
            {
                PointCloud3DViewModel.CenterOnScene();
            }

            // Overlays are added after Reset has emptied the views and before the view is shown.
            Initialize();

            IsVisible = true;
        }

        /// <summary>
        /// Keeps LinkedTracks in step with the node by name. Names found only here are removed;
        /// names found only in the node are added if their track is loaded. For example, ours {A,B}
        /// and theirs {B,C} removes A and adds C, while a renamed track counts as one removal plus
        /// one addition. Duplicate names collapse to one entry, and First takes the earliest match.
        /// </summary>
        private void ActiveAnalysisNodeOnNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            var ourTracks = LinkedTracks.ToList();
            var theirTracks = ActiveAnalysisNode.LinkedTracks.ToList();

            var namesToRemove = new HashSet<string>(ourTracks.Select(s => s.LinkedTrack.Name));
            var namesToAdd = new HashSet<string>(theirTracks.Select(s => s.Name));

            var removals = namesToRemove.Except(namesToAdd).Select(name => ourTracks.First(f => f.LinkedTrack.Name == name)).ToList();
            var additions = namesToAdd.Except(namesToRemove).Select(name => theirTracks.First(f => f.Name == name)).Where(w => w.Track != null).Select(link => new LinkedTrackViewModel(link)).ToList();

            foreach (var removed in removals)
            {
                // Removing the primary track clears PrimaryTrack, and adding one below sets it,
                // which also switches the camera.
                if (removed.LinkedTrack.IsPrimaryTrack)
                {
                    PrimaryTrack = null;
                }

                PointCloud3DViewModel.Remove(removed);
                LinkedTracks.Remove(removed);
            }

            foreach (var added in additions)
            {
                LinkedTracks.Add(added);
                PointCloud3DViewModel.Add(added);
                if (added.LinkedTrack.IsPrimaryTrack)
                {
                    PrimaryTrack = added.LinkedTrack.Track;
                }
            }

            // A tool that loses its enabling condition is also hidden, which deactivates it
            // through ChildToolOnIsVisibleChanged.
            OrthoPhotoTool.IsEnabled = AppArmor.Check(213u) && ActiveAnalysisNode.ImageCollections.Any(c => !c.IsPanoramaCollection);
            if (!OrthoPhotoTool.IsEnabled)
            {
                OrthoPhotoTool.IsVisible = false;
            }

            PanoramaViewTool.IsEnabled = ActiveAnalysisNode.ImageCollections.Any(c => c.IsPanoramaCollection);
            if (!PanoramaViewTool.IsEnabled)
            {
                PanoramaViewTool.IsVisible = false;
            }

            // The map and train collision tools are refreshed only while visible.
            if (MapViewTool.IsVisible)
            {
                var activeLinks = LinkedTracks.Select(s => s.LinkedTrack).ToArray();
                MapViewTool.UpdateLinkedTracksAsync(activeLinks);
            }

            if (TrainCollisionTestTool.IsVisible)
            {
                TrainCollisionTestTool.UpdateLinkedTracks();
            }
        }

        /// <summary>
        /// Always removes the scan from all three views first. Turning a scan off just removes it,
        /// and turning it on rebuilds it with the current rendering settings. The three views share
        /// one render model instance.
        /// </summary>
        private void UpdateScanVisibility(ILinkedScan linkedScan)
        {
            PointCloud3DViewModel.Remove(linkedScan.ScanId);
            HelperWindow.PointCloud3DViewModel.Remove(linkedScan.ScanId);
            HelperTool.PointCloud3DViewModel.Remove(linkedScan.ScanId);
            if (!linkedScan.IsDisplayed)
            {
                return;
            }

            // Needs SdeDatabase, so a project must be loaded.
            var model = new Model(SdeDatabase.GetScan(linkedScan.ScanId));
            var appSettings = AppSettings.Default;
            var colorMode = appSettings.RenderingScansWithColor ? SdeColorMode.Attributes : SdeColorMode.Reflectance;
            var viewModel = new SdeRenderModel(model, appSettings.RenderingBrightness, appSettings.RenderingContrast, appSettings.RenderingBlendingFactor, appSettings.RenderingScanPointSize, colorMode);
            PointCloud3DViewModel.Add(viewModel);
            HelperWindow.PointCloud3DViewModel.Add(viewModel);
            HelperTool.PointCloud3DViewModel.Add(viewModel);
        }

        /// <summary>
        /// Removes any existing copy of the cloud, then adds it again only if it is displayed and
        /// belongs to the active analysis, compared by Header; otherwise its collisions are cleared
        /// in track details. Unlike scans, clouds go only into the main and helper-tool views, not
        /// the helper window.
        /// </summary>
        private void UpdateCloudVisibility(IAnalysis3DCloud cloud)
        {
            if (PointCloud3DViewModel.PointCloudModels.Any(a => a.Id == cloud.CloudId))
            {
                PointCloud3DViewModel.Remove(cloud.CloudId);
                HelperWindow.PointCloud3DViewModel.Remove(cloud.CloudId);
                HelperTool.PointCloud3DViewModel.Remove(cloud.CloudId);
            }

            if (!cloud.IsDisplayed || cloud.Parent == null || cloud.Parent.Header != ActiveAnalysisNode?.Header)
            {
                TrackDetailsTool.OnTrackCollisionsChanged(this, TrackCollisionsChangedEventArgs.ResetSingle(cloud.Name));
                return;
            }

            var settings = AppSettings.Default;
            SdeRenderModel viewModel;
            switch (cloud.SdeType)
            {
                case SdeType.Cloud:
                    {
                        var model = new Model(SdeDatabase.GetCloudId(cloud.CloudId));
                        // Clouds made from scan points are coloured like scans; other clouds use
                        // SdeColorMode.None with their own colour. For example, a scan-point cloud
                        // with colour rendering on gets Attributes and RenderingOrder 0, while any
                        // other source gets None and RenderingOrder 1.
                        var mode = (cloud.Source == Analysis3DCloudSource.CloudAsScanPoints) ? (settings.RenderingScansWithColor ? SdeColorMode.Attributes : SdeColorMode.Reflectance) : SdeColorMode.None;
                        var useLocalColor = (byte)((cloud.Source == Analysis3DCloudSource.CloudAsScanPoints) ? 0 : 1);
                        model.SetColor(Ext.Color.FromRgb(cloud.Color.R, cloud.Color.G, cloud.Color.B));
                        viewModel = new SdeRenderModel(model, settings.RenderingBrightness, settings.RenderingContrast, settings.RenderingBlendingFactor, settings.RenderingScanPointSize, mode)
                        {
                            RenderingOrder = useLocalColor
                        };
                    }
                    break;
                case SdeType.Inspection:
                    {
                        var cloudId = cloud.CloudId;
                        var model = new Model(SdeDatabase.GetInspectionId(cloudId));
                        // Inspections use either the Reflectivity palette or the cloud's single
                        // colour.
                        if (cloud.UseDynamicColorPalette)
                        {
                            viewModel = new SdeRenderModel(model, settings.RenderingBrightness, settings.RenderingContrast, settings.RenderingBlendingFactor, settings.RenderingScanPointSize, SdeColorMode.Reflectivity);
                            break;
                        }

                        model.SetColor(Ext.Color.FromRgb(cloud.Color.R, cloud.Color.G, cloud.Color.B));
                        viewModel = new SdeRenderModel(model, settings.RenderingBrightness, settings.RenderingContrast, settings.RenderingBlendingFactor, settings.RenderingScanPointSize, SdeColorMode.None);
                        break;
                    }
                default:
                    throw new NotSupportedException(cloud.SdeType.ToString());
            }

            PointCloud3DViewModel.Add(viewModel);
            HelperTool.PointCloud3DViewModel.Add(viewModel);

            // Missing collision metadata counts as no collisions, so track details always receive
            // a list under this cloud's name.
            var collisions = cloud.CollisionsMetadata?.Collisions ?? Array.Empty<CollisionTestResultItem>();
            var args = TrackCollisionsChangedEventArgs.SetSingle(cloud.Name, cloud.Color, collisions);
            TrackDetailsTool.OnTrackCollisionsChanged(this, args);
        }

        /// <summary>
        /// Builds measurements from the current pick and track, moves the camera where asked,
        /// offers the result to the visible and selected tools, then decides which markers stay. It
        /// waits up to five seconds for a call already running; after that it logs and skips, so
        /// this pick is not measured.
        /// </summary>
        private async Task TryMeasureAsync()
        {
            if (!await _measuringSemaphore.WaitAsync(5000)) // asynchronously waiting, return false after 5 seconds timeout
            {
                Logger.Warn("Timeout waiting for concurrent TryMeasureAsync, skip call!");
                return;
            }

            try
            {
                var pickingResult = PickingResult;
                // A failed projection is treated the same as having no pick.
                if (!TryMeasure(pickingResult, PrimaryTrack, out var measurement, out var clearanceMeasurement))
                {
                    measurement = null;
                    clearanceMeasurement = null;
                }

                // In clearance mode the camera always recentres on the measured chainage.
                // Otherwise only a Ctrl-pick moves it: to the chainage when the camera follows the
                // track and a measurement exists, or else to the picked point.
                if (UseClearanceMeasurement)
                {
                    if (measurement != null)
                    {
                        PointCloud3DViewModel.CenterOnLocalChainage(measurement.LocalStation);
                    }
                }
                else if (pickingResult?.ModifierKeys == ModifierKeys.Control)
                {
                    if (PointCloud3DViewModel.CameraFollowsTrack && measurement != null)
                    {
                        PointCloud3DViewModel.CenterOnLocalChainage(measurement.LocalStation);
                    }
                    else
                    {
                        PointCloud3DViewModel.CenterOnCustomPoint(pickingResult.Point);
                    }
                }

                // The shared station range selection takes the pick and its measurement, and so
                // does the train collision tool's range while that tool is visible.
                if (pickingResult != null && measurement != null)
                {
                    var chainageRange = StationRangeSelectionViewModel.GetOrCreate();
                    chainageRange.Update(pickingResult, measurement);
                    if (TrainCollisionTestTool.IsVisible)
                    {
                        TrainCollisionTestTool.StationRange.Update(pickingResult, measurement);
                    }
                }

                // Every visible and selected tool sees the click, each awaited in turn. If any
                // tool returns true, the click counts as consumed and all markers are cleared at
                // the end.
                var isHandled = false;
                foreach (var analysisAvalonTool in Tools.Where(w => w.IsVisible && w.IsSelected))
                {
                    var result = await analysisAvalonTool.OnScanPointClickAsync(pickingResult, measurement);
                    isHandled |= result;
                }

                // When the registered points tool is active and holds a different measurement,
                // that measurement is shown and the raw pick removed. Otherwise the new
                // measurement replaces the old one and any clearance marker is dropped.
                if (RegisteredPointsTool.IsVisible && RegisteredPointsTool.IsSelected && RegisteredPointsTool.ExtendedMeasurement.Measurement != measurement)
                {
                    Measurement = RegisteredPointsTool.ExtendedMeasurement.Measurement;
                    PickingResult = null;
                }
                else
                {
                    Measurement = measurement;
                    ClearanceMeasurement = null;
                }

                // In clearance mode with the collision tool visible, the clearance measurement
                // replaces the track measurement.
                if (UseClearanceMeasurement && CollisionTool.IsVisible)
                {
                    Measurement = null;
                    ClearanceMeasurement = clearanceMeasurement;
                }

                if (isHandled)
                {
                    PickingResult = null;
                    Measurement = null;
                    ClearanceMeasurement = null;
                }
            }
            finally
            {
                _measuringSemaphore.Release();
            }
        }

        /// <summary>
        /// Projects the picked point onto the track, perpendicular to the gradient or vertically as
        /// PerpendicularToGradient says. It fails when the track or the pick is null or the
        /// projection is invalid. A static clearance profile with a file name wins over a dynamic
        /// one, and with neither no clearance measurement is made. The track measurement carries
        /// the primary linked track's name, or null when there is none.
        /// </summary>
        private bool TryMeasure(PickingResultViewModel pickingResult, BSplineTrack track, out MeasurementViewModel measurement, out ClearanceMeasurementViewModel clearanceMeasurement)
        {
            if (track == null || pickingResult == null)
            {
                measurement = null;
                clearanceMeasurement = null;
                return false;
            }

            if (!track.TryProject(true, pickingResult.Point, PerpendicularToGradient, out var projectionResult))
            {
                Logger.WarnFormat("Projection (grad={0}) of {1} is invalid.", PerpendicularToGradient ? "perp" : "vert", pickingResult.Point);
                measurement = null;
                clearanceMeasurement = null;
                return false;
            }

            var linkedTrackName = LinkedTracks.Select(f => f.LinkedTrack).FirstOrDefault(f => f.IsPrimaryTrack)?.Name;
            if (!string.IsNullOrEmpty(CollisionTool.ClearanceSelection.SelectedClearanceProfile.Filename))
            {
                clearanceMeasurement = new ClearanceMeasurementViewModel(projectionResult, CollisionTool.ClearanceSelection.SelectedClearanceProfile);
            }
            else if (!string.IsNullOrEmpty(CollisionTool.ClearanceSelection.SelectedDynamicClearanceProfile.Filename))
            {
                clearanceMeasurement = new ClearanceMeasurementViewModel(projectionResult, CollisionTool.ClearanceSelection.SelectedDynamicClearanceProfile);
            }
            else
            {
                clearanceMeasurement = null;
            }

            measurement = new MeasurementViewModel(linkedTrackName, projectionResult, PerpendicularToGradient, PerpendicularToCant, track);
            return true;
        }

        /// <summary>
        /// Disposes the measuring gate and every tool that implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            _measuringSemaphore.Dispose();
            foreach (var disposable in Tools.OfType<IDisposable>())
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Ignores its argument and reads the ColorSettings instance, so a call for any registered
        /// settings type refreshes the background and primary-track colours.
        /// </summary>
        void ISettingsAware.OnSettingsChanged<T>(BaseSettings<T> settings)
        {
            PointCloud3DViewModel.BackgroundColor = BaseSettings<ColorSettings>.Instance.Analysis3DBackgroundColor;
            PointCloud3DViewModel.PositionColor = BaseSettings<ColorSettings>.Instance.Analysis3DPrimaryTrackColor;
        }
    }
}
