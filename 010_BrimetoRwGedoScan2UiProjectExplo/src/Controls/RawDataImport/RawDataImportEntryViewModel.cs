/*
 * Represents one measurement row of the import screen. A constructor records the measurement, its
 * IMU and GNSS metadata and an IMU content status. Read-only flags such as CannotProcess,
 * IsEnabled and HasImuData are derived from these. LoadScansAsync attaches the plugin for the
 * measurement's scanner type, collects matching raw scans into RawScans on a pool thread and then
 * sets Status. Status in turn gates IsCheckedForImport through IsEnabled.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;
using Brimeto.Rw.GedoScan2.IO.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.ScanReaderPlugin;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport
{
    public class RawDataImportEntryViewModel : ViewModelBase
    {
        private bool _isCheckedForImport;
        private DataStatus _dataStatus;
        private ScanReaderPluginViewModel _scanReaderPlugin;
        private readonly ImuContentStatus _imuContentStatus;

        public RawDataImportEntryViewModel(GedoScanMeasurement measurement, IMUMeasurementMetaData imuData, GnssMetaData gnssData, ImuContentStatus imuContentStatus)
            : this(measurement, imuContentStatus)
        {
            ImuData = imuData;
            GnssData = gnssData;

            // Null metadata under a status that expects it changes the status: Complete or Partial
            // with null imuData becomes CorruptFile, while NotRequired and MissingFile stay as
            // given.
            if (imuData is null && !(imuContentStatus is ImuContentStatus.NotRequired or ImuContentStatus.MissingFile))
            {
                _imuContentStatus = ImuContentStatus.CorruptFile;
            }
        }
        
        protected internal RawDataImportEntryViewModel(GedoScanMeasurement measurement, ImuContentStatus imuContentStatus)
        {
            _imuContentStatus = imuContentStatus;
            Measurement = measurement ?? throw new System.ArgumentNullException(nameof(measurement));
            UniqueMeasurementName = measurement.Name;
            // For a trolley file named GIMS-01Trolley.csv, the extension is dropped to give
            // GIMS-01Trolley, and ReplaceLastOccurrence is asked to replace the last "Trolley"
            // with an empty string, ignoring case. The prefix is later passed to EnumerateScans.
            TrolleyFilePrefix = Path.GetFileNameWithoutExtension(measurement.TrolleyDataFilename)
                .ReplaceLastOccurrence("Trolley", string.Empty, System.StringComparison.InvariantCultureIgnoreCase);
            RawScans = new ObservableCollection<IRawScan>();
        }

        public GedoScanMeasurement Measurement { get; }

        public string UniqueMeasurementName { get; }

        public string TrolleyFilePrefix { get; }

        public IMUMeasurementMetaData ImuData { get; }
        
        public GnssMetaData GnssData { get; }

        public bool HasFullImuData => _imuContentStatus == ImuContentStatus.Complete;

        public bool HasPartialImuData => _imuContentStatus == ImuContentStatus.Partial;

        /// <summary>
        /// Only perpendicular scans report a failed IMU load. For other scanners, a corrupt file
        /// makes CannotProcess true instead.
        /// </summary>
        public bool FailedToLoadImuData => IsPerpendicularScan && !Measurement.IsInvalid() && _imuContentStatus == ImuContentStatus.CorruptFile;

        /// <summary>
        /// The is-pattern takes both alternatives, so this reads: the measurement is invalid, or
        /// the scan is not perpendicular and its IMU status is CorruptFile or MissingFile.
        /// </summary>
        public bool CannotProcess => Measurement.IsInvalid() || (!IsPerpendicularScan && _imuContentStatus is ImuContentStatus.CorruptFile or ImuContentStatus.MissingFile);

        private bool IsPerpendicularScan => Measurement?.Scanner?.IsPerpendicularScan() == true;

        public bool JobNotFound => _imuContentStatus == ImuContentStatus.MissingFile;

        public bool IsEnabled => !CannotProcess && Status != DataStatus.ExistingMeasurement;

        public bool HasImuData => _imuContentStatus is ImuContentStatus.Partial or ImuContentStatus.Complete;

        public bool IsCheckedForImport
        {
            get => _isCheckedForImport;
            set
            {
                // Writes are dropped while IsEnabled is false, so a checked row that later becomes
                // disabled also cannot be unchecked.
                if (!IsEnabled || _isCheckedForImport == value)
                {
                    return;
                }

                _isCheckedForImport = value;
                OnPropertyChanged();
            }
        }

        public DataStatus Status
        {
            get => _dataStatus;
            set
            {
                if (_dataStatus != value)
                {
                    _dataStatus = value;
                    OnPropertyChanged();
                    // IsEnabled is derived from Status, so its bindings need their own
                    // notification.
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public ScanReaderPluginViewModel ScanReaderPlugin
        {
            get => _scanReaderPlugin;
            set
            {
                if (ReferenceEquals(_scanReaderPlugin, value))
                {
                    return;
                }

                _scanReaderPlugin = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<IRawScan> RawScans { get; }

        public async Task LoadScansAsync(DirectoryInfo directory, CancellationToken ct)
        {
            if (directory is null || !directory.Exists)
            {
                return;
            }

            // The plugin is stored in ScanReaderPlugin before the null check. A null from
            // GetSingleton therefore clears any earlier plugin and leaves Status unchanged.
            var plugin = ScanReaderPlugin = ScanReaderPluginViewModel.GetSingleton(Measurement.ScannerType);
            if (plugin is null)
            {
                return;
            }

            if (ct.IsCancellationRequested)
            {
                return;
            }

            RawScans.Clear();

            var isProperlyInstalled = plugin.IsProperlyInstalled;

            if (isProperlyInstalled && !CannotProcess)
            {
                // Only have to look for files if we can actually import them.
                // It's wasteful of time and resources otherwise.

                var reader = plugin.Reader;
                // Enumeration runs on a pool thread and adds each scan to RawScans as it arrives.
                // A cancellation noticed inside the loop returns normally, so the status below is
                // still computed from the scans added so far.
                await Task.Run(() =>
                               {
                                   foreach (var scan in reader.EnumerateScans(directory.FullName, TrolleyFilePrefix))
                                   {
                                       if (ct.IsCancellationRequested)
                                       {
                                           return; // Don't bother adding more if we are already cancelled
                                       }

                                       RawScans.Add(scan);
                                   }
                               }, ct);
            }

            // Status is set before IsCheckedForImport in the final branch because that setter
            // checks IsEnabled. IsEnabled would still be false if an earlier load had left
            // ExistingMeasurement.
            if (!isProperlyInstalled || CannotProcess)
            {
                // when we explicitly don't want to check for scans in
                //  this measurement, we want to import Trolley information for it only.
                Status = DataStatus.NewScans;
            }
            else if (RawScans.Count == 0)
            {
                Status = DataStatus.Empty;
            }
            else if (MeasurementsService.Contains(UniqueMeasurementName))
            {
                Status = DataStatus.ExistingMeasurement;
            }
            else
            {
                Status = DataStatus.NewScans;
                IsCheckedForImport = true;
            }
        }

        /// <summary>
        /// RawDataImportEntryComparer sorts by these numeric values, so Empty rows come last.
        /// </summary>
        public enum DataStatus
        {
            NewScans,

            ExistingMeasurement,

            Empty = 10,
        }
    }
}
