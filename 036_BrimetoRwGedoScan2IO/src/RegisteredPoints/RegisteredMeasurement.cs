/*
 * The measurement of a registered point against a track: the track name, the reference the offsets
 * are taken from, and the track values at the point's projection (station, cant, gauge, offsets to
 * the centre line or 3D axis and to the nearer rail, perpendicular and vertical, height offset to
 * the gradient, rail and centre positions). The values are taken from the projection when the
 * measurement is made and kept, so it can be stored without its track; OnOriginalTrackLoaded takes
 * them again from the loaded track for a measurement attached to its analysis.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Side = Brimeto.Rw.Core.Side;

namespace Brimeto.Rw.GedoScan2.IO.RegisteredPoints;

public class RegisteredMeasurement
{
    public RegisteredMeasurement(string trackName, MeasurementReferencePoint referenceType, ITrackProjectionResult projection, bool attachAnalysis = false, bool isReferenceFixpoint = false)
    {
        TrackName = trackName;
        ReferenceType = referenceType;
        AttachAnalysis = attachAnalysis;
        IsReferenceFixpoint = isReferenceFixpoint;
        Measure(projection);
    }

    /// <summary>
    /// A measurement read back from a file, with the values it was stored with.
    /// </summary>
    internal RegisteredMeasurement(string trackName, MeasurementReferencePoint referenceType, bool attachAnalysis, bool isReferenceFixpoint,
                                   Point3D originalPoint, Station globalStation, double signedCant, double gauge,
                                   CoordinateOffset centerlineOffsetPerpendicular, CoordinateOffset centerlineOffsetVerticalUp,
                                   CoordinateOffset nearOffsetPerpendicular, CoordinateOffset nearOffsetVerticalUp,
                                   double heightOffsetToGradient, Side heightRefRail,
                                   Point3D leftRailAtInnerEdge, Point3D trackCenter, Point3D rightRailAtInnerEdge)
    {
        TrackName = trackName;
        ReferenceType = referenceType;
        AttachAnalysis = attachAnalysis;
        IsReferenceFixpoint = isReferenceFixpoint;
        OriginalPoint = originalPoint;
        GlobalStation = globalStation;
        SignedCant = signedCant;
        Gauge = gauge;
        CenterlineOffsetPerpendicular = centerlineOffsetPerpendicular;
        CenterlineOffsetVerticalUp = centerlineOffsetVerticalUp;
        NearOffsetPerpendicular = nearOffsetPerpendicular;
        NearOffsetVerticalUp = nearOffsetVerticalUp;
        HeightOffsetToGradient = heightOffsetToGradient;
        HeightRefRail = heightRefRail;
        LeftRailAtInnerEdge = leftRailAtInnerEdge;
        TrackCenter = trackCenter;
        RightRailAtInnerEdge = rightRailAtInnerEdge;
    }

    public string TrackName { get; }

    public MeasurementReferencePoint ReferenceType { get; }

    public bool AttachAnalysis { get; }

    public bool IsReferenceFixpoint { get; }

    public Point3D OriginalPoint { get; private set; }

    public Station GlobalStation { get; private set; }

    public double SignedCant { get; private set; }

    public double Gauge { get; private set; }

    public CoordinateOffset CenterlineOffsetPerpendicular { get; private set; }

    public CoordinateOffset CenterlineOffsetVerticalUp { get; private set; }

    public CoordinateOffset NearOffsetPerpendicular { get; private set; }

    public CoordinateOffset NearOffsetVerticalUp { get; private set; }

    public double HeightOffsetToGradient { get; private set; }

    public Side HeightRefRail { get; private set; }

    public Point3D LeftRailAtInnerEdge { get; private set; }

    public Point3D TrackCenter { get; private set; }

    public Point3D RightRailAtInnerEdge { get; private set; }

    /// <summary>
    /// Measures the point again on the loaded track; a point that no longer projects onto it keeps
    /// its values.
    /// </summary>
    public void OnOriginalTrackLoaded(BSplineTrack track)
    {
        if (!AttachAnalysis || track == null || OriginalPoint.IsUndefined)
            return;

        if (track.TryProject(true, OriginalPoint, true, out ITrackProjectionResult projection))
            Measure(projection);
    }

    private void Measure(ITrackProjectionResult projection)
    {
        OriginalPoint = projection.OriginalPoint;
        GlobalStation = projection.GlobalStation;
        SignedCant = projection.GetSignedCant();
        Gauge = projection.Gauge;
        bool fromAxis = ReferenceType == MeasurementReferencePoint.Axis;
        CenterlineOffsetPerpendicular = fromAxis ? projection.MeasureOffsetToAxis3D(true, true) : projection.MeasureOffsetToCenter(true, true);
        CenterlineOffsetVerticalUp = fromAxis ? projection.MeasureOffsetToAxis3D(true, false) : projection.MeasureOffsetToCenter(true, false);
        NearOffsetPerpendicular = projection.MeasureOffsetToCloserRail(true, true, out _);
        NearOffsetVerticalUp = projection.MeasureOffsetToCloserRail(true, false, out _);
        HeightOffsetToGradient = projection.OriginalPoint.Z - projection.GetElevationOnGradient();
        HeightRefRail = projection.HeightReferenceRail;
        LeftRailAtInnerEdge = projection.LeftRailAtInnerEdge;
        TrackCenter = projection.TrackCenter;
        RightRailAtInnerEdge = projection.RightRailAtInnerEdge;
    }
}
