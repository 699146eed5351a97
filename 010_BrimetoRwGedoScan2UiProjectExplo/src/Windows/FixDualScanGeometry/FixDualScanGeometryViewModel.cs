/*
 * Runs a three-stage wizard in which the user picks a target first in the top scanner's cloud,
 * then in the bottom scanner's cloud, and finally views both together. A click in the 3D view goes
 * to OnSelectedScanPointChanged, then to PickerTools.UpdateAsync, then to UpdatePickedPoint, which
 * stores the point in Result for the current stage. Setting DisplayMode reloads that stage's scans
 * from the project database and clears the pick marker. Next and Back move between stages and are
 * gated by the points stored in Result. OnLoadedAsync must run after construction so the first
 * stage's scans and the track camera are in place.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using SharpGL;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.FixDualScanGeometry
{
    /// <summary>
    /// Represents the ViewModel which is used by the <see cref="FixDualScanGeometryView"/>
    /// </summary>
    public sealed class FixDualScanGeometryViewModel : ViewModelBase, IOpenGlObject, IDisposable
    {
        /// <summary>
        /// Scans grouped by device id. Device 0 is the top scanner and device 1 the bottom one, so
        /// both keys must exist or DisplayScansForDevice throws KeyNotFoundException.
        /// </summary>
        private readonly IReadOnlyDictionary<int, ScanNodeViewModel[]> _scans;
        /// <summary>
        /// Taken from the open project at construction and used to load each scan by id on every
        /// stage change.
        /// </summary>
        private readonly Database _db;

        private FixDualScanDisplayMode _displayMode;
        /// <summary>
        /// Marker for the last valid pick, drawn in Draw. It is cleared on every stage change and
        /// on every new click, so an old marker never stays on screen.
        /// </summary>
        private IOpenGlObject _pickerToolObject;

        /// <summary>
        /// Throws if the track or the scan map is null, or if no project is open. The picker tools
        /// share this 3D view model, so picks and markers refer to the same scene.
        /// </summary>
        public FixDualScanGeometryViewModel(ScanGeometry scanGeo, BSplineTrack measurementTrack, IReadOnlyDictionary<int, ScanNodeViewModel[]> scans)
        {
            MeasurementTrack = measurementTrack ?? throw new ArgumentNullException(nameof(measurementTrack));
            _scans = scans ?? throw new ArgumentNullException(nameof(scans));

            PointCloud3DViewModel = new PointCloud3DViewModel()
            {
                ShadingMode = AppSettings.Default.RenderingAmbientShading ? SdeShadingMode.DynamicAmbient : SdeShadingMode.Uniform,
                InvertCameraRotation = AppSettings.Default.InvertCameraRotation,
                FarPlaneDistance = AppSettings.Default.RenderingFarPlaneDistance
            };
            // Every pick in the 3D view goes through OnSelectedScanPointChanged.
            PointCloud3DViewModel.SelectedSdePointChanged += OnSelectedScanPointChanged;

            PickerTools = new FixDualScanPickerToolsViewModel(PointCloud3DViewModel, measurementTrack);

            // Adding this object to the scene lets the renderer call Draw, which paints the pick
            // marker and the Result overlay.
            PointCloud3DViewModel.Add(this);
            PointCloud3DViewModel.Add(new BSplineTrackOpenGlObject(measurementTrack, BaseSettings<ColorSettings>.Instance.Analysis3DPrimaryTrackColor,
                BaseSettings<ColorSettings>.Instance.Analysis3DSecondaryTrackColor));

            // Throws InvalidOperationException when there is no current project or it has no
            // database.
            _db = GedoScan2Project.Current?.Database ?? throw new InvalidOperationException();
            Result = new FixDualScanGeometryResultViewModel(scanGeo, measurementTrack);
        }

        /// <summary>
        /// Shows the top device's scans and makes the camera follow the track. The work is
        /// synchronous, so an already completed task is returned.
        /// </summary>
        internal Task OnLoadedAsync()
        {
            DisplayScansForDevice(0);

            PointCloud3DViewModel.EnableTrackCamera(MeasurementTrack);
            return Task.CompletedTask;
        }

        #region Properties

        public BSplineTrack MeasurementTrack { get; }

        public PointCloud3DViewModel PointCloud3DViewModel { get; }

        public FixDualScanPickerToolsViewModel PickerTools { get; }

        public FixDualScanDisplayMode DisplayMode
        {
            get => _displayMode;
            // Clears the marker and raises the button-visibility properties, which are computed
            // from the mode. It then reloads the scans, even when the same value is assigned
            // again.
            set
            {
                _displayMode = value;
                _pickerToolObject = null;
                OnPropertyChanged(nameof(DisplayMode));
                OnPropertyChanged(nameof(IsBackButtonVisible));
                OnPropertyChanged(nameof(IsNextButtonVisible));
                OnPropertyChanged(nameof(IsOkButtonVisible));
                DisplayScansFor(value);
            }
        }

        /// <summary>
        /// Back is shown on stages 2 and 3, Next on stages 1 and 2, and OK only on stage 3.
        /// </summary>
        public bool IsBackButtonVisible => DisplayMode is FixDualScanDisplayMode.BottomDeviceOnly or FixDualScanDisplayMode.BothDevices;

        public bool IsNextButtonVisible => DisplayMode is FixDualScanDisplayMode.TopDeviceOnly or FixDualScanDisplayMode.BottomDeviceOnly;

        public bool IsOkButtonVisible => DisplayMode is FixDualScanDisplayMode.BothDevices;

        public FixDualScanGeometryResultViewModel Result { get; }

        /// <summary>
        /// NextCommandCanExecute treats a null ModifiedGeometry as not yet available.
        /// </summary>
        public ScanGeometry GetModifiedGeometry() => Result.ModifiedGeometry;

        #endregion

        #region Region "3d Renderer"

        /// <summary>
        /// Draws the current pick marker, if there is one, and then the Result overlay, passing
        /// both the same camera offset.
        /// </summary>
        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            _pickerToolObject?.Draw(gl, cameraOffset);
            Result.Draw(gl, cameraOffset);
        }

        public void Dispose()
        {
            PointCloud3DViewModel.Clear();
        }

        /// <summary>
        /// An async void event handler. Each click first drops the marker and ignores results
        /// without a point. ConfigureAwait(true) keeps the continuation on the UI thread, which
        /// updates Result and the camera.
        /// </summary>
        private async void OnSelectedScanPointChanged(object sender, SelectedSdePointChangedEventArgs e)
        {
            _pickerToolObject = null;

            var clickedResult = e.PickingResult;
            if (clickedResult == null
                || !clickedResult.HasPoint)
            {
                return;
            }

            var p = clickedResult.Point;

            // NOTE: Even if a custom point was clicked (which happens with `HasPoint`),
            // there is still a track in the scene, which can be used to center the camera,
            // to make scrolling easier.
            bool hasProjection = MeasurementTrack.TryProject(true, p, perpendicularToGradient: true, out ITrackProjectionResult trackProjection);

            // Only Control by itself matches, so Ctrl+Shift does not recenter. A free camera
            // centers on the clicked point. A track camera centers on the projected chainage, and
            // only when the projection succeeded.
            if (clickedResult.ModifierKeys == ModifierKeys.Control)
            {
                if (!PointCloud3DViewModel.CameraFollowsTrack)
                {
                    PointCloud3DViewModel.CenterOnCustomPoint(p);
                }
                else if (PointCloud3DViewModel.CameraFollowsTrack & hasProjection)
                {
                    PointCloud3DViewModel.CenterOnLocalChainageWithTarget((ILocalTrackProjectionResult)trackProjection);
                }
            }

            // An undefined target or a non-valid detection returns without changing Result, so
            // earlier picks are kept.
            var targetPoint = await PickerTools.UpdateAsync(clickedResult).ConfigureAwait(true);
            if (targetPoint.IsUndefined || PickerTools.DetectionState != DetectionState.IsValid)
            {
                return;
            }

            UpdatePickedPoint(targetPoint, trackProjection);
        }

        /// <summary>
        /// Stage 1 stores the top point, shows the marker and moves the camera close to it. Stage 2
        /// stores the bottom point and shows the marker without moving the camera. Stage 3 only
        /// clears the marker, so clicks there never change the picks.
        /// </summary>
        private void UpdatePickedPoint(Point3D targetPoint, ILocalTrackProjectionResult ti)
        {
            switch (DisplayMode)
            {
                case FixDualScanDisplayMode.TopDeviceOnly:
                    Result.PickedPointTop = targetPoint;
                    _pickerToolObject = PickerTools.PointPickingHandler.GetGlObject();
                    FocusCameraOnPoint(targetPoint, ti);
                    break;

                case FixDualScanDisplayMode.BottomDeviceOnly:
                    Result.PickedPointBot = targetPoint;
                    _pickerToolObject = PickerTools.PointPickingHandler.GetGlObject();
                    break;

                case FixDualScanDisplayMode.BothDevices:
                    _pickerToolObject = null;
                    break;
            }
        }

        /// <summary>
        /// The sign of the lateral offset chooses the side to view from. For example, a Lateral of
        /// 0.8 gives +DirectionRight, while -0.5 or 0 gives -DirectionRight. Without a valid
        /// projection the camera centers on the point alone, and in both cases the target distance
        /// is set to 1.
        /// </summary>
        private void FocusCameraOnPoint(Point3D p, ILocalTrackProjectionResult ti)
        {
            if (ti != null && ti.IsValid())
            {
                var hOffset = ti.MeasureOffsetToCenter(true, true);
                Vector3D lat = hOffset.Lateral > 0 ? +ti.DirectionRight : -ti.DirectionRight;

                PointCloud3DViewModel.CenterOnCustomPoint(p, lat);
            }
            else
            {
                PointCloud3DViewModel.CenterOnCustomPoint(p);
            }
            PointCloud3DViewModel.SetDistanceToTarget(1);
        }

        #endregion

        #region Commands

        public CommandBase ResetViewCommand => _resetViewCommand ?? (_resetViewCommand = new DelegateCommand(ResetViewExecute));
        private CommandBase _resetViewCommand;

        private void ResetViewExecute(object obj)
        {
            PointCloud3DViewModel.ResetCamera();
        }

        public CommandBase ToggleCameraModeCommand => _toggleCameraModeCommand ?? (_toggleCameraModeCommand = new DelegateCommand(ToggleCameraModeCommandExecute));
        private CommandBase _toggleCameraModeCommand;

        private void ToggleCameraModeCommandExecute(object obj)
        {
            if (PointCloud3DViewModel.CameraFollowsTrack)
            {
                PointCloud3DViewModel.EnableFreeCamera();
            }
            else
            {
                PointCloud3DViewModel.EnableTrackCamera(MeasurementTrack);
            }
        }

        /// <summary>
        /// Enabled exactly when the Back button is visible. ListenOn re-evaluates the command when
        /// the mode or either picked point changes.
        /// </summary>
        public CommandBase BackCommand => _backCommand ?? (_backCommand = new DelegateCommand(BackCommandExecute, arg => IsBackButtonVisible)
            .ListenOn(this, vm => vm.DisplayMode)
            .ListenOn(Result, vm => vm.PickedPointTop)
            .ListenOn(Result, vm => vm.PickedPointBot)
        );

        private CommandBase _backCommand;

        /// <summary>
        /// Steps back one stage. On the top stage it does nothing.
        /// </summary>
        private void BackCommandExecute(object obj)
        {
            switch (DisplayMode)
            {
                case FixDualScanDisplayMode.BottomDeviceOnly:
                    DisplayMode = FixDualScanDisplayMode.TopDeviceOnly;
                    break;

                case FixDualScanDisplayMode.BothDevices:
                    DisplayMode = FixDualScanDisplayMode.BottomDeviceOnly;
                    break;
            }
        }

        public CommandBase NextCommand => _nextCommand ?? (_nextCommand = new DelegateCommand(NextCommandExecute, NextCommandCanExecute)
            .ListenOn(this, vm => vm.IsNextButtonVisible)
            .ListenOn(Result, vm => vm.PickedPointTop)
            .ListenOn(Result, vm => vm.PickedPointBot)
        );
        private CommandBase _nextCommand;

        /// <summary>
        /// Stage 1 needs a defined top point. Stage 2 needs Result to have produced a modified
        /// geometry. Stage 3 never allows Next.
        /// </summary>
        private bool NextCommandCanExecute(object obj)
        {
            return DisplayMode switch
            {
                FixDualScanDisplayMode.TopDeviceOnly => !Result.PickedPointTop.IsUndefined,
                FixDualScanDisplayMode.BottomDeviceOnly => Result.ModifiedGeometry != null,
                FixDualScanDisplayMode.BothDevices => false,
                _ => false
            };
        }

        private void NextCommandExecute(object obj)
        {
            switch (DisplayMode)
            {
                case FixDualScanDisplayMode.TopDeviceOnly:
                    DisplayMode = FixDualScanDisplayMode.BottomDeviceOnly;
                    break;

                case FixDualScanDisplayMode.BottomDeviceOnly:
                    DisplayMode = FixDualScanDisplayMode.BothDevices;
                    break;
            }
        }

        /// <summary>
        /// Enabled only while Result.SelectionIsValid, and re-evaluated whenever that value
        /// changes.
        /// </summary>
        public CommandBase OkCommand => _okCommand ?? (_okCommand = new DelegateCommand(_ => { }, _ => Result.SelectionIsValid)
            .ListenOn(Result, vm => vm.SelectionIsValid));
        private CommandBase _okCommand;

        #endregion

        #region Helpers

        /// <summary>
        /// Maps each stage to device ids. An unknown mode throws after the setter has already
        /// stored it.
        /// </summary>
        private void DisplayScansFor(FixDualScanDisplayMode mode)
        {
            switch (mode)
            {
                case FixDualScanDisplayMode.TopDeviceOnly:
                    DisplayScansForDevice(0);
                    break;

                case FixDualScanDisplayMode.BottomDeviceOnly:
                    DisplayScansForDevice(1);
                    break;

                case FixDualScanDisplayMode.BothDevices:
                    DisplayScansForDevice(0, 1);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        /// <summary>
        /// Replaces the shown point clouds with every scan of the given devices, loaded from the
        /// database. The rendering settings are read on each call, so any change to them takes
        /// effect at the next stage switch.
        /// </summary>
        private void DisplayScansForDevice(params int[] deviceIds)
        {
            PointCloud3DViewModel.PointCloudModels.Clear();

            var s = AppSettings.Default;

            foreach (var deviceId in deviceIds)
            {
                var scans = _scans[deviceId];
                foreach (var scan in scans)
                {
                    var sdeScan = _db.GetScan(scan.ScanId);

                    // When colored rendering is off, scans are drawn in grey scale.
                    var scanColorMode = s.RenderingScansWithColor
                        ? SdeColorMode.Attribute
                        : SdeColorMode.GreyScale;

                    var model = new SdeRenderModel(new Model(sdeScan), s.RenderingBrightness, s.RenderingContrast,
                        s.RenderingBlendingFactor, s.RenderingScanPointSize, scanColorMode);

                    PointCloud3DViewModel.Add(model);
                }
            }
        }

        #endregion
    }
}
