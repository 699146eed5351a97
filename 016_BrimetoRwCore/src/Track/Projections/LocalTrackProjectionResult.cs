/*
 * Wraps a raw spline projection together with the track geometry found at the projected location,
 * and measures lateral and height offsets of the projected point from the track centre, an axis or
 * the nearer rail. Validity, the original point, the distance and the tangent angle come from the
 * spline result. All rail positions, cant, axes and direction vectors come from the track info.
 * Every offset method funnels into MeasureOffset, which resolves the difference between the
 * original point and a chosen reference point along a right and an upward direction. The rail-side
 * methods call it twice, first to pick the side and then to measure.
 */
using System;
using System.Diagnostics;
using Brimeto.Rw.Core.Exceptions;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Projections
{
    internal class LocalTrackProjectionResult : ILocalTrackProjectionResult
    {
        /// <summary>
        /// The spline result owns the projected point and its validity, while the track info owns
        /// the geometry at the projected location. Neither is checked for null, so both must be
        /// supplied.
        /// </summary>
        private readonly BSplineProjectionResult _bSplineProjectionResult;
        private readonly ILocalTrackInfo _trackInfo;

        public LocalTrackProjectionResult(BSplineProjectionResult bSplineProjectionResult, ILocalTrackInfo trackInfo)
        {
            _bSplineProjectionResult = bSplineProjectionResult;
            _trackInfo = trackInfo;
        }

        public Point3D OriginalPoint => _bSplineProjectionResult.OriginalPoint;
        public Vector3D ProjectionDirection => _bSplineProjectionResult.ProjectionDirection;
        public double Distance => _bSplineProjectionResult.Distance;
        public double ProjectionTangentAngle => _bSplineProjectionResult.ProjectionTangentAngle;

        public bool IsValid()
        {
            // Uses the spline result's default tolerances, and ThrowIfInvalid relies on this
            // overload.
            return _bSplineProjectionResult.IsValid();
        }

        public bool IsValid(double angularToleranceInRadians, double distanceThreshold)
        {
            return _bSplineProjectionResult.IsValid(angularToleranceInRadians, distanceThreshold);
        }

        [DebuggerStepThrough]
        public void ThrowIfInvalid()
        {
            if (!IsValid())
            {
                // Passes the whole spline result to the exception rather than just a flag.
                throw new ProjectionToTrackNotPerpendicularException(_bSplineProjectionResult);
            }
        }

        public CoordinateOffset MeasureOffset(Point3D referencePoint, bool perpendicularToGradient, bool perpendicularToCant)
        {
            Vector3D trackCenterDirectionVectorRight;
            Vector3D trackCenterDirectionVectorUpwards;
            // With both flags set, the track info's own right and upward vectors are used as they
            // are. Any other combination rebuilds the frame from the forward direction and the
            // inclination.
            if (perpendicularToGradient && perpendicularToCant)
            {
                trackCenterDirectionVectorRight = DirectionRight;
                trackCenterDirectionVectorUpwards = DirectionUpwards;
            }
            else
            {
                // Only the right and upward outputs are used; the middle output is discarded.
                var placeHolder = new Vector3D();
                LocalTrackInfoBase.ComputeCoordinateSystem(DirectionForward, perpendicularToGradient, perpendicularToCant, Inclination,
                    out trackCenterDirectionVectorRight, out placeHolder, out trackCenterDirectionVectorUpwards);
            }

            // The matrix has the right vector as its first column and the upward vector as its
            // second. Solving for the difference vector therefore yields the two coefficients that
            // combine these directions into it.
            var svd = new SVD(new[]
            {
                new[]{trackCenterDirectionVectorRight.X,trackCenterDirectionVectorUpwards.X},
                new[]{trackCenterDirectionVectorRight.Y,trackCenterDirectionVectorUpwards.Y},
                new[]{trackCenterDirectionVectorRight.Z,trackCenterDirectionVectorUpwards.Z}
            });
            // The difference points from the reference point to the original point, so a positive
            // first coefficient means the original point lies on the side the right vector points
            // to. Example: right (1,0,0), upward (0,0,1) and a difference of (0.3, 0, -0.1) give
            // 0.3 and -0.1.
            var toSolve = new[]
            {
                OriginalPoint.X - referencePoint.X,
                OriginalPoint.Y - referencePoint.Y,
                OriginalPoint.Z - referencePoint.Z
            };
            var solution = svd.Solve(toSolve);

            var offsetLateral = solution[0];
            // The second coefficient lies along the upward vector and is passed as the second
            // CoordinateOffset value.
            var offsetHorizontal = solution[1];

            return new CoordinateOffset(offsetLateral, offsetHorizontal);
        }

        public CoordinateOffset MeasureOffsetToCenter(bool perpendicularToGradient, bool perpendicularToCant)
        {
            // Measures against the track centre point exactly as the track info reports it.
            return MeasureOffset(TrackCenter, perpendicularToGradient, perpendicularToCant);
        }

        public CoordinateOffset MeasureOffsetToAxis(DesignTrackType trackType, bool perpendicularToGradient, bool perpendicularToCant)
        {
            // Both DB track types measure from the DB standard axis and the Swiss type from the
            // track centre; any other value throws.
            switch (trackType)
            {
                case DesignTrackType.DBNorm:
                case DesignTrackType.DB2020:
                    return MeasureOffsetToAxisDbStd(perpendicularToGradient, perpendicularToCant);
                case DesignTrackType.Switzerland:
                    return MeasureOffsetToCenter(perpendicularToGradient, perpendicularToCant);
                default:
                    throw new ArgumentOutOfRangeException(nameof(trackType), trackType, null);
            }
        }

        public CoordinateOffset MeasureOffsetToAxis3D(bool perpendicularToGradient, bool perpendicularToCant)
        {
            return MeasureOffset(GetTrackAxis3D(), perpendicularToGradient, perpendicularToCant);
        }

        public CoordinateOffset MeasureOffsetToAxisDbStd(bool perpendicularToGradient, bool perpendicularToCant)
        {
            return MeasureOffset(GetTrackAxisDbStd(), perpendicularToGradient, perpendicularToCant);
        }

        public CoordinateOffset MeasureOffsetToCloserRail(bool perpendicularToGradient, bool perpendicularToCant, out Side closerRail)
        {
            Point3D railPoint;
            // A negative lateral offset from the centre selects the left rail, while zero or
            // positive selects the right. A point exactly on the centre is therefore measured
            // against the right rail.
            if (MeasureOffsetToCenter(perpendicularToGradient, perpendicularToCant).Lateral < 0)
            {
                closerRail = Side.Left;
                railPoint = LeftRailAtInnerEdge;
            }
            else
            {
                closerRail = Side.Right;
                railPoint = RightRailAtInnerEdge;
            }

            // The same two flags decide the side and the final measurement, so both are taken in
            // the same frame.
            return MeasureOffset(railPoint, perpendicularToGradient, perpendicularToCant);
        }

        public CoordinateOffset MeasureOffsetToCloserRailSplitAxis(bool perpendicularToGradient, bool perpendicularToCant, out Side closerRail)
        {
            Point3D railPoint;
            // Same as MeasureOffsetToCloserRail, except that the side is decided by the offset to
            // the 3D axis rather than to the track centre. The chosen side can differ whenever
            // that axis is not at the centre.
            if (MeasureOffsetToAxis3D(perpendicularToGradient, perpendicularToCant).Lateral < 0)
            {
                closerRail = Side.Left;
                railPoint = LeftRailAtInnerEdge;
            }
            else
            {
                closerRail = Side.Right;
                railPoint = RightRailAtInnerEdge;
            }

            return MeasureOffset(railPoint, perpendicularToGradient, perpendicularToCant);
        }

        /// <summary>
        /// The remaining members forward unchanged to the track info, so geometry queries never
        /// touch the spline result.
        /// </summary>
        public double ParametricSplineLocation => _trackInfo.ParametricSplineLocation;
        public double LocalStation => _trackInfo.LocalStation;
        public Point3D LeftRailAtInnerEdge => _trackInfo.LeftRailAtInnerEdge;
        public Point3D LeftRailAtMidOfRailHead => _trackInfo.LeftRailAtMidOfRailHead;
        public Point3D TrackCenter => _trackInfo.TrackCenter;
        public Point3D RightRailAtInnerEdge => _trackInfo.RightRailAtInnerEdge;
        public Point3D RightRailAtMidOfRailHead => _trackInfo.RightRailAtMidOfRailHead;
        public double Inclination => _trackInfo.Inclination;
        public double Gauge => _trackInfo.Gauge;
        public GaugeExtensionDetails GaugeExtension => _trackInfo.GaugeExtension;
        public double ReferenceGauge => _trackInfo.ReferenceGauge;
        public double CantBase => _trackInfo.CantBase;
        public double BearingAngle => _trackInfo.BearingAngle;
        public double GradientAngle => _trackInfo.GradientAngle;
        public Side HeightReferenceRail => _trackInfo.HeightReferenceRail;
        public Side PositionReferenceRail => _trackInfo.PositionReferenceRail;
        public Vector3D DirectionRight => _trackInfo.DirectionRight;
        public Vector3D DirectionForward => _trackInfo.DirectionForward;
        public Vector3D DirectionUpwards => _trackInfo.DirectionUpwards;
        public Point3D TransformPointFromAxis3D(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _trackInfo.TransformPointFromAxis3D(lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        public Point3D TransformPointFromCenter(double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _trackInfo.TransformPointFromCenter(lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        public Point3D TransformPoint(Point3D reference, double lateral, double height, bool perpendicularToGradient, bool perpendicularToCant)
        {
            return _trackInfo.TransformPoint(reference, lateral, height, perpendicularToGradient, perpendicularToCant);
        }

        public double GetCant(DesignTrackType trackType)
        {
            return _trackInfo.GetCant(trackType);
        }

        public double GetSignedCant()
        {
            return _trackInfo.GetSignedCant();
        }

        public double GetCant()
        {
            return _trackInfo.GetCant();
        }

        public double GetCantOffset()
        {
            return _trackInfo.GetCantOffset();
        }

        public double GetCantVirtual(Side virtualHeightReferenceRail)
        {
            return _trackInfo.GetCantVirtual(virtualHeightReferenceRail);
        }

        public Point3D GetTrackAxis(DesignTrackType trackType)
        {
            return _trackInfo.GetTrackAxis(trackType);
        }

        public Point3D GetTrackAxis3D()
        {
            return _trackInfo.GetTrackAxis3D();
        }

        public Point3D GetTrackAxisDbStd()
        {
            return _trackInfo.GetTrackAxisDbStd();
        }

        public Point3D GetTrackAxisVirtual(Side virtualPositionReferenceRail, Side virtualHeightReferenceRail,
            bool elevationFromGradient)
        {
            return _trackInfo.GetTrackAxisVirtual(virtualPositionReferenceRail, virtualHeightReferenceRail, elevationFromGradient);
        }

        public double GetElevationOnGradient()
        {
            return _trackInfo.GetElevationOnGradient();
        }

        public double GetElevationOnGradientVirtual(Side virtualHeightReferenceRail)
        {
            return _trackInfo.GetElevationOnGradientVirtual(virtualHeightReferenceRail);
        }
    }
}
