/*
 * Holds the calibration point list behind the IMU point selection window, keeping an observable
 * list of PointStatistics in step with the ImuService that owns the active fix points. Points come
 * from stored checkerboard graphics at load time or from a picked local point plus a searched
 * point id. Activation, deactivation and deletion are first applied to the service, often on a
 * worker thread, and only then reflected in the list items. Every change ends in UpdateStatistics,
 * which recomputes all items against the service and re-sorts the live grouped view. IsBusy and
 * Progress bracket these operations so the view can block input meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using log4net;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.CheckerBoard;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.ScannerCalibration;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic
{
    public class PointStatisticsListViewModel : ViewModelBase, IOpenGlObject
    {
        /// <summary>
        /// Captured at construction so RefreshFixPoints can marshal to the UI thread from worker
        /// code; construction therefore needs a running Application.
        /// </summary>
        private readonly Dispatcher _uiDispatcher;
        private readonly ImuService _imuService;
        private readonly BSplineTrack _localImuTrack;
        private readonly LocalTrackPlaneProjection _localImuTrackScannerProjection;
        /// <summary>
        /// Wraps StatisticsList to give a grouped, sorted view without reordering the underlying
        /// collection.
        /// </summary>
        private readonly CollectionViewSource _pointStatisticsListViewSource;

        private CommandBase _addPointCommand;
        private AsyncCommandBase _deleteCommand;
        private ExportImsPointSelectionStatisticsCommand _exportImsPointSelectionStatisticsCommand;

        /// <summary>
        /// Null stands for no selection; the SelectedPoints getter turns it into an empty array.
        /// </summary>
        private PointStatistics[] _selectedPoints;
        private bool _isBusy;
        private ImuPointSelectionStage _stage = ImuPointSelectionStage.PointPicking;
        /// <summary>
        /// -1 marks no known progress; any value of zero or below shows as indeterminate.
        /// </summary>
        private int _progress = -1;
        public SelectedLocalPoint LocalPoint { get; private set; } = SelectedLocalPoint.Undefined;

        /// <summary>
        /// The local track is the only dependency stored without a null check, yet CreateStatistics
        /// depends on it for every point.
        /// </summary>
        internal PointStatisticsListViewModel(
            ImuService imuService,
            BSplineTrack localImuTrack,
            LocalTrackPlaneProjection localImuTrackScannerProjection,
            ImuPointSettingsPanelViewModel settings,
            ScannerCalibrationCheckViewModel scannerCalibrationCheck)
        {
            _uiDispatcher = Application.Current.Dispatcher;
            _imuService = imuService ?? throw new ArgumentNullException(nameof(imuService));
            _localImuTrack = localImuTrack;
            _localImuTrackScannerProjection = localImuTrackScannerProjection ?? throw new ArgumentNullException(nameof(localImuTrackScannerProjection));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            ScannerCalibrationCheck = scannerCalibrationCheck ?? throw new ArgumentNullException(nameof(scannerCalibrationCheck));
            StatisticsList = new ObservableCollection<PointStatistics>();
            _pointStatisticsListViewSource = new CollectionViewSource
            {
                Source = StatisticsList,
                IsLiveGroupingRequested = true,
                IsLiveSortingRequested = true,
            };
            // Adding the property names to the live lists makes the view regroup and re-sort by
            // itself when those properties change on an item, not only when items are added or
            // removed.
            _pointStatisticsListViewSource.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PointStatistics.InternalStationGroupIndex)));
            _pointStatisticsListViewSource.LiveGroupingProperties.Add(nameof(PointStatistics.InternalStationGroupIndex));
            _pointStatisticsListViewSource.SortDescriptions.Add(new SortDescription(nameof(PointStatistics.TrackInternalStation), ListSortDirection.Ascending));
            _pointStatisticsListViewSource.LiveSortingProperties.Add(nameof(PointStatistics.TrackInternalStation));
            DynamicSearch = new DynamicPointSearchViewModel(_imuService);
            DynamicSearch.PropertyChanged += OnSearchChanged;
            // From here on each added item gets the activation handler and each removed item loses
            // it.
            StatisticsList.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Without a measurement name, or with no stored graphics under the project's preprocessed
        /// directory, the method returns early and the list stays as it was. Example: service holds
        /// P1 and P2, stored graphics hold P1, checkerboard P3 and non-checkerboard P4; P1 is added
        /// activated, P3 added deactivated, P2 and P4 are skipped.
        /// </summary>
        public void LoadInitialPoints(string measurementName = null)
        {
            Dictionary<string, StoredPointGraphics> storedPointGraphics = null;
            if (measurementName != null)
            {
                storedPointGraphics = CheckerBoardLoader.LoadCheckerBoards(Path.Combine(GedoScan2Project.Current.PreprocessedDirectory, measurementName));
            }
            if (storedPointGraphics == null || storedPointGraphics.Count == 0)
            {
                return;
            }
            // The design track name is taken from the first stored entry; an empty name falls back
            // to the localized "None" label.
            var name = storedPointGraphics.Count > 0 ? storedPointGraphics.First().Value.DesignTrackName : Localizer.Get("ImuPointSynchronizationDialog/None");
            Settings.SelectedDesignTrackName = string.IsNullOrEmpty(name) ? Localizer.Get("ImuPointSynchronizationDialog/None") : name;
            // Locking the design track choice once points exist keeps later points computed
            // against the same track.
            Settings.DesignTracksLocked = storedPointGraphics.Count > 0;
            var loaded = new HashSet<string>();
            // Points the service already has coordinates for become activated entries, but only if
            // they also have stored graphics.
            foreach (var (pointId, localPointWithTarget) in _imuService.GetRelativeCoordinates())
            {
                var localPoint = SelectedLocalPoint.RestoreFrom(pointId, localPointWithTarget, storedPointGraphics, _localImuTrack);
                if (storedPointGraphics.ContainsKey(pointId))
                {
                    StatisticsList.Add(CreateStatistics(localPoint, pointId, Settings.SelectedDesignTrack));
                    loaded.Add(pointId);
                }
            }
            // Stored checkerboards the service does not know are restored from their graphics
            // alone and added deactivated.
            foreach (var (pointId, storedPointGraphic) in storedPointGraphics.Where(w => !loaded.Contains(w.Key) && w.Value.IsCheckerBoard))
            {
                var localPoint = SelectedLocalPoint.RestoreFrom(storedPointGraphic, _localImuTrack);
                StatisticsList.Add(CreateStatistics(localPoint, pointId, Settings.SelectedDesignTrack, false));
            }
            UpdateStatistics();
            NewPointAdded?.Invoke(this, null);
        }


        /// <summary>
        /// Every listed point must have a new reference coordinate; a missing id throws with that
        /// id, and points handled before it keep their new value without a statistics update.
        /// </summary>
        public void UpdateReferencePoints(Dictionary<string, Point3D> referencePoints)
        {
            ArgumentNullException.ThrowIfNull(referencePoints);
            foreach (var statistics in StatisticsList)
            {
                if (!referencePoints.TryGetValue(statistics.PointId, out var point))
                {
                    throw new InvalidDataException(statistics.PointId);
                }
                statistics.ReferencePoint = point;
            }
            UpdateStatistics();
        }

        /// <summary>
        /// Deferring the refresh stops the live view from re-sorting after each item the static
        /// update mutates; one explicit Refresh then regroups everything at once.
        /// </summary>
        public void UpdateStatistics()
        {
            RefreshFixPoints();
            using (_pointStatisticsListViewSource.DeferRefresh())
            {
                PointStatistics.UpdateStatistics(StatisticsList.ToList(), _imuService);
            }
            _pointStatisticsListViewSource.View.Refresh();
            // IsAcceptable and StatisticsListErrorState are computed from items and the service,
            // so they need explicit notification after every recomputation.
            OnPropertyChanged(nameof(IsAcceptable));
            OnPropertyChanged(nameof(StatisticsListErrorState));
        }

        public event EventHandler<EventArgs> SelectionChanged;

        public event EventHandler<ImuPointChangedEventArgs> NewPointAdded;
        public event EventHandler<ImuPointChangedEventArgs> PointDeleted;

        public event EventHandler<ImuPointChangedEventArgs> PointActivationChanged;

        public ImuPointSettingsPanelViewModel Settings { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                OnPropertyChanged();
                // Reset progress
                if (!value)
                {
                    Progress = -1;
                }
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnPropertyChanged();
                // ProgressIsIndeterminate depends on _progress, so it is raised with every write,
                // even when the value did not change.
                OnPropertyChanged(nameof(ProgressIsIndeterminate));
            }
        }

        public bool ProgressIsIndeterminate => _progress <= 0;

        public ImuPointSelectionStage UserInterfaceStage
        {
            get => _stage;
            set
            {
                if (_stage == value)
                {
                    return;
                }
                _stage = value;
                OnPropertyChanged();
            }
        }

        public ScannerCalibrationCheckViewModel ScannerCalibrationCheck { get; }

        public LocalPointSelectionStatus LocalPointStatus { get; private set; }

        /// <summary>
        /// Entry point for a successful pick; an undefined point here is a caller error.
        /// </summary>
        public void UpdateLocalPoint(SelectedLocalPoint p)
        {
            if (p.IsUndefined)
            {
                throw new InvalidOperationException();
            }
            UpdateLocalPoint(p, LocalPointSelectionStatus.ValidPoint);
        }

        /// <summary>
        /// Entry point for a failed or cleared pick; passing ValidPoint here is a caller error.
        /// </summary>
        public void UpdateLocalPoint(LocalPointSelectionStatus failStatus)
        {
            if (failStatus == LocalPointSelectionStatus.ValidPoint)
            {
                throw new InvalidOperationException();
            }
            UpdateLocalPoint(SelectedLocalPoint.Undefined, failStatus);
        }

        private void UpdateLocalPoint(SelectedLocalPoint p, LocalPointSelectionStatus status)
        {
            // Enforces the pairing: ValidPoint must come with a defined point and every other
            // status with an undefined one.
            if ((status == LocalPointSelectionStatus.ValidPoint) == p.IsUndefined)
            {
                throw new ArgumentException(p.ToString());
            }
            LocalPoint = p;
            LocalPointStatus = status;
            OnPropertyChanged(nameof(LocalPoint));
            OnPropertyChanged(nameof(LocalPointStatus));
            if (status == LocalPointSelectionStatus.ValidPoint)
            {
                // Only a valid pick can prefill the search, since the guess needs a coordinate.
                GuessPtNoFromValidLocalPoint(p);
            }
        }

        /// <summary>
        /// Tries to use the selected iMs position to find the point in the list of reference points, and
        /// in case of a match, sets the dynamic search text.
        /// </summary>
        /// <param name="p">Newly selected iMs point.</param>
        private void GuessPtNoFromValidLocalPoint(SelectedLocalPoint p)
        {
            var referencePoints = _imuService.InputReferencePointList?.ReferencePoints;
            if (referencePoints == null || referencePoints.Count == 0)
            {
                return;
            }
            // Without a local-to-global transform in the service the pick cannot be compared with
            // reference points, so no guess is made.
            if (!_imuService.TryTransformToGlobal(p.LocalPoint.Coordinate, out var global))
            {
                return;
            }
            // Finds the reference point nearest to the transformed pick by squared distance.
            // Example: nearest at distance 3.2 sets the search text to its id; nearest at 12
            // leaves the search untouched.
            var (pid, pt) = referencePoints.MinBy(f => Point3D.SquaredDistance(f.Value, global));
            if (Point3D.Distance(pt, global) < 10)
            {
                DynamicSearch.SearchText = pid;
            }
        }

        public DynamicPointSearchViewModel DynamicSearch { get; }

        public bool DynamicSearchPtNoAlreadyStored
        {
            get
            {
                // A null search text counts as empty, which never matches a stored point.
                var ptNo = DynamicSearch.SearchText ?? string.Empty;
                return !string.IsNullOrEmpty(ptNo) && StatisticsList.Any(a => a.PointId == ptNo);
            }
        }

        private void OnSearchChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DynamicPointSearchViewModel.SearchText))
            {
                // The stored-id check derives from SearchText, so its notification follows every
                // text change.
                OnPropertyChanged(nameof(DynamicSearchPtNoAlreadyStored));
            }
        }

        /// <summary>
        /// Reports the largest OdometerState value by enum order among all points; an empty list
        /// reports Ok.
        /// </summary>
        public StatisticsPropertyErrorState StatisticsListErrorState => StatisticsList.Any() ? StatisticsList.Max(p => p.OdometerState) : StatisticsPropertyErrorState.Ok;
        public ListCollectionView StatisticsListView => (ListCollectionView)_pointStatisticsListViewSource.View;
        public ObservableCollection<PointStatistics> StatisticsList { get; }
        public PointStatistics[] SelectedPoints
        {
            get => _selectedPoints ?? Array.Empty<PointStatistics>();
            set
            {
                // The comparison is element by element in order, so the same points in a different
                // order still count as a change.
                var oldValue = SelectedPoints;
                if ((value ?? Array.Empty<PointStatistics>()).SequenceEqual(oldValue))
                {
                    return;
                }
                _selectedPoints = value ?? Array.Empty<PointStatistics>();
                OnPropertyChanged();
                // Delete availability depends only on the selection, so it is refreshed here
                // rather than by the command itself.
                DeleteCommand.RaiseCanExecuteChanged();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Unsubscribing removed items and subscribing added ones keeps exactly one activation
            // handler per item in the list.
            foreach (var s in (e.OldItems ?? Array.Empty<PointStatistics>()).OfType<PointStatistics>())
            {
                Logger.DebugFormat(" - {0}", s.PointId);
                s.PropertyChanged -= PointIsActivatedChanged;
            }
            foreach (var s in (e.NewItems ?? Array.Empty<PointStatistics>()).OfType<PointStatistics>())
            {
                Logger.DebugFormat(" + {0}", s.PointId);
                s.PropertyChanged += PointIsActivatedChanged;
            }
        }

        /// <summary>
        /// Reacts to the user toggling IsActivated on an item; the service is updated to match, and
        /// the result may override the toggle. A change of IsActivatedForHelmertCheck only needs
        /// the statistics recomputed.
        /// </summary>
        private async void PointIsActivatedChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not PointStatistics s)
            {
                return;
            }
            if (e.PropertyName == nameof(PointStatistics.IsActivated))
            {
                if (s.IsActivated)
                {
                    await ActivatePointAsync(s);
                }
                else
                {
                    await DeactivatePointsAsync(s);
                }
                UpdateStatistics();
                PointActivationChanged?.Invoke(this, null);
            }
            else if (e.PropertyName == nameof(PointStatistics.IsActivatedForHelmertCheck))
            {
                UpdateStatistics();
            }
        }

        /// <summary>
        /// Removes the points from the service on a worker thread, then marks the items inactive.
        /// </summary>
        internal async ValueTask DeactivatePointsAsync(params PointStatistics[] points)
        {
            if (points == null || points.Length == 0)
            {
                return;
            }
            IsBusy = true;
            try
            {
                await Task.Run(() =>
                {
                    _imuService.Remove(points.Select(s => s.PointId));
                });
                foreach (var s in points)
                {
                    // Detaching around the assignment keeps the flag change from re-entering
                    // PointIsActivatedChanged and deactivating again.
                    s.PropertyChanged -= PointIsActivatedChanged;
                    s.IsActivated = false;
                    Logger.DebugFormat("- '{0}'", s.PointId);
                    s.PropertyChanged += PointIsActivatedChanged;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        internal async ValueTask<bool> ActivatePointAsync(PointStatistics p)
        {
            if (p is null)
            {
                return false;
            }
            var svc = _imuService;

            // Points the service reports as too close to the new one in the scanner plane are
            // deactivated first; ids without a list entry are dropped.
            var pointsToDeactivate = svc.EnumerateTooCloseReferencePoints(_localImuTrackScannerProjection, p.LocalCoordinate)
                .Select(s => StatisticsList.FirstOrDefault(f => f.PointId == s))
                .Where(w => w is not null)
                .ToArray();
            await DeactivatePointsAsync(pointsToDeactivate);

            // Disable point until use check is finished ...
            IsBusy = true;
            // The point is previewed in the service and saved only when the status is ValidPoint;
            // any other status or an exception removes the preview, so the service never keeps a
            // half-added point.
            var status = await Task.Run(() =>
            {
                try
                {
                    var lp = new LocalPointWithTarget(p.LocalCoordinate, p.TargetOffset);
                    var status = svc.Preview(p.PointId, lp);
                    if (status == PointSelectionStatus.ValidPoint)
                    {
                        svc.SaveCurrent();
                        return true;
                    }
                    svc.RemovePreview();
                    return false;
                }
                catch (Exception)
                {
                    svc.RemovePreview();
                    return false;
                }
            });

            p.PropertyChanged -= PointIsActivatedChanged;
            Logger.DebugFormat("+ '{0}'", p.PointId);
            // The item is set to the real outcome with its handler detached, so a rejected
            // activation turns the toggle back off without another round trip.
            p.IsActivated = status;
            p.PropertyChanged += PointIsActivatedChanged;
            IsBusy = false;
            return status;
        }

        /// <summary>
        /// Needs at least two activated points, service statistics, no item errors, and roll
        /// offset, pitch offset and average velocity each in a state other than Error. Example:
        /// three activated points with error-free items and none of the three states at Error gives
        /// true; one activated point gives false.
        /// </summary>
        public bool IsAcceptable
        {
            get
            {
                var stats = _imuService.Statistics;
                var fixPoints = StatisticsList.Where(w => w.IsActivated).ToArray();
                if (fixPoints.Length < 2 || stats == null || fixPoints.Any(a => a.HasErrors()))
                {
                    return false;
                }
                var mech = IMUStatistics.GetPropertyErrorState(stats.MechanicalRollOffset, IMUStatisticProperty.MechanicalRollOffset);
                var bore = IMUStatistics.GetPropertyErrorState(stats.MechanicalPitchOffset, IMUStatisticProperty.MechanicalPitchOffset);
                var vel = IMUStatistics.GetPropertyErrorState(stats.AvgVelocity, IMUStatisticProperty.AvgVelocity);
                return mech != StatisticsPropertyErrorState.Error &&
                       bore != StatisticsPropertyErrorState.Error &&
                       vel != StatisticsPropertyErrorState.Error;
            }
        }

        public CommandBase AddPointCommand
        {
            get
            {
                // Created on first access and tied to the search text and the picked local point,
                // the inputs its can-execute check depends on.
                return _addPointCommand ??= new DelegateAsyncCommand(AddPointExecuteAsync, AddPointCanExecute, nameof(AddPointCommand))
                .ListenOn(DynamicSearch, static vm => vm.SearchText)
                .ListenOn(this, static vm => vm.LocalPoint);
            }
        }

        private bool AddPointCanExecute(object parameter)
        {
            // Adding needs an error-free search, an id not yet in the list, a defined local point,
            // and a search text matching a known fix point name.
            if (!DynamicSearch.HasErrors && !DynamicSearchPtNoAlreadyStored && !LocalPoint.IsUndefined)
            {
                return DynamicSearch.FixPointNames.Contains(DynamicSearch.SearchText);
            }
            return false;
        }

        private async Task AddPointExecuteAsync(object parameter, System.Threading.CancellationToken ct)
        {
            IsBusy = true;
            // The id is read before any await, so typing during the operation cannot change which
            // point is added.
            var ptNo = DynamicSearch.SearchText;
            try
            {
                RefreshFixPoints();

                // Preview runs off the UI thread; a rejected point is still added to the list,
                // just deactivated, and its preview is removed from the service.
                var status = await Task.Run(() => _imuService.Preview(ptNo, LocalPoint.LocalPoint), ct);
                var isActivated = status == PointSelectionStatus.ValidPoint;
                var statistics = CreateStatistics(LocalPoint, ptNo, Settings.SelectedDesignTrack, isActivated);

                if (isActivated)
                {
                    statistics.DetermineErrorState(null);
                    Logger.InfoFormat("Adding point '{0}' {1} with odometer scale {2} to list", ptNo, statistics.LocalCoordinate, statistics.OdometerScale);
                    _imuService.SaveCurrent();
                }
                else
                {
                    Logger.InfoFormat("Adding DEACTIVATED point '{0}' {1} to list ({2})", ptNo, statistics.LocalCoordinate, status);
                    _imuService.RemovePreview();
                }
                StatisticsList.Add(statistics);

                // When the service reports points too close together, the new point and its listed
                // neighbours form one group, deduplicated by id, so that only the one nearest the
                // track stays active.
                if (status == PointSelectionStatus.PointsToClose)
                {
                    var group = _imuService.EnumerateTooCloseReferencePoints(_localImuTrackScannerProjection, statistics.LocalCoordinate)
                        .Select(s => StatisticsList.FirstOrDefault(f => f.PointId == s))
                        .Where(w => w is not null)
                        .Append(statistics)
                        .DistinctBy(d=> d.PointId)
                        .ToArray();
                    await EnsureCloserPointIsActivatedAsync(group);
                }

                UpdateStatistics();
                NewPointAdded?.Invoke(this, new ImuPointChangedEventArgs(ptNo));
                Settings.DesignTracksLocked = true;
            }
            finally
            {
                // Clearing the pick in finally means every add, successful or not, needs a fresh
                // local point.
                UpdateLocalPoint(LocalPointSelectionStatus.NoPointSelected);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Picks the group member with the smallest absolute measured lateral offset. If it is
        /// already active, or nothing in the group is active, nothing changes. Example: A at
        /// lateral -0.4 active, B at 0.1 inactive; A is deactivated and B activated.
        /// </summary>
        private async ValueTask EnsureCloserPointIsActivatedAsync(PointStatistics[] group)
        {
            if (group is null || group.Length < 2)
            {
                return;
            }
            var closest = group.MinBy(m => Math.Abs(m.TrackMeasuredLateral));
            var activated = group.Where(w => w.IsActivated).ToArray();

            if (closest.IsActivated || activated.Length == 0)
            {
                return;
            }
            var rest = string.Join(' ', group.Select(s => s.PointId));
            Logger.Info($"Enable closer point '{closest.PointId}' from [{rest}]");
            try
            {
                // The called methods set and clear IsBusy themselves; busy is set again afterwards
                // because the calling add operation still runs and clears it in its own finally.
                IsBusy = false;
                await DeactivatePointsAsync(activated);
                if (!await ActivatePointAsync(closest))
                {
                    Logger.Error("Failed to activate closer point");
                }
                IsBusy = true;
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the add operation still finishes its
                // statistics update.
                Logger.Error("Failed to activate closer point", ex);
            }
        }

        public AsyncCommandBase DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new DelegateAsyncCommand(
                DeleteExecuteAsync, DeleteCanExecute, nameof(DeleteCommand)));
            }
        }

        private bool DeleteCanExecute(object parameter)
        {
            var points = SelectedPoints;
            return points != null && points.Length != 0;
        }

        private async Task DeleteExecuteAsync(object parameter, System.Threading.CancellationToken ct)
        {
            // The selection is captured before it is cleared below, so the points to delete stay
            // fixed.
            var toDelete = SelectedPoints;
            if (toDelete == null || toDelete.Length == 0)
            {
                return;
            }
            IsBusy = true;

            // Trigger re-evaluation of all statistics since deleting one point can effect the others ...
            SelectedPoints = null;
            UpdateLocalPoint(LocalPointSelectionStatus.NoPointSelected);

            try
            {
                await Task.Run(() =>
                {
                    // Points leave the service before the list; removing them from the list then
                    // detaches their handlers through OnCollectionChanged.
                    _imuService.Remove(toDelete.Select(p => p.PointId));
                }, ct);
                foreach (var p in toDelete)
                {
                    Logger.InfoFormat("Deleting point {0} whith odometer scale {1} from list", p.LocalCoordinate, p.OdometerScale);
                    StatisticsList.Remove(p);
                }
                UpdateStatistics();
                // The design track stays locked only while points remain.
                Settings.DesignTracksLocked = StatisticsList.Any();
            }
            finally
            {
                // Raised in finally, so listeners are told even when the removal fails or is
                // cancelled.
                PointDeleted?.Invoke(this, null);
                IsBusy = false;
            }
        }

        public CommandBase ExportImsPointSelectionStatisticsCommand => _exportImsPointSelectionStatisticsCommand ??= new ExportImsPointSelectionStatisticsCommand(this);

        private PointStatistics CreateStatistics(SelectedLocalPoint point, string pointID, BSplineTrack designTrack, bool activated = true)
        {
            var coordinate = point.LocalPoint.Coordinate;
            // The non-short-circuit & runs both projections every time, so both out values are
            // assigned; the track projection may extrapolate up to 10 beyond the track ends, and a
            // failure of either throws.
            if (!(_localImuTrack.TryProjectAndExtrapolate(false, coordinate, perpendicularToGradient: true, maxExtrapolationLength: 10, out var trackProjection) &
                  _localImuTrackScannerProjection.TryProject(coordinate, out var planeProjection)))
            {
                throw new InvalidOperationException();
            }
            var refPt = _imuService.InputReferencePointList.ReferencePoints[pointID];
            var statistics = new PointStatistics(
                Settings.PlaneSettings.TargetHeightFieldValue, 
                pointID, 
                refPt,
                point.LocalPoint, 
                trackProjection, 
                planeProjection, 
                point.DetectionConfidence, 
                designTrack, 
                point.DrawingInfo, 
                activated);
            // IMU values are filled from the service's current state, so they reflect points saved
            // before this one is created.
            statistics.UpdateIMUStatistics(_imuService);
            return statistics;
        }

        private void RefreshFixPoints()
        {
            // With no reference point list loaded there are no fix point names to refresh.
            if (_imuService.InputReferencePointList is null)
            {
                return;
            }
            // Invoke runs the refresh on the UI thread and waits, so callers on a worker thread
            // see the updated names when it returns.
            _uiDispatcher.Invoke(DynamicSearch.RefreshFixPoints);
        }

        public void Draw(SharpGL.OpenGL gl, Point3D cameraOffset)
        {
            // Each item draws its own graphics in list order with the same camera offset.
            foreach (var statistics in StatisticsList)
            {
                statistics.Draw(gl, cameraOffset);
            }
        }

        private static readonly ILog Logger = LogManager.GetLogger("PointStatisticsListViewModel");
    }
}
