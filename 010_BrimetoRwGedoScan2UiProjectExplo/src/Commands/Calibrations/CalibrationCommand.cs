/*
 * Runs a scanner calibration for a calibration node in a modal dialog and stores the accepted
 * result. The command is enabled only when AppArmor.Check(201u) passes and the node has
 * synchronized scans; it listens to both so its enabled state follows them. The result is assigned
 * to the node and also written as a .geo file named after the calibration in the node's directory.
 */
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Calibrations
{
    /// <summary>
    /// Executes a scanner calibration.
    /// </summary>
    public class CalibrationCommand : CommandBase
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="calibrationNode">The calibration model.</param>
        public CalibrationCommand(CalibrationNodeViewModel calibrationNode)
        {
            CalibrationNode = calibrationNode;

            // Re-evaluates CanExecute whenever HasSynchronizedScans changes, because the command
            // needs synchronized scans.
            ListenOn(calibrationNode, vm => vm.HasSynchronizedScans);
            ListenToAppArmorChanges();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the calibration node being shown.
        /// </summary>
        public CalibrationNodeViewModel CalibrationNode { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Controls whether the command can be executed.
        /// </summary>
        /// <param name="parameter">Additional parameter, otherwise null.</param>
        /// <returns>True if the command can be executed, false otherwise.</returns>
        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(201u) && CalibrationNode.HasSynchronizedScans;
        }

        /// <summary>
        /// Executes the actual command logic.
        /// </summary>
        /// <param name="parameter">Additional parameter.</param>
        protected override void DoExecute(object parameter)
        {
            // The measurement view models are built before the database is opened, so the dialog
            // gets both at once.
            var measurements = CalibrationNode.CreateScanCalibrationMeasurementViewModels();

            // The database stays open only while the modal dialog is shown and is disposed by the
            // using block once the dialog closes.
            using (var database = Brimeto.Sde.Database.Open(CalibrationNode.DatabaseFileName))
            {
                var dialog = new ScanCalibrationDialog(measurements, database);

                // A null dialog result, such as closing the window, counts as false, so only an
                // accepted calibration is saved.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    var result = dialog.Result;
                    SaveCalibrationResult(result);
                }

                database.Close();
            }
        }

        private void SaveCalibrationResult(ScanGeometry result)
        {
            CalibrationNode.CalibrationResult = result;

            // The file name is the calibration name plus ".geo" inside the node's directory. For
            // example, "Cal01" becomes "Cal01.geo" in that folder.
            var filename = System.IO.Path.Combine(CalibrationNode.Directory.FullName, CalibrationNode.CalibrationName + ".geo");
            ScanGeometryWriter.Write(result, filename);
        }

        #endregion Methods
    }
}
