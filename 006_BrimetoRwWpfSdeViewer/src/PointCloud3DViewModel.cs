/*
 * Holds the scene content and camera settings for one point cloud view and signals, through
 * IsDirty, when that view has to update. Point cloud models, plain OpenGL objects and interactive
 * objects live in observable collections. Camera operations are forwarded to the owned
 * MouseCamera, and almost every change that affects the picture then sets IsDirty. Picks arrive
 * through PickingResult and are passed on through SelectedSdePointChanged. Waiting for rendering
 * is delegated to PointCloud3DViewManager, which polls IsRenderingCompleted and IsDirty across all
 * live views; pausing is delegated to SdeRenderingLock, which toggles IsRenderingLocked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using JetBrains.Annotations;
using log4net;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Camera;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive;
using Brimeto.Sde;
using Rect3D = System.Windows.Media.Media3D.Rect3D;

namespace Brimeto.Rw.Wpf.SdeViewer;

/// <summary>
/// The <see cref="PointCloud3DViewModel"/> is a ViewModel that can be bound to a <see cref="PointCloud3DView"/>.
/// It supports
/// - showing an arbitrary set of <see cref="SdeRenderModel"/>s.
/// - viewing the point cloud from a freely configurable view point.
/// - viewing the point cloud moving through chainages, oriented based on a track curve. 
/// </summary>
public class PointCloud3DViewModel : ViewModelBase
{
    /// <summary>
    /// Shared by all instances only to give each logger a distinct suffix. Because it is a byte, it
    /// wraps to 0 after 255, so logger names repeat after that many instances.
    /// </summary>
    private static byte _instanceCount;
    private readonly ILog _logger;
    /// <summary>
    /// The dispatcher of the thread that constructed this instance; SdeRenderingLock uses it to
    /// release the rendering lock on that thread.
    /// </summary>
    private readonly Dispatcher _dispatcher;
    private bool _openGlInitialized;
    private Sde.SdeShadingMode _shadingMode;
    /// <summary>
    /// Volatile because PointCloud3DViewManager reads IsDirty while polling from continuations that
    /// run without the UI context.
    /// </summary>
    private volatile bool _isDirty;
    private bool _isRenderingLocked;
    private SdePickingResult? _pickingResult;
    private Visibility _visibility;
    private Color _backgroundColor;
    private Color _positionColor;

    /// <summary>Initializes a new instance of the <see cref="PointCloud3DViewModel"/> class.</summary>
    public PointCloud3DViewModel()
    {
        _logger = LogManager.GetLogger($"{nameof(PointCloud3DViewModel)}-{_instanceCount++}");
        _dispatcher = Dispatcher.CurrentDispatcher;
        // Starts as true, so a rendering wait cannot report success until the view has taken in
        // the initial content and cleared the flag.
        _isDirty = true;

        // The no-op handler lets the PickingResult setter raise the event without a null check.
        SelectedSdePointChanged = (_, _) => { };

        PointCloudModels = new ObservableCollectionEx<SdeRenderModel>();
        OpenGlObjects = new ObservableCollection<IOpenGlObject>();
        InteractiveObjects = new ObservableCollection<IInteractiveOpenGlObject>();
        MouseCamera = new MouseCamera();

        // These statistics are computed from PointCloudModels on every read, so each add, remove
        // or clear has to re-announce all of them.
        PointCloudModels.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(PointCount));
            OnPropertyChanged(nameof(PointCloudSizeInMb));
            OnPropertyChanged(nameof(EstimatedNumberOfCachedPoints));
            OnPropertyChanged(nameof(EstimatedPercentageOfCachedPoints));
            OnPropertyChanged(nameof(CloudCacheUsedInMb));
        };
    }

    /// <summary>
    /// Gets a collection of <see cref="SdeRenderModel"/>s that will be rendered in the scene.
    /// </summary>
    public ObservableCollectionEx<SdeRenderModel> PointCloudModels { get; }

    /// <summary>Gets the sum of <see cref="SdeRenderModel.PointCount"/>s.</summary>
    public long PointCount => PointCloudModels.Sum(s => s.PointCount);

    /// <summary> Gets and approximation of for how many points are cached in memory . </summary>
    public long EstimatedNumberOfCachedPoints => Math.Min(PointCount, EstimatedMaximumNumberOfCachedPoints);

    /// <summary> Gets and approximation of which ratio of all points are cached in memory. </summary>
    /// <returns>0..100; 100 if the whole point cloud could be loaded into memory.</returns>
    public int EstimatedPercentageOfCachedPoints
    {
        get
        {
            // Example: 50,000,000 points against a maximum of 10,000,000 gives (int)(100 *
            // 10,000,000 / 50,000,000.0) = 20. When the total does not exceed the maximum, which
            // includes an empty scene, the result is 100 and no division happens.
            var totalCount = PointCount;
            var maxCount = EstimatedMaximumNumberOfCachedPoints;
            return totalCount > maxCount ? (int)(100 * maxCount / (double)totalCount) : 100;
        }
    }

    /// <summary>Gets or sets a value indicating whether point picking mode is enabled.</summary>
    public bool PointPickingMode
    {
        get => MouseCamera.PointPickingMode;
        set => MouseCamera.PointPickingMode = value;
    }

    /// <summary>Gets the estimated maximum number of points that fit into the cloud cache.</summary>
    /// <value>The estimated maximum number of cached points.</value>
    public long EstimatedMaximumNumberOfCachedPoints => Library.CloudCacheSize / 20;

    /// <summary>Gets the total size of all point clouds in megabytes.</summary>
    public int PointCloudSizeInMb => (int)(PointCount * 20 / 1_000_000);

    /// <summary>
    /// How much of the cache is used up by the current point cloud(s).
    /// </summary>
    public int CloudCacheUsedInMb => Math.Min(PointCloudSizeInMb, CloudCacheSizeInMb);

    /// <summary>
    /// Gets the size of the SDE cloud cache in megabytes.
    /// </summary>
    public int CloudCacheSizeInMb => (int)(Library.CloudCacheSize / 1_000 / 1_000);

    /// <summary>
    /// Gets a collection of plain <see cref="IOpenGlObject"/>s that will be drawn with each render operation.
    /// </summary>
    public ObservableCollection<IOpenGlObject> OpenGlObjects { get; }

    /// <summary>
    /// Gets a collection of <see cref="IInteractiveOpenGlObject"/>s that will be drawn with each render operation and can interact with the mouse based on hit detection.
    /// </summary>
    public ObservableCollection<IInteractiveOpenGlObject> InteractiveObjects { get; }

    /// <summary>
    /// Gets the latest <see cref="SdePickingResult"/> of a <see cref="Sde.SdePicking"/>.
    /// </summary>
    public SdePickingResult? PickingResult
    {
        get => _pickingResult;
        set
        {
            // SdePickingResult does not override Equals, so only the very same instance, or null
            // twice, is skipped. A new pick at the same spot still raises every notification.
            if (Equals(_pickingResult, value))
            {
                return;
            }

            _pickingResult = value;
            if (value != null)
            {
                if (value.HasPoint)
                {
                    _logger.DebugFormat("PickingResult = {0}", value.Point);
                }
                else
                {
                    _logger.DebugFormat("PickingResult = miss");
                }
            }

            OnPropertyChanged(nameof(PickingResult));
            // SelectedModel is derived from PickingResult, so it is announced alongside it. The
            // event also fires when the value becomes null, for example from Clear.
            OnPropertyChanged(nameof(SelectedModel));
            SelectedSdePointChanged(this, new SelectedSdePointChangedEventArgs(_pickingResult));
        }
    }

    /// <summary>
    /// Gets an event that notifies subscribers when anywhere in the point cloud is clicked.
    /// </summary>
    public event EventHandler<SelectedSdePointChangedEventArgs> SelectedSdePointChanged;

    /// <summary>
    /// Gets an event that notifies subscribers when the camera chainage has changed.
    /// </summary>
    public event EventHandler<CameraChainageChangedEventArgs> CameraChainageChanged
    {
        add => MouseCamera.CameraChainageChanged += value;
        remove => MouseCamera.CameraChainageChanged -= value;
    }

    /// <summary>
    /// Gets an event that notifies subscribers about changes to the camera.
    /// </summary>
    public event EventHandler<CameraChangedEventArgs>? CameraChanged
    {
        add => MouseCamera.CameraChanged += value;
        remove => MouseCamera.CameraChanged -= value;
    }

    /// <summary>
    /// Gets the <see cref="SdeRenderModel"/> of the <see cref="SdePickingResult"/> of a <see cref="Sde.SdePicking"/>.
    /// </summary>
    public SdeRenderModel? SelectedModel => PickingResult?.SelectedSdeModel;

    /// <summary>
    /// Gets or sets a value indicating whether the ViewModel content is in need of an update in the View.
    /// </summary>
    /// <remarks>
    /// The View needs to observe this property and set it to <see langword="false"/> when it updated its internal content or if no update has happened since the last time this was set to <see langword="false"/>.
    /// </remarks>
    public bool IsDirty
    {
        get => _isDirty;
        internal set
        {
            // Only real changes raise PropertyChanged, so observers see each transition exactly
            // once.
            if (_isDirty == value)
            {
                return;
            }

            _isDirty = value;
            OnPropertyChanged(nameof(IsDirty));
        }
    }

    /// <summary>Gets or sets a value indicating whether the main view attached to this model should be shown (or hidden).</summary>
    public Visibility Visibility
    {
        get => _visibility;
        set
        {
            if (_visibility != value)
            {
                _visibility = value;
                OnPropertyChanged(nameof(Visibility));
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether the OpenGL object in the attached <see cref="PointCloud3DView"/> has been created and is ready to render.
    /// </summary>
    public bool OpenGlInitialized
    {
        get => _openGlInitialized;
        internal set
        {
            if (_openGlInitialized != value)
            {
                _openGlInitialized = value;
                OnPropertyChanged(nameof(OpenGlInitialized));
            }
        }
    }

    /// <summary>
    /// Gets or sets the shading mode with which the point cloud is rendered.
    /// </summary>
    public Sde.SdeShadingMode ShadingMode
    {
        get => _shadingMode;
        set
        {
            // Unlike most setters here, this one notifies even when the value is unchanged, and it
            // does not set IsDirty.
            _shadingMode = value;
            OnPropertyChanged(nameof(ShadingMode));
        }
    }

    /// <summary>Gets or sets the distance of the far plane.</summary>
    public double FarPlaneDistance
    {
        get => MouseCamera.FarPlaneDistance;
        set => MouseCamera.FarPlaneDistance = value;
    }

    /// <summary>Gets or sets the scroll step size.</summary>
    public double CameraScrollStepSize
    {
        get => MouseCamera.MouseScrollStepSize;
        set => MouseCamera.MouseScrollStepSize = value;
    }

    /// <summary>Gets or sets a value indicating whether the camera rotation is inverted (i.e. correlated) with the mouse move direction.</summary>
    public bool InvertCameraRotation
    {
        get => MouseCamera.CameraRotationDirection == -1;
        set => MouseCamera.CameraRotationDirection = value ? -1 : +1;
    }

    /// <summary>Gets or sets the half depth of the section view.</summary>
    public double SectionViewHalfDepth
    {
        get => MouseCamera.SectionViewHalfDepth;
        set => MouseCamera.SectionViewHalfDepth = value;
    }

    /// <summary>
    /// Gets the active <see cref="BSplineTrack"/> to follow, or <see langword="null" /> if the <see cref="CameraProjectionMode"/> is not set to <see cref="CameraProjectionMode.TrainDriverView"/>.
    /// </summary>
    public BSplineTrack? TrackToFollow => MouseCamera.TrackToFollow;

    /// <summary>Gets the cameras are exclusively in <see cref="CameraProjectionMode.TrainDriverView"/> and similar track mode, and this value is <see langword="true"/> if and only if <see cref="MouseCamera.TrackToFollow"/> is not null.</summary>
    public bool CameraFollowsTrack => MouseCamera.FollowsTrack;

    /// <summary>Gets a list of selectable <see cref="CameraProjectionMode"/>s.</summary>
    public ObservableCollection<CameraProjectionMode> CameraProjectionModes => MouseCamera.ProjectionModes;

    /// <summary>Gets or sets the selected <see cref="CameraProjectionMode"/> for depth perception.</summary>
    public CameraProjectionMode CameraProjectionMode
    {
        get => MouseCamera.ProjectionMode;
        set
        {
            if (MouseCamera.ProjectionMode == value)
            {
                return;
            }

            // The section view needs a track: if TrackToFollow is null, the setter throws before
            // anything changes. The track info is read before the mode switch, and its local
            // station goes to EnableTrackCamera so the section opens where the camera stood.
            // Without track info, it opens at the track's local begin station.
            if (value == CameraProjectionMode.OrthographicSection)
            {
                var track = TrackToFollow ?? throw new InvalidOperationException("track == null for section cam");
                var ti = MouseCamera.CameraTrackInfo;
                MouseCamera.ProjectionMode = value;
                var localStation = ti?.LocalStation ?? track.LocalBeginStation;
                MouseCamera.EnableTrackCamera(track, localStation);
            }
            else
            {
                MouseCamera.ProjectionMode = value;
            }

            OnPropertyChanged(nameof(CameraProjectionMode));
            IsDirty = true;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the OpenGL rendering is disabled.
    /// </summary>
    /// <remarks>
    /// In order to temporarily disable rendering for e.g. the video, use <see cref="GetRenderingLockAsync"/>.
    /// </remarks>
    internal bool IsRenderingLocked
    {
        get => _isRenderingLocked;
        set
        {
            // Only the change from locked to unlocked marks the content dirty, which makes the
            // view update again after a pause. Locking, or setting the same value again, changes
            // nothing else.
            var remarkDirty = _isRenderingLocked && !value;
            _isRenderingLocked = value;
            if (remarkDirty)
            {
                IsDirty = true;
            }
        }
    }

    internal MouseCamera MouseCamera { get; }

    /// <summary>Override the default bird's eye view. This height is used for the drawing of the bird's eye view and for computing the train driver view. Note: Setting this value in DEM coordinate is temporary at/till the next mouse/picking event.</summary>
    public void SetTrainDriverCameraHeight(double cameraHeight)
    {
        MouseCamera.SetTrainDriverCameraHeight(cameraHeight);
        IsDirty = true;
    }

    /// <summary>Gets and sets the <see cref="Sde.Camera"/>.</summary>
    [NotNull]
    public Sde.Camera? SdeCamera { get; internal set; }

    /// <summary>
    /// Gets an event that notifies subscribers when the background color has changed.
    /// </summary>
    public event EventHandler? SelectedBackgroundColorChanged;

    /// <summary>Gets or sets the background color of the scene.</summary>
    public Color BackgroundColor
    {
        get => _backgroundColor;
        set
        {
            // An equal color returns early, so neither SelectedBackgroundColorChanged nor a redraw
            // is triggered. This color is reported through that event instead of PropertyChanged.
            if (value.Equals(_backgroundColor))
            {
                return;
            }

            _backgroundColor = value;
            SelectedBackgroundColorChanged?.Invoke(this, EventArgs.Empty);
            IsDirty = true;
        }
    }

    /// <summary>Gets or sets the color in which the camera position is drawn.</summary>
    public Color PositionColor
    {
        get => _positionColor;
        set
        {
            if (value.Equals(_positionColor))
            {
                return;
            }

            _positionColor = value;
            // The color is pushed into MouseCamera; no IsDirty is set here.
            MouseCamera.PositionColor = value;
            OnPropertyChanged(nameof(PositionColor));
        }
    }

    /// <summary>
    /// Adds the prepared <see cref="SdeRenderModel"/> to the view.
    /// </summary>
    /// <param name="sdeRenderModel">The object to add</param>
    public void Add(SdeRenderModel sdeRenderModel)
    {
        PointCloudModels.Add(sdeRenderModel);
    }

    /// <summary>Adds the non-interactive <see cref="IOpenGlObject"/> to the view.</summary>
    public void Add(IOpenGlObject openGlObject)
    {
        OpenGlObjects.Add(openGlObject);
    }

    /// <summary>Adds the interactive (i.e. mouse movable) <see cref="IInteractiveOpenGlObject"/> to the view.</summary>
    public void Add(IInteractiveOpenGlObject openGlObject)
    {
        InteractiveObjects.Add(openGlObject);
    }

    /// <summary>Removes the <see cref="SdeRenderModel"/> with the given ID from the view.</summary>
    public void Remove(Guid id)
    {
        // Only the first model with a matching id is removed. If none matches or the removal
        // fails, nothing is marked dirty and nothing is disposed.
        var model = PointCloudModels.FirstOrDefault(f => f.Id == id);
        if (model == null)
        {
            return;
        }

        if (!PointCloudModels.Remove(model))
        {
            return;
        }

        IsDirty = true;
        // Disposal is handed to the thread pool through DisposeOnceAfterRenderingIsCompletedAsync
        // rather than done here, and the caller does not wait for it.
        Task.Run(model.DisposeOnceAfterRenderingIsCompletedAsync);
    }

    /// <summary>Removes the given <see cref="SdeRenderModel"/> from the view.</summary>
    public void Remove(SdeRenderModel? renderModel)
    {
        if (renderModel != null)
        {
            Remove(renderModel.Id);
        }
    }

    /// <summary>Removes the <see cref="IOpenGlObject"/> from the view.</summary>
    public void Remove(IOpenGlObject openGlObject)
    {
        OpenGlObjects.Remove(openGlObject);
    }

    /// <summary>
    /// Clears all point clouds and additional <see cref="IOpenGlObject"/>s.
    /// The SDE cloud cache must be cleared extra with <see cref="Library.ClearCloudCache"/>.
    /// </summary>
    public void Clear()
    {
        // The count checks skip clearing empty collections, so no collection-change notification
        // is raised for nothing. InteractiveObjects are left as they are.
        if (PointCloudModels.Count > 0)
        {
            PointCloudModels.Clear();
        }

        if (OpenGlObjects.Count > 0)
        {
            OpenGlObjects.Clear();
        }

        // Ends any track following and returns the projection to Perspective, unless the bird's
        // eye view is selected.
        EnableFreeCamera(); // to be save
        // Resetting the pick raises PickingResult, SelectedModel and SelectedSdePointChanged with
        // null.
        PickingResult = null;
        IsDirty = true;
    }

    /// <summary>Waits until all OpenGL threads are done.</summary>
    public async Task<bool> WaitForOpenGlRenderingThreadsAsync(int timeoutMilliseconds = 1000)
    {
        _logger.DebugFormat("{0}(timeout {1}ms)...", nameof(WaitForOpenGlRenderingThreadsAsync), timeoutMilliseconds);
        // The wait covers every view held by the manager, not only the view bound to this
        // instance.
        var okay = await PointCloud3DViewManager.WaitForAllRenderingThreadsAsync(timeoutMilliseconds).ConfigureAwait(false);
        if (okay)
        {
            _logger.Debug($"{nameof(WaitForOpenGlRenderingThreadsAsync)} done");
        }
        else
        {
            _logger.WarnFormat($"{nameof(WaitForOpenGlRenderingThreadsAsync)} timeout");
        }

        return okay;
    }

    /// <summary>
    /// Prevent OpenGL rendering until this lock is disposed.
    /// </summary>
    /// <remarks>OpenGL rendering can interfere with video export.</remarks>
    public async Task<IDisposable> GetRenderingLockAsync()
    {
        // The wait's result is not checked, so the lock is handed out even after a timeout. After
        // ConfigureAwait(false) the lock may be created away from the constructing thread, while
        // its release goes back through _dispatcher.
        await WaitForOpenGlRenderingThreadsAsync().ConfigureAwait(false);
        return new SdeRenderingLock(this, _dispatcher);
    }

    /// <summary>Enables <see cref="CameraProjectionMode.TrainDriverView"/> for the camera along the given track.</summary>
    /// <param name="track">The track to follow.</param>
    public void EnableTrackCamera([NotNull] BSplineTrack track)
    {
        ArgumentNullException.ThrowIfNull(track, nameof(track));
        // With point clouds loaded, the start moves from the begin station to the first sampled
        // track point that touches the union of their bounding boxes. If the track never reaches
        // the boxes, the begin station stays.
        var startChainage = track.LocalBeginStation;
        if (PointCloudModels.Count > 0)
        {
            var bounds = GetSceneBounds(false);
            var tip = IntersectWithBounds(track, bounds);
            if (tip != null)
            {
                startChainage = tip.LocalStation;
            }
        }

        EnableTrackCamera(track, startChainage);
    }

    /// <summary>Enables <see cref="CameraProjectionMode.TrainDriverView"/> for the camera along the given track starting at the given chainage.</summary>
    /// <param name="track">The track to follow.</param>
    /// <param name="localChainage">The local chainage to start the journey along the track.</param>
    public void EnableTrackCamera([NotNull] BSplineTrack track, double localChainage)
    {
        MouseCamera.EnableTrackCamera(track, localChainage);

        OnPropertyChanged(nameof(TrackToFollow));
        OnPropertyChanged(nameof(CameraFollowsTrack));
        IsDirty = true;
    }

    /// <summary>Enables the free camera; switches to <see cref="CameraProjectionMode.Perspective"/> unless <see cref="CameraProjectionMode.OrthographicBirdsView"/> is selected.</summary>
    public void EnableFreeCamera()
    {
        // This goes through the CameraProjectionMode setter, which notifies and sets IsDirty;
        // Perspective never takes the section branch, so this call cannot throw.
        if (CameraProjectionMode != CameraProjectionMode.OrthographicBirdsView)
        {
            CameraProjectionMode = CameraProjectionMode.Perspective;
        }

        MouseCamera.EnableFreeCamera();

        OnPropertyChanged(nameof(TrackToFollow));
        OnPropertyChanged(nameof(CameraFollowsTrack));
        IsDirty = true;
    }

    /// <summary>Centers the camera target of the initial perspective on the current point cloud, if there are any point clouds. .</summary>
    public Rect3D CenterOnScene()
    {
        // With no models, the camera is left unchanged and an empty default Rect3D is returned.
        if (PointCloudModels.Count == 0)
        {
            return default;
        }

        var bounds = GetSceneBounds(false);
        CenterOnBounds(bounds);
        return bounds;
    }

    /// <summary>
    /// Sets the camera target as if the center lies in the middle of the longer edge - look along the smaller axis.
    /// </summary>
    /// <param name="bounds">The bounds to center on.</param>
    public void CenterOnBounds(Rect3D bounds)
    {
        _logger.DebugFormat("Centering on " + bounds);
        EnableFreeCamera();
        Point3D target;
        Vector3D lookingDirection;
        // The target sits on the low face of the longer horizontal extent, centred in the other
        // two axes, and the camera looks along that longer axis. Example: X 0..100, Y 0..20, Z
        // 0..10 gives target (0, 10, 5), looking along +X. Equal X and Y sizes take the Y branch.
        if (bounds.SizeX > bounds.SizeY)
        {
            target = new Point3D(bounds.X, bounds.Y + (bounds.SizeY / 2), bounds.Z + (bounds.SizeZ / 2));
            lookingDirection = Vector3D.XAxis;
        }
        else
        {
            target = new Point3D(bounds.X + (bounds.SizeX / 2), bounds.Y, bounds.Z + (bounds.SizeZ / 2));
            lookingDirection = Vector3D.YAxis;
        }

        MouseCamera.SetTarget(target, lookingDirection);
        IsDirty = true;
    }

    /// <summary>
    /// Centers the camera target on the last <see cref="PickingResult"/> (if not a miss), maintaining the viewing direction.
    /// </summary>
    public void CenterOnPickingResult()
    {
        // With no pick, or with a miss, the camera stays where it is.
        if (PickingResult == null || !PickingResult.HasPoint)
        {
            return;
        }

        CenterOnCustomPoint(PickingResult.Point);
    }

    /// <summary>
    /// Centers the camera target on the given point, maintaining the current viewing direction.
    /// </summary>
    public void CenterOnCustomPoint(Point3D target)
    {
        // Unlike CenterOnLocalChainageWithTarget, this leaves track following before the new
        // target is set.
        EnableFreeCamera();
        MouseCamera.SetTarget(target);
        IsDirty = true;
    }

    /// <summary>
    /// Centers the camera target on the given point, setting the viewing direction.
    /// </summary>
    public void CenterOnCustomPoint(Point3D target, Vector3D lookingDirection)
    {
        EnableFreeCamera();
        MouseCamera.SetTarget(target, lookingDirection);
        IsDirty = true;
    }

    /// <summary>
    /// Centers the camera target on the position of the given local chainage, maintaining the true left and left view.
    /// </summary>
    public void CenterOnLocalChainageWithTarget(ILocalTrackProjectionResult projection)
    {
        // The camera mode and any track following are kept, unlike in the CenterOnCustomPoint
        // overloads.
        MouseCamera.SetTarget(projection);
        IsDirty = true;
    }

    /// <summary>Rotates the viewing direction to look into the given direction from the current eye position.</summary>
    public void SetLookingDirection(Vector3D lookingDirection)
    {
        // Only Perspective and OrthographicFrontView accept a new direction. In every other mode
        // the call is ignored and IsDirty is left alone.
        switch (CameraProjectionMode)
        {
            case CameraProjectionMode.Perspective:
            case CameraProjectionMode.OrthographicFrontView:
                MouseCamera.SetLookingDirection(lookingDirection);
                IsDirty = true;
                break;
        }
    }

    /// <summary>Rotates the viewing direction to look into the given direction from the current eye position.</summary>
    public void SetLookingDirection(Point3D eye, Vector3D lookingDirection)
    {
        // The same mode restriction applies as in the overload above.
        bool keepDistance = CameraProjectionMode switch
        {
            CameraProjectionMode.Perspective => true,
            CameraProjectionMode.OrthographicFrontView => true,
            _ => false,
        };

        if (keepDistance)
        {
            MouseCamera.SetLookingDirection(eye, lookingDirection);
            IsDirty = true;
        }
    }

    /// <summary>Adjusts the distance between the camera eye and its target.</summary>
    public void SetDistanceToTarget(double distance)
    {
        MouseCamera.SetDistanceToTarget(distance);
        IsDirty = true;
    }

    /// <summary>
    /// Centers the current viewing direction on the given chainage if the camera is
    /// tracking along a free track - i.e. holding either the left or right view.
    /// Otherwise, the view is not rotated.
    /// </summary>
    public void CenterOnLocalChainage(double localChainage)
    {
        // Without a followed track, the call does nothing.
        if (TrackToFollow == null)
        {
            return;
        }

        MouseCamera.SetTarget(localChainage);
        IsDirty = true;
    }

    /// <summary>Resets the current camera to the configuration as for the first visibility.</summary>
    public void ResetCamera()
    {
        // Perspective is forced before MouseCamera.ResetCamera. After the reset, a camera that
        // still follows its track restarts where the track enters the scene bounds; otherwise the
        // camera centres on the scene if any clouds are loaded.
        CameraProjectionMode = CameraProjectionMode.Perspective;
        MouseCamera.ResetCamera();
        if (MouseCamera.FollowsTrack)
        {
            EnableTrackCamera(MouseCamera.TrackToFollow!);
        }
        else if (PointCloudModels.Count > 0)
        {
            CenterOnScene();
        }

        IsDirty = true;
    }

    private Rect3D GetSceneBounds(bool selectionOnly)
    {
        if (PointCloudModels.Count == 0)
        {
            return default;
        }

        // With selectionOnly set and a picked model, only that model's box is used; every call in
        // this class passes false.
        if (selectionOnly && PickingResult is { HasModel: true })
        {
            return PickingResult.SelectedSdeModel!.BoundingBox;
        }

        var bounds = PointCloudModels[0].BoundingBox;
        for (var i = 1; i < PointCloudModels.Count; i++)
        {
            bounds.Union(PointCloudModels[i].BoundingBox);
        }

        return bounds;
    }

    private static ITrackInfo? IntersectWithBounds(BSplineTrack track, Rect3D bounds)
    {
        // Walks the track in internal stations, stepping by the current distance from the track
        // centre to the box, but at least 1. It moves fast while far away and in unit steps close
        // by. Example: a distance of 35 advances 35 and a distance of 0.4 advances 1. It returns
        // the first sample inside or on the box, or null once past InternalEndStation.
        var station = track.InternalBeginStation;
        while (station <= track.InternalEndStation)
        {
            var ti = track.EvaluateAtInternalStation(station);
            var d = PointRectangleDistance(ti.TrackCenter, bounds);
            if (d <= 0)
            {
                return ti;
            }

            station += Math.Max(d, 1);
        }

        return null;
    }

    private static double PointRectangleDistance(Point3D p, Rect3D r)
    {
        // Each coordinate is clamped into the box's range, so the difference is how far the point
        // lies outside the box on that axis, and zero inside it. Example: box X from 0 to 10, p.X
        // = 13 gives dx = 3 and p.X = 5 gives dx = 0. A point inside the box yields distance 0.
        var dx = p.X - Math.Max(Math.Min(p.X, r.X + r.SizeX), r.X);
        var dy = p.Y - Math.Max(Math.Min(p.Y, r.Y + r.SizeY), r.Y);
        var dz = p.Z - Math.Max(Math.Min(p.Z, r.Z + r.SizeZ), r.Z);
        return Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
    }
}
