/*
 * Charts, for each of the two measured pieces, how the joined track deviates from that piece near
 * the join. Lateral, height, cant and gauge deviations each get their own X axis band, and all
 * four bands share one vertical station axis. The constructor builds the axes, series, tolerance
 * bands and legend once. UpdateAsync must then be called with a strategy to build the joined
 * track, fill the series and mark the join station, and it can be called again to replace the
 * data. FillData decides how far to sample on each side of the join, FillDataForSegment turns the
 * samples into points and tracks the largest deviation of each quantity, and EnumerateSegmentInfos
 * and EnumerateDeltas produce the samples lazily.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Merge;
using Brimeto.Rw.Core.Track.TrackComparison;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;
using ILocalTrackInfo = Brimeto.Rw.Core.Track.ILocalTrackInfo;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Plots;

public class TrackMergePlot
{
    public TrackMergePlot(TrackMerge trackMerge)
    {
        _trackMerge = trackMerge ?? throw new ArgumentNullException(nameof(trackMerge));

        DisplayStyleSmall = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Small);
        DisplayStyleLarge = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Large);

        // The four X axes split the width into bands 0.2 wide with 0.05 gaps between them, so the
        // four quantities sit side by side over the one station axis.
        AxisX1 = CreateXAxis(0.025, 0.225, "X1", DisplayStyleSmall);
        AxisX2 = CreateXAxis(0.275, 0.475, "X2", DisplayStyleSmall);
        AxisX3 = CreateXAxis(0.525, 0.725, "X3", DisplayStyleSmall);
        AxisX4 = CreateXAxis(0.775, 0.975, "X4", DisplayStyleSmall);

        AxisY = CreateYAxis(DisplayStyleLarge);

        // The master and slave series for a quantity share one X axis, so both pieces are drawn in
        // the same band in different colours.
        MasterDqSeries = CreateSeries(AxisX1, AxisY, ColorMaster);
        MasterDhSeries = CreateSeries(AxisX2, AxisY, ColorMaster);
        MasterDcSeries = CreateSeries(AxisX3, AxisY, ColorMaster);
        MasterDgSeries = CreateSeries(AxisX4, AxisY, ColorMaster);
        SlaveDqSeries = CreateSeries(AxisX1, AxisY, ColorSlave);
        SlaveDhSeries = CreateSeries(AxisX2, AxisY, ColorSlave);
        SlaveDcSeries = CreateSeries(AxisX3, AxisY, ColorSlave);
        SlaveDgSeries = CreateSeries(AxisX4, AxisY, ColorSlave);

        AxisX1.Title = Localizer.Get("Common/DeltaLateral");
        AxisX2.Title = Localizer.Get("Common/DeltaHeight");
        AxisX3.Title = Localizer.Get("Common/DeltaCant");
        AxisX4.Title = Localizer.Get("Common/DeltaGauge");
        AxisY.Title = Localizer.Get("Common/Station");

        // Only the lateral series get titles, so the legend shows one entry per piece. When the
        // slave is appended the master is labelled Track 1, otherwise the slave is.
        if (trackMerge.LocalTrackMerge.IsSlaveAppended)
        {
            MasterDqSeries.Title = Localizer.Get("TrackMergeDialog/Track1Title", trackMerge.Master.Id);
            SlaveDqSeries.Title = Localizer.Get("TrackMergeDialog/Track2Title", trackMerge.Slave.Id);
        }
        else
        {
            MasterDqSeries.Title = Localizer.Get("TrackMergeDialog/Track2Title", trackMerge.Master.Id);
            SlaveDqSeries.Title = Localizer.Get("TrackMergeDialog/Track1Title", trackMerge.Slave.Id);
        }

        // The band half-width is 0.001 converted with the same small-unit factor that
        // FillDataForSegment applies to the deltas, so band and curves use the same scale.
        double factor = 0.001 * DisplayStyleSmall.Unit.ConversionFactor();

        // Each band is centred on zero deviation in its own quantity's axis.
        var annotationX1 = CreateAnnotation(AxisX1, AxisY, -factor, factor, ColorGoodArea);
        var annotationX2 = CreateAnnotation(AxisX2, AxisY, -factor, factor, ColorGoodArea);
        var annotationX3 = CreateAnnotation(AxisX3, AxisY, -factor, factor, ColorGoodArea);
        var annotationX4 = CreateAnnotation(AxisX4, AxisY, -factor, factor, ColorGoodArea);

        var plotModel = new PlotModel();

        plotModel.Axes.Add(AxisX1);
        plotModel.Axes.Add(AxisX2);
        plotModel.Axes.Add(AxisX3);
        plotModel.Axes.Add(AxisX4);
        plotModel.Axes.Add(AxisY);
        plotModel.Annotations.Add(annotationX1);
        plotModel.Annotations.Add(annotationX2);
        plotModel.Annotations.Add(annotationX3);
        plotModel.Annotations.Add(annotationX4);

        plotModel.PlotAreaBorderColor = OxyColors.Transparent;

        plotModel.Legends.Add(new Legend
        {
            LegendPlacement = LegendPlacement.Outside,
            LegendPosition = LegendPosition.TopRight,
            LegendOrientation = LegendOrientation.Horizontal
        });

        PlotModel = plotModel;

        // Series are added in Track 1 then Track 2 order, matching the labels set above, so the
        // legend lists Track 1 first and Track 2's curves are drawn over Track 1's.
        if (trackMerge.LocalTrackMerge.IsSlaveAppended)
        {
            PlotModel.Series.Add(MasterDqSeries);
            PlotModel.Series.Add(MasterDhSeries);
            PlotModel.Series.Add(MasterDcSeries);
            PlotModel.Series.Add(MasterDgSeries);
            PlotModel.Series.Add(SlaveDqSeries);
            PlotModel.Series.Add(SlaveDhSeries);
            PlotModel.Series.Add(SlaveDcSeries);
            PlotModel.Series.Add(SlaveDgSeries);
        }
        else
        {
            PlotModel.Series.Add(SlaveDqSeries);
            PlotModel.Series.Add(SlaveDhSeries);
            PlotModel.Series.Add(SlaveDcSeries);
            PlotModel.Series.Add(SlaveDgSeries);
            PlotModel.Series.Add(MasterDqSeries);
            PlotModel.Series.Add(MasterDhSeries);
            PlotModel.Series.Add(MasterDcSeries);
            PlotModel.Series.Add(MasterDgSeries);
        }
    }

    /// <summary>
    /// FillData also uses this value: the sampled station length never drops below twice this
    /// value.
    /// </summary>
    private const double MinumimVisibleXValue = 5.0; // This is the minimum visible range on left and right side (in mm or inches, depending on display unit)
    private readonly TrackMerge _trackMerge;

    private static readonly OxyColor ColorAxis = OxyColor.FromRgb(54, 53, 69);
    private static readonly OxyColor ColorMaster = OxyColor.FromRgb(0, 45, 91);
    private static readonly OxyColor ColorSlave = OxyColor.FromRgb(0, 154, 217);
    private static readonly OxyColor ColorGoodArea = OxyColor.FromRgb(223, 233, 214);

    /// <summary>
    /// Builds the joined track on a worker thread, then resumes on the calling context through
    /// ConfigureAwait(true), so the series, axes and gridlines the view reads are changed there.
    /// MergedTrack and the series stay empty until the first call completes.
    /// </summary>
    public async Task UpdateAsync(TrackMergeStrategy strategy)
    {
        MergeStrategy = strategy;

        var trackTask = Task.Run(() => _trackMerge.CreateTrack(strategy));
        var track = await trackTask.ConfigureAwait(true);
        MergedTrack = track;
        // Takes the freshly built track with the same strategy; its InternalStation is the join
        // position along the station axis.
        var mergeInfo = _trackMerge.GetMergeInfo(MergedTrack, strategy);
        
        FillData(_trackMerge, MergedTrack);

        // Calculate where to add extra gridlines for merge stations
        double factorY = DisplayStyleLarge.Unit.ConversionFactor();

        // Replaces the single station gridline with the join station in large display units. For
        // example, station 120.5 with factor 1 draws a solid black line at 120.5.
        AxisY.ExtraGridlines = new[] { factorY * mergeInfo.InternalStation };

        // updateData true makes OxyPlot re-read the refilled point lists and the new axis ranges.
        PlotModel.InvalidatePlot(updateData: true);
    }

    /// <summary>
    /// Set only by UpdateAsync.
    /// </summary>
    public TrackMergeStrategy MergeStrategy { get; private set; }

    public BSplineTrack? MergedTrack { get; private set; }

    public PlotModel PlotModel { get; }
    internal UnitDisplayStyle DisplayStyleSmall { get; }
    internal UnitDisplayStyle DisplayStyleLarge { get; }

    internal LinearAxis AxisX1 { get; }
    internal LinearAxis AxisX2 { get; }
    internal LinearAxis AxisX3 { get; }
    internal LinearAxis AxisX4 { get; }
    internal LinearAxis AxisY { get; }

    internal LineSeries MasterDqSeries { get; }
    internal LineSeries MasterDhSeries { get; }
    internal LineSeries MasterDcSeries { get; }
    internal LineSeries MasterDgSeries { get; }

    internal LineSeries SlaveDqSeries { get; }
    internal LineSeries SlaveDhSeries { get; }
    internal LineSeries SlaveDcSeries { get; }
    internal LineSeries SlaveDgSeries { get; }

    /// <summary>
    /// new double[1] holds a single 0, so each band gets a solid line at zero deviation.
    /// </summary>
    private static LinearAxis CreateXAxis(double startPosition, double endPosition, string key, UnitDisplayStyle s)
    {
        return new LinearAxis
        {
            Position = AxisPosition.Bottom,
            Key = key,
            StartPosition = startPosition,
            EndPosition = endPosition,
            AxislineStyle = LineStyle.Solid,
            AxislineColor = ColorAxis,
            MajorGridlineStyle = LineStyle.Dot,
            MinorGridlineStyle = LineStyle.Dot,
            ExtraGridlines = new double[1],
            ExtraGridlineColor = ColorAxis,
            ExtraGridlineStyle = LineStyle.Solid,
            Unit = s.Unit.Symbol()
        };
    }

    /// <summary>
    /// The extra gridline is filled by UpdateAsync to mark the join. CropGridlines keeps the
    /// horizontal gridlines within the X axis bands instead of crossing the gaps between them.
    /// </summary>
    private static LinearAxis CreateYAxis(UnitDisplayStyle s)
    {
        return new LinearAxis
        {
            Position = AxisPosition.Left,
            Key = "Y",
            AxislineStyle = LineStyle.Solid,
            AxislineColor = ColorAxis,
            MajorGridlineStyle = LineStyle.Dot,
            MinorGridlineStyle = LineStyle.Dot,
            ExtraGridlineStyle = LineStyle.Solid,
            ExtraGridlineThickness = 1,
            ExtraGridlineColor = OxyColors.Black,
            CropGridlines = true,
            Unit = s.Unit.Symbol()
        };
    }

    /// <summary>
    /// Links the series to its axes by key, which is why every axis is created with a distinct Key.
    /// </summary>
    private static LineSeries CreateSeries(Axis x, Axis y, OxyColor color)
    {
        return new LineSeries
        {
            XAxisKey = x.Key,
            YAxisKey = y.Key,
            Color = color,
            StrokeThickness = 3
        };
    }

    /// <summary>
    /// With no Y limits set, the rectangle spans the whole visible station range. BelowAxes keeps
    /// it behind the gridlines and curves.
    /// </summary>
    private static Annotation CreateAnnotation(Axis x, Axis y, double x0, double x1, OxyColor color)
    {
        var rect = new RectangleAnnotation
        {
            MinimumX = x0,
            MaximumX = x1,
            Fill = color,
            XAxisKey = x.Key,
            YAxisKey = y.Key,
            Layer = AnnotationLayer.BelowAxes
        };
        return rect;
    }

    private void FillData(TrackMerge trackMerge, BSplineTrack merged)
    {
        // The sign is dropped; only the magnitude sets how much station range is sampled.
        double signedDistance = trackMerge.LocalTrackMerge.ConnectionQuality.SignedDistance;
        double distance = Math.Abs(signedDistance);
        // Worked example: a distance of 12 gives max(10, 15) = 15, and a distance of 4 gives
        // max(10, 5) = 10.
        double length = Math.Max(MinumimVisibleXValue * 2.0, 1.25 * distance);

        double maxQ = 0.0;
        double maxH = 0.0;
        double maxC = 0.0;
        double maxG = 0.0;

        // When the slave is appended, the master is sampled with a negative length and the slave
        // with a positive one, and the reverse otherwise. EnumerateSegmentInfos reads a negative
        // length as a window ending at the piece's end and a positive one as a window starting at
        // its begin (mirrored for reversed pieces).
        int masterSign = trackMerge.LocalTrackMerge.IsSlaveAppended ? -1 : 1;
        // The window is capped at 90% of the piece's reference spline length so it stays inside
        // short pieces. For example, 15 requested on a spline of length 8 gives 7.2.
        double masterLength = Math.Min(length, 0.9 * trackMerge.Master.UnmodifiedTrack.LocalTrack.ReferenceSpline.Length());

        // maxQ to maxG go by ref through both calls, so each axis range covers the larger
        // deviation of either piece.
        FillDataForSegment(
            trackMerge.Master,
            masterSign * masterLength,
            merged,
            MasterDqSeries.Points, ref maxQ,
            MasterDhSeries.Points, ref maxH,
            MasterDcSeries.Points, ref maxC,
            MasterDgSeries.Points, ref maxG);

        double slaveLength = Math.Min(length, 0.9 * trackMerge.Slave.UnmodifiedTrack.LocalTrack.ReferenceSpline.Length());

        FillDataForSegment(
            trackMerge.Slave,
            -masterSign * slaveLength,
            merged,
            SlaveDqSeries.Points, ref maxQ,
            SlaveDhSeries.Points, ref maxH,
            SlaveDcSeries.Points, ref maxC,
            SlaveDgSeries.Points, ref maxG);

        // Worked example: a largest deviation of 3.2 becomes 5 and one of 7.3 becomes 8. The axes
        // are then set symmetric, so zero deviation is always centred in its band.
        maxQ = Math.Ceiling(Math.Max(MinumimVisibleXValue, maxQ));
        maxH = Math.Ceiling(Math.Max(MinumimVisibleXValue, maxH));
        maxC = Math.Ceiling(Math.Max(MinumimVisibleXValue, maxC));
        maxG = Math.Ceiling(Math.Max(MinumimVisibleXValue, maxG));

        AxisX1.Minimum = -maxQ;
        AxisX1.Maximum = maxQ;
        AxisX2.Minimum = -maxH;
        AxisX2.Maximum = maxH;
        AxisX3.Minimum = -maxC;
        AxisX3.Maximum = maxC;
        AxisX4.Minimum = -maxG;
        AxisX4.Maximum = maxG;
    }

    private void FillDataForSegment(
        TrackSegment segment,
        double length,
        BSplineTrack merged,
        ICollection<DataPoint> dqs, ref double maxQ,
        ICollection<DataPoint> dhs, ref double maxH, 
        ICollection<DataPoint> dcs, ref double maxC,
        ICollection<DataPoint> dgs, ref double maxG)
    {
        // Deltas go to the small display unit on X and stations to the large display unit on Y.
        double factorX = DisplayStyleSmall.Unit.ConversionFactor();
        double factorY = DisplayStyleLarge.Unit.ConversionFactor();

        // The lists are cleared so that a repeated UpdateAsync replaces the curves rather than
        // appending to them.
        dqs.Clear();
        dhs.Clear();
        dcs.Clear();
        dgs.Clear();

        static DataPoint CreatePoint(TrackInfoComparison cmp, Func<TrackInfoComparison, double> propertySelector, double scaleX, double scaleY)
        {
            double x = scaleX * propertySelector(cmp);
            double y = scaleY * cmp.InternalStation;
            return new DataPoint(x, y);
        }

        // Each comparison yields four points at the same scaled station. The maxima use absolute X
        // because the axes are symmetric about zero.
        foreach (var cmp in EnumerateDeltas(segment, length, merged))
        {
            var pointQ = CreatePoint(cmp, d => d.DeltaTrackCenter.Lateral, factorX, factorY);
            var pointH = CreatePoint(cmp, d => d.DeltaTrackCenter.Height, factorX, factorY);
            var pointC = CreatePoint(cmp, d => d.DeltaSignedCant, factorX, factorY);
            var pointG = CreatePoint(cmp, d => d.DeltaGauge, factorX, factorY);

            dqs.Add(pointQ);
            dhs.Add(pointH);
            dcs.Add(pointC);
            dgs.Add(pointG);

            maxQ = Math.Max(maxQ, Math.Abs(pointQ.X));
            maxH = Math.Max(maxH, Math.Abs(pointH.X));
            maxC = Math.Max(maxC, Math.Abs(pointC.X));
            maxG = Math.Max(maxG, Math.Abs(pointG.X));
        }
    }

    /// <summary>
    /// Yields track info at steps of 0.1 local station between lcStart and lcEnd, evaluated lazily
    /// as the caller iterates. The sign of length picks which end of the piece is sampled, and
    /// IsSegmentReversed mirrors that choice.
    /// </summary>
    private static IEnumerable<ILocalTrackInfo> EnumerateSegmentInfos(TrackSegment segment, double length)
    {
        ArgumentNullException.ThrowIfNull(segment); 

        var lt = segment.UnmodifiedTrack.LocalTrack;
        
        double lcEnd, lcStart;

        // For a positive length on an unreversed piece, the window starts at the begin station and
        // ends at begin + length. It never ends before the station at knot index 3, or the last
        // index when there are fewer than four data points.
        if (length > 0)
        {
            if (!segment.IsSegmentReversed)
            {
                lcStart = lt.LocalBeginStation;

                int q = Math.Min(3, lt.ReferenceSpline.NumDataPoints - 1);
                double u = lt.ReferenceSpline.KnotValueForIndex(q);
                lcEnd = Math.Max(lcStart + length, lt.EvaluateAtParametric(u).LocalStation);
            }
            else
            {
                // The reversed piece mirrors this: the window starts at the end station and runs
                // down by length, at least as far as the station at knot index NumDataPoints - 4,
                // clamped at 0.
                lcStart = lt.LocalEndStation;

                int q = lt.ReferenceSpline.NumDataPoints;
                double u = lt.ReferenceSpline.KnotValueForIndex(Math.Max(0, q - 1 - 3));
                lcEnd = Math.Min(lcStart - length, lt.EvaluateAtParametric(u).LocalStation);
            }
        }
        else
        {
            // For a negative length, the window ends at the piece's end and starts |length| before
            // it, or earlier at the station of knot NumDataPoints - 4. For example, an end of 200,
            // a length of -15 and a knot station of 190 give min(185, 190) = 185.
            if (!segment.IsSegmentReversed)
            {
                lcEnd = lt.LocalEndStation;

                int q = lt.ReferenceSpline.NumDataPoints;
                double u = lt.ReferenceSpline.KnotValueForIndex(Math.Max(0, q - 1 - 3));
                lcStart = Math.Min(lcEnd + length, lt.EvaluateAtParametric(u).LocalStation);
            }
            else
            {
                // The reversed piece mirrors this: the window ends at the begin station and starts
                // at begin + |length|, or later at the station of knot index 3.
                lcEnd = lt.LocalBeginStation;

                int q = Math.Min(3, lt.ReferenceSpline.NumDataPoints - 1);
                double u = lt.ReferenceSpline.KnotValueForIndex(q);
                lcStart = Math.Max(lcEnd - length, lt.EvaluateAtParametric(u).LocalStation);
            }
        }

        // The walk direction follows the endpoints, and equal endpoints take the descending loop
        // and yield one sample. Because 0.1 is added repeatedly, the last sample can fall short of
        // lcEnd: 0 to 0.35 yields 0, 0.1, 0.2 and 0.3.
        if (lcStart < lcEnd)
        {
            for (var lc = lcStart; lc <= lcEnd; lc += 0.1)
            {
                yield return lt.EvaluateAtLocalStation(lc);
            }
        }
        else
        {
            for (var lc = lcStart; lc >= lcEnd; lc -= 0.1)
            {
                yield return lt.EvaluateAtLocalStation(lc);
            }
        }
    }

    /// <summary>
    /// Projects each sample's track centre onto the joined track and compares that projection with
    /// the unmodified piece. Samples whose projection or comparison fails are skipped, so a series
    /// can have fewer points or none.
    /// </summary>
    private static IEnumerable<TrackInfoComparison> EnumerateDeltas(TrackSegment segment, double length, BSplineTrack track)
    {
        // Each step yields a new comparison, with the reference rails taken from the projection
        // on the joined track.
        foreach (var ti in EnumerateSegmentInfos(segment, length))
        {
            if (!track.TryProject(true, ti.TrackCenter, true, out var tpr))
                continue;

            if (!TrackInfoComparison.TryCompare(tpr, segment.UnmodifiedTrack, TrackInfoComparison.Mode.HeightPosRefSideFromMaster, true, true, out var cmp))
                continue;

            yield return cmp;
        }
    }
}
