/*
 * Fits an inertial trajectory to surveyed fix points and keeps a per-point statistics list in step
 * with the user's choices. The constructor starts ImuService setup on a worker thread. That setup
 * picks the first fix point list that matches more than two measured reference points, then builds
 * the statistics on the UI thread. Changing a point's check state, fix status or id, or editing
 * the pause regions, sets NeedsToRefresh; the refresh command then reruns the fit in the
 * background and, on success, writes changed point ids back to the raw data and recomputes the
 * error states. Synchronize is enabled only while NeedsToRefresh is false and every checked point
 * is error free, and work off the UI thread reaches bound state through
 * Application.Current.Dispatcher while the fit itself lives in the shared ImuService.Instance.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using System.IO;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.ObjectModel;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuDirectProcessing
{
    using Brimeto.Rw.Wpf.Core.ViewModels;

    /// <summary>
    /// ImuDirectProcessingViewModel
    /// </summary>
    public class ImuDirectProcessingViewModel : ViewModelBase
    {
        /// <summary>
        /// Imported measurement whose IMU sections, metadata file name and trolley data are read
        /// here, and whose reference point ids are written back.
        /// </summary>
        private readonly ImportedRawData _rawData;

        /// <summary>
        /// True when the statistics and fit no longer match the current point selection, ids or
        /// pause regions; it blocks synchronization until a successful refresh clears it.
        /// </summary>
        private bool _needsToRefresh;
        private AsyncCommandBase _refreshCommand;
        private CommandBase _synchronizeCommand;
        /// <summary>
        /// Set by the constructor, a refresh or a list change, and reset once the background work
        /// ends.
        /// </summary>
        private bool _isBusy;
        private ObservableCollection<ExtendedImuPointStatistics> _pointStatistics;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("ImuDirectProcessingViewModel");

        /// <summary>
        /// Initializes a new instance of the <see cref="ImuDirectProcessingViewModel"/> class.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <param name="addNew">Indicates if new IMS data is included</param>
        public ImuDirectProcessingViewModel(ImportedRawData rawData, bool addNew)
        {
            // The preview processor is only created when IMU data exists; otherwise null is passed
            // on to the preprocessing settings.
            var minTrackDistance = AppSettings.Default.TrackMinDistanceIms;
            var previewDataProcessor = rawData.IMUData?.CreatePreviewDataProcessor(minTrackDistance);

            Preprocessing = new PreprocessingSettingsViewModel(rawData, previewDataProcessor, false, addNew);
            _rawData = rawData;
            // Stays busy until InitializeService finishes and resets the flag in its finally
            // block.
            IsBusy = true;

            // Copy of the project's fix point files taken now; InitializeService falls back to the
            // last entry of this copy.
            FixPointNodes = new ObservableCollection<FixPointsNodeViewModel>(ProjectExplorerTool.Instance.FixPointsRootNode.FixPointFiles);
            Preprocessing.PauseEditor.TrolleyDataChanged += OnPauseDataChanged;

            // Service setup and fitting can take long, so they run on the thread pool and post UI
            // changes back through the dispatcher.
            Task.Run(() =>
            {
                InitializeService(rawData);
            });
        }

        /// <summary>
        /// Gets or sets the list of statistics corresponding to selected points of interest
        /// </summary>
        public ObservableCollection<ExtendedImuPointStatistics> PointStatistics
        {
            get => _pointStatistics;
            set
            {
                if (_pointStatistics != value)
                {
                    _pointStatistics = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the preprocessing settings
        /// </summary>
        public PreprocessingSettingsViewModel Preprocessing { get; }

        /// <summary>
        /// Gets all availables FixPoint nodes
        /// </summary>
        public ObservableCollection<FixPointsNodeViewModel> FixPointNodes { get; }

        /// <summary>
        /// Indicates if fix points selection or fix point coordinates were changed
        /// </summary>
        public bool NeedsToRefresh
        {
            get => _needsToRefresh;

            set
            {
                if (_needsToRefresh != value)
                {
                    _needsToRefresh = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Indicates is PointList service is calculating
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="FixPointsNodeViewModel"/>.
        /// </summary>
        public FixPointsNodeViewModel SelectedFixPointNode
        {
            get
            {
                // Read from the service rather than stored, so it reflects the list ImuService was
                // last initialized with; InitializeFixPointNode raises the change after each
                // reinitialization.
                return ImuService.Instance?.InputReferencePointList;
            }

            set
            {
                var fixPointListHeader = ImuService.Instance?.InputReferencePointList?.Header;
                // A reload happens only when a list is chosen and either the service does not
                // exist yet or the chosen header differs from the current one. Lists
                // are compared by Header only, so a different list with the same header is not
                // loaded.
                if (value != null && (ImuService.Instance == null || fixPointListHeader != value.Header))
                {
                    UpdateFixPointNode(value);
                }
            }
        }

        /// <summary>
        /// Gets the<see cref="string"/> for the odometer error header.
        /// </summary>
        public string OdometerErrorHeader
        {
            get
            {
                // Uses the unit style of the current distance unit system, so the column header
                // follows the user's unit setting.
                var unit = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Length);
                return Localizer.Get("ImuPointSynchronizationDialog/OdometerScale") + " " + unit.Unit.Symbol();
            }
        }

        /// <summary>
        /// Gets the track used for synchronization
        /// </summary>
        /// <returns> The bspline track with synchronization points </returns>
        public BSplineTrackWithSyncPoints GetBSplineTrackWithSyncPoints()
        {
            // Only the first trolley data entry is merged; First throws if the raw data holds no
            // trolley data.
            return ImuService.Instance.MergeImuTrackWithSyncPoints(_rawData.TrolleyData.Values.First());
        }

        /// <summary>
        /// Updates PointId of IMS point in raw data
        /// </summary>
        public void UpdatePointIdsInRawData()
        {
            var imuSections = _rawData.IMUData?.MeasurementSections;
            if (imuSections == null)
            {
                return;
            }

            var refNodesFound = false;
            foreach (var stat in PointStatistics)
            {
                // Points are matched by millisecond timestamp across all sections; if several
                // reference points share a timestamp, only the first one is renamed.
                var imuNode = imuSections
                    .SelectMany(s => s.Points)
                    .Where(w => w.Type == MeasurementPointType.ReferencePoint)
                    .FirstOrDefault(f => f.TimestampMs == stat.TimeStampMs);

                // Example: a statistic renamed from 12 to 12A with timestamp 5000 sets PointNo of
                // the reference point at 5000 to 12A and marks the metadata for writing.
                if (imuNode != null && imuNode.PointNo != stat.PointId)
                {
                    imuNode.PointNo = stat.PointId;
                    refNodesFound = true;
                }
            }

            // The metadata file is rewritten only if at least one id actually changed.
            if (refNodesFound)
            {
                _rawData.IMUData?.WriteMetaData(Path.Combine(GedoScan2Project.Current.ScanDataDirectory, _rawData.IMUMetaDataFilename));
            }
        }

        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        public AsyncCommandBase RefreshCommand => _refreshCommand ??= new DelegateAsyncCommand(RefreshExecuteAsync, RefreshCanExecute, nameof(RefreshCommand));

        /// <summary>
        /// Determines if refresh is possible
        /// </summary>
        /// <param name="parameter">Unused</param>
        /// <returns>True if refresh is possible</returns>
        public bool RefreshCanExecute(object parameter)
        {
            // A missing or empty statistics list disables refresh.
            if (PointStatistics == null || !PointStatistics.Any())
            {
                return false;
            }

            // Refresh needs at least two checked fix points and no duplicated id among them; for
            // example, three checked fix points where two share an id keep it disabled.
            var validStats = PointStatistics
                .Where(p => p.IsFixPoint && p.IsChecked)
                .ToArray();
            return validStats.Length >= 2 && validStats.All(p => p.ErrorState != StaticsErrorState.PointDuplication);
        }

        private async Task RefreshExecuteAsync(object parameter, CancellationToken token)
        {
            Logger.Info("Fitting IMS trajectory with new parameters");

            // Cleared by RefreshExecuteLongRunning in its finally block, whether the fit succeeds
            // or not.
            IsBusy = true;

            await Task.Run(RefreshExecuteLongRunning, token);
        }

        private void RefreshExecuteLongRunning()
        {
            var schouldFinalize = false;
            try
            {
                Logger.Info("Performing IMS fit using the following points: " + string.Join(",", PointStatistics.Select(p => p.PointId)));
                // Only checked points go into the fit, keyed by PointId. If two checked points
                // share a PointId, ToDictionary throws, schouldFinalize stays false, and the
                // finally block still marks the fix points as failed.
                var points = PointStatistics
                    .Where(p => p.IsChecked)
                    .ToDictionary(p => p.PointId,
                    p => new LocalPointWithTarget(
                        p.LocalCoordinate,
                        new CoordinateOffset(p.TrackMeasuredLateral,
                        p.TrackMeasuredHeight)));

                // schouldFinalize starts false, so an exception thrown by the fit also takes the
                // failure path below.
                schouldFinalize = ImuService.Instance.TryFitPointList(points);
            }
            finally
            {
                if (schouldFinalize)
                {
                    // The collection, plot and commands are bound to the UI, so the success steps
                    // run on the dispatcher thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Logger.Info("Fit completed successfully");
                        // Renamed ids are saved first, so the raw data matches the ids the fit has
                        // just used.
                        UpdatePointIdsInRawData();
                        Preprocessing.ImuTrajectoryPlot.UpdateAnnotations();
                        // Cleared before UpdatePointStatistics, because that method ends by
                        // re-querying SynchronizeCanExecute, which requires NeedsToRefresh to be
                        // false.
                        NeedsToRefresh = false;
                        UpdatePointStatistics();
                        SynchronizeCommand.RaiseCanExecuteChanged();
                    });
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Logger.Warn("Fit failed. Reverting to old fit");

                        // Only fix points are flagged here; other points keep their current error
                        // state.
                        foreach (var stat in PointStatistics.Where(w => w.IsFixPoint))
                        {
                            stat.ErrorState = StaticsErrorState.FitFailed;
                        }
                    });
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Gets the synchronize command.
        /// </summary>
        public CommandBase SynchronizeCommand =>
            _synchronizeCommand ?? (_synchronizeCommand =
                new DelegateCommand(SynchronizeExecute, SynchronizeCanExecute, nameof(SynchronizeCommand)));

        /// <summary>
        /// Determines if synchronize is possible
        /// </summary>
        private bool SynchronizeCanExecute(object parameter)
        {
            if (PointStatistics == null)
            {
                return false;
            }

            var validStats = PointStatistics.Where(p => p.IsChecked).ToArray();
            // Example: two checked points, both AllFine and without errors, enable synchronize
            // only after a refresh has cleared NeedsToRefresh; a single checked point, or any
            // error state other than AllFine, disables it.
            return !NeedsToRefresh && validStats.Length >= 2 && validStats.All(s => !s.HasErrors() && s.ErrorState == StaticsErrorState.AllFine);
        }

        private void SynchronizeExecute(object parameter)
        {
            // Only writes a log entry.
            Logger.Info("Direct processing window is closing");
        }

        private void OnPointStatusChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!(sender is ExtendedImuPointStatistics stat))
            {
                return;
            }

            // A change to a check state or fix status only marks the fit stale; error states stay
            // as they are until the next refresh.
            if (args.PropertyName == nameof(ExtendedImuPointStatistics.IsChecked)
                || args.PropertyName == nameof(ExtendedImuPointStatistics.IsFixPoint))
            {
                NeedsToRefresh = true;
                RefreshCommand.RaiseCanExecuteChanged();
            }

            if (args.PropertyName == nameof(ExtendedImuPointStatistics.PointId))
            {
                // All error states are reset before rechecking, because CheckForDuplicates only
                // sets the duplication flag and never clears it, so a point that no longer shares
                // an id loses the flag. This reset also clears any FitFailed or statistic error
                // state.
                foreach (var p in PointStatistics)
                {
                    p.ErrorState = StaticsErrorState.AllFine;
                }

                foreach (var p in PointStatistics)
                {
                    CheckForDuplicates(p.PointId);
                }

                // Renaming a point that is not a fix point does not invalidate the fit.
                if (sender is ExtendedImuPointStatistics sp && sp.IsFixPoint)
                {
                    NeedsToRefresh = true;
                }

                RefreshCommand.RaiseCanExecuteChanged();
            }
        }

        private void OnPauseDataChanged(object sender, EventArgs e)
        {
            // Pause edits are written out at once and mark the fit stale; the refresh command's
            // enabled state is not re-queried here.
            Preprocessing.PauseEditor.WritePauseRegions();
            NeedsToRefresh = true;
        }

        private void InitializeService(ImportedRawData rawData)
        {
            Logger.Info("Initializing direct processing window");
            try
            {
                // The first initialization runs without a fix point list, so the measured
                // reference points and the track are available for matching against each list.
                ImuService.Initialize(null, rawData, null, true);
                var measuredPoints = ImuService.Instance.PointsOfInterest
                    .Where(p => p.Type == MeasurementPointType.ReferencePoint)
                    .ToArray();

                Dictionary<string, LocalPointWithTarget> targets = null;
                FixPointsNodeViewModel referenceNodes = null;
                foreach (var fixpointList in ProjectExplorerTool.Instance.FixPointsRootNode.FixPointFiles)
                {
                    // The first list matching more than two distinct measured point ids is used,
                    // meaning at least three; a list with only two matches is skipped.
                    targets = CreateTargetList(fixpointList, measuredPoints);
                    if (targets.Count > 2)
                    {
                        Logger.Info("Found suitable fix point list: " + fixpointList.Header);
                        referenceNodes = fixpointList;
                        break;
                    }
                }

                // If no list qualifies, the last node is used with targets, which still holds the
                // matches computed for the last file in the loop. With no fix point files the
                // index is -1 and throws, which ends in the catch block.
                if (referenceNodes == null)
                {
                    referenceNodes = FixPointNodes[FixPointNodes.Count - 1];
                }

                InitializeFixPointNode(referenceNodes, targets);
            }
            catch (Exception e)
            {
                Logger.Warn("Imu fit threw an exception.Displaying points without valid fit.", e);
                // PointStatistics may still be null here if the failure happened before any
                // statistics were created.
                if (PointStatistics != null)
                {
                    foreach (var p in PointStatistics)
                    {
                        p.ErrorState = StaticsErrorState.FitFailed;
                    }
                }

                NeedsToRefresh = true;
                RefreshCommand.RaiseCanExecuteChanged();
            }
            finally
            {
                // IsBusy is reset on the UI thread whether initialization succeeded or not.
                Application.Current.Dispatcher.Invoke(() => IsBusy = false);
            }

            Logger.Info("Direct processing initialized");
        }

        private void UpdateFixPointNode(FixPointsNodeViewModel fixPointList)
        {
            IsBusy = true;
            Logger.Info("Changing to fixpoint node " + fixPointList.Header);

            // Reinitialization runs off the UI thread and passes null as the target list, unlike
            // the automatic choice in InitializeService.
            Task.Run(() =>
            {
                try
                {
                    InitializeFixPointNode(fixPointList, null);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // A newly chosen list always needs a refresh before synchronize can be
                        // enabled.
                        NeedsToRefresh = true;
                        RefreshCommand.RaiseCanExecuteChanged();
                    });
                }
                catch (Exception e)
                {
                    Logger.Warn("Imu fit threw an exception.Displaying points without valid fit.", e);
                    if (PointStatistics != null)
                    {
                        foreach (var p in PointStatistics)
                        {
                            p.ErrorState = StaticsErrorState.FitFailed;
                        }
                    }
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() => IsBusy = false);
                }
            });
        }

        private void InitializeFixPointNode(FixPointsNodeViewModel fixpointList, Dictionary<string, LocalPointWithTarget> targetList)
        {
            if (fixpointList == null)
            {
                return;
            }
            // Reinitializes the shared service with the chosen list; its points of interest and
            // reference points are read back below on the UI thread.
            ImuService.Initialize(fixpointList, _rawData, targetList, false);

            Application.Current.Dispatcher.Invoke(() =>
            {
                // If statistics already exist they are reused, so the check states and ids on the
                // existing items survive a list change.
                CreatePointStatistics(ImuService.Instance.PointsOfInterest);

                // A list without reference points still shows the measured points but leaves the
                // fit marked stale.
                if (ImuService.Instance.ReferencePoints == null)
                {
                    Logger.Warn("IMU fit with fix points failed: No fix points. Displaying points without valid fit.");
                    NeedsToRefresh = true;
                    RefreshCommand.RaiseCanExecuteChanged();
                }

                SynchronizeCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(SelectedFixPointNode));
            });
        }

        private static Dictionary<string, LocalPointWithTarget> CreateTargetList(FixPointsNodeViewModel fixpointList, MeasuredImuPoint[] measuredPoints)
        {
            var result = new Dictionary<string, LocalPointWithTarget>();

            foreach (var mp in measuredPoints)
            {
                if (fixpointList.ReferencePoints.ContainsKey(mp.PointNo))
                {
                    // The track at the measured odometer gives the target: TrackCenter as the
                    // point, plus a lateral and a height offset, which are the projections of a
                    // vector built from LeftRailAtInnerEdge and TrackCenter onto the right and
                    // upward directions.
                    var trackinfo = ImuService.Instance.Track.EvaluateAtOdometer(mp.Odometer);
                    var position = new Vector3D(trackinfo.LeftRailAtInnerEdge, trackinfo.TrackCenter);

                    // A point id measured more than once keeps only its first occurrence, so it
                    // counts once toward the more-than-two test in InitializeService.
                    if (!result.ContainsKey(mp.PointNo))
                    {
                        result.Add(mp.PointNo,
                            new LocalPointWithTarget(trackinfo.TrackCenter,
                                new CoordinateOffset(
                                    position.DotProduct(trackinfo.DirectionRight),
                                    position.DotProduct(trackinfo.DirectionUpwards))));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Updates all calculated statistics to the current point selections
        /// </summary>
        private void UpdatePointStatistics()
        {
            // Two passes are needed: the aggregate of odometer scale and rotations over all fix
            // points must be complete before any single point's error state is judged against it.
            var imuStat = new OnlineStatistics();
            foreach (var val in PointStatistics)
            {
                if (val.IsFixPoint)
                {
                    val.UpdateIMUStatistics(ImuService.Instance);
                    imuStat.AddData(val.OdometerScale, val.RotationZ, val.RotationX);
                }
            }

            foreach (var val in PointStatistics)
            {
                if (val.IsFixPoint)
                {
                    val.DetermineErrorState(imuStat);
                }
            }

            SynchronizeCommand.RaiseCanExecuteChanged();
        }

        private void CreatePointStatistics(MeasuredImuPoint[] points)
        {
            // If statistics already exist, the given points are ignored and the existing items are
            // kept; only fix point status, error states and duplicates are re-evaluated for the
            // new list.
            if (PointStatistics != null)
            {
                foreach (var val in PointStatistics)
                {
                    val.CheckFixPointStatus();
                    // Reset before the duplicate check, because CheckForDuplicates only sets
                    // flags.
                    val.ErrorState = StaticsErrorState.AllFine;
                    CheckForDuplicates(val.PointId);
                }

                NeedsToRefresh = false;
                UpdatePointStatistics();
                return;
            }

            // Only reference points get a statistic, and each one is subscribed so later edits
            // reach OnPointStatusChanged.
            PointStatistics = new ObservableCollectionEx<ExtendedImuPointStatistics>();
            if (points != null)
            {
                foreach (var p in points.Where(w => w.Type == MeasurementPointType.ReferencePoint))
                {
                    var stat = new ExtendedImuPointStatistics(p.TimestampMs, p.PointNo, p.Odometer);
                    PointStatistics.Add(stat);

                    // Checked after each add, so when a second point with the same id arrives,
                    // both it and the first are flagged.
                    CheckForDuplicates(stat.PointId);
                    stat.PropertyChanged += OnPointStatusChanged;
                }
            }

            // New statistics match the current fit, so no refresh is pending.
            NeedsToRefresh = false;
            UpdatePointStatistics();
        }

        private void CheckForDuplicates(string pointId)
        {
            // Only fix points count: fix points A, A and B flag both A entries, while a point
            // named A that is not a fix point is ignored and never flagged.
            var sameName = PointStatistics
                            .Where(p => p.PointId == pointId && p.IsFixPoint)
                            .ToArray();
            if (sameName.Length > 1)
            {
                foreach (var p in sameName)
                {
                    p.ErrorState = StaticsErrorState.PointDuplication;
                }
            }
        }
    }
}
