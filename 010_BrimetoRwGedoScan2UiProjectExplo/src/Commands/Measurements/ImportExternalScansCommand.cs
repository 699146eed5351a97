/*
 * Adds external point-cloud files to an existing measurement as a queued background job. The user
 * picks files; any file whose name without extension matches an existing scan's name, ignoring
 * case, is dropped; and the user is asked about histogram equalization before the remaining files
 * are queued in sorted order. The command is offered only while the measurement is idle, not yet
 * preprocessed or synchronized, and holds only scans from external, imported or trolley 3D geodata
 * sources.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements
{
    public class ImportExternalScansCommand : CommandBase
    {
        private readonly MeasurementNodeViewModel _measurementNode;

        public ImportExternalScansCommand(MeasurementNodeViewModel measurementNode)
        {
            _measurementNode = measurementNode;
            ListenToAppArmorChanges();
            ListenOn(measurementNode, vm => vm.BackgroundJob);
            ListenOn(measurementNode, vm => vm.ContentStatus);
        }

        public override bool CanExecute(object parameter)
        {
            // Either the 3D scan or the IMU license feature is enough.
            var nodeReady = _measurementNode.BackgroundJob is null
                         && (AppArmor.Check(FeatureIds.Gedo3DScan) || AppArmor.Check(FeatureIds.GedoImu));

            if (!nodeReady)
                return false;

            var contentSt = _measurementNode.ContentStatus;

            // Preprocessed or synchronized content blocks importing.
            if (contentSt.HasFlag(MeasurementContentStatus.PreProcessed)
             || contentSt.HasFlag(MeasurementContentStatus.Synchronized))
            {
                return false;
            }
            
            // Each scan needs metadata from an External, Import or Trolley3DGeodata source; a node
            // without scans passes this check.
            foreach(var s in _measurementNode.Scans)
            {
                if (s.MeasurementMetadata is null)
                    return false;

                var src = s.MeasurementMetadata.Source;
                if (src is not (MeasurementSource.External or MeasurementSource.Import or MeasurementSource.Trolley3DGeodata))
                    return false;
            }
            return true;
        }

        protected override void DoExecute(object parameter)
        {
            // select files to import
            var dir = GedoScan2Project.Current.BaseDirectory;
            const string scanFileFilter = "LAS Scan Files|*.las;*.laz|"
                                        + "Brimeto Data Exchange|*.tdx|"
                                        + "GEDO Scan Preprocess Files|*.scn|"
                                        + "E57 (ASTM E2807) Files|*.e57|"
                                        +"Cyclone PTS (ASCII) Files|*.pts";

            if (!Dialogs.OpenFiles(scanFileFilter, out var filenames, dir))
                return;

            // Removes files whose scan names already exist in the node.
            filenames = GetUniqueScanFileNames(filenames);

            // all filenames are duplicates
            if (filenames.Length == 0)
            {
                Logger.Warn("Nothing left to import");
                return;
            }

            var histogramEqualization = ImportExternalMeasurementCommand.AskUserForHistogramEqualization(filenames);

            Logger.InfoFormat("Import Scans into {0}", _measurementNode.Header);
            // Sorting gives the job the files in name order, whatever order the dialog returned.
            Array.Sort(filenames);
            JobQueues.Enqueue(new ImportScansJob(_measurementNode.Database, _measurementNode, filenames, histogramEqualization));
        }

        /// <summary>
        /// Compares lower-cased names without extension, e.g. an existing scan "Run01" causes a
        /// selected "run01.laz" to be skipped with a warning.
        /// </summary>
        private string[] GetUniqueScanFileNames(string[] filenames)
        {
            var existingScanNames = _measurementNode.Scans.Select(s => s.Name.ToLower()).ToArray();
            
            var uniqueNames = new System.Collections.Generic.List<string>();
            foreach (var f in filenames)
            {
                var scanName = Path.GetFileNameWithoutExtension(f)?.ToLower();
                if (existingScanNames.Contains(scanName))
                {
                    Logger.Warn("Scan '" + scanName + "' already exists, ignored.");
                    continue;
                }
                uniqueNames.Add(f);
            }

            return uniqueNames.ToArray();
        }
    }
}
