/*
 * An X axis whose values are internal stations along a track, labelled with global stations that
 * account for station equations. Setting Track builds the minor ticks at the equation stations and
 * one interval per stretch between equations, and sets the axis limits to the track's begin and
 * end stations. GetTickValues draws the minor ticks in view and lets each interval add major ticks
 * at round global station values. FormatValueOverride turns an internal station back into a global
 * station string. Changes to the unit system or the station format update the style and redraw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using static System.Environment;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Axes;

public class NonLinearChainageAxis : Axis, IUnitSystemAware, IGlobalStationFormatAware
{
    private BSplineTrack _track;
    private double[] _minor;
    private NonLinearChainageAxisStationInterval[] _intervals;
    /// <summary>
    /// Starts with the US style, but the constructor replaces it at once with the current unit
    /// system's style.
    /// </summary>
    private UnitDisplayStyle _style = UnitsManager.GetDisplayStyle(DistanceUnitSystem.US, UnitType.GlobalStation);

    public GlobalStationFormat StationFormat { get; set; } = WpfCoreSettings.Default.GlobalStationFormat;

    public NonLinearChainageAxis()
    {
        OnUnitSystemChanged(UnitsManager.DistanceUnitSystem);
        WeakLocalizationReferences.Register((IUnitSystemAware)this);

        MinimumRange = 3;
        MinorTicklineColor = OxyColors.DarkOrange;
        MinorTickSize = 6;
        MajorTickSize = 8;
    }

    public BSplineTrack Track
    {
        get => _track;
        set
        {
            _track = value;
            if (value != null)
            {
                var cl = value.ChainageLine;
                _minor = EnumerateStationEquationTicks(cl).ToArray();
                _intervals = NonLinearChainageAxisStationInterval.EnumerateIntervals(cl).ToArray();
                AbsoluteMinimum = value.InternalBeginStation;
                AbsoluteMaximum = value.InternalEndStation;
                Minimum = value.InternalBeginStation;
                Maximum = value.InternalEndStation;
                // Spans shorter than MinimumRange (3) are widened by moving AbsoluteMaximum, and
                // the visible Minimum and Maximum stay at the track ends.
                if (AbsoluteMaximum - AbsoluteMinimum < MinimumRange)
                {
                    AbsoluteMaximum = AbsoluteMinimum + MinimumRange;
                }
            }
            else
            {
                // Empty arrays make GetTickValues return no ticks at all.
                _intervals = Array.Empty<NonLinearChainageAxisStationInterval>();
                _minor = Array.Empty<double>();
            }
        }
    }

    /// <summary>
    /// Converts local stations to internal ones through the track; an end that fails to evaluate
    /// keeps its current value.
    /// </summary>
    public void SetLocalStationRange(double localMin, double localMax)
    {
        if (Track is not { } track)
        {
            return;
        }

        if (track.TryEvaluateAtLocalStation(localMin, out var result))
        {
            Minimum = result.InternalStation;
        }

        if (track.TryEvaluateAtLocalStation(localMax, out result))
        {
            Maximum = result.InternalStation;
        }
    }

    public void SetInternalStationRange(double internalMin, double internalMax)
    {
        Minimum = internalMin;
        Maximum = internalMax;
    }

    public override bool IsXyAxis() => true;

    public override bool IsLogarithmic() => false;

    public override void GetTickValues(out IList<double> majorLabelValues, out IList<double> majorTickValues, out IList<double> minorTickValues)
    {
        var intervals = _intervals;
        majorTickValues = [];
        if (intervals == null || intervals.Length == 0)
        {
            minorTickValues = [];
            majorLabelValues = [];
            return;
        }

        var min = ActualMinimum;
        var max = ActualMaximum;
        // Minor ticks are the station-equation stations that lie in view, with both ends included.
        minorTickValues = _minor.Where(w => min <= w && w <= max).ToArray();

        // Major ticks use twice the base-computed major step. Because the intervals are processed
        // in order, each one can compare against the last tick already added.
        var step = 2 * ActualMajorStep;
        foreach (var interval in intervals)
        {
            interval.GenerateMajorTicks(min, max, majorTickValues, step);
        }

        // Labels are drawn at exactly the major tick positions.
        majorLabelValues = majorTickValues;
    }

    protected override string FormatValueOverride(double internalStation)
    {
        var cl = Track?.ChainageLine;
        if (cl == null || internalStation < cl.InternalBeginStation || cl.InternalEndStation < internalStation)
        {
            // Values outside the chainage line get no label, for example margins beyond the track
            // ends.
            return string.Empty;
        }

        var station = cl.ConvertInternalToGlobalStation(internalStation, extrapolate: false);
        IFormatProvider cultureInfo = CultureInfo.CurrentUICulture;

        if (StationFormat == GlobalStationFormat.Metric)
        {
            return station.Format(GlobalStationFormat.Metric, _style, cultureInfo, true);
        }

        // Non-metric formats split at " + " into two lines and are indented with four spaces;
        // metric labels stay on one line.
        return "    " + station.Format(StationFormat, _style, cultureInfo, true).Replace(" + ", NewLine + "+ ");
    }

    public void OnUnitSystemChanged(DistanceUnitSystem newSystem)
    {
        var unitInfo = UnitsManager.GetDisplayStyle(newSystem, UnitType.GlobalStation);
        _style = unitInfo;
        PlotModel?.InvalidatePlot(false);
    }

    public void OnGlobalStationFormatChanged(GlobalStationFormat newFormat)
    {
        StationFormat = newFormat;
        PlotModel?.InvalidatePlot(false);
    }

    /// <summary>
    /// Yields each equation's start station; over-length equations also yield their equation and
    /// end stations.
    /// </summary>
    private static IEnumerable<double> EnumerateStationEquationTicks(ChainageLine cl)
    {
        if (cl == null)
        {
            yield break;
        }

        foreach (var eq in cl.EnumerateStationEquations())
        {
            yield return eq.InternalStartStation;
            if (eq.IsOverLength)
            {
                yield return eq.InternalEquationStation;
                yield return eq.InternalEndStation;
            }
        }
    }
}
