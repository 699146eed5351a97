/*
 * Plan view (easting against northing) of the track a synchronization builds: the track centre as
 * a line and the located synchronization points as labelled markers. The synchronization settings
 * view models call Update with the plain track while no synchronized track can be built, and with
 * the track with sync points once it can; null empties the plot.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.OxyPlots;

using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.Wpf.Core.Localization;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

public class TrackWithSyncPointsPlotModel : PlotModel
{
    /// <summary>
    /// Upper bound of the points sampled along the track centre.
    /// </summary>
    private const int MaxTrackSamples = 2000;

    private static readonly OxyColor TrackColor = OxyColor.Parse("#003F87");
    private static readonly OxyColor SyncColor = OxyColors.Green;

    private readonly double _conversionFactor;
    private readonly List<DataPoint> _trackData = [];
    private readonly List<ScatterPoint> _syncPointsData = [];

    public TrackWithSyncPointsPlotModel()
    {
        var unit = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LargeDistance).Unit;
        _conversionFactor = unit.ConversionFactor();

        // Cartesian keeps one scale on both axes, so the track keeps its shape.
        PlotType = PlotType.Cartesian;
        Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Title = Localizer.Get("Common/Easting"), Unit = unit.Symbol() });
        Axes.Add(new LinearAxis { Position = AxisPosition.Left, Title = Localizer.Get("Common/Northing"), Unit = unit.Symbol() });
        Series.Add(new LineSeries { Title = Localizer.Get("Common/Track"), Color = TrackColor, ItemsSource = _trackData });
        Series.Add(new ScatterSeries
        {
            Title = Localizer.Get("Common/SynchronizationPoints"),
            MarkerType = MarkerType.Circle,
            MarkerSize = 3,
            MarkerFill = SyncColor,
            ItemsSource = _syncPointsData,
        });
    }

    /// <summary>
    /// Draws the track centre alone; null leaves the plot empty.
    /// </summary>
    public void Update(BSplineTrack track)
    {
        Fill(track, null);
    }

    /// <summary>
    /// Draws the track centre and every located synchronization point; null leaves the plot empty.
    /// </summary>
    public void Update(BSplineTrackWithSyncPoints track)
    {
        Fill(track?.Track, track);
    }

    private void Fill(BSplineTrack track, BSplineTrackWithSyncPoints syncTrack)
    {
        _trackData.Clear();
        _syncPointsData.Clear();
        Annotations.Clear();

        if (track != null)
        {
            var begin = Math.Min(track.LocalBeginStation, track.LocalEndStation);
            var end = Math.Max(track.LocalBeginStation, track.LocalEndStation);
            var step = Math.Max((end - begin) / MaxTrackSamples, 1e-3);
            for (var station = begin; station < end + step / 2; station += step)
            {
                if (track.TryEvaluateAtLocalStation(Math.Min(station, end), out var info))
                {
                    _trackData.Add(new DataPoint(info.TrackCenter.X * _conversionFactor, info.TrackCenter.Y * _conversionFactor));
                }
            }
        }

        if (syncTrack != null)
        {
            foreach (var syncPoint in syncTrack.SynchronizationPoints)
            {
                var center = track.EvaluateAtParametric(syncTrack.GetParametricLocation(syncPoint)).TrackCenter;
                var x = center.X * _conversionFactor;
                var y = center.Y * _conversionFactor;
                _syncPointsData.Add(new ScatterPoint(x, y));
                Annotations.Add(new TextAnnotation
                {
                    Text = syncPoint.Identifier,
                    TextPosition = new DataPoint(x, y),
                    TextColor = SyncColor,
                    TextVerticalAlignment = VerticalAlignment.Bottom,
                    StrokeThickness = 0,
                });
            }
        }

        ResetAllAxes();
        InvalidatePlot(true);
    }
}
