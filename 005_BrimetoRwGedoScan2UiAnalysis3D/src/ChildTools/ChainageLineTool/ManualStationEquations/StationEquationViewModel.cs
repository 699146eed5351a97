/*
 * Represents one entry in the station-equation list: a track position with a user-set custom
 * station and a calculated station continued from the neighbour that precedes it in the list's
 * direction. The difference between the two is the entry's offset, and an entry without a
 * preceding neighbour is a plain value with no offset. Entries look up neighbours in the shared
 * list by local station, so their values depend on the list order and the direction supplied by
 * the owning mode. Each value change rebuilds an OpenGL text marker that Draw renders, and
 * CreateChainageLine turns a finished list into a new chainage line.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq.Expressions;
using SharpGL;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualStationEquations;

/// <remarks>
/// Call <see cref="InitializeCustomStation"/> after construction to set <see cref="CustomStationMin"/> and <see cref="CustomStationMax"/> correctly.
/// </remarks>
internal sealed class StationEquationViewModel : ViewModelBase, IOpenGlObject
{
    private double _customStation;
    private double _calculatedGlobalStation;
    private bool _isEquation;
    private bool _overlapsWithAnotherEquation;
    private OpenGlOrientedText _openGlMarker;

    /// <summary>
    /// Leaves both stations at zero and builds no marker; InitializeCustomStation sets them.
    /// </summary>
    public StationEquationViewModel(BSplineTrack track, ITrackInfo trackInfo)
    {
        Track = track ?? throw new ArgumentNullException(nameof(track));
        TrackInfo = trackInfo ?? throw new ArgumentNullException(nameof(trackInfo));
    }

    public StationEquationViewModel(BSplineTrack track, StationEquation eq)
    {
        Track = track ?? throw new ArgumentNullException(nameof(track));
        ArgumentNullException.ThrowIfNull(eq);

        TrackInfo = track.EvaluateAtInternalStation(eq.InternalEquationStation);
        // The two plain stations of the equation swap roles depending on IsOverLength.
        if (eq.IsOverLength)
        {
            CalculatedGlobalStation = eq.PlainEndStation;
            CustomStation = eq.PlainStartStation;
        }
        else
        {
            CalculatedGlobalStation = eq.PlainStartStation;
            CustomStation = eq.PlainEndStation;
        }


        // IsEquation is set after the stations, so the plain marker built by the CustomStation
        // setter above is replaced here with an equation annotation.
        IsEquation = true;
        UpdateOpenGlRepresentation();
    }

    public BSplineTrack Track { get; }
    public ITrackInfo TrackInfo { get; }

    /// <summary>
    /// The value starts equal to the calculated station, and IsEquation stays false, so the offset
    /// is zero until a later update. Example: a preceding neighbour with custom station 1000 and 25
    /// of internal distance gives 1025; with only a following neighbour at 1000 it gives 975; with
    /// no neighbour it is the internal station.
    /// </summary>
    internal void InitializeCustomStation(IList<StationEquationViewModel> allSortedByLocalStation, CustomChainageDirection dir)
    {
        var (prev, next) = GetPrevNext(allSortedByLocalStation, dir);

        var (min, max) = GetValidationRange(dir, prev, next);

        CustomStationMin = min;
        CustomStationMax = max;

        double calculated;
        if (prev is not null)
        {
            var localDist = Math.Abs(TrackInfo.InternalStation - prev.TrackInfo.InternalStation);
            calculated = prev.CustomStation + localDist;
        }
        else if (next is not null)
        {
            var localDistNext = Math.Abs(TrackInfo.InternalStation - next.TrackInfo.InternalStation);
            calculated = next.CustomStation - localDistNext;
        }
        else
        {
            calculated = TrackInfo.InternalStation;
        }

        CalculatedGlobalStation = calculated;
        CustomStation = calculated;
    }

    /// <summary>
    /// Called for every entry after the list changes. With a preceding neighbour, the entry becomes
    /// an equation whose calculated station continues that neighbour's custom station. Without one,
    /// which includes every entry when the direction is Invalid, it becomes a plain value with zero
    /// offset and no overlap.
    /// </summary>
    internal void UpdateCalculatedGlobalStationAndOffset(IList<StationEquationViewModel> allSortedByLocalStation, CustomChainageDirection dir)
    {
        var (prev, next) = GetPrevNext(allSortedByLocalStation, dir);

        if (prev is not null)
        {
            var localDist = Math.Abs(TrackInfo.InternalStation - prev.TrackInfo.InternalStation);
            CalculatedGlobalStation = prev.CustomStation + localDist;
            IsEquation = true;
        }
        else
        {
            CalculatedGlobalStation = CustomStation;
            IsEquation = false; ;
        }

        OverlapsWithAnotherEquation =
            prev is not null && prev.OverlapsWith(this) ||
            next is not null && next.OverlapsWith(this); ;

        UpdateOpenGlRepresentation();
    }

    /// <summary>
    /// Neighbours are the nearest entries with strictly lower and higher local station, which are
    /// the adjacent ones only if the list is sorted by local station; an entry at the same local
    /// station is neither. For descending chainage the two swap, so prev is the neighbour with the
    /// higher local station; an Invalid direction yields none.
    /// </summary>
    private (StationEquationViewModel Prev, StationEquationViewModel Next) GetPrevNext(IList<StationEquationViewModel> allSortedByLocalStation, CustomChainageDirection dir)
    {
        var local = LocalStation;

        var prev = allSortedByLocalStation.LastOrDefault(eq => eq.LocalStation < local);
        var next = allSortedByLocalStation.FirstOrDefault(eq => eq.LocalStation > local);

        switch (dir)
        {
            case CustomChainageDirection.UnknownLessThanTwoPoints:
            case CustomChainageDirection.Ascending:
                return (prev, next);
            case CustomChainageDirection.Descending:
                return (next, prev);
            default:
                return (null, null);
        }
    }

    /// <summary>
    /// The allowed custom range lies beyond both values of each neighbour. Example: a preceding
    /// neighbour with custom 1000 and calculated 980 gives a minimum of 1000.
    /// </summary>
    private static (double Min, double Max) GetValidationRange(CustomChainageDirection dir, StationEquationViewModel prev, StationEquationViewModel next)
    {
        bool isKnown = dir is CustomChainageDirection.Ascending or CustomChainageDirection.Descending;
        var min = isKnown && prev is not null
            ? Math.Max(prev.CustomStation, prev.CalculatedGlobalStation)
            : double.NegativeInfinity;

        var max = isKnown && next is not null
            ? Math.Min(next.CustomStation, next.CalculatedGlobalStation)
            : double.PositiveInfinity;
        return (Min: min, Max: max);
    }

    /// <summary>
    /// Each entry covers the closed interval between its calculated and custom stations, and
    /// touching ends count. Example: 1025 to 1100 against a neighbour spanning 1090 to 1200
    /// overlaps.
    /// </summary>
    private bool OverlapsWith(StationEquationViewModel other)
    {
        if (other == null)
            return false;

        // normalize ranges
        var aMin = Math.Min(CustomStation, CalculatedGlobalStation);
        var aMax = Math.Max(CalculatedGlobalStation, CustomStation);

        var bMin = Math.Min(other.CustomStation, other.CalculatedGlobalStation);
        var bMax = Math.Max(other.CalculatedGlobalStation, other.CustomStation);

        return aMin <= bMax && bMin <= aMax;
    }

    public double LocalStation => TrackInfo.LocalStation;

    public double CalculatedGlobalStation
    {
        get => _calculatedGlobalStation;
        private set
        {
            _calculatedGlobalStation = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ResultingStationOffset));
            OnPropertyChanged(nameof(IsEquation));
        }
    }

    public double CustomStation
    {
        get => _customStation;
        set
        {
            _customStation = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ResultingStationOffset));
            OnPropertyChanged(nameof(IsEquation));
            UpdateOpenGlRepresentation();
        }
    }

    public double CustomStationMin { get; private set; }
    public double CustomStationMax { get; private set; }

    /// <summary>
    /// Example: calculated 1025 and custom 1100 give +75; a plain entry gives 0.
    /// </summary>
    public double ResultingStationOffset => IsEquation 
        ? CustomStation - CalculatedGlobalStation 
        : 0;


    public bool IsEquation
    {
        get => _isEquation;
        private set
        {
            if (value == _isEquation)
                return;
            _isEquation = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ResultingStationOffset));
        }
    }

    /// <summary>
    /// True when the custom station lies behind the calculated one; for example, custom 1000
    /// against calculated 1025 gives -25.
    /// </summary>
    public bool IsAmbiguousOverlength => ResultingStationOffset < 0;

    public bool OverlapsWithAnotherEquation
    {
        get => _overlapsWithAnotherEquation;
        private set
        {
            if (value == _overlapsWithAnotherEquation)
                return;
            _overlapsWithAnotherEquation = value;
            OnPropertyChanged();
        }
    }


    /// <summary>
    /// Numbers use invariant culture with one to three decimals; an equation prints as 1025.0 +75.0
    /// = 1100.0, and OL is appended when the offset is negative.
    /// </summary>
    public override string ToString()
    {
        if (!IsEquation)
        {
            return FormattableString.Invariant($"{CustomStation:0.0##}");
        }
        return FormattableString.Invariant($"{CalculatedGlobalStation:0.0##} {ResultingStationOffset:+0.0##;-0.0##} = {CustomStation:0.0##} {(IsAmbiguousOverlength ? "OL" : string.Empty)}");
    }

    /// <summary>
    /// Uses the current distance unit system, the global station format and the UI culture.
    /// Equations get the shared station-equation annotation, and plain entries get a text of their
    /// custom station in the primary track colour.
    /// </summary>
    private void UpdateOpenGlRepresentation()
    {
        var unit = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance);
        var fmt = WpfCoreSettings.Default.GlobalStationFormat;
        var ci = CultureInfo.CurrentUICulture;

        if (IsEquation)
        {
            var eq = GetStationEquationObject();
            _openGlMarker = BSplineTrackOpenGlObject.CreateStationEquationAnnotation(eq, TrackInfo, fmt, unit, ci);
        }
        else
        {
            var textAtBackAlong = new Station(CustomStation).Format(fmt, unit, ci, false);

            var settings = ColorSettings.Instance;
            var trackLineColor = settings.Analysis3DPrimaryTrackColor;

            _openGlMarker = new OpenGlOrientedText(TrackInfo.RightRailAtInnerEdge, TrackInfo.DirectionRight, TrackInfo.DirectionForward, [textAtBackAlong], 0.25, trackLineColor.R, trackLineColor.G, trackLineColor.B)
            {
                OptionalLineExtent = -TrackInfo.Gauge,
            };
        }
    }

    /// <summary>
    /// The calculated station is passed as the first value and the custom station as the second, at
    /// this entry's internal station.
    /// </summary>
    private StationEquation GetStationEquationObject()
    {
        var global = CalculatedGlobalStation;
        var local = CustomStation;
        return new StationEquation(global, local, TrackInfo.InternalStation);
    }

    /// <summary>
    /// Draws nothing until a marker has been built.
    /// </summary>
    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        _openGlMarker?.Draw(gl, cameraOffset);
    }

    /// <summary>
    /// Only equations with a non-zero offset become break points, and at least one is required. For
    /// descending chainage, both the equations and the original line are reversed. The arrays have
    /// one extra slot at each end for the stations at the internal begin and end, with zero offsets
    /// there. Example, ascending: one equation at internal 500 on a line from 0 to 2000, with
    /// calculated 1025 and custom 1100, gives stations 525, 1100, 2600 and offsets 0, -75, 0.
    /// </summary>
    internal static ChainageLine CreateChainageLine(IList<StationEquationViewModel> allSortedByLocalStation, bool ascending)
    {
        if (allSortedByLocalStation is null || allSortedByLocalStation.Count < 2)
        {
            throw new InvalidOperationException(allSortedByLocalStation?.ToString());
        }
        var equations = allSortedByLocalStation.Where(w => w.IsEquation && !w.ResultingStationOffset.Equals(0)).ToList();
        int count = equations.Count;
        if (count == 0)
        {
            throw new InvalidOperationException($"{string.Join("; ", allSortedByLocalStation)}");
        }

        var origin = equations[0].Track.ChainageLine;
        if (!ascending)
        {
            equations.Reverse();
            origin = origin.GetReversedCopy();
        }

        var first = equations[0];
        var last = equations[count - 1];


        var stations = new double[count + 2];
        var offsetsInMeters = new double[count + 2];
        stations[0] = first.CalculateChainageInternalBegin(ascending);
        stations[count + 1] = last.CalculateChainageInternalEnd(ascending);


        for (int i = 0; i < equations.Count; i++)
        {
            var current = equations[i];
            stations[i + 1] = current.CustomStation;
            offsetsInMeters[i + 1] = -current.ResultingStationOffset;
        }

        return origin.CopyWithCustomEquations(stations, offsetsInMeters);
    }

    /// <summary>
    /// Extrapolates back from the calculated station over the internal length to the internal
    /// begin, or to the internal end when descending.
    /// </summary>
    private double CalculateChainageInternalBegin(bool ascending)
    {
        var line = Track.ChainageLine;

        var internalStation = TrackInfo.InternalStation;
        var internalLen = ascending ? internalStation - line.InternalBeginStation : line.InternalEndStation - internalStation;

        return CalculatedGlobalStation - internalLen;
    }

    /// <summary>
    /// Extrapolates forward from the custom station, so chainage after the last break follows the
    /// custom value.
    /// </summary>
    private double CalculateChainageInternalEnd(bool ascending)
    {
        var line = Track.ChainageLine;

        var internalStation = TrackInfo.InternalStation;
        var internalLen = ascending ? line.InternalEndStation - internalStation : internalStation - line.InternalBeginStation;

        return CustomStation + internalLen;
    }
}
