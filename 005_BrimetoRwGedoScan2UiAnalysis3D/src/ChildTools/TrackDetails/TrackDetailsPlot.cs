/*
 * Keeps an OxyPlot model with stacked category rows along a chainage axis, collision graphs, a
 * position line, a selected-interval rectangle and a selected-image marker. Callers push a track,
 * images and collision events through the public Update methods. Most of these end in UpdatePlot,
 * which decides how many rows share the height with the collision axes. Mouse input arrives
 * through TrackDetailsPlotController; between down, move and up the handlers keep the press anchor
 * in fields, then commit an interval or a position and raise SelectedIntervalChanged or
 * SelectedPositionChanged. Culture callbacks re-run UpdateTrack, and unit-system callbacks
 * reformat the position label.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Categories;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Plot;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.OxyPlotExtensions.Series;
using Brimeto.Rw.OxyPlotExtensions.WPF.Axes;
using Brimeto.Rw.Wpf.Core.Localization;
using WPFLocalizeExtension.Engine;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails
{
    public class TrackDetailsPlot : ICultureAware, IUnitSystemAware
    {
        /// <summary>
        /// Serialises the public update methods. The mouse handlers do not take it; they run under
        /// the view's sync root, which the controller takes.
        /// </summary>
        private readonly object _lock = new ();
        
        // Axis
        private readonly NonLinearChainageAxis _chainageAxis;
        private readonly LinearAxis _categoryAxis;
        private readonly Axis _collisionDensityAxis;
        private readonly Axis _collisionDepthAxis;
        private readonly Axis _trainCollisionAreaAxis;
        
        // Annotations
        private readonly LineAnnotation _currentChainage;
        /// <summary>
        /// Its MinimumX and MaximumX are the live selection edges during a drag, and its
        /// InverseTransform turns mouse positions into chainage values.
        /// </summary>
        private readonly RectangleAnnotation _currentChainageInterval;
        private readonly PointAnnotation _selectedImage;
        
        // Data series
        private readonly ITrackDetailsDisplayRow[] _rows = 
        {
            new HorizontalElementsRow(),
            new HorizontalMainPointsRow(),
            new CantMainPointsRow(),
            new VerticalMainPointsRow(),
            new ImageIconsRow()
        };
        
        // Collision data series
        private readonly ConcurrentDictionary<string, CollisionDataSeries> _collisionDataSeries;
        /// <summary>
        /// Both dictionaries are keyed by result name. An entry is created on the first
        /// UpdateSingle for that name and disposed when it is removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, TrainCollisionDataSeries> _trainCollisionDataSeries;

        /// <summary>
        /// Bit flags: a row is shown only when its Category flag is set. Assign through
        /// VisibleCategories so that UpdatePlot runs.
        /// </summary>
        private TrackDetailsCategory _visibleCategories;

        // Mouse interaction
        private double _mouseStartX = double.NaN;
        /// <summary>
        /// _mouseStartX above is NaN while no left press is active. _selectionStartX is the anchor
        /// that a drag is measured from; it may snap to a hit element rather than the pointer.
        /// </summary>
        private double _selectionStartX = double.NaN;
        private bool _mouseHasMoved;
        /// <summary>
        /// Set when the press landed on a rectangle element, so a click without a drag still
        /// commits that element's interval.
        /// </summary>
        private bool _intervalSelection;
        private double? _selectedIntervalStart;
        private double? _selectedIntervalEnd;

        // Units
        private UnitDisplayStyle _largeUnitDisplayStyle;

        public TrackDetailsPlot()
        {
            _chainageAxis = TrackDetailsPlotHelper.CreateXChainageAxis();
            _categoryAxis = TrackDetailsPlotHelper.CreateYCategoryAxis(FormatCategoryLabel);
            _collisionDensityAxis = TrackDetailsPlotHelper.CreateYCollisionDensityAxis();
            _collisionDepthAxis = TrackDetailsPlotHelper.CreateYCollisionDepthAxis();
            _trainCollisionAreaAxis = TrackDetailsPlotHelper.CreateYTrainCollisionAxis();

            _collisionDataSeries = new ConcurrentDictionary<string, CollisionDataSeries>();
            _trainCollisionDataSeries = new ConcurrentDictionary<string, TrainCollisionDataSeries>();

            _currentChainage = TrackDetailsPlotHelper.CreateCurrentChainageAnnotation();
            _currentChainageInterval = TrackDetailsPlotHelper.CreateCurrentIntervalAnnotation();
            // Passes the first ImageIconsRow to the selected-image annotation, or null if the
            // array holds none.
            _selectedImage = TrackDetailsPlotHelper.CreateSelectedImageAnnotation(_rows.OfType<ImageIconsRow>().FirstOrDefault());
            
            PlotModel = new PlotModel
            {
                PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 1),
                Axes =
                {
                    _chainageAxis, 
                    _categoryAxis,
                    _collisionDepthAxis,
                    _collisionDensityAxis,
                    _trainCollisionAreaAxis
                },
                Annotations =
                {
                    _currentChainage,
                    _currentChainageInterval,
                    _selectedImage
                }
            };
            foreach (OxyPlot.Series.Series s in _rows.Select((s) => s.Series))
            {
                PlotModel.Series.Add(s);
            }
            // The handlers are the private mouse methods below. When one returns true, the
            // controller skips its default handling.
            Controller = new TrackDetailsPlotController(OnMouseDown, OnMouseMove, OnMouseUp, OnMouseWheel);
            WeakLocalizationReferences.Register((ICultureAware)this);
            WeakLocalizationReferences.Register((IUnitSystemAware)this);
            
            // Applied once here with the current settings. Track is still null at this point, so
            // the UpdateTrack call inside OnCultureChanged only refreshes the rows and the layout.
            OnCultureChanged(LocalizeDictionary.CurrentCulture);
            OnUnitSystemChanged(UnitsManager.DistanceUnitSystem);
            
            UpdatePlot();
        }

        public PlotModel PlotModel { get; }

        public IPlotController Controller { get; }

        public BSplineTrack Track { get; private set; }
        
        public TrackDetailsCategory VisibleCategories
        {
            get => _visibleCategories;
            set
            {
                if (_visibleCategories != value)
                {
                    _visibleCategories = value;
                    UpdatePlot();
                }
            }
        }

        /// <summary>
        /// NaN after ClearPosition and before any position is set.
        /// </summary>
        public double SelectedInternalStation => _currentChainage.X;
        
        public double? SelectedIntervalStart
        {
            get => _selectedIntervalStart;
            set
            {
                _selectedIntervalStart = value;
                // Both edges map null to -1, so a cleared selection leaves a zero-width rectangle
                // at -1.
                _currentChainageInterval.MinimumX = value ?? -1;
            }
        }

        public double? SelectedIntervalEnd
        {
            get => _selectedIntervalEnd;
            set
            {
                _selectedIntervalEnd = value;
                _currentChainageInterval.MaximumX = value ?? -1;
            }
        }
        
        public event EventHandler<EventArgs> SelectedPositionChanged;
        
        public event EventHandler<EventArgs> SelectedIntervalChanged;

        public bool HasGraphCollisionData => _collisionDataSeries.Any(a => a.Value.HasData);
        
        public bool HasGraphTrainCollisionData => _trainCollisionDataSeries.Any(a => a.Value.HasData);
        
        public bool HasImages => _rows.OfType<ImageIconsRow>().Any(a => a.HasImages);

        /// <summary>
        /// Empties the rows, collision series and images, but leaves Track, the chainage axis and
        /// the position marker unchanged. Pass false to defer the redraw.
        /// </summary>
        public void Clear(bool updatePlot = true)
        {
            lock (_lock)
            {
                foreach (var row in _rows)
                {
                    row.UpdateTrack(null);
                }
                
                ClearCollisionData();
                UpdateImageData([]);
                if (updatePlot)
                {
                    UpdatePlot();
                }
            }
        }

        public void UpdateTrack(BSplineTrack track)
        {
            lock (_lock)
            {
                var previousTrack = Track;
                Track = track;
                if (track != null)
                {
                    double minimum = track.InternalBeginStation;
                    double maximum = track.InternalEndStation;
                    _chainageAxis.AbsoluteMinimum = _chainageAxis.Minimum = minimum;
                    _chainageAxis.AbsoluteMaximum = _chainageAxis.Maximum = maximum;
                    // MinimumRange can only shrink here, down to the track length. For example, a
                    // 50-unit track with a minimum range of 100 gets 50, so the whole track can
                    // still be shown.
                    _chainageAxis.MinimumRange = Math.Min(_chainageAxis.MinimumRange, maximum - minimum);

                    // A different track object is handed to the axis and resets its view. Sending
                    // the same track again, as OnCultureChanged does, keeps the current zoom.
                    if (!ReferenceEquals(previousTrack, track))
                    {
                        _chainageAxis.Track = track;
                        _chainageAxis.Reset();
                    }
                    
                    // Replaces any categories chosen earlier. The setter already calls UpdatePlot
                    // when the value changes, and UpdatePlot runs again below once the rows have
                    // the track.
                    VisibleCategories = (track.Metadata.HasMetadata ? TrackDetailsCategory.Header : TrackDetailsCategory.None);
                    if (HasImages)
                    {
                        // We always show image icons once we have data...
                        VisibleCategories |= TrackDetailsCategory.ImageIcons;
                    }
                }
                
                // Also runs for a null track, so the rows are emptied while the axis keeps its
                // previous range.
                foreach (var row in _rows)
                {
                    row.UpdateTrack(track);
                }
                UpdatePlot();
            }
        }

        public void ClearPosition(bool updatePlot = true)
        {
            lock (_lock)
            {
                // A NaN X is the no-position state that OnMouseWheel checks for.
                _currentChainage.X = double.NaN;
                _currentChainage.Text = string.Empty;
                if (updatePlot)
                {
                    PlotModel.InvalidatePlot(false);
                }
            }
        }

        public void UpdatePosition(ITrackInfo trackInfo, bool updatePlot = true)
        {
            if (trackInfo == null)
            {
                ClearPosition(updatePlot);
                return;
            }

            lock (_lock)
            {
                double internalStation = trackInfo.InternalStation;
                _currentChainage.X = internalStation;
                Station station = trackInfo.GlobalStation;
                // The Station is kept in Tag so that OnUnitSystemChanged can reformat the label
                // without the track info.
                _currentChainage.Tag = station;
                _currentChainage.Text = station.Format(GlobalStationFormat.Station2D, _largeUnitDisplayStyle, false);

                double minimumChainage = _chainageAxis.ActualMinimum;
                double maximumChainage = _chainageAxis.ActualMaximum;
                // Pans the view at the same width so the marker stays at least 0.1 inside the
                // visible range, without passing the absolute limit. E.g. view 100–200 and station
                // 99.5: delta 0.6 gives 99.4–199.4; with AbsoluteMinimum 99.45, delta becomes 0.55
                // and the view 99.45–199.45.
                if (internalStation < minimumChainage + 0.1)
                {
                    double delta = minimumChainage + 0.1 - internalStation;
                    if (minimumChainage - delta < _chainageAxis.AbsoluteMinimum)
                    {
                        delta = minimumChainage - _chainageAxis.AbsoluteMinimum;
                    }
                    _chainageAxis.Zoom(minimumChainage - delta, maximumChainage - delta);
                }
                else if (internalStation > maximumChainage - 0.1)
                {
                    // Mirror case for the right edge: delta is cut to the room left before
                    // AbsoluteMaximum.
                    double delta = internalStation - (maximumChainage - 0.1);
                    if (maximumChainage + delta > _chainageAxis.AbsoluteMaximum)
                    {
                        delta = _chainageAxis.AbsoluteMaximum - maximumChainage;
                    }
                    _chainageAxis.Zoom(minimumChainage + delta, maximumChainage + delta);
                }

                if (updatePlot)
                {
                    PlotModel.InvalidatePlot(false);
                }
            }
        }

        public void ClearSelectedInterval()
        {
            lock (_lock)
            {
                SelectedIntervalEnd = SelectedIntervalStart = null;
                PlotModel.InvalidatePlot(false);
            }
        }
        
        /// <summary>
        /// Stores the bounds as given, without ordering or clamping them; OnMouseUp clamps before
        /// it calls this.
        /// </summary>
        public void UpdateInterval(double selectionStart, double selectionEnd)
        {
            lock (_lock)
            {
                SelectedIntervalStart = selectionStart;
                SelectedIntervalEnd = selectionEnd;
                PlotModel.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// Takes no lock and does not redraw; the change shows at the next redraw.
        /// </summary>
        public void UpdateImageData(IImageCollection[] imageCollections)
        {
            foreach (var row in _rows.OfType<ImageIconsRow>())
            {
                row.UpdateImages(imageCollections);
            }
        }

        /// <summary>
        /// Null args are ignored. Each event type adds or updates, removes or clears series.
        /// UpdatePlot then recomputes the layout, because collision data changes how many rows fit.
        /// </summary>
        public void UpdateCollisionData(TrackCollisionsChangedEventArgs ea)
        {
            if (ea is null)
            {
                return;
            }
            lock (_lock)
            {
            switch (ea.EventType)
            {
                case TrackCollisionsChangedEventArgs.Type.UpdateSingle:
                    OxyColor col = ea.Color.ToOxyColor();
                    // GetOrAdd creates the series with this event's colour for a new name. Update
                    // then sets the results and colour for new and existing series alike.
                    _collisionDataSeries.GetOrAdd(ea.Name, (string name) => new CollisionDataSeries(name, col, PlotModel)).Update(ea.Results, col);
                    // A result with no name also zooms the axis to the selected interval, when
                    // both bounds are set.
                    if (string.IsNullOrWhiteSpace(ea.Name))
                    {
                        ZoomToCurrentSelection();
                    }
                    break;
                case TrackCollisionsChangedEventArgs.Type.ResetSingle:
                    if (_collisionDataSeries.TryRemove(ea.Name, out CollisionDataSeries removed))
                    {
                        removed.Dispose();
                    }
                    break;
                case TrackCollisionsChangedEventArgs.Type.ResetAll:
                    // ResetAll also clears the train collision series, because ClearCollisionData
                    // empties both dictionaries.
                    ClearCollisionData();
                    break;
                default:
                    // Unknown types throw before UpdatePlot runs.
                    throw new NotSupportedException(ea.EventType.ToString());
            }
            UpdatePlot();
            }
        }
        
        /// <summary>
        /// Same flow as UpdateCollisionData, for train results. ResetAll here also clears the track
        /// collision series.
        /// </summary>
        public void UpdateTrainCollisionData(TrainCollisionsChangedEventArgs ea)
        {
            if (ea is null)
            {
                return;
            }
            lock (_lock)
            {
            switch (ea.EventType)
            {
                case TrainCollisionsChangedEventArgs.Type.UpdateSingle:
                    OxyColor col = ea.Color.ToOxyColor();
                    _trainCollisionDataSeries.GetOrAdd(ea.Name, (string name) => new TrainCollisionDataSeries(name, col, PlotModel)).Update(ea.Results, col);
                    if (string.IsNullOrWhiteSpace(ea.Name))
                    {
                        ZoomToCurrentSelection();
                    }
                    break;
                case TrainCollisionsChangedEventArgs.Type.ResetSingle:
                    if (_trainCollisionDataSeries.TryRemove(ea.Name, out TrainCollisionDataSeries removed))
                    {
                        removed.Dispose();
                    }
                    break;
                case TrainCollisionsChangedEventArgs.Type.ResetAll:
                    ClearCollisionData();
                    break;
                default:
                    throw new NotSupportedException(ea.EventType.ToString());
            }
            UpdatePlot();
            }
        }
        
        public void UpdateSelectedImage(SelectedImageChangedEventArgs args)
        {
            // Null args, a null image or a null track set the marker X to NaN and return without a
            // redraw.
            ImageMetadata image = args?.SelectedImage;
            BSplineTrack track = Track;
            if (image == null || track == null)
            {
                _selectedImage.X = double.NaN;
                return;
            }

            // Tries the extrapolating projection first. If it fails, the camera position is
            // projected onto the local projection and its local station is converted to an
            // internal station.
            if (track.TryProjectAndExtrapolate(true, image.CameraPosition, true, 1.0, out ITrackProjectionResult projection))
            {
                _selectedImage.X = projection.InternalStation;
            }
            else
            {
                var localProjection = track.LocalTrackProjection.Project(image.CameraPosition, true);
                _selectedImage.X = track.ConvertLocalToInternalStation(localProjection.LocalStation);
            }
            PlotModel.InvalidatePlot(false);
        }

        public void OnCultureChanged(CultureInfo newCulture)
        {
            foreach (var row in _rows)
            {
                row.OnCultureChanged();
            }
            // The category axis labels depend on the translated category headers.
            UpdateTrack(Track);
        }

        public void OnUnitSystemChanged(DistanceUnitSystem newSystem)
        {
            // The display style is cached for later station labels. The current label is rewritten
            // from the Station stored in Tag, with no redraw here.
            _largeUnitDisplayStyle = UnitsManager.GetDisplayStyle(newSystem, UnitType.Large);
            if (_currentChainage.Tag is Station station)
            {
                _currentChainage.Text = station.Format(GlobalStationFormat.Station2D, _largeUnitDisplayStyle, false);
            }
        }

        /// <summary>
        /// Disposes every series before emptying the dictionaries, for both track and train
        /// collisions.
        /// </summary>
        private void ClearCollisionData()
        {
            foreach (CollisionDataSeries series in _collisionDataSeries.Values)
            {
                series.Dispose();
            }
            _collisionDataSeries.Clear();
            
            foreach (TrainCollisionDataSeries series in _trainCollisionDataSeries.Values)
            {
                series.Dispose();
            }
            _trainCollisionDataSeries.Clear();
        }
        
        private void UpdatePlot()
        {
            // When collision graphs are present, at most the first two enabled rows are shown, so
            // the graphs keep the remaining height.
            bool hasCollisionData = HasGraphCollisionData || HasGraphTrainCollisionData;
            int visible = 0;
            foreach (var row in _rows)
            {
                if (VisibleCategories.HasFlag(row.Category) &&
                    (!hasCollisionData || visible < 2))
                {
                    visible++;
                    // Rows get indices -1, -2, … in array order, so the first visible row sits
                    // highest in the category band.
                    int categoryIndex = -visible;
                    row.Show(categoryIndex);
                }
                else
                {
                    row.Hide();
                }
            }

            // Each visible row takes a quarter of the height and the collision axes start above
            // them. E.g. two rows give a StartPosition of 0.5.
            double collisionAxisStart = 0.25 * visible;
            _collisionDepthAxis.StartPosition = collisionAxisStart;
            _collisionDensityAxis.StartPosition = collisionAxisStart;
            _trainCollisionAreaAxis.StartPosition = collisionAxisStart;
            
            _collisionDepthAxis.IsAxisVisible = hasCollisionData;
            _collisionDensityAxis.IsAxisVisible = hasCollisionData;
            _trainCollisionAreaAxis.IsAxisVisible = hasCollisionData;
            
            // The category axis always spans 4 units, ending half a unit below the last row. E.g.
            // with two rows it runs from -2.5 to 1.5, which puts rows -1 and -2 in the bottom
            // half, under the collision axes.
            _categoryAxis.Maximum = 4  - visible - 0.5;
            _categoryAxis.Minimum = -visible - 0.5;
            PlotModel.InvalidatePlot(true);
        }
        
        private string FormatCategoryLabel(double d)
        {
            // The cast truncates toward zero, so a tick at -1.0 matches the row whose Y is -1.
            // When no row matches, the label is empty.
            int index = (int)d;
            ITrackDetailsDisplayRow row = _rows.FirstOrDefault((f) => f.Y == index);
            return row?.Header ?? string.Empty;
        }
        
        private static double ForceIntoBounds(double internalStation, BSplineTrack track)
        {
            // NaN values and a null track pass through unchanged; otherwise the value is clamped
            // to the track's internal begin and end stations.
            if (track == null || double.IsNaN(internalStation))
            {
                return internalStation;
            }
            return Math.Clamp(internalStation, track.InternalBeginStation, track.InternalEndStation);
        }

        private void ZoomToCurrentSelection()
        {
            double? selectionStart = SelectedIntervalStart;
            double? selectionEnd = SelectedIntervalEnd;
            // Does nothing unless both bounds are set.
            if (selectionStart != null && selectionEnd != null)
            {
                _chainageAxis.Zoom(selectionStart.Value, selectionEnd.Value);
            }
        }
        
        private bool OnMouseDown(IView view, OxyMouseDownEventArgs args)
        {
            // Only the left button is handled here; any other button returns false and goes to the
            // controller's default handling.
            if (args.ChangedButton != OxyMouseButton.Left)
            {
                return false;
            }

            // The press point in chainage units. A value other than NaN marks a press as active.
            _mouseStartX = _currentChainageInterval.InverseTransform(args.Position).X;
            
            HitTestResult[] hits = TrackDetailsPlotHelper.HitTest(view, args, 10.0).ToArray();
            
            // A hit rectangle element preselects its whole extent and marks an interval selection,
            // so a release without moving commits that interval. A hit label snaps the anchor to
            // the label's X. Otherwise the anchor is the pointer.
            if (TrackDetailsPlotHelper.TryGetElementFromHitTest(hits, out OxyRectangle rectangle))
            {
                _intervalSelection = true;
                _selectionStartX = rectangle.MinX;
                SelectedIntervalStart = rectangle.MinX;
                SelectedIntervalEnd = rectangle.MaxX;
            }
            else if (TrackDetailsPlotHelper.TryGetElementFromHitTest(hits, out OxyLabel label))
            {
                _intervalSelection = false;
                _selectionStartX = label.X;
            }
            else
            {
                _selectionStartX = _mouseStartX;
            }
            
            args.Handled = true;
            return true;
        }

        private bool OnMouseMove(IView view, OxyMouseEventArgs args)
        {
            if (double.IsNaN(_mouseStartX))
            {
                return false;
            }
            
            double pixelStop = _currentChainageInterval.InverseTransform(args.Position).X;
            // Recomputed on every move, so coming back to within 0.001 of the press point counts
            // as not moved.
            _mouseHasMoved = Math.Abs(pixelStop - _mouseStartX) > 0.001;

            if (_mouseHasMoved)
            {
                // Ordering the pointer and the anchor lets the drag go in either direction.
                SelectedIntervalStart = Math.Min(pixelStop, _selectionStartX);
                SelectedIntervalEnd = Math.Max(pixelStop, _selectionStartX);
                PlotModel.InvalidatePlot(false);
            }
            
            // Returns true for every move during a press, so the default handling never sees it.
            args.Handled = true;
            return true;
        }

        private bool OnMouseUp(IView view, OxyMouseEventArgs args)
        {
            if (double.IsNaN(_mouseStartX))
            {
                return false;
            }

            // A drag or a rectangle press commits the rectangle's edges, clamped to the track. A
            // plain click, when a track is set, moves the position to the clamped anchor.
            if (_mouseHasMoved || _intervalSelection)
            {
                double start = ForceIntoBounds(_currentChainageInterval.MinimumX, Track);
                double end = ForceIntoBounds(_currentChainageInterval.MaximumX, Track);
                UpdateInterval(start, end);
                SelectedIntervalChanged?.Invoke(this, EventArgs.Empty);
            }
            else if (!_mouseHasMoved && !_intervalSelection && Track != null)
            {
                double start = ForceIntoBounds(_selectionStartX, Track);
                // Update position indicator
                ITrackInfo position = Track.EvaluateAtInternalStation(start);
                UpdatePosition(position);
                SelectedPositionChanged?.Invoke(this, EventArgs.Empty);
            }

            // Reset on every release, including a click with no track, so moves are ignored until
            // the next left press.
            _mouseStartX = double.NaN;
            _selectionStartX = double.NaN;
            _intervalSelection = false;
            _mouseHasMoved = false;
            return true;
        }
        
        private bool OnMouseWheel(IView view1, OxyMouseWheelEventArgs args)
        {
            // A wheel turn with modifier keys is left to the default handling.
            if (args.ModifierKeys != OxyModifierKeys.None)
            {
                return false;
            }
            
            double pixelPosition = SelectedInternalStation;
            BSplineTrack track = Track;
            // Scrolling needs a current position and a track.
            if (double.IsNaN(pixelPosition) || track == null)
            {
                return false;
            }
            
            // Each wheel unit moves the position by 1/240 of a station unit. E.g. a delta of 120
            // from station 1000 gives 1000.5, which is then clamped to the track.
            const double ONE_PIXEL = 1.0 / 240.0;
            pixelPosition += args.Delta * ONE_PIXEL;
            pixelPosition = ForceIntoBounds(pixelPosition, track);

            // Update position indicator
            ITrackInfo position = track.EvaluateAtInternalStation(pixelPosition);
            UpdatePosition(position);
            SelectedPositionChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
