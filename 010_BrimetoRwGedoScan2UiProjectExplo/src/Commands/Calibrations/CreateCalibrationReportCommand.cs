/*
 * Builds a calibration report for one scanner device and shows it in a modal dialog owned by the
 * calibration dialog. The calibration and its statistics come from the result view model. The
 * measurement, raw scan and scanner type for the same device id come from the calibration view
 * model. A bitmap of the 3D view is captured once OpenGL rendering has settled, and everything is
 * passed to the report's view model.
 */
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Utilities;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationReport;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Calibrations
{
    /// <summary>
    /// Creates a report of the scanner calibration.
    /// </summary>
    public class CreateCalibrationReportCommand : AsyncCommandBase
    {
        /// <summary>
        /// Source of the measurements and of the point cloud view whose rendering is awaited before
        /// the capture.
        /// </summary>
        private readonly ScanCalibrationViewModel _calibVm;
        /// <summary>
        /// Source of the calibration and its statistics; the command listens to its Statistics
        /// property.
        /// </summary>
        private readonly ScanDeviceCalibrationResultViewModel _resultVm;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="calibVm">The calibration data model.</param>
        /// <param name="resultVm">The calibration result model.</param>
        public CreateCalibrationReportCommand(ScanCalibrationViewModel calibVm, ScanDeviceCalibrationResultViewModel resultVm)
        {
            _calibVm = calibVm;
            _resultVm = resultVm;

            // The report needs statistics, so CanExecute is re-evaluated whenever they change.
            ListenOn(resultVm, vm => vm.Statistics);
        }

        #region Properties

        /// <summary>
        /// Gets the scanner calibration being shown.
        /// </summary>
        public ScannerCalibration ScannerCalibration => _resultVm.Calibration;

        /// <summary>
        /// Gets the statistics of the scanner calibration.
        /// </summary>
        public ScannerCalibrationStatistics Statistics => _resultVm.Statistics;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Controls whether the command can be executed.
        /// </summary>
        /// <param name="parameter">Additional parameter, otherwise null.</param>
        /// <returns>True if the command can be executed, false otherwise.</returns>
        public override bool CanExecute(object parameter)
        {
            // Statistics must exist and the calibration must be valid; the && order means
            // Statistics is tested first.
            return AppArmor.Check(201u) &&
                   Statistics != null && ScannerCalibration.IsValid;
        }

        /// <summary>
        /// Executes the actual command logic.
        /// </summary>
        /// <param name="parameter">Additional parameter.</param>
        protected override async System.Threading.Tasks.Task ExecuteAsync(object parameter,
                                                                          System.Threading.CancellationToken ct)
        {
            // The parameter must be the ScanCalibrationDialog; any other type throws
            // InvalidCastException. The dialog is used both for its 3D view container and as the
            // report's owner.
            var parent = (ScanCalibrationDialog)parameter;

            var calib = ScannerCalibration;
            var deviceId = calib.DeviceId;
            var stats = Statistics;

            // Looks up the measurement by the calibration's device id. A missing measurement, a
            // missing geometry or a missing raw scan each throws InvalidOperationException, so a
            // report is never built from partial data.
            var measurement = _calibVm.Measurements.FirstOrDefault(f => f.Deviceid == deviceId)?.Measurement;
            if (measurement == null)
                throw new System.InvalidOperationException($"no measurements found for #{deviceId}");
            if (measurement.Geometry == null)
                throw new System.InvalidOperationException("measurement's scan geometry is null");

            var scannerType = measurement.Geometry.ScannerType;
            var scan = measurement.RawScans.FirstOrDefault(f => f.DeviceId == deviceId);
            if (scan == null)
                throw new System.InvalidOperationException("measurement's raw data is missing");

            // The capture is awaited before the report view model is created, so the report
            // receives a finished picture.
            var pictureThree = await Capture3DSetupAsync(parent.SdeViewContainer);

            var viewmodel = new CalibrationReportViewModel(calib, stats, pictureThree, scannerType, scan);

            var dialog = new CalibrationReportDialog
            {
                Owner = parent,
                DataContext = viewmodel
            };
            // Shown modally; the command finishes only once the report dialog is closed.
            dialog.ShowDialog();
        }

        private async System.Threading.Tasks.Task<System.Drawing.Bitmap> Capture3DSetupAsync(
            System.Windows.Controls.Border sdeViewContainer)
        {
            // Waits for the point cloud view's OpenGL rendering threads, passing 1000, before the
            // bitmap of the container's child is taken, so the capture shows a rendered frame.
            await _calibVm.PointCloudViewModel.WaitForOpenGlRenderingThreadsAsync(1000);

            return UiCapture.GetBitmap(sdeViewContainer.Child);
        }

        #endregion Methods
    }
}
