/*
 * Builds and feeds two OxyPlot models for a live track-following display. One is a stacked chart
 * of confidence, gauge and cant plotted against result index. The other is a top-down plan of the
 * left and right rail points. Each Update call appends one result's values to five bounded queues
 * that the series read directly as ItemsSource, trims them, and then recomputes the axis ranges so
 * that the chart scrolls with the newest results and the plan follows the current track position.
 * Values are converted into the user's small or large distance display units as they are stored,
 * so axes, reference gauge and data always share units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.DetectionDialog
{
    public partial class AutomaticDetectionPlotModel
    {
        private readonly UnitDisplayStyle _largeUnitDisplayStyle;
        private readonly UnitDisplayStyle _smallUnitDisplayStyle;
        /// <summary>
        /// Equals maxItemsToPlot × stepSize in scan units, not display units; it is the width of
        /// the plan view's x window, so the plan covers about as much track as the chart shows
        /// results.
        /// </summary>
        private readonly double _visibleLength;

        /// <summary>
        /// The oldest point is at the head. Each queue is a series' ItemsSource, so enqueueing and
        /// dequeueing change what is drawn at the next invalidate. Every Update adds one entry to
        /// all five queues and trims them together, so they always hold the same count.
        /// </summary>
        private readonly Queue<DataPoint> _dataConfidence = new Queue<DataPoint>();
        private readonly Queue<DataPoint> _dataCant = new Queue<DataPoint>();
        private readonly Queue<DataPoint> _dataGauge = new Queue<DataPoint>();
        private readonly Queue<DataPoint> _dataLeftRail = new Queue<DataPoint>();
        private readonly Queue<DataPoint> _dataRightRail = new Queue<DataPoint>();

        /// <summary>
        /// A hidden x axis carrying the result index, shared by all three chart series; its range
        /// is reset on every Update so the window scrolls.
        /// </summary>
        private readonly LinearAxis _graphXAxis;
        private readonly LinearAxis _graphY1Axis;
        private readonly LinearAxis _graphY2Axis;
        private readonly LinearAxis _graphY3Axis;

        private readonly LinearAxis _trackXAxis;
        private readonly LinearAxis _trackYAxis;

        private readonly ArrowAnnotation _trackEndAnnotation;

        public AutomaticDetectionPlotModel(double referenceGauge, double confidenceThreshold, int maxItemsToPlot, double stepSize)
        {
            // maxItemsToPlot bounds the queues and the chart window; stepSize must be positive
            // because it scales the plan window.
            if (maxItemsToPlot < 1)
                throw new ArgumentOutOfRangeException(nameof(maxItemsToPlot));

            if (stepSize <= 0.0d)
                throw new ArgumentOutOfRangeException(nameof(stepSize), "invalid step size " + stepSize);

            _largeUnitDisplayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LargeDistance);
            _smallUnitDisplayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.SmallDistance);

            // Converted with the same small-unit factor Update applies to gauge values, so the
            // reference gridline, the colour limit and the axis centre compare directly with the
            // plotted gauge.
            ReferenceGauge = referenceGauge * _smallUnitDisplayStyle.Unit.ConversionFactor();
            MaxItemsToPlot = maxItemsToPlot;
            // Example: 25 items at step 3.0 give a 75-unit plan window.
            _visibleLength = maxItemsToPlot * stepSize;

            _graphXAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Key = "gx",
                Selectable = false,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AxislineStyle = LineStyle.Solid,
                TickStyle = TickStyle.None,
                IsAxisVisible = false,
                LabelFormatter = d => string.Empty
            };

            // The three value axes split the plot height: confidence in the top 70–100%, gauge in
            // 35–65%, cant in 0–30%. The gaps keep the bands apart. The fixed minimum at the
            // automation threshold means confidence below it falls outside the band.
            _graphY1Axis = new LinearAxis
            {
                Position = AxisPosition.Left,
                StartPosition = 0.7d,
                EndPosition = 1.0d,
                Key = "gy1",
                Unit = "%",
                Title = Localizer.Get("TrackDetectorTool/Confidence"),
                Selectable = false,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColors.WhiteSmoke,
                AbsoluteMinimum = 0.0d,
                Minimum = confidenceThreshold*100.0d,
                Maximum = 100.0d,
                AbsoluteMaximum = 100.0d,
                IntervalLength = 20
            };

            var s1 = new LineSeries
            {
                XAxisKey = _graphXAxis.Key,
                YAxisKey = _graphY1Axis.Key,
                Color = BrimetoColors.ColorBrimetoBlueLight,
                Selectable = false,
                Decimator = Decimator.Decimate,
                ItemsSource = _dataConfidence
            };

            // The range is recomputed on each Update to stay centred on ReferenceGauge; the dashed
            // extra gridline marks the reference itself.
            _graphY2Axis = new LinearAxis
            {
                Position = AxisPosition.Left,
                StartPosition = 0.35d,
                EndPosition = 0.65d,
                Key = "gy2",
                Unit = _smallUnitDisplayStyle.Unit.Symbol(),
                Title = Localizer.Get("Common/Gauge"),
                Selectable = false,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColors.WhiteSmoke,
                ExtraGridlines = new[] { ReferenceGauge },
                ExtraGridlineStyle = LineStyle.Dash,
                ExtraGridlineColor = BrimetoColors.ColorBrimetoSteelGray,
                IntervalLength = 20
            };

            // TwoColorLineSeries switches colour at Limit, so gauge above and below the reference
            // draw in different blues.
            var s2 = new TwoColorLineSeries
            {
                XAxisKey = _graphXAxis.Key,
                YAxisKey = _graphY2Axis.Key,
                Color = BrimetoColors.ColorBrimetoBlueLight,
                Limit = ReferenceGauge,
                Color2 = BrimetoColors.ColorBrimetoBlue,
                Selectable = false,
                Decimator = Decimator.Decimate,
                ItemsSource = _dataGauge
            };

            _graphY3Axis = new LinearAxis
            {
                Position = AxisPosition.Left,
                StartPosition = 0.0d,
                EndPosition = 0.3d,
                Key = "gy3",
                Unit = _smallUnitDisplayStyle.Unit.Symbol(),
                Title = Localizer.Get("Common/Cant"),
                Selectable = false,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColors.WhiteSmoke,
                IntervalLength = 20
            };

            // With the limit at zero, the line colour shows the sign of the cant.
            var s3 = new TwoColorLineSeries
            {
                XAxisKey = _graphXAxis.Key,
                YAxisKey = _graphY3Axis.Key,
                Color = BrimetoColors.ColorBrimetoBlueLight,
                Limit = 0.0d,
                Color2 = BrimetoColors.ColorBrimetoBlue,
                Selectable = false,
                Decimator = Decimator.Decimate,
                ItemsSource = _dataCant
            };

            // The plan axes are hidden because only the rail shape matters. The x range is pinned
            // in UpdateTrackAxisRange, and the y axis is left to the plot.
            _trackXAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Key = "tx",
                Selectable = false,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IsAxisVisible = false
            };

            _trackYAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Key = "ty",
                Selectable = false,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                IsAxisVisible = false
            };

            var t1 = new LineSeries
            {
                XAxisKey = _trackXAxis.Key,
                YAxisKey = _trackYAxis.Key,
                Color = BrimetoColors.ColorBrimetoBlue,
                Selectable = false,
                Decimator = Decimator.Decimate,
                ItemsSource = _dataLeftRail
            };

            var t2 = new LineSeries
            {
                XAxisKey = _trackXAxis.Key,
                YAxisKey = _trackYAxis.Key,
                Color = BrimetoColors.ColorBrimetoBlue,
                Selectable = false,
                Decimator = Decimator.Decimate,
                ItemsSource = _dataRightRail
            };

            _trackEndAnnotation = new ArrowAnnotation
            {
                Color = BrimetoColors.ColorBrimetoYellow,
                TextColor = BrimetoColors.ColorBrimetoBlue,
                Layer = AnnotationLayer.AboveSeries,
                Selectable = false,
                XAxisKey = _trackXAxis.Key,
                YAxisKey = _trackYAxis.Key,
                HeadWidth = 3.0d,
                HeadLength = 6.0d,
                TextHorizontalAlignment = HorizontalAlignment.Center,
                TextVerticalAlignment = VerticalAlignment.Middle
            };

            GraphPlotModel = new PlotModel
            {
                Axes =
                {
                    _graphXAxis,
                    _graphY1Axis,
                    _graphY2Axis,
                    _graphY3Axis,
                },
                Series =
                {
                    s1,
                    s2,
                    s3
                },
                PlotAreaBorderThickness = new OxyThickness(0.0d)
            };

            // Cartesian keeps equal scale on both axes, so with only the x range fixed, the y
            // extent follows the view's aspect ratio and the rail geometry is not distorted.
            TrackPlotModel = new PlotModel
            {
                PlotType = PlotType.Cartesian,
                Axes =
                {
                    _trackXAxis,
                    _trackYAxis
                },
                Series =
                {
                    t1,
                    t2
                },
                Annotations =
                {
                    _trackEndAnnotation
                }
            };
        }

        public double ReferenceGauge { get; }
        public PlotModel GraphPlotModel { get; }
        public PlotModel TrackPlotModel { get; }
        public int MaxItemsToPlot { get; }
        /// <summary>
        /// Counts every accepted Update since construction, not the points currently retained, and
        /// supplies the x value of the next chart point.
        /// </summary>
        public int ItemCount { get; private set; }

        public void Update(DetectionResult result)
        {
            if (result == null)
                throw new ArgumentNullException();

            var trackData = result.LocalTrackData;

            // Results without local track data are skipped entirely: nothing is enqueued and
            // ItemCount does not advance, so the x indices stay consecutive.
            if (trackData == null)
                return;

            double factorUsed = _smallUnitDisplayStyle.Unit.ConversionFactor();
            double factorLargeUnit = _largeUnitDisplayStyle.Unit.ConversionFactor();

            // Post-increment: the first point gets index 0, and ItemCount afterwards equals the
            // number of points ever added.
            double itemIndex = ItemCount++;

            // Confidence is stored as a fraction and scaled to percent to match the 0–100 axis.
            _dataConfidence.Enqueue(new DataPoint(itemIndex, result.Confidence * 100.0d));
            _dataCant.Enqueue(new DataPoint(itemIndex, trackData.SignedCant * factorUsed));
            _dataGauge.Enqueue(new DataPoint(itemIndex, trackData.Gauge * factorUsed));
            // The plan drops Z and keeps X and Y in large display units.
            _dataLeftRail.Enqueue(ToCartesian(trackData.LeftRail, factorLargeUnit));
            _dataRightRail.Enqueue(ToCartesian(trackData.RightRail, factorLargeUnit));

            UpdateTrackArrowAnnotation(result.LocalTrackData.LocalChainageEstimate, trackData);

            // Trimming runs after all five enqueues so the queues stay the same length. Because
            // EnsureQueueSize removes while Count > MaxItemsToPlot, each queue holds at most
            // MaxItemsToPlot points after an update.
            EnsureQueueSize(_dataConfidence, _dataCant, _dataGauge, _dataLeftRail, _dataRightRail);

            // The ranges are derived after trimming because they read only the points still
            // retained.
            UpdateGraphXAxisRange();
            UpdateGaugeAxisRange();
            UpdateCantAxisRange();

            UpdateTrackAxisRange(trackData.TrackCenter, trackData.CoordinateSystemForward);

            // Passing true makes the series re-read their ItemsSource queues rather than reuse
            // cached points.
            GraphPlotModel.InvalidatePlot(true);
            TrackPlotModel.InvalidatePlot(true);
        }

        private void UpdateGraphXAxisRange()
        {
            // The window starts at the oldest retained index and spans MaxItemsToPlot slots.
            // Example: after 30 updates with MaxItemsToPlot 25, indices 5–29 remain, so the axis
            // runs from 5 to 29 and the newest point sits at the right edge.
            var minItemIndex = Math.Round(_dataConfidence.Peek().X);
            var maxItemIndex = minItemIndex + MaxItemsToPlot - 1.0d;
            _graphXAxis.Minimum = minItemIndex;
            _graphXAxis.Maximum = maxItemIndex;
        }

        private void UpdateGaugeAxisRange()
        {
            var refGauge = ReferenceGauge;
            // The half-height is the largest deviation from the reference, rounded up to a whole
            // unit and at least 2. Example: reference 1435 with gauges 1433.5 and 1438.2 gives 3.2
            // → 4, so the axis is 1431–1439; a largest deviation of 0.7 gives 1 → 2, so the axis
            // is 1433–1437.
            var max = _dataGauge.Select(s => Math.Abs(s.Y - refGauge)).Max();
            max = Math.Max(Math.Ceiling(max), 2.0d);
            _graphY2Axis.Minimum = refGauge - max;
            _graphY2Axis.Maximum = refGauge + max;
        }

        private void UpdateCantAxisRange()
        {
            // Same rule as the gauge axis, centred on zero: a largest |cant| of 5.3 gives an axis
            // of −6 to 6.
            var max = _dataCant.Select(s => Math.Abs(s.Y)).Max();
            max = Math.Max(Math.Ceiling(max), 2.0d);
            _graphY3Axis.Minimum = -max;
            _graphY3Axis.Maximum = max;
        }

        private void UpdateTrackAxisRange(Point3D current, Vector3D direction)
        {
            // The window reaches 10% of the visible length ahead of the current point and 90%
            // behind it, so its centre lies 0.4 × length behind. Example: length 75, direction
            // (1,0,0) and current X 100 give start 107.5, end 32.5 and centre 70, so x runs
            // 32.5–107.5 with the current point near the right edge.
            var start = current + 0.1d*_visibleLength*direction;
            var end = current - 0.9d*_visibleLength*direction;
            var center = (start + end)/2.0d;

            var factor = _largeUnitDisplayStyle.Unit.ConversionFactor();
            // The window is computed in scan units and converted afterwards, matching
            // ToCartesian's conversion of the rail points.
            var xMin = (center.X - _visibleLength / 2.0d) * factor;
            var xMax = (center.X + _visibleLength / 2.0d) * factor;

            // Setting the absolute limits as well pins the range, and ResetAllAxes then applies
            // these limits to the displayed axes.
            _trackXAxis.AbsoluteMinimum = _trackXAxis.Minimum = xMin;
            _trackXAxis.AbsoluteMaximum = _trackXAxis.Maximum = xMax;

            TrackPlotModel.ResetAllAxes();
        }

        /// <summary>
        /// Moves the arrow to the current track centre, pointing forward along the track from a
        /// tenth of the visible length behind it, and labels it with the chainage estimate.
        /// </summary>
        private void UpdateTrackArrowAnnotation(double localChainage, LocalTrackData trackData)
        {
            var factor = _largeUnitDisplayStyle.Unit.ConversionFactor();
            var tail = trackData.TrackCenter - 0.1d * _visibleLength * trackData.CoordinateSystemForward;
            _trackEndAnnotation.StartPoint = ToCartesian(tail, factor);
            _trackEndAnnotation.EndPoint = ToCartesian(trackData.TrackCenter, factor);
            _trackEndAnnotation.Text = _largeUnitDisplayStyle.FormatWithUnit(localChainage);
        }

        private static DataPoint ToCartesian(Point3D p, double unitConversionFactor)
        {
            return new DataPoint(p.X * unitConversionFactor, p.Y * unitConversionFactor);
        }

        /// <summary>
        /// All queues are trimmed from the head, so the oldest points go first.
        /// </summary>
        private void EnsureQueueSize<T>(params Queue<T>[] queues)
        {
            var maxCapacity = MaxItemsToPlot;

            foreach (var queue in queues)
            {
                while (queue.Count > maxCapacity)
                {
                    queue.Dequeue();
                }
            }
        }
    }
}
