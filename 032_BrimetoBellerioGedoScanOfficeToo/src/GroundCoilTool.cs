/*
 * Drives the coil fitting tool inside the 3D analysis view. A click on the scan starts an
 * asynchronous fit along the active track, and the outcome becomes the current result that feeds
 * the point display, the extended chainage measurement and, on command, the results list. Changes
 * of track, active analysis and most settings discard the current result, so a fit is not kept for
 * inputs it was not made with. IsBusy blocks new fits while one runs, and a non-empty results list
 * blocks further clicks.
 */
using System.ComponentModel;
using System.Data;
using System.Windows.Input;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.PointDisplay;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ResultsList;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.Settings;
using Brimeto.Bellerio.GedoScanOfficeTool.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Bellerio.GedoScanOfficeTool
{
    public class GroundCoilTool : AvalonToolBase, IAnalysisAvalonTool, IOpenGlObject
    {
        private const string            TrackAntennaContentId = "GroundCoilTool";
        private static readonly log4net.ILog Logger          = log4net.LogManager.GetLogger("GroundCoilTool");

        public GroundCoilToolSettings          Settings       { get; }
        public PointDisplayViewModel           PointsDisplay  { get; }
        public ExtendedMeasurementViewModel    ExtendedMeasurement { get; }
        public GroundCoilResultsListViewModel  Results        { get; }
        public GroundCoilDetectionResult?      CurrentResult  => _currentResult;
        public PointCloud3DViewModel           PointCloud     { get; }

        private BSplineTrack? _activeTrack;
        public BSplineTrack? ActiveTrack
        {
            get => _activeTrack;
            private set
            {
                // Any change of track, and any assignment while no track is held, drops the
                // current result and hands the track to the results list; the later store means
                // the property always ends holding value.
                if (_activeTrack is null || !_activeTrack.Equals(value)) // reset result when track changes
                {
                    _activeTrack   = value;
                    _currentResult = null;
                    Results.CurrentTrack = _activeTrack;
                    AddToListCommand.RaiseCanExecuteChanged();
                }

                _activeTrack = value;
                OnPropertyChanged(nameof(ActiveTrack));
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        private int _progress;
        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        private CommandBase? _addToListCommand;

        private GroundCoilDetectionResult? _currentResult;
        private readonly GroundCoilDetectionProcessor _processor;

        /// <summary>
        /// Order matters: ExtendedMeasurement must exist before PointsDisplay and Settings, and
        /// Settings before Results and the processor, which both take it. AddToListCommand is first
        /// created while Results is being initialised.
        /// </summary>
        public GroundCoilTool(PointCloud3DViewModel pointCloud3DViewModel) : base(TrackAntennaContentId)
        {
            ExtendedMeasurement = new ExtendedMeasurementViewModel();
            PointsDisplay       = new PointDisplayViewModel(ExtendedMeasurement);
            Settings            = new GroundCoilToolSettings(ExtendedMeasurement);
            Settings.PropertyChanged += SettingsChanged;
            PointCloud          = pointCloud3DViewModel;
            Results             = new GroundCoilResultsListViewModel(Settings, PointCloud){AddPointsCommand = AddToListCommand};
            PointsDisplay.Status = GroundCoilDetectorIssue.None;
            _processor          = new GroundCoilDetectionProcessor(Settings, Results);
        }

        public ValueTask OnProjectLoadedAsync(GedoScan2Project project)
        {
            Logger.Info("Loading Project...");
            return Settings.OnProjectLoadedAsync();
        }

        public ValueTask OnProjectClosingAsync()
        {
            Settings.OnProjectClosing();
            return default;
        }

        public IAnalysis3D? ActiveAnalysis
        {
            get { return Results.ActiveAnalysisNode; }
            set
            {
                if (Results.ActiveAnalysisNode is not null && Results.ActiveAnalysisNode.Equals(value))
                    return;

                Results.ActiveAnalysisNode = value;
                Settings.LineName = GenerateLineName();
                _currentResult = null;
                AddToListCommand.RaiseCanExecuteChanged();
            }
        }

        public ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
        {
            // Activation reuses the primary-track path, so ActiveTrack is refreshed from the
            // analysis every time the tool is activated.
            return OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
        }

        public ValueTask OnToolDeactivatedAsync()
        {
            // Clears the fit, shape, points and list and refreshes the line name, then saves the
            // shared coil preferences before clearing the results view model.
            Results.CameraFollow      = false;
            _currentResult            = null;
            Results.GroundCoilShape   = null;
            PointsDisplay.Clear();
            Results.ResetPoints();
            Results.Results.Clear();
            Settings.LineName         = GenerateLineName();
            Results.CameraFollow      = false;
            AddToListCommand.RaiseCanExecuteChanged();

            GroundCoilSettings.Default.Save();
            Results.Clear();
            return default;
        }

        public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack? primaryLink)
        {
            if (primaryLink is not null)
            {
                // Waits up to 5 seconds for the linked track.
                ActiveTrack = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
            }
            else
            {
                ActiveTrack = null;
            }
        }

        public async ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel? pickingResult, MeasurementViewModel measurement)
        {
            // The picked point is updated before any guard, so it follows every click even when no
            // fit starts.
            Results.UpdatePickedPoint();

            // While a fit runs this returns true, the busy value, so the click is reported as
            // handled without starting a second fit.
            if (IsBusy)
                return IsBusy;

            // With entries in the list no new fit starts until the list is emptied.
            if (Results.Results.Count > 0)
                return true; // guard to avoid mistakes

            // A missing track or coil outline is reported through the display status instead of by
            // throwing.
            if (ActiveTrack is null)
            {
                PointsDisplay.Status = GroundCoilDetectorIssue.NoRailGeometry;
                return true;
            }

            if (Settings.SelectedGroundCoil is null)
            {
                PointsDisplay.Status = GroundCoilDetectorIssue.NoGroundCoilGeometry;
                return true;
            }

            if (pickingResult is null)
                return true;

            // Only left and right clicks start a fit; any other button makes the method return
            // false.
            switch (pickingResult.MouseButton)
            {
                case MouseButton.Left:
                case MouseButton.Right:
                    // Cleared before the await, so the old fit cannot be added to the list while
                    // the new one runs.
                    _currentResult = null;
                    AddToListCommand.RaiseCanExecuteChanged();

                    Logger.InfoFormat("Fit Ground coil with Geometry {0} and pickining result {1}", Settings.SelectedGroundCoil.Name, pickingResult.Point);
                    await DetectGroundCoilAsync(pickingResult.Point);

                    return true;
            }

            return false;
        }

        /// <summary>
        /// Without a result the measurement is reset. Without a primary track or a successful
        /// projection only the point is shown; otherwise the chainage values come from projecting
        /// the result onto the primary track in the selected measurement mode.
        /// </summary>
        private void UpdateExtendedMeasurement()
        {
            // display measurement data
            if (_currentResult is null)
            {
                ExtendedMeasurement.Reset();
                return;
            }
            Point3D coord          = _currentResult.Coordinates;
            var pickingResult      = new PickingResultViewModel(coord, ModifierKeys.None, MouseButton.Left);

            var primaryTrack       = ActiveAnalysis?.LinkedTracks?.FirstOrDefault(f => f.IsPrimaryTrack);
            var bsplineTrack       = primaryTrack?.Track;
            if (bsplineTrack is null || !bsplineTrack.TryProject(true, coord, true, out var trackProjectionResult))
            {
                ExtendedMeasurement.Update(pickingResult, null);
                return;
            }
            var measurementViewModel = new MeasurementViewModel(primaryTrack!.Name, trackProjectionResult, true, bsplineTrack, ExtendedMeasurement.SelectedMeasurementMode);

            ExtendedMeasurement.Update(pickingResult, measurementViewModel);
        }

        /// <summary>
        /// Callers must ensure _currentResult is not null; DetectGroundCoilAsync calls this only
        /// inside its null check.
        /// </summary>
        private void UpdateCurrentResult()
        {
            PointsDisplay.ResultingPoint = _currentResult.Coordinates;
            if (Results.CameraFollow)
            {
                FocusCamera();
            }

            // A fit below 0.5 confidence with no other issue is marked ConfidenceTooLow: 0.42
            // becomes ConfidenceTooLow while exactly 0.5 stays None, and an issue already set is
            // kept.
            if (_currentResult.Confidence < 0.5 && _currentResult.Status == GroundCoilDetectorIssue.None)
            {
                _currentResult.Status = GroundCoilDetectorIssue.ConfidenceTooLow;
            }

            PointsDisplay.Status     = _currentResult.Status;
            PointsDisplay.Confidence = _currentResult.Confidence;
            Logger.InfoFormat("Fit ended with status {0} and result {1} with confidence {2}", _currentResult.Status, _currentResult.Coordinates, _currentResult.Confidence);
            AddToListCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// IsBusy covers the whole fit and is reset in finally, so an exception from the processor
        /// still frees the tool for the next click.
        /// </summary>
        private async Task DetectGroundCoilAsync(Point3D userSelectedPoint)
        {
            try
            {
                IsBusy = true;
                if (ActiveTrack is null)
                {
                    throw new DataException("No track to align ground coil");
                }

                _currentResult = await _processor.DetectGroundCoilAsync(userSelectedPoint, PointCloud, ActiveTrack);
                // Runs before the null check, so a null result also resets the measurement
                // display.
                UpdateExtendedMeasurement();
                if (_currentResult is not null)
                {
                    Results.GroundCoilShape    = _currentResult.RasterPoints3D();
                    Results.CenterOfGroundCoil = _currentResult.Coordinates;
                    UpdateCurrentResult();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void FocusCamera()
        {
            // The camera moves only for a result that has rail geometry and projects onto the
            // active track.
            if (_currentResult is not null && _currentResult.Status != GroundCoilDetectorIssue.NoRailGeometry && ActiveTrack.TryProject(true, _currentResult.Coordinates, true, out var proj))
            {
                PointCloud.CenterOnLocalChainageWithTarget((ILocalTrackProjectionResult)proj);
            }
        }

        /// <summary>
        /// Created once on first use; ListenOn ties the can-execute refresh to changes of
        /// CurrentResult and Results.
        /// </summary>
        public CommandBase AddToListCommand => _addToListCommand ??= new DelegateCommand(AddToListExecute, AddToListCanExecute, nameof(AddToListCommand))
                                                                      .ListenOn<GroundCoilTool, GroundCoilDetectionResult?>(this, vm => vm.CurrentResult)
                                                                      .ListenOn<GroundCoilTool, GroundCoilResultsListViewModel>(this, vm => vm.Results);

        /// <summary>
        /// Adding needs a fit with no issue whose centre coordinates are not already an entry in
        /// the list, which keeps duplicates out.
        /// </summary>
        private bool AddToListCanExecute(object? parameter)
        {
            return _currentResult is not null && _currentResult.Status  == GroundCoilDetectorIssue.None &&
                   Results.Results.FirstOrDefault(p => p.Result.Equals(_currentResult.Coordinates)) == null;
        }

        private void AddToListExecute(object? parameter)
        {
            Logger.InfoFormat("Adding Point {0} with chainage {1} to point list", _currentResult.Coordinates, _currentResult.Chainage);

            var pointsPoint3Ds = _currentResult.MeasurementPointsPoint3D();

            // Measurement points are added in ascending order of their first component.
            foreach (var item in pointsPoint3Ds.OrderBy(x => x.Item1))
            {
                Results.AddResult(item.Item1, item.Item2);
            }

            // Every command that depends on the list is refreshed, and the list is marked as not
            // fully exported.
            Results.RemoveResultCommand.RaiseCanExecuteChanged();
            Results.SaveCommand.RaiseCanExecuteChanged();
            Results.AllPointsExported = false;
            AddToListCommand.RaiseCanExecuteChanged();
            Results.ExportCommand.RaiseCanExecuteChanged();
            Results.CreateGroundCoilReportCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The suffix starts at the number of existing lines and grows until it is unused: with two
        /// lines, one of which already ends in _2, it tries _2 and returns _3. With no analysis the
        /// name is empty.
        /// </summary>
        private string GenerateLineName()
        {
            if (ActiveAnalysis is null)
                return string.Empty;

            string[] existingNames = ActiveAnalysis.ShapeTracingLines.Select(l => l.Header).ToArray();
            int      count         = existingNames.Length;
            string?  newName       = null;
            while (newName == null || existingNames.Contains(newName))
            {
                newName = $"{Localizer.Get("OverheadLineTool/Line")}_{count}";
                count++;
            }

            return newName;
        }

        public void Draw(SharpGL.OpenGL gl, Point3D cameraOffset)
        {
            // Nothing is drawn while the tool is hidden or no OpenGL context is given.
            if (!IsVisible || gl is null) return;

            Results.DrawDetectionResults(gl, cameraOffset);
        }

        /// <summary>
        /// The listed properties keep the current result; any other settings change clears the fit
        /// and the point display.
        /// </summary>
        private void SettingsChanged(object? sender, PropertyChangedEventArgs e)
        {
            //when common settings change, reset cached result
            if(e.PropertyName != nameof(Settings.NameFromBackground) &&
               e.PropertyName != nameof(Settings.SelectedMeasurementReference) &&
               e.PropertyName != nameof(Settings.Display) &&
               e.PropertyName != nameof(Settings.Errors) &&
               e.PropertyName != nameof(Settings.HasErrors) &&
               e.PropertyName != nameof(Settings.HasNoErrors))
            {
                _currentResult = null;
                PointsDisplay.Clear();
                AddToListCommand.RaiseCanExecuteChanged();
            }

            // A Display change, which keeps the fit, passes the chosen measurement mode on to the
            // results list.
            if (e.PropertyName == nameof(Settings.Display))
            {
                Results.MeasurementMode = ExtendedMeasurement.SelectedMeasurementMode;
            }
        }

        /// <summary>
        /// With an empty list the coil shape and the fit are dropped, and points that have not all
        /// been exported are reset. In every case the point display is cleared and the tool is
        /// hidden.
        /// </summary>
        public void OnDataTreeSelectionChanged()
        {
            if (Results.Results.Count == 0)
            {
                Results.GroundCoilShape = null;
                _currentResult = null;
                AddToListCommand.RaiseCanExecuteChanged();
            }

            if (!Results.AllPointsExported)
            {
                Results.ResetPoints();
            }

            PointsDisplay.Clear();
            IsVisible = false;
        }
    }
}
