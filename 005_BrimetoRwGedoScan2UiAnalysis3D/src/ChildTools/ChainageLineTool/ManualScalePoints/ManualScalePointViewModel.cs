/*
 * One entry of the scale-point list: a position on the chainage line's spline (its parametric
 * location) and the station the user gives it there. Draw marks the entry with its station text.
 */
using System.Globalization;

using SharpGL;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Metadata.Generic.ChainageScalePoints;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.ManualScalePoints;

internal sealed class ManualScalePointViewModel : ViewModelBase
{
    private readonly OpenGlOrientedText _openGlMarker;

    private ManualScalePointViewModel(ITrackInfo trackInfo, double parametricChainageLocation, double station)
    {
        TrackInfo = trackInfo;
        ParametricChainageLocation = parametricChainageLocation;
        Station = station;

        if (trackInfo != null)
        {
            var unit = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance);
            var text = new Station(station).Format(WpfCoreSettings.Default.GlobalStationFormat, unit, CultureInfo.CurrentUICulture, false);
            var color = ColorSettings.Instance.Analysis3DPrimaryTrackColor;
            _openGlMarker = new OpenGlOrientedText(trackInfo.RightRailAtInnerEdge, trackInfo.DirectionRight, trackInfo.DirectionForward, [text], 0.25, color.R, color.G, color.B)
            {
                OptionalLineExtent = -trackInfo.Gauge,
            };
        }
    }

    /// <summary>
    /// The clicked track position is projected onto the chainage line's spline.
    /// </summary>
    internal static ManualScalePointViewModel CreateNew(ITrackInfo info, ChainageLine line, double station)
    {
        var parametric = line.Projection.Project(info.TrackCenter, true).ParametricSplineLocation;
        return new ManualScalePointViewModel(info, parametric, station);
    }

    /// <summary>
    /// An entry for a scale point the track already carries; its position on the track is found
    /// from its parametric location.
    /// </summary>
    internal static ManualScalePointViewModel FromScalePoint(BSplineTrack track, ChainageScalePoint scalePoint)
    {
        var point = track.ChainageLine.Spline.EvaluateAtParametric(scalePoint.ParametricLocation);
        ITrackInfo info = track.TryProject(false, point, false, out var projection) ? projection : null;
        return new ManualScalePointViewModel(info, scalePoint.ParametricLocation, scalePoint.InternalStation);
    }

    public ITrackInfo TrackInfo { get; }

    public double ParametricChainageLocation { get; }

    public double Station { get; }

    public ChainageScalePoint ScalePoint => new(ParametricChainageLocation, Station);

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        _openGlMarker?.Draw(gl, cameraOffset);
    }

    public override string ToString() => FormattableString.Invariant($"{Station:0.0##}");
}
