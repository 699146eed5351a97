/*
 * Represents one measurement in the project tree and keeps its content status as combined flags.
 * The raw-data and preprocessed-data flags come from lookups on disk under the current project,
 * keyed by Header. The synchronized-data flag is set whenever the child nodes include scans or a
 * track node. Setting RawData or PreprocessedData folds its presence into ContentStatus, and every
 * change to Nodes recomputes the synchronized flag. A measurement may sit under a
 * ParentMeasurementNodeViewModel, which then prefixes its UniqueName and is told whenever the
 * node's background job changes. Commands are created lazily on first access and then reused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.IO.Project.SDE;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Shared;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements
{
    public class MeasurementNodeViewModel : TreeViewNodeViewModel,
                                            IMeasurement, IEquatable<MeasurementNodeViewModel>
    {
        #region Fields

        /// <summary>
        /// The logger is named after the declaring type's short name rather than its full name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!.Name);

        /// <summary>
        /// May stay null; the Metadata getter then hands out a fresh default instance.
        /// </summary>
        private MeasurementMetadata _metadata;
        private TrackNodeViewModel _trackNode;
        private IGuiBackgroundJob _backgroundJob;
        /// <summary>
        /// Combination of MeasurementContentStatus flags, changed only through UpdateContentFlags.
        /// </summary>
        private MeasurementContentStatus _contentStatus;
        private ScanGeometryViewModel _scannerViewModel;

        private ImportedRawData _rawData;
        private PreprocessedData _preprocessedData;

        /// <summary>
        /// Null while the measurement is free, i.e. not grouped under a parent.
        /// </summary>
        private ParentMeasurementNodeViewModel _motherNode;

        #region Commands

        private CommandBase _preprocessingCommand;
        private CommandBase _synchronizationCommand;
        private CommandBase _prepSyncCommand;
        private CommandBase _importExternalScansCommand;
        private CommandBase _exportScansCommand;
        private CommandBase _deleteSelfCommand;
        private CommandBase _discardWarningsCommand;
        private CommandBase _showExceptionCommand;
        private CommandBase _editImuSynchronizationCommand;
        private CommandBase _loadCalibrationCommand;
        private CommandBase _directProcessingCommand;
        private CommandBase _fixDualScanGeometryCommand;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Passing metadata whose Name differs from header throws from the Metadata setter. Both
        /// collection handlers are attached here, before any child node or message can be added.
        /// </summary>
        public MeasurementNodeViewModel(Database database, string header,
            MeasurementMetadata? metadata = null) : base(header)
        {
            Database = database;
            Metadata = metadata;

            BackgroundJobMessages = new ObservableCollection<IBackgroundJobMessage>();
            // The warning and exception counts are computed from this collection, so every change
            // must re-notify both of them.
            BackgroundJobMessages.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged(nameof(BackgroundJobWarnings));
                OnPropertyChanged(nameof(BackgroundJobExceptions));
            };

            // Adding or removing a scan or track child, including through the TrackNode setter,
            // recomputes the synchronized-data flag.
            Nodes.CollectionChanged += (_, _) => { UpdateSynchronizedDataContentStatus(); };
        }

        #endregion

        #region Properties

        public MeasurementMetadata Metadata
        {
            // Without stored metadata, each get builds a new MeasurementMetadata named after
            // Header. Changes made to that object, such as UpdateScanGeometry, are not stored on
            // this node.
            get => _metadata ?? new MeasurementMetadata(Header);
            set
            {
                if (ReferenceEquals(value, _metadata))
                {
                    return;
                }

                // Null is accepted and clears the metadata; a non-null value must carry this
                // node's Header as its name.
                if (value != null && value.Name != Header)
                {
                    throw new ArgumentException($"metadata name '{value.Name}' does not match this measurement's name '{Header}'");
                }

                _metadata = value;
                OnPropertyChanged();

                // The scanner view model is rebuilt from the new metadata's scan geometry, or
                // cleared when there is none.
                var scanGeo = value?.GetScanGeometry();
                ScannerViewModel = scanGeo is not null ? new ScanGeometryViewModel(scanGeo) : null;
            }
        }

        /// <summary>
        /// Uses the same test as UpdateSynchronizedDataContentStatus, but evaluated live instead of
        /// read from ContentStatus.
        /// </summary>
        public bool HasExistingSyncData => Scans.Any() || TrackNode is not null;

        public MeasurementContentStatus ContentStatus
        {
            get => _contentStatus;
            private set
            {
                if (_contentStatus != value)
                {
                    _contentStatus = value;
                    OnPropertyChanged();
                    // AllowPseudoRelativeProcessing depends on the exact flag combination, so it
                    // is re-notified together with ContentStatus.
                    OnPropertyChanged(nameof(AllowPseudoRelativeProcessing));
                }
            }
        }

        public ParentMeasurementNodeViewModel MotherNode
        {
            get => _motherNode;
            internal set
            {
                // On a real change the new parent is asked to recompute its busy state, so a job
                // already running on this node is reflected there.
                if (_motherNode is null || !MotherNode.Equals(value))
                {
                    _motherNode = value;
                    _motherNode?.CheckForBusyChildren();
                    OnPropertyChanged(nameof(IsFreeNode));
                    OnPropertyChanged(nameof(AllowPseudoRelativeProcessing));
                }
            }
        }

        /// <summary>
        /// For example, header "Local" under a parent with header "Run1" gives "Run1-Local". This
        /// name drives equality, hashing and the preprocessed directory deleted in
        /// DeleteExistingPreprocessedAndSynchronizedData.
        /// </summary>
        public string UniqueName => MotherNode is null ? Header : $"{MotherNode.Header}-{Header}";

        public ScanGeometryViewModel ScannerViewModel
        {
            get => _scannerViewModel;
            private set
            {
                _scannerViewModel = value;
                OnPropertyChanged();
            }
        }

        public Database Database { get; }

        public bool IsFreeNode => MotherNode is null;

        /// <summary>
        /// True only for a free node whose raw data has no IMU part, including one with no raw data
        /// at all.
        /// </summary>
        public bool IsStandardNodeWithoutImu => MotherNode is null && RawData?.IMUData is null;

        /// <summary>
        /// Looks only at the raw data, so it can be true for a free node as well as for a child
        /// node.
        /// </summary>
        public bool IsUnprocessedImuNode => RawData?.IMUData is not null;

        public bool IsUnprocessedImuGnssNode => RawData?.IMUData is not null && RawData?.GnssData is not null;

        /// <summary>
        /// True only for a child node whose header is exactly "Local".
        /// </summary>
        public bool IsLocalImuNode
        {
            get
            {
                if (MotherNode is null)
                {
                    return false;
                }
                if (Header == ImuDataIntegrationJob.LocalNodeName)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// All three flags must be set, and the node must be free. For example,
        /// RawData|PreprocessedData without SynchronizedData gives false.
        /// </summary>
        public bool AllowPseudoRelativeProcessing => IsFreeNode && ContentStatus == (MeasurementContentStatus.RawData | MeasurementContentStatus.PreprocessedData | MeasurementContentStatus.SynchronizedData);

        /// <summary>
        /// Only children of type ScanNodeViewModel; the track node and the fix point selection are
        /// kept in the same Nodes collection.
        /// </summary>
        public IEnumerable<ScanNodeViewModel> Scans => Nodes.OfType<ScanNodeViewModel>();

        public TrackNodeViewModel TrackNode
        {
            get => _trackNode;
            set
            {
                // The old track child is removed before the new one is added. Each of these Nodes
                // changes re-runs the synchronized-data check.
                if (!Equals(_trackNode, value))
                {
                    var formerTrack = _trackNode;
                    _trackNode = value;
                    OnPropertyChanged();
                    if (formerTrack is not null)
                    {
                        Nodes.Remove(formerTrack);
                    }
                    if (value is not null)
                    {
                        Nodes.Add(value);
                    }
                }
            }
        }

        public ImportedRawData RawData
        {
            get => _rawData;
            private set
            {
                // A different instance, including null, updates the RawData flag; null clears it.
                if (!ReferenceEquals(_rawData, value))
                {
                    Logger.DebugFormat("'{0}' found raw data", Header);
                    _rawData = value;
                    OnPropertyChanged();
                    UpdateContentFlags(MeasurementContentStatus.RawData, value is not null);
                }
            }
        }

        public PreprocessedData PreprocessedData
        {
            get => _preprocessedData;
            private set
            {
                // A different instance, including null, updates the PreprocessedData flag; null
                // clears it.
                if (!ReferenceEquals(_preprocessedData, value))
                {
                    Logger.DebugFormat("'{0}' found preprocessed data", Header);
                    _preprocessedData = value;
                    OnPropertyChanged();
                    UpdateContentFlags(MeasurementContentStatus.PreprocessedData, value is not null);
                }
            }
        }

        public IGuiBackgroundJob BackgroundJob
        {
            get => _backgroundJob;
            set
            {
                // Only one job may run at a time. The current job must be reset to null before a
                // new one can be assigned, otherwise this throws.
                if (_backgroundJob is not null && value is not null)
                {
                    throw new InvalidOperationException($"Measurement '{Header}' is busy ({_backgroundJob}), cannot schedule {value}");
                }

                _backgroundJob = value;
                // Lets the parent recompute HasBusyChildren after every assignment, whether the
                // job starts or ends.
                MotherNode?.CheckForBusyChildren();
                OnPropertyChanged();
            }
        }

        public ObservableCollection<IBackgroundJobMessage> BackgroundJobMessages { get; }

        public int BackgroundJobWarnings => BackgroundJobMessages.OfType<BackgroundJobWarning>().Count();

        public int BackgroundJobExceptions => BackgroundJobMessages.OfType<BackgroundJobException>().Count();

        public LinkedFixPointSelection FixPointSelection => Nodes.OfType<LinkedFixPointSelection>().FirstOrDefault();

        #endregion

        #region Methods

        #region CommandCriteria

        /// <summary>
        /// Yields the scans whose deletion preview is refused on the message bus. Iteration is
        /// deferred, so the bus is asked again each time the result is enumerated.
        /// </summary>
        public IEnumerable<ScanNodeViewModel> EnumerateScansInUse()
        {
            foreach (var scanNode in Scans)
            {
                if (!MessageBus.RaisePreviewScanDeleted(scanNode))
                {
                    Logger.Info($"'{Header}' Scan {scanNode.Name} is in use (ID {scanNode.ScanId})");
                    yield return scanNode;
                }
            }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the track first. Each scan is then removed only if the message bus allows it;
        /// scans in use stay and a warning is logged.
        /// </summary>
        public void DeleteExistingSynchronizedData()
        {
            TrackNode?.DeleteSelf();
            TrackNode = null;

            // Takes a snapshot because Remove changes Nodes, which Scans is enumerating.
            var currentScans = Scans.ToArray();
            var sdeScanMetaData = GedoScan2Project.Current.SdeMetaDataDictionary;
            foreach (var currentScan in currentScans)
            {
                if (MessageBus.RaisePreviewScanDeleted(currentScan))
                {
                    var scanId = currentScan.ScanId;
                    Remove(currentScan);
                    // Drops the scan from both the project's SDE metadata dictionary and the
                    // database, using the id taken before removal.
                    sdeScanMetaData.Remove(scanId);
                    var scan = Database.GetScan(scanId);
                    if (scan is not null)
                    {
                        Database.RemoveId(scan);
                    }
                }
                else
                {
                    Logger.Warn($"Failed to delete scan '{currentScan.Name}' from measurement '{Header}' (in use)!");
                }
            }

            UpdateSynchronizedDataContentStatus();
        }

        public void DeleteExistingPreprocessedAndSynchronizedData()
        {
            // Synchronized data is removed before the preprocessed directory it was built from.
            DeleteExistingSynchronizedData();

            // Located by UniqueName, so a child measurement's folder carries its parent's header
            // as a prefix. The folder is deleted recursively and the status is then re-read from
            // disk.
            var preprocessedDirectory = Path.Combine(GedoScan2Project.Current.PreprocessedDirectory, UniqueName);
            if (Directory.Exists(preprocessedDirectory))
            {
                Directory.Delete(preprocessedDirectory, true);
            }
            UpdatePreprocessedDataContentStatus();
        }

        #endregion

        #region Equality

        public override bool Equals(object? obj) => Equals(obj as MeasurementNodeViewModel);

        public bool Equals(MeasurementNodeViewModel? other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Two distinct nodes with the same header under the same parent compare equal, and
            // GetHashCode matches this rule.
            return UniqueName == other.UniqueName;
        }

        public override int GetHashCode() => UniqueName.GetHashCode();

        #endregion

        #region Update ContentStatus

        /// <summary>
        /// Runs in order: the track lookup first, then raw data, then preprocessed data. Each
        /// lookup is awaited before the next one starts.
        /// </summary>
        internal async Task OnLoadedAsync()
        {
            FindMatchingTrack();
            await UpdateRawDataContentStatusAsync();
            await UpdatePreprocessedDataContentStatusAsync();
        }

        public void UpdateRawDataContentStatus()
        {
            // Besides the flag, pushes any scanner geometry from the raw data into the metadata
            // and the scanner view model.
            RawData = TryGetRawData(Header);
            UpdateScanGeoProperties(RawData?.Scanner);
        }

        public async Task UpdateRawDataContentStatusAsync()
        {
            // The file lookup runs on the thread pool; the property is set after the await, on the
            // caller's context.
            RawData = await Task.Run(() => TryGetRawData(Header));
            UpdateScanGeoProperties(RawData?.Scanner);
        }

        /// <summary>
        /// Returns null when no project is open or no raw data is found under
        /// ScanDataDirectory/header.
        /// </summary>
        internal static ImportedRawData TryGetRawData(string header)
        {
            var project = GedoScan2Project.Current;
            if (project is null)
            {
                return null;
            }
            if (ImportedRawData.TryGetRawData(Path.Combine(project.ScanDataDirectory, header), out var rawData))
            {
                return rawData;
            }
            return null;
        }

        public void UpdatePreprocessedDataContentStatus()
        {
            PreprocessedData = TryGetPreprocessedData(Header);
            UpdateScanGeoProperties(PreprocessedData?.Scanner);
        }

        /// <summary>
        /// A null geometry leaves the current metadata and scanner view model as they are.
        /// </summary>
        private void UpdateScanGeoProperties(ScanGeometry? scanGeo)
        {
            if (scanGeo is not null)
            {
                Metadata?.UpdateScanGeometry(scanGeo);
                ScannerViewModel = new ScanGeometryViewModel(scanGeo);
            }
        }

        /// <summary>
        /// Unlike the synchronous version, this one does not update the scan geometry.
        /// </summary>
        public async Task UpdatePreprocessedDataContentStatusAsync()
        {
            PreprocessedData = await Task.Run(() => TryGetPreprocessedData(Header));
        }

        /// <summary>
        /// Returns null when no project is open or no preprocessed data is found under
        /// PreprocessedDirectory/header.
        /// </summary>
        internal static PreprocessedData TryGetPreprocessedData(string header)
        {
            var project = GedoScan2Project.Current;
            if (project is null)
            {
                return null;
            }
            if (PreprocessedData.TryGetPreprocessedData(Path.Combine(project.PreprocessedDirectory, header), out var data))
            {
                return data;
            }
            return null;
        }

        public void UpdateSynchronizedDataContentStatus()
        {
            var hasSynchronizedData = (Scans.Any() || TrackNode is not null);
            UpdateContentFlags(MeasurementContentStatus.SynchronizedData, hasSynchronizedData);
        }

        /// <summary>
        /// Sets or clears a single bit. For example, RawData|SynchronizedData with SynchronizedData
        /// cleared becomes RawData.
        /// </summary>
        private void UpdateContentFlags(MeasurementContentStatus flag, bool enable)
        {
            if (enable)
            {
                ContentStatus |= flag;
            }
            else
            {
                ContentStatus &= ~flag;
            }
        }

        public void FindMatchingTrack()
        {
            // TrackService derives the track file path from this measurement. A blank path or a
            // missing file clears TrackNode, which also removes any old track child.
            var trackFile = TrackService.BuildAbsoluteFilename(this, false);
            if (!string.IsNullOrWhiteSpace(trackFile) && File.Exists(trackFile))
            {
                Logger.DebugFormat("'{0}' found matching track", Header);
                TrackNode = new TrackNodeViewModel(trackFile, false);
            }
            else
            {
                TrackNode = null;
            }
        }

        #endregion

        #endregion

        #region Commands

        /// <summary>
        /// Each command is built on first access with this node as its target and then cached in
        /// its field.
        /// </summary>
        public CommandBase PreprocessingCommand => _preprocessingCommand ??= new PreprocessingCommand(this);
        public CommandBase ImuDirectProcessingCommand => _directProcessingCommand ??= new ImuDirectProcessingCommand(this);
        public CommandBase SynchronizationCommand => _synchronizationCommand ??= new SynchronizationCommand(this);
        public CommandBase PrepAndSyncCommand => _prepSyncCommand ??= new PreprocessingAndSynchronizationCommand(this);
        public CommandBase ImportExternalScansCommand => _importExternalScansCommand ??= new ImportExternalScansCommand(this);
        public CommandBase ExportScansCommand => _exportScansCommand ??= new ExportScansCommand(this);
        public CommandBase DeleteSelfCommand => _deleteSelfCommand ??= new DeleteMeasurementCommand(this);
        public CommandBase DiscardWarningsCommand => _discardWarningsCommand ??= new DiscardWarningsCommand(this);
        public CommandBase ShowExceptionCommand => _showExceptionCommand ??= new ShowExceptionCommand(this);
        public CommandBase ImuPointSelectionCommand => _editImuSynchronizationCommand ??= new ImuPointSelectionCommand(this);
        public CommandBase LoadCalibrationCommand => _loadCalibrationCommand ??= new LoadCalibrationCommand(this);
        public CommandBase FixDualScanGeometryCommand => _fixDualScanGeometryCommand ??= new FixDualScanGeometryCommand(this);

        #endregion
    }
}
