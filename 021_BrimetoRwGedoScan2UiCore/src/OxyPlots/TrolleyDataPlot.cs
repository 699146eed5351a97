/*
 * Turns a trolley recording into an OxyPlot chart: odometer readings against time on the left
 * axis, synchronisation points as labelled markers, and optionally inclination on a right-hand
 * axis. The constructor builds the model, axes and series once. Each series is bound to one of the
 * point lists held in the fields. UpdatePlot clears those lists and all annotations, shades the
 * time intervals, refills the lists, fits the axis ranges and invalidates the model so the bound
 * series reread their lists. DisplayInclination only switches the inclination axis, series and
 * zero line on or off without reloading data.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.OxyPlots;

using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Intervals;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using LineAnnotation = OxyPlot.Annotations.LineAnnotation;

public partial class TrolleyDataPlot : ViewModelBase
{
    #region Fields
    /// <summary>
    /// Keys that tie each series and the zero line to its vertical axis; series and axes must use
    /// the same string or OxyPlot cannot resolve the axis.
    /// </summary>
    private const string AxisKeyOdometer = "odo-axis";
    private const string AxisKeyInclination = "incl-axis";

    private static readonly OxyColor LowVelocityBackground = OxyColor.Parse("#FDFDFD");
    private static readonly OxyColor ReverseDriveBackground = OxyColor.Parse("#FCFCFC");
    private static readonly OxyColor ScannerOffBackground = OxyColor.Parse("#F5F5F5");
    private static readonly OxyColor EvacPauseBackground = OxyColor.Parse("#FFE8CC");
    private static readonly OxyColor RegionOfInterestBackground = OxyColor.Parse("#44009AD9");

    private static readonly OxyColor SyncColor = OxyColors.Green;
    private static readonly OxyColor EvacPauseOffsetColor = OxyColor.Parse("#ff6e00");
    private static readonly OxyColor DuplicateSyncColor = OxyColor.Parse("#C81922");

    private static readonly OxyColor OdometerForwardColor = OxyColor.Parse("#003F87");
    private static readonly OxyColor OdometerReverseColor = OxyColor.Parse("#FFBE00"); 
    private static readonly OxyColor InclinationColor = OxyColors.DarkViolet;

    private readonly UnitDisplayStyle _largeDistanceDisplayStyle;
    private readonly UnitDisplayStyle _angleDisplayStyle;

    /// <summary>
    /// These lists are the ItemsSource of the series created in the constructor, so they are only
    /// cleared and refilled in place, never replaced, or the series would keep drawing the old
    /// instances.
    /// </summary>
    private readonly List<ScatterPoint> _odometerData = [];
    private readonly List<ScatterPoint> _odometerReverseData = [];
    private readonly List<ScatterPoint> _syncPointsData = [];
    private readonly List<ScatterPoint> _inclData = [];

    private readonly TimeSpanAxis _timeXAxis;
    private readonly LinearAxis _odometerY1Axis;
    private readonly LinearAxis _inclY2Axis;

    private readonly LineAnnotation _inclZeroLine;
    private readonly ScatterSeries _inclSeries;

    /// <summary>
    /// Starts false, so a new plot hides inclination until the property is set.
    /// </summary>
    private bool _displayInclination;
    #endregion

    public TrolleyDataPlot()
    {
        _largeDistanceDisplayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LargeDistance);
        _angleDisplayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Angle);

        // The model must exist first because every Create method below adds its axis or series to
        // it.
        PlotModel = CreatePlotModel();

        _timeXAxis = CreateTimeAxis(PlotModel);
        _odometerY1Axis = CreateOdometerAxis(PlotModel, _largeDistanceDisplayStyle.Unit);
        _inclY2Axis = CreateInclinationAxis(PlotModel, _angleDisplayStyle.Unit);

        // Created once but only placed in PlotModel.Annotations while inclination is shown; see
        // UpdateInclinationVisibility.
        _inclZeroLine = CreateInclinationZeroLine();

        CreateOdometerSeries(PlotModel, _odometerData);
        CreateOdometerReverseSeries(PlotModel, _odometerReverseData);
        CreateSyncPointSeries(PlotModel, _syncPointsData);
        _inclSeries = CreateInclinationSeries(PlotModel, _inclData);

        // Runs last because it touches the inclination axis, series and zero line, which must all
        // be assigned by now.
        UpdateInclinationVisibility();
    }

    public PlotModel PlotModel { get; }

    public bool DisplayInclination
    {
        get => _displayInclination;
        // Only a real change notifies, updates visibility and redraws, so setting the same value
        // twice is cheap.
        set
        {
            if (_displayInclination != value)
            {
                _displayInclination = value;
                OnPropertyChanged(nameof(DisplayInclination));
                UpdateInclinationVisibility();
                // updateData is true so the series reread their sources after the visibility
                // change.
                PlotModel.InvalidatePlot(updateData: true);
            }
        }
    }

    public void UpdatePlot(TrolleyData data)
    {
        // Clearing first means a recording without odometer items leaves an empty chart rather
        // than the previous one.
        ClearPlot();

        var odometerItems = data.Items.OfType<ITrolleyOdometerItem>().ToList();

        if (odometerItems.Count == 0)
        {
            UpdateInclinationVisibility();
            PlotModel.InvalidatePlot(updateData: true);
            return;
        }

        // Every x value is seconds since the first item of the whole recording, not the first
        // odometer item, so odometer points can start after zero.
        var beginOfRecording = data.Items.First().TimeStamp;

        foreach (var interval in data.EnumerateLowVelocityIntervals(0.001))
        {
            AnnotateInterval(interval, beginOfRecording, LowVelocityBackground);
        }

        // Materialised because it is used twice: once for shading and again per item to pick the
        // forward or reverse series.
        var reverseIntervals = data.EnumerateReverseDriveIntervals().ToArray();
        foreach (var interval in reverseIntervals)
        {
            AnnotateInterval(interval, beginOfRecording, ReverseDriveBackground);
        }

        foreach (var interval in data.EnumerateScannerOffIntervals())
        {
            AnnotateInterval(interval, beginOfRecording, ScannerOffBackground);
        }

        foreach (var interval in data.EnumerateEvacPauseIntervals())
        {
            AnnotateInterval(interval, beginOfRecording, EvacPauseBackground);
        }

        // Pause-end triggers get their own annotation in addition to the shaded pause intervals
        // above.
        foreach (var trigger in data.Items.OfType<TrolleyEvacPauseEndTrigger>())
        {
            AnnotateEvacPauseOffset(trigger, beginOfRecording);
        }

        foreach (var interval in data.RegionsOfInterest)
        {
            AnnotateInterval(interval, beginOfRecording, RegionOfInterestBackground);
        }

        // odoMin starts at 0 rather than +infinity, so the odometer axis always includes zero even
        // when all readings are positive; absMaxIncl starts at 1e-3 so the inclination axis never
        // collapses to a zero span when no measurement is plotted.
        double odoMin = 0.0;
        double odoMax = double.NegativeInfinity;
        double timeMin = double.PositiveInfinity;
        double timeMax = double.NegativeInfinity;
        double absMaxIncl = 1e-3;

        // Bounds cover every odometer item, including those that are not measurements or lie in a
        // region of interest, so the axes span points that are not drawn.
        foreach (var item in odometerItems)
        {
            // Converted to the display unit here so the axis bounds and the plotted points share
            // one scale.
            var timeInSeconds = ToSeconds(item.TimeStamp - beginOfRecording);
            var odometer = item.Odometer * _largeDistanceDisplayStyle.Unit.ConversionFactor();

            odoMin = Math.Min(odoMin, odometer);
            odoMax = Math.Max(odoMax, odometer);
            timeMax = Math.Max(timeMax, timeInSeconds);
            timeMin = Math.Min(timeMin, timeInSeconds);

            if (item.Type == TrolleyDataItemType.Measurement)
            {
                // Measurements inside any region of interest are left out of all series and of the
                // inclination range; only the shaded region shows there.
                var regionOfInterestContains = data.RegionsOfInterest.Any(a => a.Contains(item.TimeStamp));
                if (!regionOfInterestContains)
                {
                    // The cast relies on every item of type Measurement being a
                    // TrolleyMeasurement, or it throws InvalidCastException.
                    var incl = ((TrolleyMeasurement)item).InclinationCw * _angleDisplayStyle.Unit.ConversionFactor();
                    absMaxIncl = Math.Max(absMaxIncl, Math.Abs(incl));

                    _inclData.Add(new ScatterPoint(timeInSeconds, incl));
                    var point = new ScatterPoint(x: timeInSeconds, y: odometer);
                    // Inclination is plotted for both directions; only the odometer point is split
                    // by whether its timestamp lies in a reverse interval.
                    if (reverseIntervals.Any(a => a.Contains(item.TimeStamp)))
                    {
                        _odometerReverseData.Add(point);
                    }
                    else
                    {
                        _odometerData.Add(point);
                    }
                }
            }
        }

        AnnotateSynchronizationPoints(beginOfRecording, data);

        // Bounds use the minimum and maximum time collected in the loop, not the first and last
        // item, so item order does not matter.
        UpdateMinMaxBounds(timeMin, timeMax, odoMin, odoMax, absMaxIncl);
        UpdateInclinationVisibility();
        PlotModel.InvalidatePlot(updateData: true);
    }

    /// <summary>
    /// ClearPlot removes every annotation, the zero line too, so this must run after each
    /// UpdatePlot to put it back when inclination is shown.
    /// </summary>
    private void UpdateInclinationVisibility()
    {
        _inclY2Axis.IsAxisVisible = DisplayInclination;
        _inclSeries.IsVisible = DisplayInclination;

        if (DisplayInclination)
        {
            // The check keeps the zero line from being added a second time when inclination is
            // already visible.
            if (!PlotModel.Annotations.Contains(_inclZeroLine))
            {
                PlotModel.Annotations.Add(_inclZeroLine);
            }
        }
        else
        {
            PlotModel.Annotations.Remove(_inclZeroLine);
        }
    }

    private void AnnotateSynchronizationPoints(long startOffset, TrolleyData data)
    {
        foreach (var item in data.SynchronizationItems)
        {
            var timeInSeconds = ToSeconds(item.TimeStamp - startOffset);
            var odometerInDisplayUnit = item.Odometer * _largeDistanceDisplayStyle.Unit.ConversionFactor();

            AnnotateSynchronizationPoint(item, timeInSeconds, odometerInDisplayUnit);
        }
    }

    /// <summary>
    /// Divides the difference by one million; for example 2,500,000 gives 2.5 seconds.
    /// </summary>
    private static double ToSeconds(long timeStamp) => timeStamp / 1e6;

    /// <summary>
    /// Adds a 3% margin on each side, then rounds outwards to whole units. Time 0 to 100 gives a
    /// margin of 3 and an axis of -3 to 103. Odometer 0 to 2.5 gives a margin of 0.075 and an axis
    /// of -1 to 3. Inclination with absMaxIncl 0.5 gets a margin of 0.03 (3% of the full span of 1)
    /// and an axis of -1 to 1, always symmetric about zero. Setting the Absolute limits to the same
    /// values stops the user panning or zooming beyond the data.
    /// </summary>
    private void UpdateMinMaxBounds(double minTime, double maxTime, double minOdo, double maxOdo, double absMaxIncl)
    {
        double xMarginTime = (maxTime - minTime) * 0.03;
        double yMarginOdo = (maxOdo - minOdo) * 0.03;
        double yMarginIncl = (2 * absMaxIncl) * 0.03;

        _timeXAxis.AbsoluteMinimum = _timeXAxis.Minimum = Math.Floor(minTime - xMarginTime);
        _timeXAxis.AbsoluteMaximum = _timeXAxis.Maximum = Math.Ceiling(maxTime + xMarginTime);

        _odometerY1Axis.AbsoluteMinimum = _odometerY1Axis.Minimum = Math.Floor(minOdo - yMarginOdo);
        _odometerY1Axis.AbsoluteMaximum = _odometerY1Axis.Maximum = Math.Ceiling(maxOdo + yMarginOdo);

        _inclY2Axis.AbsoluteMinimum = _inclY2Axis.Minimum = Math.Floor(-absMaxIncl - yMarginIncl);
        _inclY2Axis.AbsoluteMaximum = _inclY2Axis.Maximum = Math.Ceiling(absMaxIncl + yMarginIncl) ;
    }

    private void ClearPlot()
    {
        _odometerData.Clear();
        _odometerReverseData.Clear();
        _syncPointsData.Clear();
        _inclData.Clear();
        // This also removes interval shades, sync labels and lines, and the inclination zero line,
        // which is restored separately.
        PlotModel.Annotations.Clear();
    }

    private void AnnotateInterval(LongInterval interval, long timeOffset, OxyColor color)
    {
        // A single-point interval would give a rectangle of zero width, so it is skipped.
        if (interval.IsSinglePoint)
        {
            return;
        }

        // Interval bounds are raw timestamps and go through the same offset and ToSeconds as the
        // points, so the shades line up with the data.
        var low = ToSeconds(interval.Low - timeOffset);
        var high = ToSeconds(interval.High - timeOffset);

        // Use area annotation
        var rectangleAnnotation = new RectangleAnnotation
        {
            MinimumX = low,
            MaximumX = high,
            Fill = color,
            Layer = AnnotationLayer.BelowAxes,
        };

        PlotModel.Annotations.Add(rectangleAnnotation);
    }

    private void AnnotateSynchronizationPoint(ITrolleySynchronizationItem item, double timeInSeconds, double odometerInDisplayUnit)
    {
        // Annotate sync point
        PlotModel.Annotations.Add(new TextAnnotation
        {
            Layer = AnnotationLayer.AboveSeries,
            Text = GetSyncText(item),
            TextHorizontalAlignment = HorizontalAlignment.Center,
            TextVerticalAlignment = VerticalAlignment.Top,
            TextColor = GetSyncTextColor(item),
            TextPosition = new DataPoint(timeInSeconds, odometerInDisplayUnit),
            StrokeThickness = 0,
        });

        // Duplicates still get a label and a marker, but no horizontal line to the left.
        if (!item.IsDuplicate)
        {
            // Annotate straight line at synchronization points
            PlotModel.Annotations.Add(new LineAnnotation
            {
                Layer = AnnotationLayer.BelowSeries,
                Type = LineAnnotationType.Horizontal,
                Y = odometerInDisplayUnit,
                Color = SyncColor,
                MaximumX = timeInSeconds,
                ClipByXAxis = true,
            });
        }

        // Add sync point as a marker
        _syncPointsData.Add(new ScatterPoint(x: timeInSeconds, y: odometerInDisplayUnit));
    }

    /// <summary>
    /// Marks the end of an evacuation pause with a vertical line at its time and a label with the
    /// odometer offset closed across the pause.
    /// </summary>
    private void AnnotateEvacPauseOffset(TrolleyEvacPauseEndTrigger trigger, long timeOffset)
    {
        var timeInSeconds = ToSeconds(trigger.TimeStamp - timeOffset);
        var odometerInDisplayUnit = trigger.Odometer * _largeDistanceDisplayStyle.Unit.ConversionFactor();

        PlotModel.Annotations.Add(new LineAnnotation
        {
            Layer = AnnotationLayer.BelowSeries,
            Type = LineAnnotationType.Vertical,
            X = timeInSeconds,
            Color = EvacPauseOffsetColor,
        });

        PlotModel.Annotations.Add(new TextAnnotation
        {
            Layer = AnnotationLayer.AboveSeries,
            Text = _largeDistanceDisplayStyle.FormatWithUnit(trigger.Offset),
            TextHorizontalAlignment = HorizontalAlignment.Left,
            TextVerticalAlignment = VerticalAlignment.Bottom,
            TextColor = EvacPauseOffsetColor,
            TextPosition = new DataPoint(timeInSeconds, odometerInDisplayUnit),
            StrokeThickness = 0,
        });
    }

    /// <summary>
    /// Point numbers are shown as they are; a chainage value in the large distance display style.
    /// </summary>
    private string GetSyncText(ITrolleySynchronizationItem item) => item switch
    {
        TrolleySynchronizationPoint p => p.PointNumber,
        TrolleyChainagePointNumber c => c.PointNumber,
        TrolleyChainageValue v => _largeDistanceDisplayStyle.Format(v.Chainage),
        _ => string.Empty,
    };

    /// <summary>
    /// Duplicates take priority: a duplicate chainage value is drawn in the duplicate colour, not
    /// blue.
    /// </summary>
    private static OxyColor GetSyncTextColor(ITrolleySynchronizationItem item)
    {
        if (item.IsDuplicate)
        {
            return DuplicateSyncColor;
        }

        return item is TrolleyChainageValue ? OxyColors.Blue : SyncColor;
    }

    private static PlotModel CreatePlotModel()
    {
        var model = new PlotModel();

        // Hidden series, such as inclination while DisplayInclination is false, are left out of
        // the legend.
        model.Legends.Add(new Legend
        {
            LegendPosition = LegendPosition.BottomRight,
            ShowInvisibleSeries = false
        });

        model.PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 0);

        return model;
    }

    private static TimeSpanAxis CreateTimeAxis(PlotModel plotModel)
    {
        // The time axis has no key; series without an XAxisKey fall back to it as the only
        // horizontal axis.
        var timeAxis = new TimeSpanAxis
        {
            Position = AxisPosition.Bottom,
            AxislineStyle = LineStyle.Solid,
            Title = Localizer.Get("Common/Time"),
            StringFormat = "m:ss",
            Unit = "m:ss",
        };

        plotModel.Axes.Add(timeAxis);

        return timeAxis;
    }

    private static LinearAxis CreateOdometerAxis(PlotModel plotModel, Unit largeDistanceUnit)
    {
        // Throws when the configured large-distance unit is not a distance, so the plot cannot be
        // built with a mismatched unit system.
        if (!largeDistanceUnit.IsDistance())
        {
            throw new ArgumentException();
        }

        var odometerAxis = new LinearAxis
        {
            Key = AxisKeyOdometer,
            Position = AxisPosition.Left,
            AxislineStyle = LineStyle.Solid,
            Title = Localizer.Get("Common/Odometer"),
            Unit = largeDistanceUnit.Symbol()
        };

        plotModel.Axes.Add(odometerAxis);

        return odometerAxis;
    }

    private static LinearAxis CreateInclinationAxis(PlotModel plotModel, Unit angleUnit)
    {
        // The same guard for the angle unit on the inclination axis.
        if (!angleUnit.IsAngle())
        {
            throw new ArgumentException();
        }

        var odometerAxis = new LinearAxis
        {
            Key = AxisKeyInclination,
            Position = AxisPosition.Right,
            Title = Localizer.Get("Common/Inclination"),
            Unit = angleUnit.Symbol(),
            AxislineStyle = LineStyle.Solid,
            AxislineColor = InclinationColor,
            TextColor = InclinationColor,
            TicklineColor = InclinationColor,
            TitleColor = InclinationColor
        };

        plotModel.Axes.Add(odometerAxis);

        return odometerAxis;
    }

    private static LineAnnotation CreateInclinationZeroLine()
    {
        return new LineAnnotation
        {
            Type = LineAnnotationType.Horizontal,
            Y = 0,
            YAxisKey = AxisKeyInclination,
            Color = InclinationColor,
            LineStyle = LineStyle.Dot,
        };
    }

    private static void CreateOdometerSeries(PlotModel plotModel, List<ScatterPoint> data)
    {
        // BinSize groups nearby markers into pixel bins so dense recordings draw faster; the
        // reverse series uses the same setting.
        var odometerSeries = new ScatterSeries
        {
            MarkerType = MarkerType.Plus,
            MarkerSize = 2,
            MarkerStroke = OdometerForwardColor,
            Title = Localizer.Get("Common/Odometer"),
            ItemsSource = data,
            BinSize = 2,
            YAxisKey = AxisKeyOdometer,
        };

        plotModel.Series.Add(odometerSeries);
    }

    private static void CreateOdometerReverseSeries(PlotModel plotModel, List<ScatterPoint> data)
    {
        // Has no Title, unlike the forward series.
        var odometerSeries = new ScatterSeries
        {
            MarkerType = MarkerType.Plus,
            MarkerSize = 2,
            MarkerStroke = OdometerReverseColor,
            ItemsSource = data,
            BinSize = 2,
            YAxisKey = AxisKeyOdometer,
        };

        plotModel.Series.Add(odometerSeries);
    }

    private static void CreateSyncPointSeries(PlotModel plotModel, List<ScatterPoint> data)
    {
        var odometerSeries = new ScatterSeries()
        {
            MarkerType = MarkerType.Circle,
            MarkerSize = 2,
            MarkerFill = SyncColor,
            Title = Localizer.Get("Common/SynchronizationPoints"),
            ItemsSource = data,
            YAxisKey = AxisKeyOdometer,
        };

        plotModel.Series.Add(odometerSeries);
    }

    private static ScatterSeries CreateInclinationSeries(PlotModel plotModel, List<ScatterPoint> data)
    {
        // Its visibility is switched by UpdateInclinationVisibility, which is why only this
        // creator returns the series.
        var odometerSeries = new ScatterSeries
        {
            MarkerType = MarkerType.Plus,
            MarkerSize = 1,
            MarkerStroke = InclinationColor,
            Title = Localizer.Get("Common/Inclination"),
            ItemsSource = data,
            YAxisKey = AxisKeyInclination,
        };

        plotModel.Series.Add(odometerSeries);

        return odometerSeries;
    }
}
