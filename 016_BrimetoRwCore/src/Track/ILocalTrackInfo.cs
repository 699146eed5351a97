/*
 * The state of a track at one local station: spline location, rail and centre points, gauge,
 * cant, directions and the helpers that place points relative to the track. Implemented by
 * LocalTrackInfoBase and by the projection results that wrap one.
 */
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track
{
    public interface ILocalTrackInfo
    {
        double ParametricSplineLocation { get; }

        double LocalStation { get; }

        Point3D LeftRailAtInnerEdge { get; }

        Point3D LeftRailAtMidOfRailHead { get; }

        Point3D TrackCenter { get; }

        Point3D RightRailAtInnerEdge { get; }

        Point3D RightRailAtMidOfRailHead { get; }

        double Inclination { get; }

        double Gauge { get; }

        GaugeExtensionDetails GaugeExtension { get; }

        double ReferenceGauge { get; }

        double CantBase { get; }

        double BearingAngle { get; }

        double GradientAngle { get; }

        Side HeightReferenceRail { get; }

        Side PositionReferenceRail { get; }

        Vector3D DirectionRight { get; }

        Vector3D DirectionForward { get; }

        Vector3D DirectionUpwards { get; }

        Point3D TransformPoint(Point3D reference, double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant);

        Point3D TransformPointFromAxis3D(double lateral, double height, bool perpendicularToGradient = true, bool perpendicularToCant = true);

        Point3D TransformPointFromCenter(double lateral, double height, bool perpendicularToGradient = true, bool perpendicularToCant = true);

        double GetCant(DesignTrackType trackType);

        double GetSignedCant();

        double GetCant();

        double GetCantOffset();

        double GetCantVirtual(Side virtualHeightReferenceRail);

        Point3D GetTrackAxis(DesignTrackType trackType);

        Point3D GetTrackAxis3D();

        Point3D GetTrackAxisDbStd();

        Point3D GetTrackAxisVirtual(Side virtualPositionReferenceRail, Side virtualHeightReferenceRail, bool elevationFromGradient);

        double GetElevationOnGradient();

        double GetElevationOnGradientVirtual(Side virtualHeightReferenceRail);
    }

    /// <summary>
    /// Local track info that also knows its internal and global station (TrackInfoBase).
    /// </summary>
    public interface ITrackInfo : ILocalTrackInfo
    {
        double InternalStation { get; }

        Station GlobalStation { get; }
    }
}
