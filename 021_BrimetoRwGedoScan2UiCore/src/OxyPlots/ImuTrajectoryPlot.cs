/*
 * Plan view of the trajectory that the IMU preview processing computes for one raw measurement:
 * the trolley positions as a line and the measured points (start, reference, end points ...) as
 * labelled markers. A label shows the point number that the measurement's IMU metadata holds for
 * the point's timestamp, so UpdateAnnotations shows point numbers renamed there. The parameterless
 * constructor gives an empty plot for measurements without IMU preview.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.OxyPlots;

using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.Wpf.Core.ViewModels;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

public class ImuTrajectoryPlot : ViewModelBase
{
    private static readonly OxyColor TrajectoryColor = OxyColor.Parse("#003F87");
    private static readonly OxyColor PointColor = OxyColors.Green;

    private readonly IMUMeasurementMetaData _imuData;
    private readonly IMUDataProcessor _processor;
    private readonly double _conversionFactor;
    private readonly List<DataPoint> _trajectoryData = [];
    private readonly List<ScatterPoint> _pointsData = [];

    public ImuTrajectoryPlot()
    {
        var unit = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.LargeDistance).Unit;
        _conversionFactor = unit.ConversionFactor();

        // Cartesian keeps one scale on both axes, so the trajectory keeps its shape.
        PlotModel = new PlotModel { PlotType = PlotType.Cartesian };
        PlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Unit = unit.Symbol() });
        PlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Unit = unit.Symbol() });
        PlotModel.Series.Add(new LineSeries { Color = TrajectoryColor, ItemsSource = _trajectoryData, Decimator = Decimator.Decimate });
        PlotModel.Series.Add(new ScatterSeries
        {
            MarkerType = MarkerType.Circle,
            MarkerSize = 3,
            MarkerFill = PointColor,
            ItemsSource = _pointsData,
        });
    }

    public ImuTrajectoryPlot(IMUMeasurementMetaData imuData, IMUDataProcessor processor)
        : this()
    {
        _imuData = imuData;
        _processor = processor;
        _trajectoryData.AddRange(processor.Data.Select(d => new DataPoint(d.Position.X * _conversionFactor, d.Position.Y * _conversionFactor)));
        UpdateAnnotations();
    }

    public PlotModel PlotModel { get; }

    /// <summary>
    /// Redraws the measured points and their labels from the IMU metadata.
    /// </summary>
    public void UpdateAnnotations()
    {
        _pointsData.Clear();
        PlotModel.Annotations.Clear();

        var measuredPoints = _processor?.IMUTrack?.MeasuredPoints ?? [];
        var metadataPoints = _imuData?.MeasurementSections?.SelectMany(s => s.Points).ToList() ?? [];
        foreach (var point in measuredPoints)
        {
            var x = point.LeftRailInnerEdge.X * _conversionFactor;
            var y = point.LeftRailInnerEdge.Y * _conversionFactor;
            var name = metadataPoints.FirstOrDefault(p => p.TimestampMs == point.TimestampMs && p.Type == point.Type)?.PointNo ?? point.PointNo;
            _pointsData.Add(new ScatterPoint(x, y));
            PlotModel.Annotations.Add(new TextAnnotation
            {
                Text = name,
                TextPosition = new DataPoint(x, y),
                TextColor = PointColor,
                TextVerticalAlignment = VerticalAlignment.Bottom,
                StrokeThickness = 0,
            });
        }

        PlotModel.InvalidatePlot(true);
    }
}
