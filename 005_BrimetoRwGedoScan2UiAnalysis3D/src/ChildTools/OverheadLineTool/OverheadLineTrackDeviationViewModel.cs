/*
 * Plots how far a detected overhead wire sits from a track, as lateral offsets on the left axis
 * and height offsets on the right axis against chainage, with one coloured vertical marker per
 * wire point. FillPlot rebuilds both offset lists and all markers from a line and a track.
 * AddSinglePoint and RemoveSingePoint keep the markers in step with single-point edits through a
 * map keyed by point number. The current track and the display unit are shared state. The click
 * handler uses both to turn a plot X position back into a station and centre the 3D view, and a
 * unit change rescales the stored data in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.OxyPlotExtensions.WPF.Axes;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool;

public class OverheadLineTrackDeviationViewModel : AvalonToolBase, IAnalysisAvalonTool
{
    /// <summary>
    /// Content id handed to the base class to identify this tool pane.
    /// </summary>
    private const string AvalonContentId = "OverheadLineTrackDeviation";

    #region fields

    private readonly PointCloud3DViewModel _view3D;
    private readonly NonLinearChainageAxis _chainageAxis;
    private readonly LinearAxis _lateralAxis;
    private readonly LinearAxis _heightAxis;
    /// <summary>
    /// Backing lists for the two series, which read them through ItemsSource, so they are cleared
    /// and refilled in place rather than replaced.
    /// </summary>
    private readonly List<OverheadLineDeviationDataPoint> _deviationLateral;
    private readonly List<OverheadLineDeviationDataPoint> _deviationVertical;
    /// <summary>
    /// Maps a wire point's PointNumber to its marker, so a single point can be removed later
    /// without rebuilding every marker.
    /// </summary>
    private readonly Dictionary<string, LineAnnotation> _annotations;
    /// <summary>
    /// Track from the last FillPlot call; while it is null, clicks and AddSinglePoint do nothing.
    /// </summary>
    private ILinkedTrack _currentTrack;
    /// <summary>
    /// Unit style whose conversion factor scales the offsets and converts axis positions back to
    /// stations; OnUnitSystemChanged replaces it.
    /// </summary>
    private UnitDisplayStyle _displayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance);
    private CommandBase _showLegendCommand;

    #endregion


    #region construction
    public OverheadLineTrackDeviationViewModel(PointCloud3DViewModel view3D) : base(AvalonContentId)
    {
        DeviationPlot = new PlotModel();
        _view3D = view3D;
        _deviationLateral = new List<OverheadLineDeviationDataPoint>();
        _deviationVertical = new List<OverheadLineDeviationDataPoint>();
        PlotController = new PlotController();
        // A left click goes to OnLeftMouseDown, which still runs the usual tracker snap before
        // centring the 3D view.
        PlotController.BindMouseDown(OxyMouseButton.Left,new DelegatePlotCommand<OxyMouseDownEventArgs>(OnLeftMouseDown));

        _chainageAxis = new NonLinearChainageAxis
        {
            Position = AxisPosition.Bottom
        };

        // The keys q and h tie each series to its own Y axis, so lateral and height offsets get
        // separate scales.
        _lateralAxis = new LinearAxis
        {
            Position = AxisPosition.Left,
            Key = "q"
        };

        _heightAxis = new LinearAxis
        {
            Position = AxisPosition.Right,
            Key = "h"
        };

        DeviationPlot.Axes.Add(_chainageAxis);
        DeviationPlot.Axes.Add(_lateralAxis);
        DeviationPlot.Axes.Add(_heightAxis);
        DeviationPlot.Series.Add(
            new LineSeries
            {
                ItemsSource = _deviationLateral,
                YAxisKey = "q",
                Color = OxyColor.Parse("#0a8c0a")
            }
        );
        DeviationPlot.Series.Add(
            new LineSeries
            {
                ItemsSource = _deviationVertical,
                YAxisKey = "h",
                Color = OxyColor.Parse("#ffbe00")

            }
        );

        _annotations = new Dictionary<string, LineAnnotation>();
        // Runs after both series exist, so they also receive the localized axis titles and the
        // tracker format.
        UpdateLocalization();
    }

    #endregion

    #region properties

    public IAnalysis3D ActiveAnalysis { get; set; }

    public PlotModel DeviationPlot { get; }

    public IPlotController PlotController { get; }

    #endregion

    #region methods

    private void OnLeftMouseDown(IPlotView plotView, IController controller, OxyMouseDownEventArgs e)
    {
        // Keeps the default tracker behaviour first; the centring below is extra.
        PlotCommands.SnapTrack.Execute(plotView, controller, e);
        // There is nothing to centre on until a track and its offsets are loaded.
        if (_deviationLateral.Count == 0 || _deviationVertical.Count == 0 || _currentTrack == null)
        {
            return;
        }
        // A click also marks this track as the primary track.
        _currentTrack.IsPrimaryTrack = true;
        var chainageAxis = DeviationPlot.Axes.Single(a => a.Position == AxisPosition.Bottom);
        var track = _currentTrack.Track;
        // Axis values are in the display unit, so dividing by the factor gives an internal
        // station; for example, an axis value of 1500 with factor 1000 gives 1.5.
        var chainage = chainageAxis.InverseTransform(e.Position.X) / _displayStyle.Unit.ConversionFactor();
        // Clicks beyond either end of the track are pinned to its first or last station, so
        // evaluation stays within the track.
        chainage = Math.Clamp(chainage, track.InternalBeginStation, track.InternalEndStation);
        var internalChainage = track.EvaluateAtInternalStation(chainage);
        _view3D.CenterOnLocalChainage(internalChainage.LocalStation);
    }

    /// <summary>
    /// Rebuilds the whole plot, and a null line or track clears it and hides the tool. Both lists
    /// come from the same Offsets, so they always have equal length.
    /// </summary>
    public void FillPlot(ILinkedTrack track, OverheadLine line)
    {
        _deviationLateral.Clear();
        _deviationVertical.Clear();
        _currentTrack = track;
        _chainageAxis.Track = track?.Track;
        if (line == null || track == null)
        {
            DeviationPlot.ResetAllAxes();
            DeviationPlot.InvalidatePlot(true);
            DeviationPlot.Annotations.Clear();
            _annotations.Clear();
            IsVisible = false;
            return;
        }    

        IsVisible = true;
        var comparison = new OverheadLine2TrackComparison(line,track);
        var scale = _displayStyle.Unit.ConversionFactor();
        _deviationLateral.AddRange(comparison.Offsets.Select(o => o.ToLateralDataPoint(scale)));
        _deviationVertical.AddRange(comparison.Offsets.Select(o => o.ToHeightDataPoint(scale)));
        SetNewPoints(line);

        // The reset drops any user zoom before the chainage range is set to the first and last
        // offset stations. With fewer than two offsets, no range is set.
        DeviationPlot.ResetAllAxes();
        if (comparison.Offsets.Count >= 2)
        {
            var start = comparison.Offsets[0].InternalStation;
            var end = comparison.Offsets[^1].InternalStation;
            _chainageAxis.SetInternalStationRange(start, end);
        }
        DeviationPlot.InvalidatePlot(true);
    }

    #region Customization
    /// <summary>
    /// Replaces all markers with one per point of the line.
    /// </summary>
    private void SetNewPoints(OverheadLine line)
    {
        DeviationPlot.Annotations.Clear();
        _annotations.Clear();
        foreach (var point in line.Points)
        {
            AddSinglePoint(point);
        }
        DeviationPlot.InvalidatePlot(true);
    }

    /// <summary>
    /// A point that does not project onto the current track gets no marker; otherwise the marker
    /// sits at the projected internal station.
    /// </summary>
    public void AddSinglePoint(OverheadLinePoint point)
    {
        if (_currentTrack == null)
        {
            return;
        }

        if (!_currentTrack.Track.TryProject(true, point.Coordinate, true, out var projection))
        {
            return;
        }

        var annotation = new LineAnnotation
        {
            X = projection.InternalStation,
            Color = GetColor(point.Type),
            Type = LineAnnotationType.Vertical,
        };
        _annotations.TryAdd(point.PointNumber, annotation);

        DeviationPlot.Annotations.Add(annotation);
    }

    /// <summary>
    /// Does nothing for a point number that has no stored marker.
    /// </summary>
    public void RemoveSingePoint(OverheadLinePoint point)
    {
        if(!_annotations.TryGetValue(point.PointNumber, out var annotation))
        {
            return;
        }
        DeviationPlot.Annotations.Remove(annotation);
        _annotations.Remove(point.PointNumber);
    }

    /// <summary>
    /// User-defined points are red, initial detections green and post-processing corrections blue;
    /// any other type is black.
    /// </summary>
    private static OxyColor GetColor(OverheadLinePointType type)
    {
        return type switch
        {
            OverheadLinePointType.UserDefined => OxyColor.FromRgb(255, 60, 60),
            OverheadLinePointType.InitialDetection => OxyColor.FromRgb(60, 255, 60),
            OverheadLinePointType.PostProcessingCorrection => OxyColor.FromRgb(60, 60, 255),
            _ => OxyColor.FromRgb(0, 0, 0)
        };
    }
    #endregion


    #endregion

    #region commands

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public CommandBase ShowLegendCommand => _showLegendCommand ?? (_showLegendCommand = new DelegateCommand(ShowLegendExecute));

    private static void ShowLegendExecute(object parameter)
    {
        var view = new TrackDeviationLegendView();
        view.ShowDialog();
    }

    #endregion
    #region Localization

    /// <summary>
    /// Rescales the data already plotted instead of recomputing the comparison.
    /// </summary>
    public void OnUnitSystemChanged(DistanceUnitSystem newSystem)
    {
        var oldScale = _displayStyle.Unit.ConversionFactor();
        _displayStyle = UnitsManager.GetDisplayStyle(newSystem, UnitType.Distance);
        var newScale = _displayStyle.Unit.ConversionFactor();
        // Factors within 1e-10 of each other count as equal, so no rescaling or redraw happens.
        const double delta = 1e-10; 
        if (Math.Abs(oldScale - newScale) <= delta)
        {
            return;
        }
        // Ratio of the new unit to the old one; for example, an old factor of 1 and a new one of
        // 1000 multiply every value by 1000.
        var factor = newScale / oldScale;
        // The scaled copies are gathered before clearing and then copied back, so the series keep
        // holding the same list objects.
        var newLaterals = _deviationLateral.Select(p => p.GetScaled(factor)).ToList();
        var newVerticals = _deviationVertical.Select(p => p.GetScaled(factor)).ToList();
        _deviationLateral.Clear();
        _deviationVertical.Clear();
        _deviationLateral.AddRange(newLaterals);
        _deviationVertical.AddRange(newVerticals);
        foreach (var (_, annotation) in _annotations)
        {
            annotation.X *= factor;
        }

        UpdateLocalization();
        DeviationPlot.ResetAllAxes();
        DeviationPlot.InvalidatePlot(true);
    }

    public override void OnCultureChanged(System.Globalization.CultureInfo newCulture)
    {
        base.OnCultureChanged(newCulture);
        UpdateLocalization();
    }

    /// <summary>
    /// Puts the current unit symbol into the axis titles and is called on unit and culture changes.
    /// InvalidatePlot(false) redraws without re-reading the data.
    /// </summary>
    private void UpdateLocalization()
    {
        var symbol = _displayStyle.Unit.Symbol();
        _lateralAxis.Title = $"{Localizer.Get("OverheadLineTool/OffsetQ")} [{symbol}]";
        _heightAxis.Title = $"{Localizer.Get("OverheadLineTool/OffsetH")} [{symbol}]";
        var trackerFormatString = CreateLineSeriesTrackerString();
        foreach (var series in DeviationPlot.Series)
        {
            series.TrackerFormatString = trackerFormatString;
        }
        DeviationPlot.InvalidatePlot(false);
    }

    private static string CreateLineSeriesTrackerString()
    {
        // In an OxyPlot LineSeries tracker, {0} is the series title, {3} the Y axis title and {4}
        // the Y value with three decimals. StationString is read from the hovered data point.
        return "{0}\n" + Localizer.Get("Common/Station") + ": {StationString}\n{3}: {4:0.000}";
    }
    #endregion
}
