/*
 * Deletes a calibration after the user confirms. A progress dialog empties the calibration's
 * directory, the now-empty directory is removed, and the node is taken out of the project explorer
 * tree. The command is disabled while the node has a background job and when AppArmor.Check(201u)
 * fails.
 */
using System.IO;
using System.Windows;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Utils;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Calibrations
{
    /// <summary>
    /// Deletes the selected calibration.
    /// </summary>
    public class DeleteCalibrationCommand : CommandBase
    {
        #region Fields

        /// <summary>
        /// Built once in the constructor from the current project's calibration directory and the
        /// calibration name. For example, the name "Cal01" gives
        /// &lt;CalibrationDirectory&gt;/Cal01.
        /// </summary>
        private readonly string _rootDir;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="calibrationNode">The calibration meta data.</param>
        public DeleteCalibrationCommand(CalibrationNodeViewModel calibrationNode)
        {
            CalibrationNode = calibrationNode;

            _rootDir = Path.Combine(GedoScan2Project.Current.CalibrationDirectory,
                                    calibrationNode.CalibrationName);

            // Re-evaluates CanExecute when BackgroundJob changes, so deletion is blocked while a
            // job runs on the calibration.
            ListenOn(calibrationNode, vm => vm.BackgroundJob);
            ListenToAppArmorChanges();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the node of the calibration being deleted.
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
            return AppArmor.Check(201u) && CalibrationNode.BackgroundJob == null;
        }

        /// <summary>
        /// Executes the actual command logic.
        /// </summary>
        /// <param name="parameter">Additional parameter.</param>
        protected override void DoExecute(object parameter)
        {
            string title = Localizer.Get("ConfirmDeleteMeasurementDialog/Title");
            // Any result other than OK, including closing the box, cancels with nothing deleted.
            if (Dialogs.Show(Localizer.Get("ConfirmDeleteMeasurementDialog/Message"),
                             title,
                             MessageBoxButton.OKCancel,
                             MessageBoxImage.Warning,
                             null) != MessageBoxResult.OK)
            {
                return;
            }

            var clearDirectoryTask = new ClearDirectoryTask(_rootDir);

            title = Localizer.Get("ScanCalibrationDialog/WarningSyncDataWillBeDeletedTitle");
            // The progress dialog is modal, so the clearing task finishes before the next line
            // runs.
            new ProgressDialog(title, clearDirectoryTask, false, null).ShowDialog();

            // Directory.Delete without the recursive flag throws IOException on a non-empty
            // directory, so it depends on the task above having emptied it.
            Directory.Delete(_rootDir);

            // When the tool instance or its root node is null, the directory is still gone but the
            // node stays in the tree.
            var calibrationsRootNode = ProjectExplorerTool.Instance?.CalibrationsRootNode;
            calibrationsRootNode?.Remove(CalibrationNode);
        }

        #endregion Methods
    }
}
