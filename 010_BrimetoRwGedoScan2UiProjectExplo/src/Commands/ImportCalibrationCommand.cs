/*
 * Imports a calibration run. The user picks measurements with their track data and reference
 * points in a dialog and names the calibration. The files are then copied into a fresh folder
 * under the project's calibration directory, which is loaded as a new tree node. DoExecute drives
 * the flow: GetUniqueCalibrationName proposes a name from the first measurement, and
 * CopyFilesDialog runs CopyCalibrationDataTask in a progress window. The task's constructor must
 * run first, because it creates the target folder and the per-measurement raw subfolders. Run then
 * copies the large trolley and scan files, and WriteSmallFiles writes reference points, scan
 * geometries and tracks into those folders last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using log4net;
using Brimeto.Rw.Core.Devices.Scanners;
using TowerPosition = Brimeto.Rw.Core.Devices.Scanners.ScanGeometry.TowerPosition;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    public class ImportCalibrationCommand : CommandBase
    {
        public ImportCalibrationCommand()
        {
            ListenToAppArmorChanges();
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(201U);
        }

        protected override void DoExecute(object parameter)
        {
            // show dialog
            CalibrationImportDialog dialog = new CalibrationImportDialog();
            // A closed or cancelled dialog yields null or false, and the command ends before
            // anything is touched on disk.
            bool result = dialog.ShowDialog() ?? false;
            if (!result)
            {
                return;
            }

            // steal data from user selection
            List<RawDataImportEntryViewModel> measurements = [];
            // measurements and tracks are filled as parallel lists, so index i in one belongs to
            // index i in the other; CopyCalibrationDataTask relies on that pairing.
            List<RecTrackData> tracks = [];
            foreach ((RawDataImportEntryViewModel m, RecTrackData tr) in dialog.Measurements)
            {
                measurements.Add(m);
                tracks.Add(tr);
            }

            // get selected reference points
            List<ReferencePoint> refPoints = dialog.CalibrationReferencePoints.ToList();

            // check that at least 1 measurement
            int nMeasurements = measurements.Count;
            int nRefPoints = refPoints.Count;
            // At least one measurement and one reference point are required; measurements[0] below
            // depends on the first check.
            if (nMeasurements == 0 || nRefPoints == 0)
                return;

            // build name for calibration based
            string? calibrationName = GetUniqueCalibrationName(measurements[0].Measurement);
            // Null means the user cancelled the naming prompt; nothing has been written yet at
            // this point.
            if (string.IsNullOrWhiteSpace(calibrationName))
                return;

            // prepare target dir
            DirectoryInfo calibrationDir = new(Path.Combine(GedoScan2Project.Current.CalibrationDirectory, calibrationName));
            // An existing folder with the chosen name is removed with all its contents, because
            // CopyCalibrationDataTask throws when its target directory already exists. Refresh
            // updates the cached Exists state after the delete.
            if (calibrationDir.Exists)
            {
                calibrationDir.Delete(true);
                calibrationDir.Refresh();
            }

            // copy files
            if (!CopyFilesDialog(calibrationName, measurements, tracks, refPoints))
                return;

            // update model
            calibrationDir.Refresh();
            // The folder is re-read after copying so TryLoad sees the new files. If the explorer
            // has no calibrations root or loading fails, the copied data stays on disk and only an
            // error is logged.
            RootCalibrationsNodeViewModel? root = ProjectExplorerTool.Instance?.CalibrationsRootNode;
            if (root != null && CalibrationNodeViewModel.TryLoad(calibrationDir, out CalibrationNodeViewModel? calibrationVm))
            {
                root.Add(calibrationVm);
            }
            else
            {
                Logger.Error($"Failed to load calibration '{calibrationName}' tree node from '{calibrationDir.FullName}'");
            }
        }

        /// <summary>
        /// Builds a proposed name of the form "&lt;date&gt; &lt;scanner type&gt; &lt;tower
        /// letter&gt;&lt;tower distance&gt; &lt;angle or dual&gt;" from the measurement's trolley
        /// file and scan geometry. It then lets the user edit the name in a dialog that rejects
        /// names already used by calibrations. Returns null if the user cancels; without a
        /// calibrations root node, the proposal is returned without a prompt.
        /// </summary>
        private static string? GetUniqueCalibrationName(GedoScanMeasurement measurement)
        {
            // get defining properties
            FileInfo trolleyFile = new(measurement.TrolleyDataFilename);
            ScanGeometry scanner = measurement.Scanner;

            // define name
            string from;
            if (scanner.NumberOfDevices == 1)
            {
                int devId = scanner.Devices.First().DeviceId;
                scanner.GetScanRotation(includingIntrinsicRotation: true, out double angleRad, out double _, out double _, devId);
                // For a single device, the scan rotation including its offset is converted to
                // degrees, shifted by 90 and rounded. A rotation of 0 rad gives "90°", and one of
                // -π/2 rad gives "0°".
                int angleDeg = (int)Math.Round(Angle.FromRad(angleRad).Deg + 90);
                from = $"{angleDeg}°";
            }
            else
            {
                from = "dual";
            }
            // The date comes from the trolley file's last write time, not from the current time.
            string time = trolleyFile.LastWriteTime.ToString("yyyy-MM-dd");
            ScannerType trolleyType = measurement.ScannerType;
            char tower = TowerPositionIdentifier(scanner.TowerPositionOnTrolley);
            // TowerDh is multiplied by the millimeter conversion factor and rounded to a whole
            // number for the name.
            int towerDist = (int)Math.Round(scanner.TowerDh * Unit.FromMillimeter.ConversionFactor());
            string name = $"{time} {trolleyType} {tower}{towerDist} {from}";

            // prompt user for naming
            string? uniqueName;
            if (ProjectExplorerTool.Instance.CalibrationsRootNode != null)
            {
                string[] existingNames = ProjectExplorerTool.Instance.CalibrationsRootNode.Nodes.Select(s => s.CalibrationName).ToArray();
                // The validator receives the existing calibration names, so the dialog cannot be
                // confirmed with a duplicate.
                FilenameInputValidator nameValidator = new(existingNames);
                TextInputDialog dialog = new(Application.Current.MainWindow, "RenameDialog/Title", "RenameDialog/Message", nameValidator)
                {
                    Text = name
                };
                bool result = dialog.ShowDialog() ?? false;
                if (!result)
                    return null;

                uniqueName = dialog.Text;
            }
            else
            {
                uniqueName = name;
            }

            return uniqueName;

            // implementation ---------------------------
            char TowerPositionIdentifier(TowerPosition towerPosition)
            {
                // Only Center and Left have letters; any other tower position puts '?' into the
                // proposed name.
                return towerPosition switch
                {
                    TowerPosition.Center => 'C',
                    TowerPosition.Left => 'L',
                    _ => '?',
                };
            }
        }

        /// <summary>
        /// Runs the copy task in a progress window that cannot be cancelled. Only when the window
        /// reports success are the small files written and true returned.
        /// </summary>
        private static bool CopyFilesDialog(string calibrationName, List<RawDataImportEntryViewModel> measurements, List<RecTrackData> tracks, List<ReferencePoint> refPoints)
        {
            // Constructing the task already creates the calibration folder and the raw subfolders,
            // so this must happen before the dialog calls Run.
            CopyCalibrationDataTask task = new(calibrationName, measurements, tracks, refPoints);
            string windowTitle = Localizer.Get("CopyFilesDialog/Title");
            ProgressDialog dialog = new(windowTitle, task, isCancellable: false);
            bool result = dialog.ShowDialog() ?? false;
            if (!result)
                return false;
            task.WriteSmallFiles();
            return true;
        }

        /// <summary>
        /// Holds everything to copy, keyed by unique measurement name. A duplicate name overwrites
        /// the earlier entry in every dictionary, so each name gets one folder.
        /// </summary>
        private sealed class CopyCalibrationDataTask : IProgressTask
        {
            private const string RefPointsFilename = "refpoints.csv";
            private const string RawDataSubDir = "raw";
            private const string ScanGeoFilename = "scan.geo";
            private const string TrackFilename = "track.gtd";
            private static readonly ILog Logger = LogManager.GetLogger("CopyCalibrationDataTask");
            private readonly string _targetDir;
            private readonly List<ReferencePoint> _refPoints;
            private readonly Dictionary<string, ScanGeometry> _geometries;
            private readonly Dictionary<string, RecTrackData> _tracks;
            private readonly Dictionary<string, FileInfo> _trolleyFiles;
            private readonly Dictionary<string, IRawScan[]> _rawScans;
            /// <summary>
            /// The sum of trolley file lengths plus all raw scan sizes in bytes; only the
            /// trolley-file phase of Run uses it for its percentage.
            /// </summary>
            private readonly long _totalSize;

            public CopyCalibrationDataTask(string calibrationName, List<RawDataImportEntryViewModel> measurements, List<RecTrackData> tracks, List<ReferencePoint> refPoints)
            {
                _targetDir = Path.Combine(GedoScan2Project.Current.CalibrationDirectory, calibrationName);
                _refPoints = refPoints;
                _geometries = [];
                _tracks = [];
                _trolleyFiles = [];
                _rawScans = [];

                if (Directory.Exists(_targetDir))
                    throw new InvalidOperationException("directory already exists");

                // Layout: <calibration>/raw/<measurement name>/ receives the trolley file, raw
                // scans, scan.geo and track.gtd, while refpoints.csv sits at the calibration root.
                _ = Directory.CreateDirectory(_targetDir);
                for (int i = 0; i < measurements.Count; i++)
                {
                    RawDataImportEntryViewModel measurement = measurements[i];
                    string measurementName = measurement.UniqueMeasurementName;
                    _geometries[measurementName] = measurement.Measurement.Scanner;
                    _tracks[measurementName] = tracks[i];
                    _trolleyFiles[measurementName] = new FileInfo(measurement.Measurement.TrolleyDataFilename);
                    _rawScans[measurementName] = [.. measurement.RawScans];
                    _ = Directory.CreateDirectory(Path.Combine(_targetDir, RawDataSubDir, measurementName));
                }

                _totalSize =
                    _trolleyFiles.Values.Sum(s => s.Length) +
                    _rawScans.SelectMany(s => s.Value).Sum(s => s.SizeInBytes);
            }

            /// <summary>
            /// Called only after Run has succeeded, and relies on the raw/&lt;measurement&gt;
            /// folders made by the constructor. Reference points are written as one CSV item each,
            /// in list order. The writer is disposed at the end of its block, before the geometries
            /// are written.
            /// </summary>
            public void WriteSmallFiles()
            {
                // write ref points
                string targetFilename = Path.Combine(_targetDir, RefPointsFilename);
                Logger.Info($"Writing {_refPoints.Count} ref points to '{targetFilename}'...");
                using (ReferencePointWriter w = new(targetFilename))
                {
                    foreach (ReferencePoint ptItem in _refPoints)
                        w.WriteCsvItem(ptItem);
                }

                // write geometries and tracks
                foreach (KeyValuePair<string, ScanGeometry> sg in _geometries)
                {
                    // .geo
                    targetFilename = Path.Combine(_targetDir, RawDataSubDir, sg.Key, ScanGeoFilename);
                    Logger.Info($"Writing '{targetFilename}'...");
                    ScanGeometryWriter.Write(sg.Value, targetFilename);
                }
                foreach (KeyValuePair<string, RecTrackData> tr in _tracks)
                {
                    // .gtd
                    targetFilename = Path.Combine(_targetDir, RawDataSubDir, tr.Key, TrackFilename);
                    Logger.Info($"Writing '{targetFilename}'...");
                    tr.Value.Save(targetFilename);
                }

                Logger.Info("done");
            }

            /// <summary>
            /// Copies in two phases. Trolley files report progress as bytes copied so far against
            /// _totalSize: with 30 MB of 120 MB done, the next file is reported at 25. Cancellation
            /// is checked before each trolley file and is passed on to BulkCopy for the scans.
            /// </summary>
            public void Run(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
            {
                long nBytesTransferred = 0;
                foreach (KeyValuePair<string, FileInfo> trolleyFile in _trolleyFiles)
                {
                    if (ct.IsCancellationRequested)
                        return;

                    FileInfo file = trolleyFile.Value;
                    string fileName = file.Name;
                    int percentage = (int)(100.0 * nBytesTransferred / _totalSize);

                    ProgressInfo progress = new(fileName, percentage);
                    progressCallback.Report(progress);

                    string targetFilename = Path.Combine(_targetDir, RawDataSubDir, trolleyFile.Key, fileName);
                    Logger.Info($"Copying '{targetFilename}'...");
                    // FileInfo.CopyTo without the overwrite flag throws IOException if the target
                    // file already exists.
                    _ = file.CopyTo(targetFilename);
                    nBytesTransferred += file.Length;
                }

                // copy scans with custom progress reporting based on file index
                int progressOffset = 0;
                foreach (KeyValuePair<string, IRawScan[]> scanSet in _rawScans)
                {
                    IRawScan[] scanArray = scanSet.Value;
                    string targetDir = Path.Combine(_targetDir, RawDataSubDir, scanSet.Key);
                    Logger.Info($"Copying raw scan files to '{targetDir}'...");

                    // The offset is copied into a local so the callback, which Progress<T> may run
                    // later, uses this set's offset rather than the already advanced
                    // progressOffset.
                    int offset = progressOffset;
                    Progress<int> currentProgress = new(i =>
                    {
                        ProgressInfo progress = new(scanSet.Key, offset + (i / _rawScans.Count));
                        progressCallback.Report(progress);
                    });

                    ScanCopyService.BulkCopy(scanArray, targetDir, currentProgress, ct);
                    progressOffset += 100 / _rawScans.Count;
                }

                Logger.Info("done copying");
            }
        }
    }
}
