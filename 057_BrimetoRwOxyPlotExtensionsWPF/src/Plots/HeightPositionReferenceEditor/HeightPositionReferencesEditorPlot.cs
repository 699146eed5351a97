/*
 * Plots curvature, optional cant and the height and position reference rails of a track against
 * internal station on a vertical chainage axis, and lets the mouse edit the two reference series
 * in place. Each reference series is a list of points whose X is 0 (left) or 1 (right) and whose Y
 * is the station where that side begins, closed by a point at the track's end station.
 * UpdatePlotAsync fills every series from a track, and the mouse handlers insert, drag and flip
 * points in those lists. ConsolidateDuplicateValues keeps the lists free of zero-length and
 * redundant intervals. EnumerateModifiedRefRailChanges reads the lists back as reference rail
 * changes, and UpdateHeightAndPositionReferences loads such changes into them.
 */
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Legends;
using OxyPlot;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor.CustomManipulators;
using Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor.CustomAnnotations;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.OxyPlotExtensions.Series;
using Brimeto.Rw.OxyPlotExtensions.WPF.Axes;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Utils;
using System.Globalization;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor
{
    public sealed partial class HeightPositionReferencesEditorPlot : PlotModel
    {
        /// <summary>
        /// Largest vertical screen distance, in pixels, between the pointer and an existing change
        /// point at which HitTest still reports that point as grabbable.
        /// </summary>
        internal const double ExistingRefChangeHighlightDistanceThresholdPx = 20;
        /// <summary>
        /// Shared vertical axis: every series and annotation uses it as Y through AxisKeyStation.
        /// UpdatePlotData sets its Track, and the editing methods read the Track back from it.
        /// </summary>
        private readonly NonLinearChainageAxis _chainageAxis;
        private readonly LinearAxis _curvatureAxis;
        private readonly LinearAxis _cantAxis;
        /// <summary>
        /// Horizontal category axes for the height and position strips; the X values on them are
        /// CategoryLeftX or CategoryRightX.
        /// </summary>
        private readonly CategoryAxis _hRefAxis;
        private readonly CategoryAxis _pRefAxis;

        private readonly LineSeries _seriesCurvature;
        private readonly LineSeries _seriesCant;
        /// <summary>
        /// The mouse handlers change these Points lists directly, so the lists alone hold the
        /// edited state that EnumerateModifiedRefRailChanges reports.
        /// </summary>
        private readonly LineSeries _heightRefSeries;
        private readonly LineSeries _positionRefSeries;

        private readonly LineAnnotation _horizontalCursorAnnotation;
        /// <summary>
        /// Holds the change point under the pointer or being dragged; it is given both reference
        /// series so it can take a hit on either one.
        /// </summary>
        private readonly HeightPositionReferenceChangeAnnotation _activeReferenceChangeAnnotation;
        private readonly AddIntervalHintAnnotation _addIntervalAnnotation;
        private readonly FlipReferenceButtonAnnotation _flipReferenceAnnotation;
        /// <summary>
        /// Keeps the value as assigned, even when the setter treats it as invalid and removes the
        /// gridlines.
        /// </summary>
        private double _extraCurvatureGridLineValue;

        /// <summary>
        /// X values of the two categories; any value above CategorySplitX reads back as right, and
        /// anything else as left.
        /// </summary>
        internal const int CategoryLeftX = 0;
        internal const int CategoryRightX = 1;
        internal const double CategorySplitX = 0.5;

        /// <summary>
        /// Curvature (bottom) and cant (top) share the left half of the width. Curvature's
        /// StartPosition 0.5 is greater than its EndPosition 0, so that axis runs reversed. The
        /// height strip takes 0.55–0.75 and the position strip 0.8–1.0. The keyless top category
        /// axes reuse those ranges only to print the symbol headers.
        /// </summary>
        public HeightPositionReferencesEditorPlot()
        {
            _chainageAxis = CreateChainageAxis(AxisPosition.Left);

            _curvatureAxis = CreateCurvatureAxis(AxisPosition.Bottom, 0.5, 0);
            _cantAxis = CreateCantAxis(AxisPosition.Top, 0, 0.5);

            _hRefAxis = CreateLeftRightCategoryAxis(0.55, 0.75, AxisKeyH);
            _pRefAxis = CreateLeftRightCategoryAxis(0.8, 1.0, AxisKeyP);
            var hRefAxisTop = CreateTopCategoryAxis(0.55, 0.75, "⭹", "⭸");
            var pRefAxisTop = CreateTopCategoryAxis(0.8, 1.0, "⭰", "⭲");

            Axes.Clear();
            Axes.Add(_hRefAxis);
            Axes.Add(_pRefAxis);
            Axes.Add(_curvatureAxis);
            Axes.Add(_cantAxis);
            Axes.Add(_chainageAxis);
            Axes.Add(hRefAxisTop);
            Axes.Add(pRefAxisTop);

            _seriesCurvature = CreateCurvatureSeries();
            _seriesCant = CreateCantSeries();
            _heightRefSeries = CreateLeftRightSeries(AxisKeyH, BrimetoColors.ColorGraph2);
            _positionRefSeries = CreateLeftRightSeries(AxisKeyP, BrimetoColors.ColorGraph3);

            Series.Add(_seriesCurvature);
            Series.Add(_seriesCant);
            Series.Add(_heightRefSeries);
            Series.Add(_positionRefSeries);

            _horizontalCursorAnnotation = CreateHorizontalLineAnnotation();
            _activeReferenceChangeAnnotation = new HeightPositionReferenceChangeAnnotation(_heightRefSeries, _positionRefSeries);
            _addIntervalAnnotation = new AddIntervalHintAnnotation();
            _flipReferenceAnnotation = CreateFlipReferenceButtonAnnotation("⮂", "⮀");

            PlotAreaBorderThickness = new OxyThickness(0);
            PlotAreaBorderColor = OxyColors.Transparent;
            Legends.Add(new Legend { LegendPosition = LegendPosition.TopLeft });

            _seriesCurvature.Title = Localizer.Get("Common/Curvature");
            _seriesCant.Title = Localizer.Get("Common/Cant");

            // Goes through the property setter, so the cant axis is hidden together with its
            // series.
            IsCantSeriesVisible = false;
        }

        /// <summary>
        /// Both values are read once per UpdatePlotData: the chord length for the curvature
        /// estimate and the station step of the sampling. A change shows only after the next
        /// UpdatePlotAsync.
        /// </summary>
        public double ChordLength { get; set; } = 10;
        public double Resolution { get; set; } = 1;
        /// <summary>
        /// True only when both sides occur in the height series; for example, X values 0, 1, 0 give
        /// two distinct values. A series lying wholly on one side reports false, however many
        /// points it has.
        /// </summary>
        public bool HasAnyHeighReferenceChange => _heightRefSeries.Points.DistinctBy(p => p.X).Count() > 1;
        public bool HasAnyPositionReferenceChange => _positionRefSeries.Points.DistinctBy(p => p.X).Count() > 1;

        public bool IsCantSeriesVisible
        {
            get => _seriesCant.IsVisible;
            set
            {
                _seriesCant.IsVisible = value;
                _cantAxis.IsAxisVisible = value;
                InvalidatePlot(false);
            }
        }

        public double ExtraCurvatureGridLineValue
        {
            get => _extraCurvatureGridLineValue;
            set
            {
                _extraCurvatureGridLineValue = value;

                // NaN, infinity, zero or a negative value clears all extra gridlines, including
                // the zero line made by CreateCurvatureAxis. A value of 0.004 draws dashed lines
                // at -0.004 and 0.004.
                if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0)
                {
                    _curvatureAxis.ExtraGridlines = null;
                }
                else
                {
                    _curvatureAxis.ExtraGridlines = [-value, value];
                }

                InvalidatePlot(false);
            }
        }

        /// <summary>
        /// Samples the track and rebuilds all series on a thread-pool thread. After the await it
        /// requests a full redraw with a data update. The axes and point lists are written on that
        /// worker thread while the await is pending.
        /// </summary>
        public async ValueTask UpdatePlotAsync(BSplineTrack track)
        {
            await Task.Run(() =>
            {
                lock (SyncRoot)
                {
                    UpdatePlotData(track);
                }
            });

            InvalidatePlot(true);
        }

        /// <summary>
        /// Lazy iterator: the missing-track InvalidOperationException is raised on the first
        /// MoveNext, not at the call. Each station where either series has a point, except the end
        /// station, yields the sides both series hold there. A change in one reference therefore
        /// repeats the current side of the other.
        /// </summary>
        public IEnumerable<LocalReferenceRailInfo> EnumerateModifiedRefRailChanges()
        {
            if (_chainageAxis?.Track is not { } track)
            {
                throw new InvalidOperationException();
            }

            var pointsH = _heightRefSeries.Points;
            var pointsP = _positionRefSeries.Points;

            // End-station points only close the last interval and are not changes, so the filter
            // below InternalEndStation leaves them out.
            var stations = pointsH.Select(s => s.Y).Concat(pointsP.Select(s => s.Y))
                .Where(y => y < track.InternalEndStation)
                .OrderBy(y => y).Distinct().ToList();

            foreach (var station in stations)
            {
                // Finds the point at or before the station. An exact match is used directly;
                // otherwise the complement of the insertion index minus one gives the preceding
                // point, clamped to 0. For example, P points at stations 0 and 500 with station
                // 100 give ~idx 1, so index 0 and its side are used.
                var idxH = pointsH.BinarySearch(station, dp => dp.Y);
                var idxP = pointsP.BinarySearch(station, dp => dp.Y);
                idxH = idxH >= 0
                    ? idxH
                    : Math.Max(0, ~idxH - 1);
                idxP = idxP >= 0
                    ? idxP
                    : Math.Max(0, ~idxP - 1);

                var leftH = pointsH[idxH].X;
                var leftP = pointsP[idxP].X;

                var paramLocation = track.EvaluateAtInternalStation(station).ParametricSplineLocation;
                var sdl = ValueToSide(leftH);
                var sdr = ValueToSide(leftP);

                yield return new LocalReferenceRailInfo(paramLocation, sdl, sdr);
            }
        }

        /// <summary>
        /// Replaces both reference series with one point per item, in list order, at the item's
        /// internal station. It then closes each series at the end station with the last side and
        /// consolidates. An empty list is rejected because the closing step reads the last point,
        /// and a track must already have been set by UpdatePlotAsync.
        /// </summary>
        public void UpdateHeightAndPositionReferences(List<LocalReferenceRailInfo> items)
        {
            ArgumentNullException.ThrowIfNull(items, nameof(items));

            if (items.Count == 0)
            {
                throw new ArgumentException(items.Count.ToString(), nameof(items));
            }

            var track = _chainageAxis.Track ?? throw new InvalidOperationException();

            var pointsH = _heightRefSeries.Points;
            var pointsP = _positionRefSeries.Points;

            pointsH.Clear();
            pointsP.Clear();

            foreach (var item in items)
            {
                var station = GetValidInternalStation(item, track);
                pointsH.Add(new DataPoint(SideToValue(item.HeightReferenceRail), station));
                pointsP.Add(new DataPoint(SideToValue(item.PositionReferenceRail), station));
            }

            var lastPointH = pointsH[pointsH.Count - 1];
            var lastPointP = pointsP[pointsP.Count - 1];
            var endStation = track.InternalEndStation;

            // Skipped when the last item already lies at the end station, where another closing
            // point would duplicate it.
            if (lastPointH.Y < endStation)
            {
                pointsH.Add(new DataPoint(lastPointH.X, endStation));
            }

            if (lastPointP.Y < endStation)
            {
                pointsP.Add(new DataPoint(lastPointP.X, endStation));
            }

            // Merges items that map to stations within 0.01 of each other, such as several
            // locations clamped to the begin or end station. It also drops consecutive points on
            // the same side.
            ConsolidateDuplicateValues(pointsH);
            ConsolidateDuplicateValues(pointsP);
            InvalidatePlot(true);
        }

        /// <summary>
        /// Maps an item's parametric location to an internal station. Local stations outside the
        /// track clamp to the internal begin or end station; all others are found by projecting the
        /// track centre point onto the chainage line.
        /// </summary>
        private static double GetValidInternalStation(LocalReferenceRailInfo item, BSplineTrack track)
        {
            var localTrackInfo = track.LocalTrack.EvaluateAtParametric(item.ParametricLocation);

            if (localTrackInfo.LocalStation < track.LocalBeginStation)
            {
                return track.InternalBeginStation;
            }

            if (localTrackInfo.LocalStation > track.LocalEndStation)
            {
                return track.InternalEndStation;
            }

            track.ChainageLine.ProjectToChainage(localTrackInfo.TrackCenter, true, out var internalStation);
            return internalStation;
        }

        /// <summary>
        /// Sampling runs from the begin station to the end station in steps of Resolution.
        /// Curvature is estimated with a chord of ChordLength at each sample's local station, and
        /// cant is signed. Axis limits are set to ±1.05 times the largest absolute value, as both
        /// current and absolute bounds, so the view cannot move past them.
        /// </summary>
        private void UpdatePlotData(BSplineTrack track)
        {
            _chainageAxis.Track = track;

            var pointsCurvature = _seriesCurvature.Points;
            var pointsCant = _seriesCant.Points;
            var pointsHRef = _heightRefSeries.Points;
            var pointsPRef = _positionRefSeries.Points;

            pointsCurvature.Clear();
            pointsCant.Clear();
            pointsHRef.Clear();
            pointsPRef.Clear();

            // The track is assigned and the series are cleared before this check, so a null track
            // leaves an empty plot and a chainage axis without a track.
            if (track is null)
            {
                return;
            }

            // Starting maxCurv at 1e-3 keeps the curvature axis at least ±0.00105 wide on a
            // straight track.
            var minScaleValue = 1e-3;
            var minStation = track.InternalBeginStation;
            var maxStation = track.InternalEndStation;
            var chordLength = ChordLength;
            var resolution = Resolution;
            var localTrack = track.LocalTrack;
            double maxCurv = minScaleValue, maxCant = 0;

            foreach (var internalStation in DoubleRange.Uniform(minStation, maxStation, resolution))
            {
                var trackInfo = track.EvaluateAtInternalStation(internalStation);
                var curvature = localTrack.EstimateCurvatureAtLocalChainage(trackInfo.LocalStation, chordLength);
                var cant = trackInfo.GetSignedCant();
                pointsCurvature.Add(new DataPoint(curvature, internalStation));
                pointsCant.Add(new DataPoint(cant, internalStation));

                maxCurv = Math.Max(maxCurv, Math.Abs(curvature));
                maxCant = Math.Max(maxCant, Math.Abs(cant));
            }

            _curvatureAxis.AbsoluteMaximum = 1.05 * maxCurv;
            _curvatureAxis.AbsoluteMinimum = -1.05 * maxCurv;
            _curvatureAxis.Maximum = 1.05 * maxCurv;
            _curvatureAxis.Minimum = -1.05 * maxCurv;

            _cantAxis.AbsoluteMaximum = 1.05 * maxCant;
            _cantAxis.AbsoluteMinimum = -1.05 * maxCant;
            _cantAxis.Maximum = 1.05 * maxCant;
            _cantAxis.Minimum = -1.05 * maxCant;

            // Each change becomes one point in each series, so both lists have the same length and
            // the same stations until they are edited.
            foreach (var item in track.EnumerateReferenceRailChanges())
            {
                var left = SideToValue(item.HeightReferenceRail);
                var right = SideToValue(item.PositionReferenceRail);

                pointsHRef.Add(new DataPoint(left, item.InternalStation));
                pointsPRef.Add(new DataPoint(right, item.InternalStation));
            }

            // With no recorded changes, each series holds one interval over the whole track, using
            // the sides the track reports at its begin station.
            if (pointsHRef.Count == 0)
            {
                var paramInfo = track.EvaluateAtInternalStation(minStation);
                var heightSide = SideToValue(paramInfo.HeightReferenceRail);
                var positionSide = SideToValue(paramInfo.PositionReferenceRail);

                pointsHRef.Add(new DataPoint(heightSide, minStation));
                pointsHRef.Add(new DataPoint(heightSide, maxStation));

                pointsPRef.Add(new DataPoint(positionSide, minStation));
                pointsPRef.Add(new DataPoint(positionSide, maxStation));
            }
            else
            {
                // The end-station point repeats the last side so the step series draws the final
                // interval to the end of the track.
                var lastPointH = pointsHRef[pointsHRef.Count - 1];
                var lastPointP = pointsPRef[pointsPRef.Count - 1];

                pointsHRef.Add(new DataPoint(lastPointH.X, maxStation));
                pointsPRef.Add(new DataPoint(lastPointP.X, maxStation));

                ConsolidateDuplicateValues(pointsHRef);
                ConsolidateDuplicateValues(pointsPRef);
            }
        }

        /// <summary>
        /// Runs on a click inside a strip away from existing change points. It finds the interval
        /// under the pointer with an interpolated hit. It then inserts a point with the opposite
        /// side at the pointer station, followed by a point with the original side at the station
        /// one pixel away. The second point becomes the active hit, so the drag manipulator added
        /// by the caller moves it. Example: points (0,0),(0,500) with hit index 0.4 become
        /// (0,0),(1,s),(0,s'),(0,500). An empty series gives no hit, and nothing is inserted.
        /// </summary>
        private bool InsertRefChangeIntervalAndUpdateAnnotation(OxyMouseDownEventArgs args, Axis xAxis)
        {
            var screenPos = args.Position;
            var station = _chainageAxis.InverseTransform(screenPos.Y);
            var stationBefore = _chainageAxis.InverseTransform(screenPos.Y - 1);

            var series = xAxis.Key switch
            {
                AxisKeyH => _heightRefSeries,
                AxisKeyP => _positionRefSeries,
                _ => throw new InvalidOperationException(xAxis.Key)
            };

            var hitTestResult = series.GetNearestPoint(screenPos, true);
            if (hitTestResult is null)
            {
                return false;
            }

            var xCenter = hitTestResult.DataPoint.X;
            var xSide = ValueToSide(xCenter);
            var xOpposite = xSide.Opposite();
            // Snaps the interpolated X, which can lie between 0 and 1, back to an exact category
            // value.
            xCenter = SideToValue(xSide);
            var xOpp = SideToValue(xOpposite);
            var points = series.Points;
            var nextIdx = (int)Math.Ceiling(hitTestResult.Index);
            points.Insert(nextIdx, new DataPoint(xOpp, station));
            points.Insert(nextIdx + 1, new DataPoint(xCenter, stationBefore));
            hitTestResult.Index = nextIdx + 1;
            hitTestResult.DataPoint = points[nextIdx + 1];
            hitTestResult.Text = null;

            if (xAxis.Key == AxisKeyH)
            {
                _activeReferenceChangeAnnotation.UpdateOnMouseMove(hitTestResult, null);
            }
            else
            {
                _activeReferenceChangeAnnotation.UpdateOnMouseMove(null, hitTestResult);
            }

            return true;
        }

        /// <summary>
        /// The floor of the hit index is the point that starts the interval under the button, so
        /// only that point's side is flipped. Consolidation then removes the points this makes
        /// redundant: (0,0),(1,100),(0,200),(0,500) flipped at index 1 becomes (0,0),(0,500).
        /// </summary>
        private static void FlipReferenceInterval(TrackerHitResult hit)
        {
            var section = (int)Math.Floor(hit.Index);
            var points = ((LineSeries)hit.Series).Points;
            var p = points[section];
            var side = ValueToSide(p.X);
            var oppSide = side.Opposite();
            points[section] = new DataPoint(SideToValue(oppSide), p.Y);
            ConsolidateDuplicateValues(points);
        }

        /// <summary>
        /// Returns the number of points removed. A pair closer than 0.01 in station is a
        /// zero-length interval. At the start, the first station is kept with the second point's
        /// side; at the end, the last station is kept with the previous point's side; elsewhere
        /// both points go. So dragging a change onto its neighbour deletes that interval. A point
        /// with the same side as its predecessor is dropped unless it is the closing point.
        /// Example: (0,0),(1,100),(0,100.005),(0,500) becomes (0,0),(0,500) and returns 2.
        /// </summary>
        internal static int ConsolidateDuplicateValues(List<DataPoint> points)
        {
            static bool valuesEqual(DataPoint p, DataPoint q) => Math.Abs(p.Y - q.Y) < 0.01;

            var count = 0;
            var n = points.Count - 1;
            //start from the end because we delete items from the list
            for (int i = n; i > 0; --i)
            {
                var cur = points[i];
                var prev = points[i - 1];
                if (valuesEqual(cur, prev))
                {
                    if ((i - 1) == 0)
                    {
                        //special case: keep the first entry, but change the Y value of the second one to the value of the first entry
                        var keptPoint = points[0];
                        var removedPoint = points[1];
                        points[0] = new DataPoint(removedPoint.X, keptPoint.Y);
                        points.RemoveAt(1);
                        ++count;
                        --n;
                    }
                    else if (i == n)
                    {
                        //special case, keep the last entry, but change the Y value of the second one to the value of the last entry
                        var keptPoint = points[n];
                        var removedPoint = points[n - 1];
                        points[n] = new DataPoint(removedPoint.X, keptPoint.Y);
                        points.RemoveAt(n - 1);
                        ++count;
                        --n;
                    }
                    else
                    {
                        points.RemoveRange(i - 1, 2);
                        count += 2;
                        n -= 2;
                        // Together with the loop's own decrement, this moves i two places down,
                        // past the removed pair.
                        --i;
                    }
                }
                else if (prev.X.Equals(cur.X) && i < n)
                {
                    points.RemoveAt(i);
                    ++count;
                    --n;
                }
            }

            return count;
        }

        /// <summary>
        /// The four overlay annotations belong to the model only while the pointer is over the
        /// plot. HandleMouseLeave removes the same instances, so no hint stays drawn after the
        /// pointer leaves.
        /// </summary>
        internal bool HandleMouseEnter(IView view, OxyMouseEventArgs args)
        {
            Annotations.Add(_horizontalCursorAnnotation);
            Annotations.Add(_activeReferenceChangeAnnotation);
            Annotations.Add(_addIntervalAnnotation);
            Annotations.Add(_flipReferenceAnnotation);
            InvalidatePlot(false);
            return true;
        }

        internal bool HandleMouseLeave(IView view, OxyMouseEventArgs args)
        {
            Annotations.Remove(_flipReferenceAnnotation);
            Annotations.Remove(_addIntervalAnnotation);
            Annotations.Remove(_activeReferenceChangeAnnotation);
            Annotations.Remove(_horizontalCursorAnnotation);
            InvalidatePlot(false);
            return true;
        }

        /// <summary>
        /// Left clicks are handled in priority order. A focused flip button flips its interval, and
        /// a highlighted existing change starts a drag. Any other point in a strip inserts a new
        /// interval and starts dragging its new change point. Every path returns false.
        /// </summary>
        internal bool HandleMouseDown(IView view, OxyMouseDownEventArgs args)
        {
            if (args.ChangedButton != OxyMouseButton.Left)
            {
                return false;
            }

            if (_flipReferenceAnnotation.IsFocused)
            {
                FlipReferenceInterval(_flipReferenceAnnotation.TrackerHit);
                _flipReferenceAnnotation.Disable();
                InvalidatePlot(true);
            }
            else if (_activeReferenceChangeAnnotation.IsRefChangeActive)
            {
                var manip = new HeightPositionReferenceMouseManipulator(PlotView, _activeReferenceChangeAnnotation);
                view.ActualController.AddMouseManipulator(view, manip, args);
                // Runs the move logic in manipulator mode straight away, so the cursor and hint
                // annotations switch to the drag state before the first move event.
                HandleMouseMove(view, args, isManipulatorActive: true);
            }
            else if (IsMouseInsideHeightOrPositionRefPlot(args, out var xAxis) && InsertRefChangeIntervalAndUpdateAnnotation(args, xAxis))
            {
                var manip2 = new HeightPositionReferenceMouseManipulator(PlotView, _activeReferenceChangeAnnotation);
                view.ActualController.AddMouseManipulator(view, manip2, args);
                _addIntervalAnnotation.Disable();
                _flipReferenceAnnotation.Disable();
                InvalidatePlot(true);
            }

            return false;
        }

        /// <summary>
        /// Moves the chainage cursor line to the pointer. In a strip, it then updates the hover
        /// state in this priority: active drag, focused flip button, highlighted change point, and
        /// otherwise the add-interval hint plus the flip button. Outside the strips all hover
        /// annotations are disabled.
        /// </summary>
        internal bool HandleMouseMove(IView view, OxyMouseEventArgs args, bool isManipulatorActive)
        {
            var cursorY = _chainageAxis.InverseTransform(args.Position.Y);
            _horizontalCursorAnnotation.Y = cursorY;

            if (IsMouseInsideHeightOrPositionRefPlot(args, out var xAxis))
            {
                _addIntervalAnnotation.XAxisKey = xAxis.Key;
                _flipReferenceAnnotation.XAxisKey = xAxis.Key;
                // Focus is judged against the button's previous position, before
                // EnableFlipReferenceButton moves it further down.
                _flipReferenceAnnotation.IsFocused = _flipReferenceAnnotation.Contains(args.Position);
                var (hitH, hitP) = HitTest(args, xAxis);
                _activeReferenceChangeAnnotation.UpdateOnMouseMove(hitH, hitP);

                if (isManipulatorActive)
                {
                    PlotView.SetCursorType(CursorType.Pan);
                    _addIntervalAnnotation.Disable();
                    _flipReferenceAnnotation.Disable();
                }
                else if (_flipReferenceAnnotation.IsFocused)
                {
                    PlotView.SetCursorType(CursorType.Default);
                    _addIntervalAnnotation.Disable();
                }
                else if (_activeReferenceChangeAnnotation.IsRefChangeActive)
                {
                    PlotView.SetCursorType(CursorType.Pan);
                    _addIntervalAnnotation.Disable();
                    EnableFlipReferenceButton(args, xAxis);
                }
                else
                {
                    PlotView.SetCursorType(CursorType.Pan);
                    _addIntervalAnnotation.Position = GetAddIntervalAnnotationPosition(args, xAxis);
                    _addIntervalAnnotation.UpdateFocusOnMouseMove(args);
                    EnableFlipReferenceButton(args, xAxis);
                }
            }
            else
            {
                PlotView.SetCursorType(CursorType.Default);
                _activeReferenceChangeAnnotation.Disable();
                _addIntervalAnnotation.Disable();
                _flipReferenceAnnotation.Disable();
            }

            InvalidatePlot(false);
            return false;
        }

        /// <summary>
        /// Runs before each update, so when a series' IsVisible changes elsewhere, its axis follows
        /// on the next redraw.
        /// </summary>
        protected override void OnUpdating()
        {
            _cantAxis.IsAxisVisible = _seriesCant.IsVisible;
            _curvatureAxis.IsAxisVisible = _seriesCurvature.IsVisible;
        }

        /// <summary>
        /// The pointer counts as inside only where the chainage axis is the Y axis and one of the
        /// two bottom strip axes is the X axis; the keyless top axes never qualify.
        /// </summary>
        private bool IsMouseInsideHeightOrPositionRefPlot(OxyMouseEventArgs args, out Axis xAxis)
        {
            GetAxesFromPoint(args.Position, out xAxis, out var yAxis);
            return yAxis == _chainageAxis && (xAxis == _hRefAxis || xAxis == _pRefAxis);
        }

        private (TrackerHitResult? hitH, TrackerHitResult? hitP) HitTest(OxyMouseEventArgs args, Axis xAxis)
        {
            switch (xAxis.Key)
            {
                case AxisKeyH:
                    return (hitH: HitTest(args, _heightRefSeries), hitP: null);
                case AxisKeyP:
                    return (hitH: null, hitP: HitTest(args, _positionRefSeries));
                default:
                    return default;
            }
        }

        /// <summary>
        /// Uses the nearest actual point, not an interpolated one. The first and last points mark
        /// the track's begin and end; they are never returned and so cannot be dragged. Any other
        /// point is returned only when it lies within ExistingRefChangeHighlightDistanceThresholdPx
        /// pixels of the pointer vertically.
        /// </summary>
        private static TrackerHitResult? HitTest(OxyMouseEventArgs args, LineSeries series)
        {
            var screenPos = args.Position;
            var hitP = series.GetNearestPoint(screenPos, false);
            var n = series.Points.Count;

            if (hitP is null || hitP.Index <= 0 || hitP.Index >= n - 1)
            {
                return null;
            }

            var hitPos = hitP.Position;

            if (Math.Abs(screenPos.Y - hitPos.Y) > ExistingRefChangeHighlightDistanceThresholdPx)
            {
                return null;
            }

            return hitP;
        }

        /// <summary>
        /// Puts the hint at the pointer station, on the side opposite the interval under the
        /// pointer, which is the side a click would insert.
        /// </summary>
        private DataPoint GetAddIntervalAnnotationPosition(OxyMouseEventArgs args, Axis xAxis)
        {
            var hitTest = xAxis.Key == AxisKeyH
                ? _heightRefSeries.GetNearestPoint(args.Position, true)
                : _positionRefSeries.GetNearestPoint(args.Position, true);

            var station = _chainageAxis.InverseTransform(args.Position.Y);
            if (hitTest is null)
            {
                return DataPoint.Undefined;
            }

            return new DataPoint(SideToValue(ValueToSide(hitTest.DataPoint.X).Opposite()), station);
        }

        /// <summary>
        /// Centres the flip button on the interval under the pointer, on that interval's side. The
        /// interval bounds are clipped to the visible chainage range before averaging, so an
        /// interval 100..900 seen through a range of 0..400 gives 0.5*100+0.5*400 = 250. With fewer
        /// than two points, or a hit on the last point, the button keeps its previous position.
        /// </summary>
        private void EnableFlipReferenceButton(OxyMouseEventArgs args, Axis xAxis)
        {
            var series = xAxis?.Key switch
            {
                AxisKeyH => _heightRefSeries,
                AxisKeyP => _positionRefSeries,
                _ => throw new InvalidOperationException()
            };

            var points = series.Points;
            var hit = series.GetNearestPoint(args.Position, true);
            if (hit is null)
            {
                return;
            }

            var idx0 = (int)Math.Floor(hit.Index);
            var idx1 = Math.Min(idx0 + 1, points.Count - 1);

            if (idx0 == idx1 || points.Count <= 1)
            {
                return;
            }

            var station = 0.5 * Math.Max(points[idx0].Y, _chainageAxis.ActualMinimum) + 0.5 * Math.Min(points[idx1].Y, _chainageAxis.ActualMaximum);
            var side = ValueToSide(hit.DataPoint.X);
            _flipReferenceAnnotation.Position = new DataPoint(SideToValue(side), station);
            _flipReferenceAnnotation.TrackerHit = hit;
        }

        internal static double SideToValue(Side side)
        {
            return side == Side.Right ? CategoryRightX : CategoryLeftX;
        }

        /// <summary>
        /// Values above 0.5 read as right and all others as left. NaN fails both comparisons and
        /// reaches the exception.
        /// </summary>
        internal static Side ValueToSide(double value)
        {
            return value switch
            {
                > CategorySplitX => Side.Right,
                <= CategorySplitX => Side.Left,
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, value.ToString(CultureInfo.InvariantCulture))
            };
        }
    }
}
