/*
 * Drives the scanner calibration window. On load it fits a sphere near every reference point of
 * every measurement, then builds one ScannerCalibration per device from all measured sphere
 * centers. Selecting a measurement loads that device's scan into the 3D view and rebinds its
 * reference points. A left-click pick while a target is active fits a sphere near the clicked
 * point and stores the center, which recomputes every device result. OnLoadedAsync and
 * OnClosingAsync share one cancellation source, and IsBusy blocks picking and the OK command.
 * ResultGeometry and OK accept only when every device's calibration is valid.
 */
using FluentValidation;
using log4net;
using SharpGL;
using SharpGL.Enumerations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.SphereFitter;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;
using AppSettings = Brimeto.Rw.GedoScan2.Ui.Core.AppSettings;
using PointPickingSphereHandler = Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.SphereHandler;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration
{
    public class ScanCalibrationViewModel : ValidatableViewModelBase<ScanCalibrationViewModel>, IOpenGlObject, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger("ScanCalibrationViewModel");

        private readonly Database _db;
        /// <summary>
        /// Cancelled by OnClosingAsync. Auto-detection checks it before each reference point, and
        /// OnLoadedAsync checks it to skip the final result update and selection.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// Holds one result per device id of the original geometry and is fixed after construction;
        /// UpdateCalibrationResult only replaces each entry's Calibration.
        /// </summary>
        private readonly ReadOnlyDictionary<int, ScanDeviceCalibrationResultViewModel> _results;

        public ScanCalibrationViewModel(ScanCalibrationMeasurementViewModel[] measurements,
                                        Database db)
        {
            // Precondition: at least one measurement and no null entries, because the first
            // measurement supplies the geometry that all devices are calibrated against.
            if (measurements == null ||
                measurements.Length == 0 ||
                measurements.Any(a => a == null))
            {
                throw new ArgumentException(@"null or empty measurements", nameof(measurements));
            }

            _db = db ?? throw new ArgumentNullException(nameof(db));
            _cts = new CancellationTokenSource();

            // If the first measurement has no Measurement or Geometry, this is null,
            // NumberOfDevices is 0 and no device results are created.
            OriginalScanGeometry = measurements.First().Measurement?.Geometry;
            NumberOfDevices = OriginalScanGeometry?.NumberOfDevices ?? 0;

            Measurements = measurements;
            ReferencePoints = new ObservableCollection<ScanCalibrationReferencePoint>();

            var results = new Dictionary<int, ScanDeviceCalibrationResultViewModel>();

            // The indexer assignment means a repeated device id keeps only the last result view
            // model.
            foreach (var device in OriginalScanGeometry?.Devices ?? Array.Empty<ScanGeometryDevice>())
            {
                var id = device.DeviceId;
                results[id] = new ScanDeviceCalibrationResultViewModel(this, id);
            }

            _results = new ReadOnlyDictionary<int, ScanDeviceCalibrationResultViewModel>(results);

            PointCloudViewModel = new PointCloud3DViewModel
            {
                ShadingMode = AppSettings.Default.RenderingAmbientShading ? SdeShadingMode.Hard : SdeShadingMode.None,
                InvertCameraRotation = AppSettings.Default.InvertCameraRotation,
                FarPlaneDistance = AppSettings.Default.RenderingFarPlaneDistance
            };

            // Picks in the 3D view are routed to sphere fitting, and registering this object with
            // the viewer lets Draw render the reference markers.
            PointCloudViewModel.SelectedSdePointChanged += PointCloudViewModelOnSelectedSdePointChanged;
            PointCloudViewModel.Add(this);
        }

        #region public api

        /// <summary>
        /// Failures during auto-detection are logged rather than rethrown, so the window still
        /// opens with whatever centers were found.
        /// </summary>
        public async Task OnLoadedAsync()
        {
            IsBusy = true;

            try
            {
                await AutoDetectSpheresAsync(_cts.Token);
            }
            catch (Exception exception)
            {
                Logger.Error(@"AutoTargetDetection failed", exception);
            }
            finally
            {
                IsBusy = false;

                // Selecting the first measurement goes through the SelectedMeasurement setter,
                // which loads its scan and reference points into the view.
                if (!_cts.IsCancellationRequested)
                {
                    UpdateCalibrationResult();

                    // trigger view to fit grid horizon line correction
                    SelectedMeasurement = Measurements.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// The token is only checked between reference points, and the background fit of a manual
        /// pick ignores it, so this loop polls every 500 ms until the running fit ends and IsBusy
        /// drops.
        /// </summary>
        public async Task OnClosingAsync()
        {
            await _cts.CancelAsync().ConfigureAwait(false);

            while (IsBusy)
            {
                Logger.Warn(@"busy; waiting for cancellation...");
                await Task.Delay(500).ConfigureAwait(false);
            }
        }

        #endregion public api

        #region data view properties

        public ScanGeometry OriginalScanGeometry { get; }

        public int NumberOfDevices { get; }

        public ScanCalibrationMeasurementViewModel[] Measurements { get; }

        private ScanCalibrationMeasurementViewModel _selectedMeasurement;

        /// <summary>
        /// Assigning the same instance does nothing. Clearing the active target before
        /// LoadMeasurement ensures it never points at a reference point of the previous
        /// measurement; null empties the view.
        /// </summary>
        public ScanCalibrationMeasurementViewModel SelectedMeasurement
        {
            get => _selectedMeasurement;
            set
            {
                if (!ReferenceEquals(_selectedMeasurement, value))
                {
                    _selectedMeasurement = value;
                    OnPropertyChanged(nameof(SelectedMeasurement));

                    // cancel active target...
                    ActivePickingTarget = null;
                    LoadMeasurement(value);
                }
            }
        }

        public ObservableCollection<ScanCalibrationReferencePoint> ReferencePoints { get; }

        /// <summary>
        /// Stored in app settings and read live by sphere fitting, the center guess and the cross
        /// size in Draw. Only the currently shown points are updated here; other points get the
        /// value when LoadMeasurement shows them.
        /// </summary>
        public double SphereRadius
        {
            get => AppSettings.Default.SphereRadius;
            set
            {
                AppSettings.Default.SphereRadius = value;
                OnPropertyChanged(nameof(SphereRadius));

                foreach (var resourcePoint in ReferencePoints)
                {
                    resourcePoint.OpenGlSphereRadius = value;
                }
            }
        }

        public event EventHandler<EventArgs> TargetSelected;

        private ScanCalibrationReferencePoint _activePickingTarget;

        /// <summary>
        /// The setter always raises TargetSelected, even for null or the same target. It turns off
        /// picking on the old target, turns it on for the new one and centers the camera on its
        /// reference point.
        /// </summary>
        public ScanCalibrationReferencePoint ActivePickingTarget
        {
            get => _activePickingTarget;
            set
            {
                if (_activePickingTarget != null)
                {
                    _activePickingTarget.IsPickingActive = false;
                }

                _activePickingTarget = value;
                OnPropertyChanged(nameof(ActivePickingTarget));
                TargetSelected?.Invoke(this, EventArgs.Empty);

                if (value != null)
                {
                    value.IsPickingActive = true;
                    PointCloudViewModel.CenterOnCustomPoint(value.ReferencePoint);
                }
            }
        }

        public PointCloud3DViewModel PointCloudViewModel { get; }

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        public IEnumerable<ScanDeviceCalibrationResultViewModel> Results => _results.Values;

        /// <summary>
        /// Returns the original geometry until every device has a valid calibration, then a clone
        /// with each device calibration applied in turn. For example, with devices 1 and 2 where
        /// only 1 is valid, the original is returned. With no devices, Any is false and an
        /// unmodified clone is returned.
        /// </summary>
        public ScanGeometry ResultGeometry
        {
            get
            {
                var results = Results.Select(s => s.Calibration).ToArray();

                // not yet completed or any device is not valid
                if (results.Any(a => a == null || !a.IsValid))
                {
                    return OriginalScanGeometry;
                }

                var result = OriginalScanGeometry.Clone(true);

                foreach (var calibration in results)
                {
                    result.ApplyScannerCalibrationForDevice(calibration);
                }

                return result;
            }
        }

        #endregion data view properties

        #region commands

        private CommandBase _selectTargetCommand;

        public CommandBase SelectTargetCommand
        {
            get
            {
                return _selectTargetCommand ??=
                       new DelegateCommand(SelectTargetExecute, SelectTargetCanExecute, nameof(SelectTargetCommand));
            }
        }

        /// <summary>
        /// Any parameter is accepted; SelectTargetExecute casts it to
        /// ScanCalibrationReferencePoint, so the view must bind a reference point or null.
        /// </summary>
        private bool SelectTargetCanExecute(object parameter)
        {
            return true;
        }

        private void SelectTargetExecute(object parameter)
        {
            ActivePickingTarget = (ScanCalibrationReferencePoint)parameter;
        }

        /// <summary>
        /// Any button other than left cancels picking. A left click fits a sphere only when a
        /// target is active, nothing is busy and the pick hit a point.
        /// </summary>
        private async void PointCloudViewModelOnSelectedSdePointChanged(object sender,
                                                                        SelectedSdePointChangedEventArgs e)
        {
            if (e.PickingResult == null ||
                IsBusy)
            {
                return;
            }

            // picking has been cancelled by some mouse button!
            if (e.PickingResult.MouseButton != MouseButton.Left)
            {
                ActivePickingTarget = null;
                return;
            }

            // Captured before the await so the fitted center goes to the target that was active
            // when the user clicked.
            var target = ActivePickingTarget;

            if (target == null ||
                !e.PickingResult.HasPoint)
            {
                return;
            }

            var pickingResult = new PickingResultViewModel(e.PickingResult);

            // Set on the UI thread before the fit starts, so further clicks are ignored and OK is
            // disabled until the finally block clears it.
            IsBusy = true;

            try
            {
                var sphereFitting = await Task.Run(() =>
                {
                    var scanIds = GetScansFor(SelectedMeasurement);
                    var guess = GuessSphereCenter(pickingResult.Point);

                    return DetectSphere(guess, scanIds);
                });

                // When no sphere can be fitted the target stays active, so the user can simply
                // click again.
                if (sphereFitting != null)
                {
                    ActivePickingTarget = null;
                    target.MeasuredLocation = sphereFitting.Center;
                    UpdateCalibrationResult();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(@"sphere fitting at picked point failed", exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Moves the clicked surface point horizontally, away from the track-plane point it
        /// projects to, by half the sphere radius. It returns the picked point unchanged when no
        /// measurement, track or geometry is available or the projection fails. Example: plane
        /// point (0,0,0), pick (3,4,2), radius 0.1 gives v1 (3,4,0), scaled to length 0.05 as
        /// (0.03,0.04,0), so the guess is (3.03,4.04,2).
        /// </summary>
        private Point3D GuessSphereCenter(Point3D pickedPoint)
        {
            var measurement = SelectedMeasurement;

            if (measurement == null)
            {
                return pickedPoint;
            }

            var calibrationMeasurement = measurement.Measurement;
            var scanGeometry = calibrationMeasurement?.Geometry;
            var deviceId = measurement.Deviceid;
            var localBSplineTrack = calibrationMeasurement?.Track?.LocalTrack;

            if (calibrationMeasurement == null ||
                localBSplineTrack == null ||
                scanGeometry == null)
            {
                return pickedPoint;
            }

            var localTrackPlane = scanGeometry.ComputeRelativeScannerPlane(deviceId);
            var localTrackPlaneProjection = new LocalTrackPlaneProjection(localBSplineTrack, localTrackPlane, Side.Right);

            if (!localTrackPlaneProjection.TryProject(pickedPoint, out var result))
            {
                return pickedPoint;
            }

            var v1 = new Vector3D(result.Plane.Point, pickedPoint);
            // Z is dropped so the shift stays horizontal; the picked height is kept.
            v1 = new Vector3D(v1.X, v1.Y, 0); //remove z fraction

            // move half the sphere radius along the horizontal offset from the plane point
            var translation = v1.ScaleToLength(SphereRadius * 0.5);
            var sphereCenter = pickedPoint + translation;

            return sphereCenter;
        }

        private CommandBase _okCommand;

        public CommandBase OkCommand
        {
            get
            {
                // ListenOn re-evaluates CanExecute when IsBusy changes, and
                // UpdateCalibrationResult raises it after results change.
                return _okCommand ??=
                       new DelegateCommand(OkExecute, OkCanExecute, nameof(OkCommand))
                           .ListenOn(this, vm => IsBusy);
            }
        }

        /// <summary>
        /// Requires an idle view model and a valid calibration for every device. With no devices
        /// All is true, so OK is enabled once idle.
        /// </summary>
        private bool OkCanExecute(object parameter)
        {
            return
                !IsBusy &&
                Results.All(
                    a => a.Calibration != null &&
                         a.Calibration.IsValid);
        }

        private void OkExecute(object parameter)
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }

        internal event EventHandler<EventArgs> Closing;

        #endregion commands

        #region sphere fitting

        /// <summary>
        /// Runs sequentially, one reference point at a time, each fit on a long-running task that
        /// uses the reference point itself as the start guess. A null result or an undefined center
        /// is logged and skipped, leaving MeasuredLocation as it was. OnLoadedAsync recomputes all
        /// results once afterwards.
        /// </summary>
        private async Task AutoDetectSpheresAsync(CancellationToken ct)
        {
            Logger.InfoFormat(@"AutoTargetDetection Begin...");

            foreach (var measurement in Measurements)
            {
                var scanIds = GetScansFor(measurement);

                Logger.InfoFormat(@"AutoTargetDetection '{0}' has {1} scans, {2} points",
                    measurement.Name, scanIds.Length, scanIds.Sum(s => s.PointCount));

                foreach (var scrp in measurement.ReferencePoints)
                {
                    if (ct.IsCancellationRequested)
                    {
                        Logger.Warn(@"cancellation requested");
                        return;
                    }

                    var res = await Task.Factory.StartNew(() => AutoDetectSphere(scrp, scanIds),
                                          TaskCreationOptions.LongRunning);

                    if (res == null || res.Center.IsUndefined)
                    {
                        Logger.WarnFormat(@"AutoTargetDetection '{0}' ({1}) failed", measurement.Name, scrp.Id);
                        continue;
                    }

                    Logger.InfoFormat(@"AutoTargetDetection '{0}' ({1}): {2}", measurement.Name, scrp.Id, res);
                    scrp.MeasuredLocation = res.Center;
                }
            }

            Logger.Info(@"AutoTargetDetection End");
        }

        /// <summary>
        /// Uses only the scan recorded for the measurement's own device id, looked up through its
        /// database id.
        /// </summary>
        private ScanId[] GetScansFor(ScanCalibrationMeasurementViewModel measurement)
        {
            var deviceId = measurement.Deviceid;
            var guid = measurement.Measurement.DatabaseIds[deviceId];

            return new[] { _db.GetScan(guid) };
        }

        private SphereFittingResult AutoDetectSphere(ScanCalibrationReferencePoint vm,
                                                     ScanId[] scanIds)
        {
            return DetectSphere(vm.ReferencePoint, scanIds);
        }

        /// <summary>
        /// Collects scan points in a box around the guess, sized by the radius. Fewer than 20
        /// points, or a failed ICP fit, returns null, so callers treat null as no sphere found.
        /// </summary>
        private SphereFittingResult DetectSphere(Point3D point, ScanId[] scanIds)
        {
            var radius = SphereRadius;
            var points = PointPickingSphereHandler.ExtractBoxAroundPoint(scanIds, point, radius);

            if (points == null ||
                points.Length < 20)
            {
                return null;
            }

            return PointPickingSphereHandler.TryFitSphereIcp(point, points, radius, true, 0.005, out var result)
                       ? result
                       : null;
        }

        #endregion sphere fitting

        #region measurement

        /// <summary>
        /// Handlers are removed before clearing, so points of the previous measurement no longer
        /// trigger recalculation. Reference points are shown even when the scan cannot be loaded,
        /// because the early return comes after them.
        /// </summary>
        internal void LoadMeasurement(ScanCalibrationMeasurementViewModel calibMeasurement)
        {
            foreach (var resourcePoint in ReferencePoints)
            {
                resourcePoint.PropertyChanged -= OnScanCalibrationReferencePointPropertyChanged;
            }

            ReferencePoints.Clear();
            PointCloudViewModel.PointCloudModels.Clear();

            var refPoints = calibMeasurement?.ReferencePoints;

            if (refPoints != null)
            {
                foreach (var resourcePoint in refPoints)
                {
                    resourcePoint.OpenGlSphereRadius = SphereRadius;
                    ReferencePoints.Add(resourcePoint);
                    resourcePoint.PropertyChanged += OnScanCalibrationReferencePointPropertyChanged;
                }
            }

            if (_db == null ||
                calibMeasurement == null ||
                !calibMeasurement.Measurement.HasSyncData)
            {
                return;
            }

            var deviceId = calibMeasurement.Deviceid;
            var guid = calibMeasurement.Measurement.DatabaseIds[deviceId];

            var scan = new Model(_db.GetScan(guid));
            var settings = AppSettings.Default;
            // Colours scans by range when RenderingScansWithColor is set, otherwise by height.
            var colorMode = settings.RenderingScansWithColor ? SdeColorMode.Range : SdeColorMode.Height;

            var scanModel = new SdeRenderModel(scan, settings.RenderingBrightness, settings.RenderingContrast, settings.RenderingBlendingFactor,
                settings.RenderingScanPointSize, colorMode);

            PointCloudViewModel.Add(scanModel);

            var localBSplineTrack = calibMeasurement.Measurement.Track.LocalTrack;
            var evaluateAtLocalStation = localBSplineTrack.EvaluateAtLocalStation(localBSplineTrack.LocalBeginStation);
            // The camera target is the track center at the local begin station, raised 1.8 along Z
            // and looking in the track's forward direction.
            var sphereCenter = evaluateAtLocalStation.TrackCenter + 1.8 * Vector3D.ZAxis;

            PointCloudViewModel.CenterOnCustomPoint(sphereCenter, evaluateAtLocalStation.DirectionForward);
        }

        private void OnScanCalibrationReferencePointPropertyChanged(object sender,
                                                                    PropertyChangedEventArgs e)
        {
            // Only changes of MeasuredLocation affect the calibration, so other property changes
            // are ignored.
            if (e.PropertyName == nameof(ScanCalibrationReferencePoint.MeasuredLocation))
            {
                UpdateCalibrationResult();
            }
        }

        // updates all (since data is interconnected for callarel file)
        private void UpdateCalibrationResult()
        {
            // Builds a fresh calibration for each device from scratch on every call. The
            // TryCalibrate result is not checked here; validity is read later through
            // Calibration.IsValid by ResultGeometry and OkCanExecute.
            foreach (var deviceId in (OriginalScanGeometry?.Devices ?? Array.Empty<ScanGeometryDevice>()).Select(s => s.DeviceId))
            {
                var calibration = CreateCalibrationFor(deviceId);
                calibration.TryCalibrate();
                _results[deviceId].Calibration = calibration;

                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Only measurements for the requested device are used. Each measurement contributes its
        /// own track and geometry, and reference points without a measured location are skipped.
        /// </summary>
        private ScannerCalibration CreateCalibrationFor(int deviceId)
        {
            var calibration = new ScannerCalibration(OriginalScanGeometry, deviceId);

            // collect all measurements for the requested device --> use calibration
            foreach (var measurement in Measurements.Where(w => w.Deviceid == deviceId))
            {
                var track = measurement.Measurement.Track;
                var geometry = measurement.Measurement.Geometry;

                foreach (var point in measurement.ReferencePoints)
                {
                    if (!point.HasMeasuredLocation)
                    {
                        continue;
                    }

                    try
                    {
                        calibration.AddMeasurementPoint(
                            measurement: measurement.Name,
                            ptno: point.Id,
                            refPoint: point.ReferencePoint,
                            track: track,
                            scanGeometry: geometry,
                            measuredPoint: point.MeasuredLocation
                        );
                    }
                    catch (Exception exception)
                    {
                        // A point that cannot be added is logged and its DisableCommand is
                        // executed; the rest of the calibration continues without it.
                        Logger.Error("failed to add measurement point " + point.Id + " from " + measurement.Name, exception);

                        point.DisableCommand.Execute(null);
                    }
                }
            }

            return calibration;
        }

        #endregion measurement

        #region conditional debug printing

        [Conditional("DEBUG")]
        private static void ConditionalDebugPrintPoint(ScanCalibrationMeasurementViewModel m, ScanCalibrationReferencePoint rp)
        {
        }

        [Conditional("DEBUG")]
        private static void ConditionalDebugPrintStats(ScanDeviceCalibrationResultViewModel calibrationVm)
        {
            var stats = calibrationVm.Statistics;

            if (stats == null)
            {
                return;
            }

            var maxLabelLength = stats.TrackPointDistances.Keys.Max(m => m.Length);

            foreach (var tpStat in stats.TrackPointDistances.OrderBy(o => o.Key))
            {
                string Format(double s)
                {
                    if (s < 6)
                    {
                        return new string('─', (int)Math.Round(s));
                    }

                    if (s < 10)
                    {
                        return new string('-', (int)Math.Round(s));
                    }

                    return new string('·', (int)Math.Round(s));
                }

                var arr = tpStat.Value.Select(s => Format(s)).ToArray();

                Logger.DebugFormat(@"{0} ├{1}┤", tpStat.Key.PadRight(maxLabelLength),
                    string.Join("┼", arr));
            }

            var systemTranslation = calibrationVm.Calibration.SystemTranslation;
            var device = calibrationVm.OriginalDevice;

            Logger.DebugFormat(@"corrected ScannerDq={0}", device.ScannerDq + systemTranslation.X);
            Logger.DebugFormat(@"corrected ScannerDs={0}", device.ScannerDs + systemTranslation.Y);
            Logger.DebugFormat(@"corrected ScannerDh={0}", device.ScannerDh + systemTranslation.Z);

            var eulers = calibrationVm.Calibration.CalibratedScanGeometry
                                      .InverseTransform(false, calibrationVm.DeviceId)
                                      .Transformation.EulerAnglesFromRotationMatrixXzy();
            Logger.DebugFormat(@"corrected ScannerRotationX={0}", eulers[0]);
            Logger.DebugFormat(@"corrected ScannerRotationY={0}", eulers[1]);
            Logger.DebugFormat(@"corrected ScannerRotationZ={0}", eulers[2]);

            var configName = device.ConfigName;
            Logger.DebugFormat(@"^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^ all the above was for device    #{0} {1}",
                calibrationVm.DeviceId, configName);
        }

        #endregion conditional debug printing

        #region open gl object

        /// <summary>
        /// Nothing is drawn without a GL context or a selected measurement. Vertices are given
        /// relative to the camera offset, which is why it is subtracted from the reference point.
        /// </summary>
        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            var measurement = SelectedMeasurement;

            if (gl == null ||
                measurement == null)
            {
                return;
            }

            gl.LineWidth(1);
            var radius = SphereRadius;

            // Draws three axis-aligned lines spanning plus and minus the sphere radius through the
            // point; for a radius of 0.05 each arm is 0.1 long.
            void DrawCross(Point3D p)
            {
                gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
                gl.Begin(BeginMode.Lines);
                gl.Vertex(p.X - radius, p.Y, p.Z);
                gl.Vertex(p.X + radius, p.Y, p.Z);

                gl.Vertex(p.X, p.Y - radius, p.Z);
                gl.Vertex(p.X, p.Y + radius, p.Z);

                gl.Vertex(p.X, p.Y, p.Z - radius);
                gl.Vertex(p.X, p.Y, p.Z + radius);

                gl.End();
            }

            var activePickingTarget = ActivePickingTarget;

            // While a target is active only its amber cross is drawn and the other reference
            // points are hidden.
            if (activePickingTarget != null)
            {
                gl.Color((byte)255, (byte)190, (byte)0);
                DrawCross(activePickingTarget.ReferencePoint - cameraOffset);

                return;
            }


            foreach (var resourcePoint in measurement.ReferencePoints)
            {
                resourcePoint.Draw(gl, cameraOffset);
            }
        }

        #endregion open gl object

        #region validation

        /// <summary>
        /// A new validator is created on every call.
        /// </summary>
        protected override IValidator<ScanCalibrationViewModel> Validator()
        {
            return new ScanCalibrationValidator();
        }

        #endregion validation

        #region IDisposable

        /// <summary>
        /// Disposes the database passed to the constructor as well, so this instance owns it, along
        /// with the cancellation source.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _db?.Dispose();
                _cts.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable


        internal static string sj(Point3D p)
        {
            return FormattableString.Invariant(
                $"new Point3D({p.X},{p.Y},{p.Z})");
        }
    }
}
