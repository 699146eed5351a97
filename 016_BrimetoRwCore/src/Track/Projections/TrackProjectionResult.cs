/*
 * Adds station information to a local projection result. The internal and global stations and an
 * indirect-calculation flag are stored here, while every geometric query, offset measurement and
 * validity check is forwarded unchanged to the wrapped result. Because nothing is recomputed,
 * values from this type match those of the wrapped result exactly. Any change to offset, cant or
 * validity behaviour belongs in the wrapped result rather than here.
 */
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Projections
{
    internal class TrackProjectionResult : ITrackProjectionResult
    {
        /// <summary>
        /// Supplies all geometry. It is not checked for null, so every forwarding member depends on
        /// it being set.
        /// </summary>
        private readonly ILocalTrackProjectionResult _localTrackProjectionResult;

        /// <summary>
        /// The stations are taken as given; nothing checks that they agree with the local station
        /// of the wrapped result.
        /// </summary>
        public TrackProjectionResult(ILocalTrackProjectionResult localTrackProjectionResult, bool indirectCalculation,
            double internalStation, Station globalStation)
        {
            _localTrackProjectionResult = localTrackProjectionResult;
            IndirectCalculation = indirectCalculation;
            InternalStation = internalStation;
            GlobalStation = globalStation;
        }

        public override string ToString()
        {
            // Only the wrapped result's text is returned, so the stored stations and flag do not
            // appear in it.
            return _localTrackProjectionResult.ToString();
        }

        /// <summary>
        /// Only stored and exposed; no member of this type reads it.
        /// </summary>
        public bool IndirectCalculation { get; }
        /// <summary>
        /// Kept apart from LocalStation, which is read from the wrapped result rather than from
        /// this value.
        /// </summary>
        public double InternalStation { get; }
        public Station GlobalStation { get; }

        /// <summary>
        /// From here down, members forward to the wrapped result with the same arguments.
        /// </summary>
        public Point3D OriginalPoint => _localTrackProjectionResult.OriginalPoint;
        public Vector3D ProjectionDirection => _localTrackProjectionResult.ProjectionDirection;
        public double Distance => _localTrackProjectionResult.Distance;
        public double ProjectionTangentAngle => _localTrackProjectionResult.ProjectionTangentAngle;
        public double ParametricSplineLocation => _localTrackProjectionResult.ParametricSplineLocation;
        public double LocalStation => _localTrackProjectionResult.LocalStation;
        public Point3D LeftRailAtInnerEdge => _localTrackProjectionResult.LeftRailAtInnerEdge;
        public Point3D LeftRailAtMidOfRailHead => _localTrackProjectionResult.LeftRailAtMidOfRailHead;
        public Point3D TrackCenter => _localTrackProjectionResult.TrackCenter;
        public Point3D RightRailAtInnerEdge => _localTrackProjectionResult.RightRailAtInnerEdge;
        public Point3D RightRailAtMidOfRailHead => _localTrackProjectionResult.RightRailAtMidOfRailHead;
        public double Inclination => _localTrackProjectionResult.Inclination;
        public double Gauge => _localTrackProjectionResult.Gauge;
        public GaugeExtensionDetails GaugeExtension => _localTrackProjectionResult.GaugeExtension;
        public double ReferenceGauge => _localTrackProjectionResult.ReferenceGauge;
        public double CantBase => _localTrackProjectionResult.CantBase;
        public double BearingAngle => _localTrackProjectionResult.BearingAngle;
        public double GradientAngle => _localTrackProjectionResult.GradientAngle;
        public Side HeightReferenceRail => _localTrackProjectionResult.HeightReferenceRail;
        public Side PositionReferenceRail => _localTrackProjectionResult.PositionReferenceRail;
        public Vector3D DirectionRight => _localTrackProjectionResult.DirectionRight;
        public Vector3D DirectionForward => _localTrackProjectionResult.DirectionForward;
        public Vector3D DirectionUpwards => _localTrackProjectionResult.DirectionUpwards;

        public Point3D TransformPointFromAxis3D(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _localTrackProjectionResult.TransformPointFromAxis3D(lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        public Point3D TransformPointFromCenter(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _localTrackProjectionResult.TransformPointFromCenter(lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        public Point3D TransformPoint(Point3D reference, double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _localTrackProjectionResult.TransformPoint(reference, lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        /// <summary>
        /// All the cant variants forward, so sign conventions and the virtual-rail choice are
        /// decided by the wrapped result.
        /// </summary>
        public double GetCant(DesignTrackType trackType)
        {
            return _localTrackProjectionResult.GetCant(trackType);
        }

        public double GetSignedCant()
        {
            return _localTrackProjectionResult.GetSignedCant();
        }

        public double GetCant()
        {
            return _localTrackProjectionResult.GetCant();
        }

        public double GetCantOffset()
        {
            return _localTrackProjectionResult.GetCantOffset();
        }

        public double GetCantVirtual(Side virtualHeightReferenceRail)
        {
            return _localTrackProjectionResult.GetCantVirtual(virtualHeightReferenceRail);
        }

        /// <summary>
        /// Axis queries forward as well; the choice per track type is left to the wrapped result.
        /// </summary>
        public Point3D GetTrackAxis(DesignTrackType trackType)
        {
            return _localTrackProjectionResult.GetTrackAxis(trackType);
        }

        public Point3D GetTrackAxis3D()
        {
            return _localTrackProjectionResult.GetTrackAxis3D();
        }

        public Point3D GetTrackAxisDbStd()
        {
            return _localTrackProjectionResult.GetTrackAxisDbStd();
        }

        /// <summary>
        /// The virtual-axis variant passes all three choices through in the same order.
        /// </summary>
        public Point3D GetTrackAxisVirtual(Side virtualPositionReferenceRail, Side virtualHeightReferenceRail, bool elevationFromGradient)
        {
            return _localTrackProjectionResult.GetTrackAxisVirtual(virtualPositionReferenceRail, virtualHeightReferenceRail,
                elevationFromGradient);
        }

        public double GetElevationOnGradient()
        {
            return _localTrackProjectionResult.GetElevationOnGradient();
        }

        public double GetElevationOnGradientVirtual(Side virtualHeightReferenceRail)
        {
            return _localTrackProjectionResult.GetElevationOnGradientVirtual(virtualHeightReferenceRail);
        }

        /// <summary>
        /// Offsets are computed by the wrapped result, including the choice of frame from the two
        /// perpendicular flags.
        /// </summary>
        public CoordinateOffset MeasureOffset(Point3D referencePoint, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _localTrackProjectionResult.MeasureOffset(referencePoint, perpendicularToGradient,
                perpendicularToCant);
        }

        public CoordinateOffset MeasureOffsetToCenter(bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _localTrackProjectionResult.MeasureOffsetToCenter(perpendicularToGradient, perpendicularToCant);
        }

        /// <summary>
        /// Track types the wrapped result does not support fail there, not here.
        /// </summary>
        public CoordinateOffset MeasureOffsetToAxis(DesignTrackType trackType, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _localTrackProjectionResult.MeasureOffsetToAxis(trackType, perpendicularToGradient, perpendicularToCant);
        }

        public CoordinateOffset MeasureOffsetToAxis3D(bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _localTrackProjectionResult.MeasureOffsetToAxis3D(perpendicularToGradient, perpendicularToCant);
        }

        public CoordinateOffset MeasureOffsetToAxisDbStd(bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _localTrackProjectionResult.MeasureOffsetToAxisDbStd(perpendicularToGradient, perpendicularToCant);
        }

        /// <summary>
        /// The closer-rail side is written through the out parameter by the wrapped result and
        /// passed on as is.
        /// </summary>
        public CoordinateOffset MeasureOffsetToCloserRail(bool perpendicularToGradient, bool perpendicularToCant, out Side closerRail)
        {
            return _localTrackProjectionResult.MeasureOffsetToCloserRail(perpendicularToGradient, perpendicularToCant, out closerRail);
        }

        /// <summary>
        /// Forwards the same way as the plain closer-rail call.
        /// </summary>
        public CoordinateOffset MeasureOffsetToCloserRailSplitAxis(bool perpendicularToGradient, bool perpendicularToCant, out Side closerRail)
        {
            return _localTrackProjectionResult.MeasureOffsetToCloserRailSplitAxis(perpendicularToGradient, perpendicularToCant, out closerRail);
        }

        /// <summary>
        /// Validity is that of the wrapped result; the stored stations take no part in it.
        /// </summary>
        public bool IsValid()
        {
            return _localTrackProjectionResult.IsValid();
        }

        public bool IsValid(double angularToleranceInRadians, double distanceThreshold)
        {
            return _localTrackProjectionResult.IsValid(angularToleranceInRadians, distanceThreshold);
        }

        /// <summary>
        /// Throws whatever the wrapped result throws; this type adds no checks of its own.
        /// </summary>
        public void ThrowIfInvalid()
        {
            _localTrackProjectionResult.ThrowIfInvalid();
        }
    }
}
