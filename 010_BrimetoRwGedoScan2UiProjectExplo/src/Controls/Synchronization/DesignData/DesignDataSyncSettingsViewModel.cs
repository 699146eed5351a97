/*
 * Lets the user pick imported design data as the track and, when the trolley data needs them, a
 * CSV file of reference points, then builds the synchronized track from those and the trolley
 * data. ImportDesignDataCommand loads the track on a background task, and while it runs IsBusy
 * blocks both a second import and track creation. The reference point setter reads the chosen CSV
 * through a column selector dialog. Changes raise SettingsHaveChanged, and
 * TryCreateTrackWithSyncPoints turns the current state into a track and pushes it into the
 * matching list and the plot. The last track, file list and reference point file are kept in
 * static fields, so a new instance starts from the previous choice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.Ui.Core.OxyPlots;
using Brimeto.Rw.GedoScan2.Ui.Core.RegisteredPointColumnSelector;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Matching;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.ImportDesignData;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.DesignData
{
    public class DesignDataSyncSettingsViewModel : ViewModelBase, ISynchronizationSettings
    {
        private readonly Window _owner;
        private static readonly ILog Logger = LogManager.GetLogger("DesignDataSyncSettingsViewModel");
        private bool _isBusy;
        private int _progress;
        private string _trackFiles;
        /// <summary>
        /// Static cache shared by every instance, together with the two other static fields below;
        /// SaveSettingsToCache writes it on each successful track creation, and the constructor
        /// reads it once.
        /// </summary>
        private static BSplineTrack _lastTrack;
        private static string _lastTrackFiles;
        private BSplineTrack _track;
        private string _referencePointsFile;
        private static string _lastReferencePointsFile;
        private CommandBase _importDesignDataCommand;
        public string ReferencePointsFileFilter { get; } = "Reference Points|*.csv";

        public DesignDataSyncSettingsViewModel(TrolleyData trolleyData, Window owner)
        {
            TrolleyData = trolleyData;
            TrolleyTrackMatching = new TrolleyTrackMatchingViewModel(trolleyData);
            TrolleyTrackMatching.UserModification += (_, _) => SettingsHaveChanged?.Invoke(this, EventArgs.Empty);
            TrackPlot = new TrackWithSyncPointsPlotModel();
            // Falls back to the application's main window when the caller passes null, as
            // DesignTimeViewModel does.
            _owner = owner ?? Application.Current.MainWindow;
            ReferencePoints = new();
            // Computed once from the trolley data; it decides whether the reference point file is
            // restored from the cache and saved back to it.
            ReferencePointsAreRequired = AreReferencePointsRequired(trolleyData);
            // Must come after ReferencePoints and TrolleyTrackMatching exist, because restoring a
            // cached reference point file runs the ReferencePointsFile setter, which fills
            // ReferencePoints, resets the matching and shows the column selector dialog again.
            RestoreSettingsFromCache();
        }

        public SynchronizationMode Mode => SynchronizationMode.DesignData;

        /// <summary>
        /// Returns null while no track is loaded or an import is running, and then empties the
        /// matching list and plots the bare track, if any. Otherwise it caches the current choice,
        /// turns the user's matching edits into a start point map and builds the track from the
        /// design track, the trolley data and the reference points.
        /// </summary>
        public BSplineTrackWithSyncPoints TryCreateTrackWithSyncPoints()
        {
            if (Track == null || IsBusy)
            {
                TrolleyTrackMatching.Update(null);
                TrackPlot.Update(Track);
                return null;
            }
            // Only caches the reference point file when this trolley data needs one, so a
            // chainage-only session leaves the earlier cached path in place.
            SaveSettingsToCache(Track, TrackFiles, ReferencePointsAreRequired ? ReferencePointsFile : null);
            var startPointNoMap = TrolleyTrackMatching.CreateEditPointNoMap();
            var trackWithSyncPoints = SynchronizationTrackService.CreateDesignDataTrack(Track, TrolleyData, ReferencePoints, startPointNoMap);
            TrolleyTrackMatching.Update(trackWithSyncPoints);
            TrackPlot.Update(trackWithSyncPoints);
            return trackWithSyncPoints;
        }

        public string TrackName { get; private set; }

        public event EventHandler SettingsHaveChanged;

        public TrolleyData TrolleyData { get; }

        public TrolleyTrackMatchingViewModel TrolleyTrackMatching { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        public string TrackFiles
        {
            get => _trackFiles;
            private set
            {
                if (_trackFiles != value)
                {
                    _trackFiles = value;
                    OnPropertyChanged("TrackFiles");
                }
            }
        }

        public BSplineTrack Track
        {
            get => _track;
            private set
            {
                if (_track != value)
                {
                    _track = value;
                    OnPropertyChanged("Track");
                }
            }
        }

        public TrackWithSyncPointsPlotModel TrackPlot { get; }

        public bool ReferencePointsAreRequired { get; }

        public string ReferencePointsFile
        {
            get => _referencePointsFile;
            set
            {
                // A null value, or a cancelled or unusable column dialog, leaves the current file
                // and points unchanged and raises nothing. Otherwise the points are replaced, user
                // matching edits are discarded and SettingsHaveChanged fires, even when the same
                // path is assigned again.
                var referencePoints = GetReferencePoints(value);
                if (referencePoints == null)
                {
                    return; // user canceled the selection of reference points
                }
                if (_referencePointsFile != value)
                {
                    _referencePointsFile = value;
                    OnPropertyChanged("ReferencePointsFile");
                }
                ReferencePoints.Clear();
                foreach (var referencePoint in referencePoints)
                {
                    ReferencePoints.Add(referencePoint.Key, referencePoint.Value);
                }
                OnPropertyChanged("ReferencePoints");
                TrolleyTrackMatching.ResetUserModifications();
                SettingsHaveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows the column selector for the file and converts the chosen columns to points keyed
        /// by point number, in the distance unit of the current ASCII export style; duplicate point
        /// numbers make ToDictionary throw.
        /// </summary>
        private static Dictionary<string, Point3D> GetReferencePoints(string fileName)
        {
            if (fileName == null)
            {
                return null;
            }
            var dlg = new RegisteredPointColumnSelectorDialog(fileName) { Owner = Application.Current.MainWindow };
            bool? userResult = dlg.ShowDialog();
            if (!userResult.GetValueOrDefault())
            {
                return null;
            }
            var distanceUnit = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, Brimeto.Rw.Core.Units.UnitType.Distance).Unit;
            var pointList = dlg.ViewModel.ReorderPoints(distanceUnit);
            if (pointList == null)
            {
                return null;
            }
            return pointList.ToDictionary(p => p.PointNumber, p => p.Point);
        }

        public Dictionary<string, Point3D> ReferencePoints { get; }

        public CommandBase ImportDesignDataCommand
        {
            // Created on first read and tied through ListenOn to IsBusy, the property that
            // ImportDesignDataCanExecute checks.
            get { return _importDesignDataCommand ?? (_importDesignDataCommand = new DelegateAsyncCommand(ImportDesignDataExecuteAsync, ImportDesignDataCanExecute, "ImportDesignDataCommand").ListenOn(this, vm => vm.IsBusy)); }
        }
        private bool ImportDesignDataCanExecute(object obj)
        {
            return !IsBusy;
        }

        private async Task ImportDesignDataExecuteAsync(object parameter, CancellationToken ct)
        {
            var importTrackFilesDialog = new ImportDesignDataDialog(_owner);
            {
                if (!importTrackFilesDialog.ShowDialog().GetValueOrDefault())
                {
                    return;
                }
            }
            Logger.Info("Importing new design data...");
            var viewModel = importTrackFilesDialog.ViewModel;
            // Progress<int> is created here on the calling thread, so reports from the background
            // load are posted back to that thread before they set Progress.
            var progress = new Progress<int>(i => Progress = i);
            // Progress starts at -1 and the old track state is cleared before loading.
            // SettingsHaveChanged is raised while IsBusy is true, so TryCreateTrackWithSyncPoints
            // returns null and empties the matching list and plot during the load.
            Progress = -1;
            IsBusy = true;
            TrackFiles = null;
            Track = null;
            TrackName = null;
            TrolleyTrackMatching.ResetUserModifications();
            SettingsHaveChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                // Runs on the thread pool; a failure or cancellation of the load is logged below
                // and leaves Track, TrackFiles and TrackName null.
                Track = await LoadTrackAsync(viewModel, progress, ct);
                TrackFiles = GetTrackFiles(viewModel);
                TrackName = Path.GetFileNameWithoutExtension(viewModel.HorizontalAlignmentFile);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to load track", ex);
            }
            finally
            {
                // Always ends the busy state and notifies again, so listeners see either the
                // loaded track or, after a failure, the cleared state.
                IsBusy = false;
                Progress = 100;
                SettingsHaveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Newline-separated file names for display, and the chainage file is appended only when
        /// one was chosen; for example, h.xml, v.xml, c.xml and a blank chainage file give three
        /// lines.
        /// </summary>
        private static string GetTrackFiles(ImportDesignDataViewModel vm)
        {
            return string.IsNullOrWhiteSpace(vm.ChainageFile)
                ? string.Join(Environment.NewLine, Path.GetFileName(vm.HorizontalAlignmentFile), Path.GetFileName(vm.VerticalAlignmentFile), Path.GetFileName(vm.CantFile))
                : string.Join(Environment.NewLine, Path.GetFileName(vm.HorizontalAlignmentFile), Path.GetFileName(vm.VerticalAlignmentFile), Path.GetFileName(vm.CantFile), Path.GetFileName(vm.ChainageFile));
        }

        private static Task<BSplineTrack> LoadTrackAsync(ImportDesignDataViewModel vm, IProgress<int> progress, CancellationToken ct)
        {
            return Task.Run(() => ImportTrackFromDesignDataCommand.LoadDesignTrack(vm, progress, ct), ct);
        }

        /// <summary>
        /// Reference points are needed unless every synchronization item is a chainage value; an
        /// empty item list counts as all chainage values, so it needs none.
        /// </summary>
        private static bool AreReferencePointsRequired(TrolleyData trolleyData)
        {
            return trolleyData.SynchronizationItems.All(a => a is TrolleyChainageValue) == false;
        }

        private static void SaveSettingsToCache(BSplineTrack track, string trackFiles, string refPointsFile)
        {
            _lastTrack = track;
            _lastTrackFiles = trackFiles;
            if (refPointsFile != null)
            {
                _lastReferencePointsFile = refPointsFile;
            }
        }

        private void RestoreSettingsFromCache()
        {
            Track = _lastTrack;
            TrackFiles = _lastTrackFiles;
            if (ReferencePointsAreRequired)
            {
                ReferencePointsFile = _lastReferencePointsFile;
            }
        }
    }

    /// <summary>
    /// Sample trolley data for the designer, with two synchronization points around three
    /// measurements.
    /// </summary>
    internal class DesignTimeViewModel : DesignDataSyncSettingsViewModel
    {
        public DesignTimeViewModel()
            : base(new TrolleyData(Items, true), null)
        {
        }

        private static readonly ITrolleyItem[] Items =
        {
            new TrolleySynchronizationPoint("s1", 12345, -4.321),
            new TrolleyMeasurement(12346, -4.321, 0, 1.435),
            new TrolleyMeasurement(12347, 0, 0, 1.435),
            new TrolleyMeasurement(12348, 54.321, 0, 1.435),
            new TrolleySynchronizationPoint("s2", 23456, 54.321)
        };
    }
}
