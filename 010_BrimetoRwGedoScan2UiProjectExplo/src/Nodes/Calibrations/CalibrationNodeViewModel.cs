/*
 * Represents one calibration folder as a tree node. TryLoad reads at least two measurements from
 * the raw subfolder and the reference points from refpoints.csv, then loads synchronized data from
 * the sync subfolder and any stored result geometry. Status ranks warnings, a stored result and
 * synchronized scans to pick the node's icon, and the node hands itself to lazily created
 * commands. BackgroundJob acts as a busy flag for one job at a time, and the Update and Delete
 * methods re-read or remove the on-disk state and raise the dependent notifications by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Calibrations;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Utils;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Calibrations
{
    /// <summary>
    /// Parameterless instance over a relative directory named Design Node. The constructor never
    /// checks that this directory exists, and the instance holds no measurements, so
    /// NumberOfDevices and DateTime fall back to zero and default.
    /// </summary>
    public class DesignCalibrationNodeViewModel : CalibrationNodeViewModel
    {
        public DesignCalibrationNodeViewModel()
            : base(new DirectoryInfo("Design Node"))
        {
        }
    }

    public class CalibrationNodeViewModel : TreeViewNodeViewModel, ICalibration
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(CalibrationNodeViewModel));

        /// <summary>
        /// After the existence check, every failure leaves node non-null but partly filled, so
        /// callers must rely on the return value. Measurement folders that fail to load are
        /// skipped, each logging its own reason. The node fails unless at least two measurements
        /// remain, so three subfolders with one broken still load.
        /// </summary>
        public static bool TryLoad(DirectoryInfo calibDir, out CalibrationNodeViewModel node)
        {
            if (calibDir == null || !calibDir.Exists)
            {
                node = null;
                return false;
            }

            // set basic (required) information
            node = new CalibrationNodeViewModel(calibDir);

            Logger.Info($"TryLoad '{node.Header}'...");

            // try to load all measurements
            var rawDir = new DirectoryInfo(Path.Combine(calibDir.FullName, "raw"));
            if (!rawDir.Exists)
            {
                Logger.Error($"TryLoad '{node.Header}' failed, '{rawDir.FullName}' does not exist");
                return false;
            }

            foreach (var dir in rawDir.EnumerateDirectories())
            {
                if (CalibrationMeasurementViewModel.TryLoad(dir, out var calib))
                {
                    node.Measurements.Add(calib);
                }
            }

            // node must contain at least two measurements
            if (node.Measurements.Count < 2)
            {
                Logger.Error($"TryLoad '{node.Header}' failed, found {node.Measurements.Count} measurements (2+ req.)");
                return false;
            }

            // load reference points file
            var refPointsFileName = new FileInfo(Path.Combine(calibDir.FullName, "refpoints.csv"));
            if (!refPointsFileName.Exists)
            {
                Logger.Error($"TryLoad '{node.Header}' failed, '{refPointsFileName.FullName}' does not exist");
                return false;
            }

            try
            {
                // A parse exception discards the whole node, even though its measurements have
                // already loaded.
                using (var rpr = new ReferencePointsReader(refPointsFileName.FullName))
                {
                    node.ReferencePoints.AddRange(rpr.ReadCsvItems());
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"TryLoad '{node.Header}' failed when parsing '{refPointsFileName.FullName}'", ex);
                return false;
            }

            // Synchronized data and the result are optional: both methods leave their state empty
            // instead of failing the load.
            node.UpdateSynchronizedMeasurements();
            node.UpdateCalibrationResult();

            Logger.Info($"TryLoad '{node.Header}' done");
            return true;
        }

        /// <summary>
        /// directory?.Name lets a null reach the base constructor so that the body can throw
        /// ArgumentNullException. The list sizes are only starting capacities.
        /// </summary>
        protected CalibrationNodeViewModel(DirectoryInfo directory)
            : base(directory?.Name)
        {
            Directory = directory ?? throw new ArgumentNullException(nameof(directory));
            Measurements = new List<CalibrationMeasurementViewModel>(2);
            ReferencePoints = new List<ReferencePoint>(3);
        }

        public DirectoryInfo Directory { get; }

        public string CalibrationName => Header;

        /// <summary>
        /// Read only from the first measurement's geometry, so all measurements are taken to share
        /// a device count. Gives 0 when there are no measurements or no geometry.
        /// </summary>
        public int NumberOfDevices => Measurements.Count == 0 ? 0 : Measurements[0].Geometry?.NumberOfDevices ?? 0;

        public List<CalibrationMeasurementViewModel> Measurements { get; }

        /// <summary>
        /// The first measurement's trolley file time, or default when there are no measurements.
        /// </summary>
        public DateTimeOffset DateTime => Measurements.Count > 0 ? Measurements[0].DateTime : default;

        public List<ReferencePoint> ReferencePoints { get; }

        private ScanGeometry _calibrationResult;

        public ScanGeometry CalibrationResult
        {
            get => _calibrationResult;
            // Also raises HasCalibrationResult and Status, since both are derived from this value.
            set
            {
                if (ReferenceEquals(_calibrationResult, value))
                {
                    return;
                }

                _calibrationResult = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasCalibrationResult));
                OnPropertyChanged(nameof(Status));
            }
        }

        private string _databaseFileName;

        public string DatabaseFileName
        {
            get => _databaseFileName;
            // Raises only its own change. HasSynchronizedScans and Status depend on it, so the
            // methods that change it raise those by hand.
            set
            {
                if (_databaseFileName != value)
                {
                    _databaseFileName = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Needs every measurement to hold a track and device ids, plus an existing database file.
        /// File.Exists returns false for a null DatabaseFileName, so a node whose sync load failed
        /// reads false.
        /// </summary>
        public bool HasSynchronizedScans
        {
            get
            {
                if (Measurements.Count <= 0)
                {
                    return false;
                }

                if (!Measurements.All(a => a.HasSyncData))
                {
                    // at least one measurement does not have synchronized data
                    return false;
                }

                // check if db exists
                return File.Exists(DatabaseFileName);
            }
        }

        private BackgroundJobWarning[] _warnings;

        public BackgroundJobWarning[] Warnings
        {
            // Never returns null. Setting Warnings also raises Status, so the icon follows the
            // warnings.
            get => _warnings ?? Array.Empty<BackgroundJobWarning>();
            set
            {
                _warnings = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Status));
            }
        }

        public bool HasCalibrationResult => CalibrationResult != null;

        /// <summary>
        /// Precedence is warnings, then a stored result, then synchronized scans, otherwise Empty.
        /// A node with a result and one warning shows HasWarnings, and a result without sync data
        /// still shows HasCalibrationResult.
        /// </summary>
        public CalibrationNodeStatus Status
        {
            get
            {
                if (Warnings is { Length: > 0 })
                {
                    return CalibrationNodeStatus.HasWarnings;
                }

                if (HasCalibrationResult)
                {
                    return CalibrationNodeStatus.HasCalibrationResult;
                }

                if (!HasSynchronizedScans)
                {
                    return CalibrationNodeStatus.Empty;
                }

                return CalibrationNodeStatus.HasSynchronizedScans;
            }
        }

        /// <summary>
        /// Builds one entry per measurement and device, so two measurements with three devices each
        /// give six entries. Every entry is given the node's ReferencePoints list.
        /// </summary>
        public Windows.Calibration.ScanCalibrationMeasurementViewModel[] CreateScanCalibrationMeasurementViewModels()
        {
            var refPoints = ReferencePoints;

            var list = new List<ScanCalibrationMeasurementViewModel>();
            foreach (var measurement in Measurements)
            {
                foreach (var device in measurement.Geometry.Devices)
                {
                    list.Add(new ScanCalibrationMeasurementViewModel(measurement,
                                                                     device.DeviceId,
                                                                     refPoints));
                }
            }

            return list.ToArray();
        }

        private IGuiBackgroundJob _backgroundJob;

        public IGuiBackgroundJob BackgroundJob
        {
            get => _backgroundJob;
            // Works as a busy flag. Assigning a job while one is set throws, even when it is the
            // same job, and assigning null always releases the node.
            set
            {
                if (_backgroundJob != null && value != null)
                {
                    throw new InvalidOperationException($"Measurement '{Header}' is busy ({_backgroundJob}), cannot schedule {value}");
                }

                _backgroundJob = value;
                OnPropertyChanged();
            }
        }

        private EditTowerCommand _editTowerCommand;

        /// <summary>
        /// Each command is created with this node on first access and then cached, so bindings
        /// always see the same instance.
        /// </summary>
        public EditTowerCommand EditTowerCommand => _editTowerCommand ?? (_editTowerCommand = new EditTowerCommand(this));

        private PreprocessAndSyncCalibrationCommand _preprocessAndSyncCalibrationCommand;

        public CommandBase PreprocessAndSyncCalibrationCommand =>
            _preprocessAndSyncCalibrationCommand ?? (_preprocessAndSyncCalibrationCommand = new PreprocessAndSyncCalibrationCommand(this));

        private CalibrationCommand _calibrationCommand;

        public CommandBase CalibrationCommand =>
            _calibrationCommand ?? (_calibrationCommand = new CalibrationCommand(this));

        private ExportCalibrationCommand _exportCalibrationCommand;

        public CommandBase ExportCalibrationCommand =>
            _exportCalibrationCommand ?? (_exportCalibrationCommand = new ExportCalibrationCommand(this));

        private DeleteCalibrationCommand _deleteCalibrationCommand;

        public CommandBase DeleteCalibrationCommand =>
            _deleteCalibrationCommand ?? (_deleteCalibrationCommand = new DeleteCalibrationCommand(this));

        /// <summary>
        /// Clears every measurement first so a failed reload leaves no stale ids or tracks.
        /// Measurements reloaded before a later one fails keep their data, but HasSynchronizedScans
        /// still reads false because DatabaseFileName stays null. The two notifications at the end
        /// are raised by hand because neither the measurements nor DatabaseFileName raise them.
        /// </summary>
        public void UpdateSynchronizedMeasurements()
        {
            DatabaseFileName = null;
            foreach (var measurement in Measurements)
            {
                measurement.ClearSynchronizedData();
            }

            if (TryUpdateSynchronizedMeasurements(out var dbFile))
            {
                DatabaseFileName = dbFile;
            }
            else
            {
                DatabaseFileName = null;
            }

            OnPropertyChanged(nameof(HasSynchronizedScans));
            OnPropertyChanged(nameof(Status));
        }

        /// <summary>
        /// Expects a sync subfolder holding sde.sdb plus the track and guid files of each
        /// measurement. Stops at the first measurement that fails and logs exceptions instead of
        /// throwing. databaseFile is meaningful only when true is returned.
        /// </summary>
        private bool TryUpdateSynchronizedMeasurements(out string databaseFile)
        {
            databaseFile = null;

            var syncDir = Path.Combine(Directory.FullName, CalibrationPreprocessAndSyncJob.SyncSubDirectoryName);
            if (!System.IO.Directory.Exists(syncDir))
            {
                return false;
            }

            databaseFile = Path.Combine(syncDir, CalibrationPreprocessAndSyncJob.SdeDbFilename);
            if (!File.Exists(databaseFile))
            {
                return false;
            }

            foreach (var measurement in Measurements)
            {
                try
                {
                    if (!measurement.TryUpdateSynchronizedData(syncDir))
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"[{measurement.MeasurementName}] Failed to load db guid or track", ex);
                    return false;
                }
            }

            return true;
        }

        public void DeleteExistingSynchronizedData()
        {
            var syncDir = Path.Combine(Directory.FullName, CalibrationPreprocessAndSyncJob.SyncSubDirectoryName);
            if (System.IO.Directory.Exists(syncDir))
            {
                // The sync folder is emptied through a modal progress dialog, so this call blocks
                // until the task ends.
                var clearSyncFolderTask = new ClearDirectoryTask(syncDir);
                var dlg = new ProgressDialog(Localizer.Get("ScanCalibrationDialog/WarningSyncDataWillBeDeletedTitle"),
                                             clearSyncFolderTask);

                dlg.ShowDialog();
            }

            // Also remove the calibration result
            foreach (var fullName in Directory.EnumerateFiles("*.geo"))
            {
                fullName.Delete();
            }

            // Resets the in-memory state to match the emptied folder. The CalibrationResult setter
            // raises Status itself, but the synchronized flags need the explicit notifications
            // below.
            DatabaseFileName = null;
            CalibrationResult = null;
            foreach (var measurement in Measurements)
            {
                measurement.ClearSynchronizedData();
            }

            OnPropertyChanged(nameof(HasSynchronizedScans));
            OnPropertyChanged(nameof(Status));
        }

        /// <summary>
        /// Looks for a file named after the node, for example CalibA.geo in folder CalibA. A
        /// missing or unreadable file sets the result to null, which also refreshes Status.
        /// </summary>
        public void UpdateCalibrationResult()
        {
            // load result file (ends with 'geo')
            var resultFile = new FileInfo(Path.Combine(Directory.FullName, CalibrationName + ".geo"));
            if (resultFile.Exists)
            {
                try
                {
                    CalibrationResult = ScanGeometryReader.Read(resultFile.FullName);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to read '{resultFile.FullName}'", ex);
                    CalibrationResult = null;
                }
            }
            else
            {
                CalibrationResult = null;
            }
        }
    }
}
