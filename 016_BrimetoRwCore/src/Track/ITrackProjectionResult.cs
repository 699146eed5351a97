/*
 * Results of projecting a point onto a track: the track info at the foot point plus the original
 * point, the offsets measured from it and the validity checks. ILocalTrackProjectionResult is the
 * local-station result (LocalTrackProjectionResult), ITrackProjectionResult adds internal and
 * global stations (TrackProjectionResult), ILocalTrackPlaneProjectionResult is the result of the
 * plane projection (LocalTrackPlaneProjectionResult).
 */
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// Besides the track info at the foot point, this interface gives the point that was projected,
    /// the projection direction, distance and tangent angle, and the validity checks and offset
    /// measurements on top of them.
    /// </summary>
    public interface ILocalTrackProjectionResult : ILocalTrackInfo
    {
        Point3D OriginalPoint { get; }

        Vector3D ProjectionDirection { get; }

        double Distance { get; }

        double ProjectionTangentAngle { get; }

        bool IsValid();

        /// <summary>
        /// This overload takes the angular tolerance, in radians, and the distance limit from the
        /// caller instead of relying on the parameterless IsValid.
        /// </summary>
        bool IsValid(double angularToleranceInRadians, double distanceThreshold);

        void ThrowIfInvalid();

        /// <summary>
        /// The two flags mean the same as in ILocalTrackInfo.TransformPoint. They default to true
        /// here and in MeasureOffsetToCenter, while the axis and rail variants below must have them
        /// passed explicitly.
        /// </summary>
        CoordinateOffset MeasureOffset(Point3D referencePoint, bool perpendicularToGradient = true, bool perpendicularToCant = true);

        CoordinateOffset MeasureOffsetToCenter(bool perpendicularToGradient = true, bool perpendicularToCant = true);

        CoordinateOffset MeasureOffsetToAxis(DesignTrackType trackType, bool perpendicularToGradient, bool perpendicularToCant);

        CoordinateOffset MeasureOffsetToAxis3D(bool perpendicularToGradient, bool perpendicularToCant);

        CoordinateOffset MeasureOffsetToAxisDbStd(bool perpendicularToGradient, bool perpendicularToCant);

        /// <summary>
        /// Besides the offset, this reports through closerRail which rail the offset was measured
        /// to. The split-axis variant below reports the rail the same way.
        /// </summary>
        CoordinateOffset MeasureOffsetToCloserRail(bool perpendicularToGradient, bool perpendicularToCant, out Side closerRail);

        CoordinateOffset MeasureOffsetToCloserRailSplitAxis(bool perpendicularToGradient, bool perpendicularToCant, out Side closerRail);
    }

    /// <summary>
    /// This interface redeclares OriginalPoint, IsValid, ThrowIfInvalid and the MeasureOffset
    /// family, which hides the same members of ILocalTrackProjectionResult. A call through this
    /// interface binds to these declarations, and an implementing class with one public member of
    /// each signature satisfies both interfaces.
    /// </summary>
    public interface ITrackProjectionResult : ITrackInfo, ILocalTrackProjectionResult
    {
        /// <summary>
        /// True if the stations were not projected directly but derived another way.
        /// </summary>
        bool IndirectCalculation { get; }

        Point3D OriginalPoint { get; }

        bool IsValid();

        bool IsValid(double angularToleranceInRadians, double distanceThreshold);

        void ThrowIfInvalid();

        CoordinateOffset MeasureOffset(Point3D referencePoint, bool perpendicularToGradient = true, bool perpendicularToCant = true);

        CoordinateOffset MeasureOffsetToCenter(bool perpendicularToGradient = true, bool perpendicularToCant = true);

        CoordinateOffset MeasureOffsetToAxis(DesignTrackType trackType, bool perpendicularToGradient, bool perpendicularToCant);

        CoordinateOffset MeasureOffsetToAxis3D(bool perpendicularToGradient, bool perpendicularToCant);

        CoordinateOffset MeasureOffsetToAxisDbStd(bool perpendicularToGradient, bool perpendicularToCant);

        CoordinateOffset MeasureOffsetToCloserRail(bool perpendicularToGradient, bool perpendicularToCant, out Side closerRail);

        CoordinateOffset MeasureOffsetToCloserRailSplitAxis(bool perpendicularToGradient, bool perpendicularToCant, out Side closerRail);
    }

    /// <summary>
    /// Unlike the other two results, this one has no Distance, no validity checks or tangent angle,
    /// and its offsets are CoordinateOffset3D. Its MeasureOffset takes both flags without default
    /// values.
    /// </summary>
    public interface ILocalTrackPlaneProjectionResult : ILocalTrackInfo
    {
        Point3D OriginalPoint { get; }

        Plane3D Plane { get; }

        int IterationsUntilConverged { get; }

        CoordinateOffset3D MeasureOffsetForImuDataProcessor(Side fixedSide);

        CoordinateOffset3D MeasureOffsetToFixedSide(Side fixedSide, bool perpendicularToGradient, bool perpendicularToCant);

        CoordinateOffset3D MeasureOffset(Point3D referencePoint, bool perpendicularToGradient, bool perpendicularToCant);
    }
}
