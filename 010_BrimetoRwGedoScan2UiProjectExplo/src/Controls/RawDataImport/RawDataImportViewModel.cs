/*
 * The raw data import screen: a GEDO project folder and a folder of raw scans. RefreshAsync lists
 * the measurements of the project's ScanData folder, each with its IMU and GNSS metadata from the
 * project's IMU database (*.sie) when there is one, and then lets each row look for its raw scans
 * through the scanner plug-in. A new refresh cancels the one still running. The rows the user
 * checks are the ones ImportRawDataCommand imports.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FluentValidation;
using log4net;
using Brimeto.Rw.GedoOffice.DbAdapter;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;
using Brimeto.Rw.GedoScan2.IO.RawDataImport;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport
{
    /// <summary>
    /// Dialog state for one raw data import: the two folders are validated by RawDataValidator, and
    /// IsReadyForImport is re-raised whenever a folder or a row's check mark changes.
    /// </summary>
    public class RawDataImportViewModel : ValidatableViewModelBase<RawDataImportViewModel>
    {
        private static readonly ILog Logger = LogManager.GetLogger("RawDataImportViewModel");
        private static readonly RawDataImportValidator RawDataValidator = new RawDataImportValidator();

        private readonly Window _owner;
        /// <summary>
        /// Token source of the latest RefreshAsync call; each call replaces it, and the next
        /// refresh or CancelCommand cancels it.
        /// </summary>
        private CancellationTokenSource _refreshCancellation;
        private string _gedoProjectDirectory;
        private string _scansDirectory;
        private CommandBase _cancelCommand;

        public RawDataImportViewModel(Window owner)
        {
            _owner = owner;
            Measurements = new ObservableCollection<RawDataImportEntryViewModel>();
            // Rows reported as added get RowOnPropertyChanged, so checking one updates the count.
            // Any change to the collection, including Clear, re-raises the count and readiness.
            Measurements.CollectionChanged += (_, args) =>
            {
                if (args.OldItems != null)
                {
                    foreach (RawDataImportEntryViewModel row in args.OldItems)
                        row.PropertyChanged -= RowOnPropertyChanged;
                }

                if (args.NewItems != null)
                {
                    foreach (RawDataImportEntryViewModel row in args.NewItems)
                        row.PropertyChanged += RowOnPropertyChanged;
                }

                OnCheckedItemsChanged();
            };
        }

        public string GedoProjectDirectory
        {
            get => _gedoProjectDirectory;
            set
            {
                // Setting the same path again raises nothing.
                if (_gedoProjectDirectory == value) return;
                _gedoProjectDirectory = value;
                OnPropertyChanged();
                // Readiness depends on HasErrors, so it is raised again after the path changes.
                OnPropertyChangedWithoutValidation(nameof(IsReadyForImport));
            }
        }

        public string ScansDirectory
        {
            get => _scansDirectory;
            set
            {
                if (_scansDirectory == value) return;
                _scansDirectory = value;
                OnPropertyChanged();
                OnPropertyChangedWithoutValidation(nameof(IsReadyForImport));
            }
        }

        public ObservableCollection<RawDataImportEntryViewModel> Measurements { get; }

        /// <summary>
        /// The rows the user may check.
        /// </summary>
        public IEnumerable<RawDataImportEntryViewModel> ValidMeasurements => Measurements.Where(m => m.IsEnabled);

        public IEnumerable<RawDataImportEntryViewModel> MeasurementsCheckedForImport => Measurements.Where(m => m.IsCheckedForImport);

        public int NumberOfItemsCheckedForImport => Measurements.Count(m => m.IsCheckedForImport);

        /// <summary>
        /// For example, no errors and two checked rows give true; no checked rows give false,
        /// whatever the folders.
        /// </summary>
        public bool IsReadyForImport => !HasErrors && NumberOfItemsCheckedForImport > 0;

        /// <summary>
        /// Stops a running refresh and closes the owner window without a result.
        /// </summary>
        public CommandBase CancelCommand => _cancelCommand ??= new DelegateCommand(_ =>
        {
            _refreshCancellation?.Cancel();
            _owner?.Close();
        }, nameof(CancelCommand));

        public async Task RefreshAsync()
        {
            // Each call keeps its own token in ct, so a call replaced by a newer one stops at its
            // next check instead of adding rows to the new list.
            _refreshCancellation?.Cancel();
            var cancellation = _refreshCancellation = new CancellationTokenSource();
            var ct = cancellation.Token;

            Measurements.Clear();
            ValidateAll();
            if (HasErrors)
            {
                OnCheckedItemsChanged();
                return;
            }

            // Both folders are read before the first await, so edits made while loading do not
            // change this run.
            var projectDirectory = GedoProjectDirectory;
            var scansDirectory = new DirectoryInfo(ScansDirectory);

            List<RawDataImportEntryViewModel> rows;
            try
            {
                // The token only keeps Task.Run from starting if it is already cancelled; once
                // LoadMeasurements runs, it is not stopped. The check after the await covers that
                // case.
                rows = await Task.Run(() => LoadMeasurements(projectDirectory), ct);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                // Any other read failure is logged and leaves the list empty.
                Logger.Error($"failed to read the measurements of '{projectDirectory}'", e);
                return;
            }

            if (ct.IsCancellationRequested)
                return;

            // Rows are added after the await, back on the caller's context, which hooks each row
            // through CollectionChanged.
            foreach (var row in rows)
                Measurements.Add(row);

            // Scans are looked up one row at a time. Cancellation is checked between rows and also
            // passed into each lookup.
            foreach (var row in rows)
            {
                if (ct.IsCancellationRequested)
                    return;
                await row.LoadScansAsync(scansDirectory, ct);
            }

            // Reached only when every row has finished; a cancelled run returns before it.
            OnCheckedItemsChanged();
        }

        protected override IValidator<RawDataImportViewModel> Validator() => RawDataValidator;

        /// <summary>
        /// One row per measurement folder. The IMU and GNSS metadata come from the job of the same
        /// name in the project's IMU database; without a database the IMU status tells so.
        /// </summary>
        private static List<RawDataImportEntryViewModel> LoadMeasurements(string projectDirectory)
        {
            var measurements = GedoScanProjectService.EnumerateMeasurements(projectDirectory).ToList();
            var imuDataBase = GedoScanProjectService.GetImuDataBaseFileName(projectDirectory);

            // Stays null when the project has no IMU database, and then jobs, each job and the
            // GNSS data are null too.
            OfficeImuDbContext context = null;
            try
            {
                if (imuDataBase != null)
                    context = new OfficeImuDbContext(imuDataBase.FullName, true);

                var jobs = context?.ReadJobs().ToList();
                var rows = new List<RawDataImportEntryViewModel>(measurements.Count);
                foreach (var measurement in measurements)
                {
                    // A measurement takes the first job whose name matches its own, ignoring case;
                    // with no match, job is null.
                    var job = jobs?.FirstOrDefault(j => string.Equals(j.Name, measurement.Name, StringComparison.OrdinalIgnoreCase));
                    // Called even with a null context or job; the status it returns is what the
                    // row shows as its IMU state.
                    var imuStatus = IMUMeasurementMetaData.TryCreate(context, job, out var imuData);
                    GnssMetaData gnssData = null;
                    // GNSS metadata is read only when a matching job exists, otherwise the row
                    // gets null.
                    if (context != null && job != null)
                        GnssMetaData.TryCreate(context, job, out gnssData);

                    rows.Add(new RawDataImportEntryViewModel(measurement, imuData, gnssData, imuStatus));
                }

                return rows;
            }
            finally
            {
                // Disposes the database context on every path, including when reading the jobs
                // throws.
                context?.Dispose();
            }
        }

        private void RowOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other row properties do not touch the counts.
            if (e.PropertyName == nameof(RawDataImportEntryViewModel.IsCheckedForImport))
                OnCheckedItemsChanged();
        }

        private void OnCheckedItemsChanged()
        {
            OnPropertyChangedWithoutValidation(nameof(NumberOfItemsCheckedForImport));
            OnPropertyChangedWithoutValidation(nameof(IsReadyForImport));
        }
    }
}
