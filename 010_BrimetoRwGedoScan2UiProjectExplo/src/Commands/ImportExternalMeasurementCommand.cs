/*
 * Imports external point-cloud files as a new measurement. The user picks files starting in the
 * project's base directory and names the measurement in a dialog whose validator rejects existing
 * measurement headers. The user then optionally chooses intensity histogram equalization. The new
 * node is added to the measurements root, and an ImportScansJob is queued with the sorted file
 * list. The actual import runs in that background job; this command only collects the inputs.
 */
using System;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    public class ImportExternalMeasurementCommand : CommandBase
    {
        private readonly RootMeasurementsNodeViewModel _rootMeasurements;

        public ImportExternalMeasurementCommand(RootMeasurementsNodeViewModel rootMeasurements)
        {
            _rootMeasurements = rootMeasurements;
            ListenToAppArmorChanges();
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(202U);
        }

        protected override void DoExecute(object parameter)
        {
            var initialDirectory = GedoScan2Project.Current.BaseDirectory;
            // Leaving the file dialog, or selecting no files, ends the command before any node is
            // created.
            if (!Dialogs.OpenFiles("LAS Scan Files|*.las;*.laz|Brimeto Data Exchange|*.tdx|GEDO Scan Preprocess Files|*.scn|E57 (ASTM E2807) Files|*.e57|Cyclone PTS (ASCII) Files|*.pts", out var paths, initialDirectory) || paths == null || paths.Length == 0)
            {
                return;
            }

            var existingMeasurementNames = _rootMeasurements.Nodes.Select(o => o.Header).ToArray();
            var nameValidator = new FilenameInputValidator(existingMeasurementNames);
            var dialog = new TextInputDialog(Application.Current.MainWindow, "ImportExternalMeasurementDialog/Title", "ImportExternalMeasurementDialog/Message", nameValidator);
            var result = dialog.ShowDialog() ?? false;
            if (!result)
                return;

            var uniqueMeasurementName = dialog.Text;

            var useEqualization = AskUserForHistogramEqualization(paths);
            var measurement = new MeasurementNodeViewModel(GedoScan2Project.Current.Database, uniqueMeasurementName, null);
            // The node is added to the tree before the job is queued, so it already exists while
            // the background import fills it.
            _rootMeasurements.Add(measurement);
            Logger.InfoFormat("Import Scans into {0}", measurement.Header);
            // Sorted with the default string comparer, so the job receives the files in filename
            // order regardless of the order in which they were selected.
            Array.Sort(paths); // sort filenames
            JobQueues.Enqueue(new ImportScansJob(measurement.Database, measurement, paths, useEqualization));
        }

        /// <summary>
        /// Asks only when FileUtils.GetCommonExtension reports ".pts" in any letter case, for
        /// example for "a.PTS" and "b.pts". For every other file set it returns false without a
        /// prompt. A Yes answer returns true.
        /// </summary>
        internal static bool AskUserForHistogramEqualization(string[] filenames)
        {
            if (string.Equals(FileUtils.GetCommonExtension(filenames), ".pts", StringComparison.InvariantCultureIgnoreCase))
            {
                // Ask user for histogram equalization on intensity values
                var message = Localizer.Get("ImportExternalMeasurementDialog/HistogramEqualizationDialogMessage");
                var title = Localizer.Get("ImportExternalMeasurementDialog/HistogramEqualizationDialogTitle");
                return
                    (Wpf.Core.Dialogs.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                     MessageBoxResult.Yes);
            }

            return false;
        }
    }
    
}
