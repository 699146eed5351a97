/*
 * Hosts a SharpGL control and draws each frame in two layers. First SDE renders the point clouds
 * into the color and depth buffers of a buffer mixer, and a shader combines them into the GL
 * frame. Then the axis, a point count, the camera gizmo and the overlay objects are drawn on top.
 * Setting a PointCloud3DViewModel as DataContext subscribes to its collections and queues
 * render-list updates. The view model's IsDirty flag decides whether SDE renders, and each draw
 * pass writes the flag back. Mouse handlers turn pointer input into camera drags, drags of
 * interactive objects found by ray tests, or an aperture pick of points and models when a button
 * is released where it was pressed.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using log4net;
using SharpGL;
using SharpGL.Enumerations;
using SharpGL.WPF;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.SdeViewer.Internal;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive;
using Brimeto.Sde;
using Point = System.Windows.Point;

namespace Brimeto.Rw.Wpf.SdeViewer
{
    public sealed partial class PointCloud3DView : IDisposable
    {
        /// <summary>
        /// Named with the instance id passed to the constructor, so log lines from several views
        /// can be told apart.
        /// </summary>
        private readonly ILog _logger;
        private readonly ISdeRenderListManager _sdeRenderListManager;
        /// <summary>
        /// Owns the color and depth buffers that SDE renders into; CombineBuffersWithShader writes
        /// them into the GL frame. They are resized at GL initialization and on every resize.
        /// </summary>
        private readonly SdeBufferMixer        _zBufferMixer = new ();
        /// <summary>
        /// The same instance is handed to the view model on attach, updated by
        /// ApplyAbsoluteCameraTransform at the start of each draw pass and passed to SDE's Render.
        /// </summary>
        private readonly Brimeto.Sde.Camera    _sdeCamera = new ();
        /// <summary>
        /// Set by the draw pass once a pass ends with nothing left to render, cleared by
        /// ResetIsRenderingCompleted, and read through IsRenderingCompleted.
        /// </summary>
        private readonly ManualResetEventSlim  _renderingCompleteSignal;
        /// <summary>
        /// Merged copy of the view model's OpenGlObjects and InteractiveObjects, kept in step by
        /// the collection-changed handler and drawn each frame from an array copy.
        /// </summary>
        private readonly ThreadsafeList<IOpenGlObject> _glObjects = new ();
        private readonly XyzAxis                       _axis;
        private readonly WaitCursor                    _waitCursor;

        /// <summary>
        /// Gates the FirstRenderingPass info logs; cleared at the end of the first OpenGLDraw pass.
        /// </summary>
        private bool  _firstRender = true;
        /// <summary>
        /// True only while a camera drag started by a mouse press is in progress; mouse moves reach
        /// the camera only while it is set, and mouse up or leave clears it.
        /// </summary>
        private bool  _isMouseCaptured;
        /// <summary>
        /// Stays null until OpenGLInitialized creates it with the render context size.
        /// </summary>
        private View? _sdeViewHandler;

        /// <summary>
        /// The draw pass sends a shading mode to SDE only when the view model's value differs from
        /// the one held here.
        /// </summary>
        private SdeShadingMode                  _shadingMode;
        /// <summary>
        /// Press position; mouse up counts a release at exactly this position as a click and only
        /// then picks.
        /// </summary>
        private Point                           _lastMouseClick;
        /// <summary>
        /// Pending background color, consumed and cleared by the next draw pass so that the GL and
        /// SDE color calls happen inside the draw handler.
        /// </summary>
        private System.Drawing.Color?           _changeBackgroundColorOnNextRenderingPass;


        /// <summary>
        /// Read only in the constructor, so a change affects views created afterwards: true selects
        /// the cloud-subtraction render list manager, false the fast one.
        /// </summary>
        public static bool OfficialSlowRenderingMode{ get; set; }


        /// <summary>
        /// With createNew the manager makes a new primary instance; otherwise it returns its
        /// current primary instance.
        /// </summary>
        public static PointCloud3DView GetPrimaryInstance(bool createNew = false)
        {
            if (createNew)
                return PointCloud3DViewManager.GetNewPrimaryInstance();

            return PointCloud3DViewManager.GetPrimaryInstance();
        }
        public static PointCloud3DView GetSecondaryInstance() => PointCloud3DViewManager.GetNewSecondaryInstance();

        public static void RefreshAllViews() => PointCloud3DViewManager.RefreshViews();

        /// <summary>
        /// InitializeComponent must run first because OpenGlControl is used below; the GL event
        /// handlers are attached last, after every field they use is set.
        /// </summary>
        internal PointCloud3DView(long videoMemorySize, int instanceId)
        {
            InitializeComponent();

            _logger = LogManager.GetLogger($"{nameof(PointCloud3DView)}-{instanceId}");
            PointCloud3DViewManager.AddView(this);
            VideoMemorySize = videoMemorySize;

            if (OfficialSlowRenderingMode)
                _sdeRenderListManager = new SdeCloudSubtractionRenderListManager();
            else
                _sdeRenderListManager = new SdeFastRenderListManager();
            _axis = new XyzAxis();
            _waitCursor = new WaitCursor();
            _shadingMode = (SdeShadingMode)(-1);

            _renderingCompleteSignal = new();

            DataContextChanged += OnDataContextChanged;

            OpenGlControl.OpenGLInitialized += OpenGLControl_OnOpenGLInitialized;
            OpenGlControl.OpenGLDraw += OpenGLControl_OnOpenGLDraw;
            OpenGlControl.Resized += OpenGLControl_OnResized;
        }

        public long VideoMemorySize{ get; }

        public PointCloud3DViewModel? ViewModel{ get; private set; }
        public bool RefreshView { get; set; }

        public bool IsDisposed{ get; private set; }

        #region Update SDE render lists

        /// <summary>
        /// Only reinitializes the render list manager; the next draw pass reports its render list
        /// through GetRenderList.
        /// </summary>
        internal void ReestablishLoadingOrder()
        {
            _sdeRenderListManager.Reinitialize();
        }

        #endregion

        /// <summary>
        /// Afterwards IsRenderingCompleted stays false until a later draw pass ends with nothing
        /// left to render.
        /// </summary>
        internal void ResetIsRenderingCompleted()
        {
            _logger.Debug("RenderingCompleteSignal: wait");
            _renderingCompleteSignal.Reset();
        }

        internal bool IsRenderingCompleted => _renderingCompleteSignal.IsSet;

        #region OpenGlViewer Members

        /// <summary>
        /// Marks the view disposed, clears and detaches the view model, blocks for 200 ms when one
        /// is attached, then removes the view from the manager and disposes the SDE view last.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                viewModel.Clear();
                UnregisterEvents(viewModel);
                Thread.Sleep(200);
            }
            PointCloud3DViewManager.RemoveView(this);

            _sdeViewHandler?.Dispose();

        }

        #endregion


        #region OpenGlViewer methods
        /// <summary>
        /// When a view model is detached, this handler unsubscribes from it, queues an update with
        /// no models and drops the overlays. When one is attached, it adopts its shading mode,
        /// queues a snapshot of its models, copies its overlays, subscribes, shares the SDE camera
        /// and marks it dirty so the next draw pass renders.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _logger.DebugFormat("OnDataContextChanged, old={0}, new={1}", e.OldValue, e.NewValue);
            if (e.OldValue is PointCloud3DViewModel oldViewModel)
            {
                UnregisterEvents(oldViewModel);
                _sdeRenderListManager.QueueUpdateTask(null);
                _glObjects.Clear();
            }
            var viewModel = e.NewValue as PointCloud3DViewModel;
            ViewModel = viewModel;
            if (viewModel != null)
            {
                _shadingMode = _sdeViewHandler == null ? viewModel.ShadingMode : (SdeShadingMode)(-1);
                _changeBackgroundColorOnNextRenderingPass = viewModel.BackgroundColor;
                // ToArray passes a snapshot; later changes to the collection reach the manager
                // through PointCloudModels_CollectionChanged.
                _sdeRenderListManager.QueueUpdateTask(viewModel.PointCloudModels.ToArray());

                _glObjects.AddRange(viewModel.OpenGlObjects);
                _glObjects.AddRange(viewModel.InteractiveObjects);

                RegisterEvents(viewModel);
                // The view model gets the very camera instance this view passes to SDE, so both
                // see the same pose.
                viewModel.SdeCamera = _sdeCamera;
                viewModel.IsDirty = true;
            }

            _logger.Debug("OnDataContextChanged done");
        }

        #region OpenGlObjects and PointCloudModels collections
        /// <summary>
        /// Both overlay collections feed one handler because _glObjects merges them; a null view
        /// model is ignored.
        /// </summary>
        private void RegisterEvents(PointCloud3DViewModel? vm)
        {
            if (vm == null) return;
            vm.PointCloudModels.CollectionChanged      += PointCloudModels_CollectionChanged;
            vm.OpenGlObjects.CollectionChanged         += OpenGlObjects_CollectionChanged;
            vm.InteractiveObjects.CollectionChanged    += OpenGlObjects_CollectionChanged;
            vm.SelectedBackgroundColorChanged          += ViewModelOnSelectedBackgroundColorChanged;
        }

        /// <summary>
        /// Undoes exactly the subscriptions made by RegisterEvents; a null view model is a no-op.
        /// </summary>
        public void UnregisterEvents(PointCloud3DViewModel? vm)
        {
            if (vm == null) return;
            vm.PointCloudModels.CollectionChanged -= PointCloudModels_CollectionChanged;
            vm.OpenGlObjects.CollectionChanged -= OpenGlObjects_CollectionChanged;
            vm.InteractiveObjects.CollectionChanged -= OpenGlObjects_CollectionChanged;
            vm.SelectedBackgroundColorChanged -= ViewModelOnSelectedBackgroundColorChanged;
        }

        /// <summary>
        /// Any change requeues the whole current model list rather than the delta; with no view
        /// model attached it queues an update with no models.
        /// </summary>
        private void PointCloudModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                _sdeRenderListManager.QueueUpdateTask(null);
                return;
            }
            viewModel.IsDirty = true;
            var models = viewModel.PointCloudModels.ToArray();
            _logger.Debug($"PointCloudModels_CollectionChanged.{e.Action} => queued display list update task");
            _sdeRenderListManager.QueueUpdateTask(models);
        }
        /// <summary>
        /// Add, Remove and Replace are applied from OldItems and NewItems; Reset rebuilds the merged
        /// list from both collections; Move and any other action throw NotSupportedException.
        /// </summary>
        private void OpenGlObjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    _glObjects.Clear();
                    if (ViewModel != null)
                    {
                        _glObjects.AddRange(ViewModel.OpenGlObjects);
                        _glObjects.AddRange(ViewModel.InteractiveObjects);
                    }
                    break;
                default:
                    throw new NotSupportedException(e.Action.ToString());
            }
            if (e.OldItems != null)
                _glObjects.RemoveRange(from IOpenGlObject item in e.OldItems select item);
            if (e.NewItems != null)
                _glObjects.AddRange(from IOpenGlObject item in e.NewItems select item);
            var viewModel = ViewModel;
            if(viewModel != null)
                viewModel.IsDirty = true;
        }

        /// <summary>
        /// Only records the color; the next draw pass applies it to GL and SDE.
        /// </summary>
        private void ViewModelOnSelectedBackgroundColorChanged(object? sender, EventArgs e)
        {
            _changeBackgroundColorOnNextRenderingPass = ViewModel!.BackgroundColor;
        }
        #endregion
        #endregion


        #region Mouse motion
        /// <summary>
        /// The raw wheel delta goes to the camera, and the view is marked dirty so the next draw
        /// pass renders.
        /// </summary>
        private void OpenGlControl_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                viewModel.MouseCamera.MouseWheel(e.Delta);
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// A left press starts dragging the interactive object hit by the pointer ray, or a camera
        /// drag if none is hit; a right press always starts a camera drag. The camera receives
        /// positions normalized to the control size, e.g. (400, 300) in an 800×600 control becomes
        /// (0.5, 0.5).
        /// </summary>
        private void OpenGlControl_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null || ViewModel.IsRenderingLocked) 
                return;
            
            Focus();

            var c = OpenGlControl;
            var windowWidth = c.ActualWidth;
            var windowHeight = c.ActualHeight;
            var viewModel = ViewModel;
            if (windowWidth <= 0 || windowHeight <= 0 || viewModel == null)
                return;

            // Puts GL in the relative camera transform and returns the offset that
            // GetMouseClickRay adds back to unprojected points.
            ViewModel.MouseCamera.ChangeToRelativeCameraTransform(OpenGlControl.OpenGL, out var cameraOffset);
            var pos = e.GetPosition(c);
            _lastMouseClick = pos;
            var x = pos.X / windowWidth;
            var y = pos.Y / windowHeight;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var mouseRay = GetMouseClickRay(pos, cameraOffset);
                var selectedObject = GetSelectedObject(mouseRay);
                if (selectedObject != null)
                {
                    selectedObject.Selected = true;
                    selectedObject.Draging = true;
                }
                else
                {
                    _isMouseCaptured = true;
                    viewModel.MouseCamera.MouseStartDrag(x, y, MouseButton.Left);
                }
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                _isMouseCaptured = true;
                viewModel.MouseCamera.MouseStartDrag(x, y, MouseButton.Right);
            }

            viewModel.IsDirty = true;
        }

        /// <summary>
        /// Every move ray-tests the interactive objects, so hovering selects one and a dragged
        /// object follows the pointer. The camera moves only while _isMouseCaptured is set.
        /// </summary>
        private void OpenGlControl_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (ViewModel == null || ViewModel.IsRenderingLocked) 
                return;
            
            var c = OpenGlControl;
            var windowWidth = c.ActualWidth;
            var windowHeight = c.ActualHeight;
            var viewModel = ViewModel;

            ViewModel.MouseCamera.ChangeToRelativeCameraTransform(OpenGlControl.OpenGL, out var cameraOffset);
            var pos = e.GetPosition(c);
            var mouseRay = GetMouseClickRay(pos, cameraOffset);
            var selectedObject = GetSelectedObject(mouseRay);
            if (selectedObject != null)
            {
                selectedObject.Selected = true;

                if (selectedObject.Draging)
                {
                    // Y coordinate inversion is necessary because the UnProject method uses the OpenGL coordinate system
                    selectedObject.Drag(OpenGlControl.OpenGL, new Point(pos.X, windowHeight - pos.Y), cameraOffset);
                }
            }

            // This check comes after the object handling, so hovering and object drags work even
            // without a camera drag.
            if (windowWidth <= 0 || windowHeight <= 0 || viewModel == null || !_isMouseCaptured)
                return;

            viewModel.MouseCamera.MouseMove(pos.X / windowWidth, pos.Y / windowHeight);
            viewModel.IsDirty = true;
        }

        /// <summary>
        /// Ends any camera drag and, for the left button, notifies the camera. It gives a dragged
        /// object its final position before its drag ends. Only when the release position equals
        /// the press position does it pick and store the result in PickingResult.
        /// </summary>
        private void OpenGlControl_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseCaptured = false;
            
            var c = OpenGlControl;
            var windowWidth = c.ActualWidth;
            var windowHeight = c.ActualHeight;
            var viewModel = ViewModel;
            if (windowWidth <= 0 || windowHeight <= 0 || viewModel == null)
                return;
            
            var pos = e.GetPosition(c);
            if (e.ChangedButton == MouseButton.Left)
            {
                viewModel.MouseCamera.MouseUp(pos.X / windowWidth, pos.Y / windowHeight);
            }

            ViewModel.MouseCamera.ChangeToRelativeCameraTransform(OpenGlControl.OpenGL, out var cameraOffset);
            var mouseRay = GetMouseClickRay(pos, cameraOffset);
            var selectedObject = GetSelectedObject(mouseRay);
            if (selectedObject != null)
            {
                selectedObject.Selected = true;

                if (selectedObject.Draging)
                {
                    // Y coordinate inversion is necessary because the UnProject method uses the OpenGL coordinate system
                    selectedObject.Drag(OpenGlControl.OpenGL, new Point(pos.X, windowHeight - pos.Y), cameraOffset);
                }

                selectedObject.Draging = false;
            }

            var x = pos.X / windowWidth;
            var y = pos.Y / windowHeight;
            // Exact equality: a release at any other coordinate counts as a drag and does no
            // picking.
            if (!pos.Equals(_lastMouseClick))
                // not clicked
                return;

            _logger.InfoFormat(System.Globalization.NumberFormatInfo.InvariantInfo, "pick({0}, {1})", x, y);
            // Skips picking when the normalized position lies outside 0..1, for example when the
            // button is released outside the control.
            if (x is < 0 or > 1 || y is < 0 or > 1)
                return;
            // On an SDE exception PickingResult keeps its previous value, and the view is marked
            // dirty so the next draw pass renders again.
            try
            {
                var point = new PointUV(x, y);
                ViewModel.PickingResult = PickPoint(point, e, mouseRay);
            }
            catch (SdeException ex)
            {
                _logger.Error($"Caught SDE exception: {ex.ErrorCode}. Trying to fix it by reloading the buffers");
                ViewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Unprojects the pointer at window depth 0 and 1 with the current GL matrices, so the
        /// caller must set the relative transform first. The origin is the depth-0 point shifted by
        /// the camera offset, and the direction is the normalized difference. If both points
        /// coincide it returns Line3D.Undefined. Y is flipped because WPF measures from the top and
        /// GL from the bottom.
        /// </summary>
        private Line3D GetMouseClickRay(Point mouseCoordinates, Point3D cameraAbsoluteMoveOffset)
        {
            var gl = OpenGlControl.OpenGL;

            var x = mouseCoordinates.X;
            var openGlPointY = (OpenGlControl.ActualHeight - mouseCoordinates.Y);

            var lastPointOnTagetPlane = new Point3D(gl.UnProject(x,openGlPointY, 0));
            var positionPointOnUnitPlane = new Point3D(gl.UnProject(x,openGlPointY, 1));

            var mouseClickDir = new Vector3D(lastPointOnTagetPlane, positionPointOnUnitPlane);
            var lengthSq = mouseClickDir.SquaredLength();
            if (lengthSq <= 0)
                return Line3D.Undefined;

            return new Line3D(lastPointOnTagetPlane + cameraAbsoluteMoveOffset, mouseClickDir / Math.Sqrt(lengthSq));
        }

        /// <summary>
        /// An object already being dragged is returned whatever the ray hits, so a drag continues
        /// after the pointer leaves it. Otherwise it clears Selected on every object and returns
        /// the hit with the smallest ray parameter t, or null when nothing is hit.
        /// </summary>
        private IInteractiveOpenGlObject? GetSelectedObject(Line3D mouseRay)
        {
            if (ViewModel == null)
                return null;
            var interactiveObject = ViewModel.InteractiveObjects.FirstOrDefault(o => o.Draging);
            if (interactiveObject != null)
                return interactiveObject;
            
            var closestT = double.MaxValue;
            foreach (var obj in ViewModel.InteractiveObjects)
            {
                obj.Selected = false;
                if (obj.RayTest(mouseRay.Point, mouseRay.Direction, out var t))
                {
                    if (t < closestT)
                    {
                        closestT = t;
                        interactiveObject = obj;
                    }
                }
            }
            return interactiveObject;
        }

        /// <summary>
        /// Starts with a 9-pixel aperture and, while no point is found and the size is below 50,
        /// grows it by 2 and picks again. The sizes tried are 9, 11, …, 49 and then 51, at most 22
        /// picks. The model pick reuses the final size, and its hit is matched to a view-model
        /// model by handle id, or null.
        /// </summary>
        private SdePickingResult PickPoint(PointUV screenPoint, MouseButtonEventArgs e, Line3D mouseRay)
        {
            var size = 9;
            var picker = new AperturePointPicker(screenPoint)
                         {
                             Size = size,
                             Strategy = SdePickerStrategy.SdePickerStrategyPreferGreaterZ
                         };
            _sdeViewHandler!.Pick(picker);
            var pickResult = picker.PickingResult;
            
            while (!pickResult.IsPickingFound && size < 50)
            {
                size += 2;
                picker.Size = size;
                _sdeViewHandler.Pick(picker);
                pickResult = picker.PickingResult;
            }

            // Reusing the point pick's final aperture gives the model pick at least as wide a
            // window.
            var modelPicker = new ApertureModelPicker(screenPoint){ Size = size };
            _sdeViewHandler.Pick(modelPicker);
            SdeRenderModel? selectModel; 
            if (modelPicker.SelectResult != null && modelPicker.SelectResult.IsSelectionFound)
            {
                var targetId = modelPicker.SelectResult.FoundModel.HandleId();
                selectModel = ViewModel!.PointCloudModels.FirstOrDefault(s => s.SdeModel.HandleId() == targetId);
            }
            else
            {
                selectModel = null;
            }

            var pickingResult= new SdePickingResult(screenPoint, mouseRay, pickResult, selectModel, 
                                                    Keyboard.Modifiers, e.ChangedButton);
            return pickingResult;
        }


        /// <summary>
        /// Leaving the control ends any camera drag and tells the camera the mouse went up at the
        /// exit position.
        /// </summary>
        private void OpenGlControl_OnMouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseCaptured = false;

            var c = OpenGlControl;
            var windowWidth = c.ActualWidth;
            var windowHeight = c.ActualHeight;
            var viewModel = ViewModel;

            if (windowWidth <= 0 || windowHeight <= 0 || viewModel == null)
                return;

            var pos = e.GetPosition(c);
            viewModel.MouseCamera.MouseUp(pos.X / windowWidth, pos.Y / windowHeight);
        }

        #endregion


        #region Rendering
        /// <summary>
        /// Handles the OpenGLInitialized event of the openGLControl control.
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="args"> The event args.</param>
        private void OpenGLControl_OnOpenGLInitialized(object sender, SharpGL.SceneGraph.OpenGLEventArgs args)
        {
            // Sizes the buffer mixer and the new SDE view to the render context and gives SDE the
            // video memory budget. It then sets depth testing, flat shading, the viewport and the
            // clear depth.
            var gl = args.OpenGL;
            var rc = gl.RenderContextProvider;
            var w = rc.Width;
            var h = rc.Height;

            _zBufferMixer.Resize(gl, w, h);

            _sdeViewHandler = new View(w, h, VideoMemorySize, SdeBufferType.SdeBufferTypeUInt8U24, 0);
            _sdeViewHandler.SetDefaultColorMode(SdeColorMode.ColorModeLidar);
            _sdeViewHandler.SetShadingMode(_shadingMode);

            _logger.InfoFormat("OpenGL initialized, vendor '{0}' " +
                               "version '{1}', cloud cache {2}, render cache {3}, view memory {4}",
                               gl.Vendor, gl.Version,
                               new FileSize(Library.CloudCacheSize),
                               new FileSize(Library.RenderCacheSize),
                               new FileSize(VideoMemorySize)
                               );

            gl.Enable(OpenGL.GL_DEPTH_TEST);
            gl.ShadeModel(OpenGL.GL_FLAT);
            gl.Viewport(0, 0, w, h);
            gl.ClearDepth(1.0f);

            // If a view model is already attached, its background color is applied on the first
            // draw pass; otherwise nothing is pending.
            _changeBackgroundColorOnNextRenderingPass = ViewModel?.BackgroundColor;
        }

        /// <summary>
        /// Handles the Resized event of the OpenGL control.
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="args"> The event args.</param>
        private void OpenGLControl_OnResized(object sender, SharpGL.SceneGraph.OpenGLEventArgs args)
        {
            // Zero or negative sizes are ignored. Otherwise the buffers, the SDE view and the
            // viewport are resized, and the view is marked dirty so SDE renders again at the new
            // size.
            var gl = args.OpenGL;
            var rc = gl?.RenderContextProvider;
            if (rc == null) return;
            
            var w = rc.Width;
            var h = rc.Height;
            if (w <= 0 || h <= 0)
                return;
            _logger.DebugFormat("OnResized {0}x{1}", w, h);

            _zBufferMixer.Resize(gl!, w, h);

            _sdeViewHandler?.Resize(w, h);
            gl!.Viewport(0, 0, w, h);

            // we need to make SDE to re-evaluate, otherwise rendering would be incomplete
            var viewModel = ViewModel;
            if(viewModel != null)
                viewModel.IsDirty = true;
        }

        /// <summary>
        /// Each pass applies any pending background color, loads the absolute camera into GL and
        /// the SDE camera, and syncs the shading mode. It clears, renders and combines the point
        /// clouds, and stores the dirty result. Then it switches to the relative transform for the
        /// wait cursor and the overlays, and flushes.
        /// </summary>
        private void OpenGLControl_OnOpenGLDraw(object sender, SharpGL.SceneGraph.OpenGLEventArgs args)
        {
            if (_firstRender)
                _logger.Info("FirstRenderingPass[OpenGLDraw begin]");

            var gl = args.OpenGL;
            var viewModel = ViewModel;
            Point3D cameraOffset;
            var viewportDimensions = new int[4];
            gl.GetInteger(GetTarget.Viewport, viewportDimensions);
            // When RefreshView is set, the GL dimensions are reset to the current viewport width
            // and height.
            if (RefreshView)
                gl.SetDimensions(viewportDimensions[2], viewportDimensions[3]);
            if (_changeBackgroundColorOnNextRenderingPass != null)
            {
                var col = _changeBackgroundColorOnNextRenderingPass.Value;
                _changeBackgroundColorOnNextRenderingPass = null;
                // Byte channels are scaled to 0..1, e.g. 255 becomes 1.0 and 128 about 0.502.
                gl.ClearColor(col.R / (float)255.0, col.G / (float)255.0,
                              col.B / (float)255.0, col.A / (float)255.0);

                var sdeColor = new Brimeto.Sde.Ext.Color
                            {
                                R = col.R,
                                G = col.G,
                                B = col.B,
                                A = col.A
                            };
                _sdeViewHandler!.SetBackgroundColor(sdeColor);
            }

            if (viewModel != null)
            {
                var mouseCamera = viewModel.MouseCamera;
                mouseCamera.ApplyAbsoluteCameraTransform(gl, _sdeCamera);

                if (viewModel.ShadingMode != _shadingMode)
                {
                    _shadingMode = viewModel.ShadingMode;
                    _sdeViewHandler!.SetShadingMode(_shadingMode);
                }

                gl.Clear(OpenGL.GL_COLOR_BUFFER_BIT | OpenGL.GL_DEPTH_BUFFER_BIT);

                var visuallyDirty = OpenGlDrawPointClouds(gl, viewModel);
                // IsDirty is overwritten with this pass's result, so it stays true while SDE has
                // more to render and the next pass renders again.
                viewModel.IsDirty = visuallyDirty;
                
                // Set only on the change from incomplete to complete, so each reset is logged as
                // released once.
                if (!visuallyDirty && !_renderingCompleteSignal.IsSet)
                {
                    _logger.Debug("RenderingCompleteSignal: release");
                    _renderingCompleteSignal.Set();
                }
                
                // To allow the camera to be moved, we always provide a camera transform of [I | cameraOffset] 
                // and compensate for this by providing the negative cameraOffset to all center of coordinate system
                // related code.
                // Note that this means that all code, which depends on x,y distances only (and not on heights)
                // are SAFE, whereas all coordinate system related parts, which use z, are UNSAFE.
                // The cameraOffset has to be ADDED on the result of all Unproject operations.
                // => see the relativeCameraTransform variable
                mouseCamera.ChangeToRelativeCameraTransform(gl, out cameraOffset);
                // The wait cursor is drawn only while rendering is still pending.
                if (_waitCursor != null && visuallyDirty)
                    _waitCursor.Draw(gl, cameraOffset);
                
                viewModel.OpenGlInitialized = true;
            }
            else
            {
                // We still need to clear the screen even if there is no data.
                gl.Clear(OpenGL.GL_COLOR_BUFFER_BIT | OpenGL.GL_DEPTH_BUFFER_BIT);
                // With no view model the overlays are drawn with a zero offset.
                cameraOffset = new Point3D();
            }

            OpenGlDrawObjectsOnTop(gl, cameraOffset);
            gl.Flush();

            if (_firstRender)
                _logger.Info("FirstRenderingPass[OpenGLDraw end]");
            _firstRender = false;
        }

        /// <summary>
        /// The local renderCompleted is true when SDE reports its rendering not yet complete. A
        /// render is needed when the view model is dirty, SDE is incomplete or the render list was
        /// updated, but a locked view model suppresses it. After rendering, the pass stays dirty if
        /// SDE is still incomplete or the list was updated. The buffers are combined every pass, so
        /// the last render stays on screen.
        /// </summary>
        private bool OpenGlDrawPointClouds(OpenGL gl, PointCloud3DViewModel vm)
        {
            if (_firstRender)
                _logger.Info("FirstRenderingPass[OpenGlDrawPointClouds begin]");
            var renderListSde = _sdeRenderListManager.GetRenderList(out var updatedList);

            var renderCompleted = !_sdeViewHandler!.IsRenderComplete();
            var visuallyDirty = vm.IsDirty || renderCompleted || updatedList;
            if (vm.IsRenderingLocked && visuallyDirty)
                visuallyDirty = false;
            if (visuallyDirty)
            {
                var z = _zBufferMixer.ColorBuffer;
                var zBuffer = _zBufferMixer.DepthBuffer;
                _sdeViewHandler.Render(_sdeCamera,
                                       renderListSde,
                                       ref z,
                                       ref zBuffer);
                // The non-short-circuit | evaluates both operands; the result matches ||.
                visuallyDirty = !_sdeViewHandler.IsRenderComplete() | updatedList;
                if (!visuallyDirty)
                    _logger.Debug("Rendering complete");
            }

            _zBufferMixer.CombineBuffersWithShader(gl);
            if (_firstRender)
                _logger.InfoFormat("FirstRenderingPass[OpenGlDrawPointClouds end] dirty={0}", visuallyDirty);
            return visuallyDirty;
        }


        /// <summary>
        /// Depth testing stays on but with GL_ALWAYS, so every overlay draws over the point clouds
        /// whatever its depth. Alpha blending uses source alpha. The axis, the point count, the
        /// camera gizmo and the objects are drawn in that order, later ones over earlier ones.
        /// </summary>
        private void OpenGlDrawObjectsOnTop(OpenGL gl, Point3D cameraOffset)
        {
            if (_firstRender)
                _logger.InfoFormat("FirstRenderingPass[OpenGlDrawObjects begin]");
            gl.Enable(OpenGL.GL_COLOR_MATERIAL);
            gl.Enable(OpenGL.GL_BLEND);
            gl.Enable(OpenGL.GL_DEPTH_TEST);
            gl.BlendFunc(OpenGL.GL_SRC_ALPHA, OpenGL.GL_ONE_MINUS_SRC_ALPHA);
            gl.DepthFunc(OpenGL.GL_ALWAYS);
            _axis.Draw(gl, cameraOffset);
            var scanPointsOnDisplay = _sdeRenderListManager.ScanPointsOnDisplay;
            if (scanPointsOnDisplay > 0)
                DrawTextCount(gl, scanPointsOnDisplay);
            var viewModel = ViewModel;
            viewModel?.MouseCamera.Draw(gl, cameraOffset);

            // Iterates an array copy, so collection-change handlers editing _glObjects do not
            // disturb this loop.
            var items = _glObjects.GetArrayCopy();
            foreach (var item in items) 
                item.Draw(gl, cameraOffset);

            if (_firstRender)
                _logger.InfoFormat($"FirstRenderingPass[OpenGlDrawObjects end]");
        }

        /// <summary>
        /// Draws "n=" and the count at window position (5, 5) in light gray, using the control's
        /// font family and size.
        /// </summary>
        private void DrawTextCount(OpenGL gl, long count)
        {
            var fontName = FontFamily.Source;
            var text     = $"n={count}";
            gl.DrawText(5, 5, 0.8f, 0.8f, 0.8f, fontName, (float)FontSize, text);
        }
        #endregion
    }
}
