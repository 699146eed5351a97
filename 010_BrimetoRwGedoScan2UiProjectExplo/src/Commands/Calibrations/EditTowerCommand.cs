/*
 * Edits a scanner tower's geometry either for a calibration or for a single measurement, depending
 * on which constructor created the command. The geometry comes from the calibration's first
 * measurement or from the measurement information. A GX50 editor or a general tower editor returns
 * a modified copy, and the rest runs only when it differs from the original. A calibration first
 * drops its synchronized data, after a warning when there is any, then rewrites each measurement's
 * .geo file under raw. A measurement writes its own geometry. The project is saved in both cases.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Information;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Calibrations
{
    /// <summary>
    /// Command to edit the selected calibration tower.
    /// </summary>
    public class EditTowerCommand : CommandBase
    {
        #region Fields

        /// <summary>
        /// Exactly one of these two fields is set, chosen by the constructor; the other stays null
        /// and selects the code path.
        /// </summary>
        private readonly CalibrationNodeViewModel _calibration;
        private readonly MeasurementInformationViewModel _measurementInfo;

        #endregion Fields

        #region Constructors

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public EditTowerCommand(CalibrationNodeViewModel calibration)
        {
            _calibration = calibration;

            ListenOn(calibration, vm => vm.BackgroundJob);
        }

        public EditTowerCommand(MeasurementInformationViewModel measurementInfo)
        {
            // Only this constructor rejects null.
            _measurementInfo = measurementInfo ?? throw new ArgumentNullException(nameof(measurementInfo));

            // CanExecute reads both CanEdit and ScanGeometry, so a change in either re-evaluates
            // the command.
            ListenOn(measurementInfo, vm => vm.CanEdit);
            ListenOn(measurementInfo, vm => vm.ScanGeometry);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the calibration's scan geometry.
        /// </summary>
        public ScanGeometry ScanGeometry
        {
            get
            {
                // A null calibration means the command edits a measurement's geometry.
                if (_calibration == null)
                    return _measurementInfo.ScanGeometry;

                // The first measurement's geometry stands for the whole calibration. With no
                // measurements the result is null and the command is disabled.
                var md = _calibration.Measurements.FirstOrDefault();

                return md?.Geometry;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Controls whether the command can be executed.
        /// </summary>
        /// <param name="parameter">Additional parameter, otherwise null.</param>
        /// <returns>True if the command can be executed, false otherwise.</returns>
        public override bool CanExecute(object parameter)
        {
            // In measurement mode _calibration is null, so this check is skipped.
            if (_calibration?.BackgroundJob != null)
                return false;

            // Compared to false so that a missing measurement information object does not block
            // the command.
            if (_measurementInfo?.CanEdit == false)
                return false;

            return ScanGeometry != null;
        }

        /// <summary>
        /// Executes the actual command logic.
        /// </summary>
        /// <param name="parameter">Additional parameter.</param>
        protected override void DoExecute(object parameter)
        {
            // The geometry is read again because it may have changed since CanExecute last ran.
            var scanGeo = ScanGeometry;
            if (scanGeo == null)
                return;

            if (!ShowEditorDialog(scanGeo, out var modified))
                return;
            // A cancelled dialog or an unchanged geometry returns before any file is written or
            // the project is saved.
            if (modified.Equals(scanGeo))
                return;

            if (_calibration != null)
            {
                UpdateCalibrationData(_calibration, modified);
            }
            else
            {
                _measurementInfo?.WriteGeometryAndUpdate(modified);
            }

            // The project is saved after either branch, including when the calibration update
            // returned early because the user declined the warning.
            GedoScan2Project.Current.Save();
        }

        /// <summary>
        /// GX50 scanners use their own configuration editor and all other types use the tower
        /// editor. Both return true with ModifiedGeometry only when accepted, and on cancel set
        /// modified to null and return false.
        /// </summary>
        private static bool ShowEditorDialog(ScanGeometry scanGeo, out ScanGeometry modified)
        {
            if (scanGeo.ScannerType == ScannerType.GX50)
            {
                var dialog = new Gx50ConfigurationEditorDialog(scanGeo);
                if (!dialog.ShowDialog().GetValueOrDefault())
                {
                    modified = null;
                    return false;
                }

                modified = dialog.ViewModel.ModifiedGeometry;
                return true;
            }
            else
            {
                var dialog = new TowerEditorDialog(scanGeo);
                if (!dialog.ShowDialog().GetValueOrDefault())
                {
                    modified = null;
                    return false;
                }

                modified = dialog.ViewModel.ModifiedGeometry;
                return true;
            }
        }

        private static void UpdateCalibrationData(CalibrationNodeViewModel calibration, ScanGeometry newGeo)
        {
            // The deletion warning appears only when synchronized scans exist; declining it leaves
            // all data and geometry files untouched.
            if (calibration.HasSynchronizedScans
             && !LoadCalibrationCommand.ShowDataDeletionWarningDialog())
            {
                return;
            }

            // Runs before any geometry file is rewritten, including when there were no
            // synchronized scans to warn about.
            calibration.DeleteExistingSynchronizedData();

            // Every measurement receives the same new tower geometry.
            foreach (var measurement in calibration.Measurements)
            {
                UpdateCalibrationRawData(calibration.Directory, measurement, newGeo);
            }
        }

        private static void UpdateCalibrationRawData(DirectoryInfo rootDir, CalibrationMeasurementViewModel cData,
                                                     ScanGeometry updatedGeometry)
        {
            // A null measurement is skipped without touching files.
            if (cData == null)
                return;

            // we are interested in the stored geometry and persist the changes
            cData.Geometry.ApplyTowerModifications(updatedGeometry, true);

            // Raw readings live in <calibration directory>/raw/<MeasurementName>.
            // Directory.EnumerateFiles throws DirectoryNotFoundException if that folder is
            // missing.
            var readingsDir = Path.Combine(rootDir.FullName, "raw", cData.MeasurementName);

            // The first existing .geo file is deleted and its name reused, so the measurement
            // keeps a single geometry file. Without one, the file is named scan.geo.
            var oldFile = Directory.EnumerateFiles(readingsDir, "*.geo").FirstOrDefault();
            string geoFilename;
            if (oldFile != null)
            {
                File.Delete(oldFile);
                geoFilename = oldFile;
            }
            else
            {
                geoFilename = Path.Combine(readingsDir, "scan.geo");
            }

            // Writes the measurement's own geometry, which now carries the tower changes, and not
            // updatedGeometry itself.
            ScanGeometryWriter.Write(cData.Geometry, geoFilename);
        }

        #endregion Methods
    }
}
