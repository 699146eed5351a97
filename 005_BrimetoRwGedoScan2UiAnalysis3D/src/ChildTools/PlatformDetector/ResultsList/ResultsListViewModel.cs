/*
 * Keeps platform detection results for the active analysis, shows them sorted by internal station,
 * and turns each into track measurements against CurrentTrack. Points come in through AddResult,
 * which projects them onto the track; changing CurrentTrack or MeasurementMode rebuilds the
 * measurements of every entry. The commands remove the selected entries, write all entries to a
 * CSV file, or add the ones not yet present as registered points and save the project. Exporting
 * or adding to registered points sets AllPointsExported, and ResetPoints only asks the user
 * anything while that flag is false. AddResult and both export paths need an ActiveAnalysis with a
 * primary linked track and a non-null CurrentTrack.
 */
using log4net;
using System.Linq;
using System.Windows.Data;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Comparer;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.PlatformDetection;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.Settings;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ToolDialogs;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.DataGrid;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Menu = System.Windows.Controls.Menu;
using System.Linq.Expressions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ResultsList
{
    public class ResultsListViewModel : ViewModelBase
    {
        private static readonly ILog Logger = LogManager.GetLogger("PlatformDetectorTool");
        /// <summary>
        /// Its Items collection is both the public Results list and the source of the sorted view.
        /// </summary>
        private readonly NodeDependentCollection<DetectionResultContainer> _results;
        private readonly CollectionViewSource _resultsView;
        private readonly PlatformDetectorSettings _settings;
        private bool _cameraFollow;
        private CommandBase _removeResultCommand;
        private CommandBase _toRegisteredPointsCommand;
        private CommandBase _exportCommand;
        private DetectionResultContainer[] _selectedItems;
        private BSplineTrack _currentTrack;
        private IAnalysis3D _activeAnalysis;
        private MeasurementMode _measurementMode;

        public ResultsListViewModel(PlatformDetectorSettings settings)
        {
            _results = new NodeDependentCollection<DetectionResultContainer>();
            _resultsView = new CollectionViewSource { Source = _results.Items };
            // The sort key is the property path Measurement.InternalStation, so only the view is
            // ordered along the track; Results itself keeps insertion order, which Export uses for
            // numbering.
            _resultsView.SortDescriptions.Add(new SortDescription($"{nameof(DetectionResultContainer.Measurement)}.{nameof(DetectionResultContainer.Measurement.InternalStation)}", ListSortDirection.Ascending));
            _settings = settings;
            CameraFollow = false;
            AllPointsExported = true;
        }

        /// <summary>
        /// The column layout is read from and written back to the application setting through the
        /// two delegates.
        /// </summary>
        public DataGridColumnsSettings ColumnsSettings { get; } = new DataGridColumnsSettings(4, () => AppSettings.Default.PlatformDetectorListViewConfig, cfg => AppSettings.Default.PlatformDetectorListViewConfig = cfg);
        public bool AllPointsExported { get; set; }
        public bool ResultSelected { get; set; }
        public IAnalysis3D ActiveAnalysis
        {
            get => _activeAnalysis;
            set
            {
                // Setting the same analysis instance again does nothing.
                if (ReferenceEquals(_activeAnalysis, value))
                {
                    return;
                }

                _activeAnalysis = value;
                _results.ActiveNode = value;
            }
        }

        public event EventHandler CameraFollowChanged;

        public BSplineTrack CurrentTrack
        {
            get => _currentTrack;
            set
            {
                // The equality check runs only when a track is already set, so the first
                // assignment always goes through.
                if (_currentTrack != null && _currentTrack.Equals(value))
                {
                    return;
                }
                _currentTrack = value;

                // A null track is stored but existing results keep the measurements from the
                // previous track.
                if (value == null)
                {
                    return;
                }

                // The name is resolved once and shared by every result updated in the loop.
                var trackName = GetTrackName();
                foreach (var result in Results)
                {
                    result.UpdateTrack(CurrentTrack, trackName);
                }
            }
        }

        public ListCollectionView ResultsView => (ListCollectionView)_resultsView.View;
        public DetectionResultContainer[] SelectedItems
        {
            get => _selectedItems;
            set
            {
                if (_selectedItems != value)
                {
                    _selectedItems = value;
                    OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<DetectionResultContainer> Results => _results.Items;
        public CommandBase AddToListCommand { get; set; }
        public CommandBase SwitchCameraModeCommand { get; set; }
        public CommandBase SaveCommand { get; set; }

        public bool CameraFollow
        {
            get => _cameraFollow;
            set
            {
                if (_cameraFollow != value)
                {
                    _cameraFollow = value;
                    OnPropertyChanged();
                    CameraFollowChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Rebuilds each measurement from the projection result it already holds rather than
        /// projecting again, so only the track name, track and mode change.
        /// </summary>
        public void UpdateMeasurements()
        {
            var track = CurrentTrack;
            foreach (var res  in Results)
            {
                res.Measurement = new MeasurementViewModel(GetTrackName(), res.Measurement.TrackProjectionResult, true, track, MeasurementMode);
            }
        }

        public MeasurementMode MeasurementMode
        {
            get => _measurementMode;
            set
            {
                if (_measurementMode != value)
                {
                    _measurementMode = value;
                    OnPropertyChanged();
                    // Every mode change rebuilds all measurements, because the mode is fixed into
                    // each MeasurementViewModel when it is built.
                    UpdateMeasurements();
                }
            }
        }

        public void ResetPoints()
        {
            // With nothing left to export there is nothing to ask about.
            if (AllPointsExported)
            {
                return;
            }

            // The flag starts true and is ANDed with "a registered point has these coordinates",
            // and the loop stops at the first miss. With three results where the second is not
            // registered, it becomes false on the second pass and the question is shown.
            var dialog = true;
            foreach (var point in Results)
            {
                // ActiveAnalysis and its registered point list must be set here, since neither is
                // checked for null.
                dialog &= ActiveAnalysis.RegisteredPointList.RegisteredPoints.FirstOrDefault(p => p.Point == point.Result) != null;
                if (!dialog)
                {
                    break;
                }
            }

            if (!dialog)
            {
                // The modal question offers the export and save commands, and the flag is set to
                // true afterwards whatever the user chose.
                var question = new ExportQuestionViewModel(ExportCommand, SaveCommand);
                var wnd = new ExportQuestion { DataContext = question };
                wnd.ShowDialog();
            }

            AllPointsExported = true;
        }

        public void AddResult(PlatformDetectionResult detectionResult)
        {
            var trackname = GetTrackName();
            var track = CurrentTrack;

            // The track name is checked before the argument, so a null result with no primary
            // track raises ArgumentException, not ArgumentNullException.
            if (string.IsNullOrEmpty(trackname))
            {
                throw new ArgumentException("Trackname is not defined");
            }

            ArgumentNullException.ThrowIfNull(detectionResult, nameof(detectionResult));

            // Uses the same projection arguments as CreateRegMeasurement, so list and exported
            // measurements agree.
            var trackInfo = track.Project(true, detectionResult.Coordinates, false);
            var mvm = new MeasurementViewModel(trackname, trackInfo, true, track, MeasurementMode);
            Results.Add(new DetectionResultContainer(detectionResult, mvm));
        }

        public CommandBase RemoveResultCommand => _removeResultCommand ??= new DelegateCommand(RemoveResultExecute, RemoveResultCanExecute, nameof(RemoveResultCommand)).ListenOn<ResultsListViewModel, DetectionResultContainer[]>(this, vm => vm.SelectedItems);


        private bool RemoveResultCanExecute(object parameter)
        {
            return SelectedItems != null && SelectedItems.Length > 0;
        }

        private void RemoveResultExecute(object parameter)
        {
            // The array is iterated as it was when the command ran, and CanExecute is refreshed
            // after the removal.
            var selected = SelectedItems;
            if (selected == null)
            {
                return;
            }

            foreach (var result in selected)
            {
                Results.Remove(result);
            }
            RemoveResultCommand.RaiseCanExecuteChanged();
        }

        public CommandBase ToRegisteredPointsCommand => _toRegisteredPointsCommand ??= new DelegateCommand(ToRegisteredPointsExecute, ToRegisteredPointsCanExecute, nameof(ToRegisteredPointsCommand)).ListenOn(Results, vm => vm.Count);

        private bool ToRegisteredPointsCanExecute(object parameter)
        {
            return Results.Any();
        }

        private void ToRegisteredPointsExecute(object parameter)
        {
            var pointList = ActiveAnalysis?.RegisteredPointList?.RegisteredPoints;
            if (pointList == null)
            {
                return;
            }
            
            // The seed for the number generator; each generated number becomes the next seed and
            // is added to pointNumbers, so every later call gets a set that includes it.
            var nextNumber = "_0";
            var pointNumbers = new HashSet<string>(pointList.Select(s => s.PointNumber));
            // A result that matches an existing registered point under this 0.0001 comparer is
            // skipped, so running the command twice adds nothing the second time.
            var comparer = new TolerantEqualityComparer(0.0001);
            foreach (var point in Results)
            {
                var coords = point.Result;
                if (pointList.FirstOrDefault(p => comparer.Equals(p.Point, coords)) !=null)
                {
                    continue;
                }

                nextNumber = RegisteredPointNumberGenerator.GenerateNextPointNumber(nextNumber, pointNumbers);
                pointNumbers.Add(nextNumber);

                // Each point gets the feature code currently selected in the settings, a
                // measurement rebuilt against CurrentTrack, and the current local time.
                var reg = new RegisteredPoint(nextNumber, coords, _settings.SelectedFeatureCode, CreateRegMeasurement(GetTrackName(), point.Result, out _), DateTime.Now);

                pointList.Add(reg);
            }

            AllPointsExported = true;

            // The project is saved and the registered points tool is shown even when every result
            // was skipped.
            ActiveAnalysis?.SynchronizeMetadataAndSaveProject();
            Mediator.ShowTool(ShowAnalysis3DToolRequest.Tool.RegisteredPointsTool);
        }

        public CommandBase ExportCommand => _exportCommand ??= new DelegateCommand(ExportExecute, ExportCanExecute, nameof(ExportCommand)).ListenOn(Results, vm => vm.Count);

        private bool ExportCanExecute(object parameter)
        {
            return Results.Any();
        }

        private void ExportExecute(object parameter)
        {
            // If the file dialog is cancelled, nothing is written and AllPointsExported stays as
            // it was.
            if (!ExportDialog.ExportFile("Comma Separated File|*.csv", out var filename))
            {
                return;
            }

            Export(filename);

            AllPointsExported = true;
        }

        /// <summary>
        /// Units, CSV separator, culture and station format all come from the settings at call
        /// time. The using block disposes the writer even when a write throws.
        /// </summary>
        private void Export(string filename)
        {
            var distanceUnitSystem = UnitsManager.DistanceUnitSystem;
            var distanceDisplayStyle = UnitsManager.GetAsciiExportStyle(distanceUnitSystem, Brimeto.Rw.Core.Units.UnitType.Distance);
            var angleDisplayStyle = UnitsManager.GetAsciiExportStyle(distanceUnitSystem, Brimeto.Rw.Core.Units.UnitType.Angle);
            (var csvSeparator, var ci) = AppSettings.Default.GetCsvExportSettings();
            var format = WpfCoreSettings.Default.GlobalStationFormat;

            Logger.InfoFormat("Starting CSV export");
            using (var writer = new RegisteredPointsWriterTrackAndMeasurement(filename, distanceDisplayStyle, angleDisplayStyle, csvSeparator, ci, format))
            {
                // The point number column is the index in Results, so in insertion order and not
                // in the sorted view's order, with the first result written as "0".
                for (int i = 0; i < Results.Count; i++)
                {
                    // Each point is projected onto CurrentTrack again at export time.
                    var measurement = CreateRegMeasurement(GetTrackName(), Results[i].Result, out var trackInfo);
                    writer.Write(i.ToString(), string.Empty, Results[i].Result,
                        measurement.TrackName, measurement.GlobalStation, measurement.SignedCant, measurement.Gauge, measurement.ReferenceType.ToString(), measurement.CenterlineOffsetPerpendicular, measurement.CenterlineOffsetVerticalUp,
                        measurement.NearOffsetPerpendicular, measurement.NearOffsetVerticalUp, measurement.HeightOffsetToGradient, measurement.HeightRefRail, trackInfo);
                }
            }

            Logger.InfoFormat("Export finished");
        }

        /// <summary>
        /// Returns the name of the first linked track flagged as primary, or null when there is no
        /// analysis, no linked tracks or no primary track.
        /// </summary>
        private string GetTrackName()
        {
            var analysis = ActiveAnalysis;
            var track = analysis?.LinkedTracks?.FirstOrDefault(lt => lt.IsPrimaryTrack);
            return track?.Name;
        }

        /// <summary>
        /// The reference point is chosen by MeasurementMode, and the raw projection is handed back
        /// so the CSV writer can use it.
        /// </summary>
        private RegisteredMeasurement CreateRegMeasurement(string trackname, Point3D point, out ITrackProjectionResult trackInfo)
        {
            trackInfo = CurrentTrack.Project(true, point, false);
            var reference = Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay.ExtendedMeasurementViewModel.GetReferencePoint(MeasurementMode);
            return new RegisteredMeasurement(trackname, reference, trackInfo, true);
        }

        internal void OnProjectClosing()
        {
            // Setting the flag first keeps a later ResetPoints from prompting about results that
            // are gone, and the commands are refreshed because their state depends on the now
            // empty list.
            AllPointsExported = true;
            _results.Clear();
            Results.Clear();
            RemoveResultCommand.RaiseCanExecuteChanged();
            ToRegisteredPointsCommand.RaiseCanExecuteChanged();
            ExportCommand.RaiseCanExecuteChanged();
        }
    }
}
