/*
 * Fits a recorded trolley trajectory to surveyed reference points, one segment per pair of
 * neighbouring points. Each segment's constructor derives an odometer scale from surveyed versus
 * measured distance, a rotation about P1's IMU position and a translation that carries P1's
 * reference point onto its target. ApplyTransforms then walks the time-ordered data once. It moves
 * to the next segment after each P2 timestamp and carries forward the odometer length added by
 * earlier scales. Segments must be chained so that each one's P2 is the next one's P1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Devices.IMU.Processing.Internal
{
    internal sealed class DistantReferencePointConnection
    {
        public static void ApplyTransforms(IList<TrolleyIMUDataPoint> data, params DistantReferencePointConnection[] segments)
        {
            // Null and empty both throw ArgumentNullException. Points before the first P1 are
            // transformed by the first segment, and points after the last P2 by the last segment.
            if (segments == null || segments.Length == 0)
            {
                throw new ArgumentNullException(nameof(segments));
            }

            ValidateOrder(segments);

            var index = 0;
            var odometerOffsetForNextSegment = 0d;
            var isLastSegment = index == (segments.Length - 1);
            var currentSegment = segments[index];
            var nextSegmentP2TimeStamp = currentSegment.P2.IMUData.TimeStamp;
            TrolleyIMUDataPoint prevData = null;
            var lastRpPlane = Plane3D.Undefined;
            var checkLastRpPlane = false;

            foreach (var current in data)
            {
                // A point strictly later than P2 moves on, and only one segment is advanced per
                // point. A point with exactly P2's timestamp stays in the current segment.
                if (!isLastSegment && current.TimeStamp > nextSegmentP2TimeStamp)
                {
                    // Each earlier segment adds (scale - 1) times its odometer span. For example,
                    // scale 1.01 over 100 m adds 1 m to every later reading.
                    odometerOffsetForNextSegment += currentSegment.OdometerOffsetForNextSegment;
                    ++index;
                    isLastSegment = index == (segments.Length - 1);
                    currentSegment = segments[index];
                    nextSegmentP2TimeStamp = currentSegment.P2.IMUData.TimeStamp;
                    // The plane passes through the previous segment's last point, already
                    // transformed, and faces its forward direction.
                    lastRpPlane = prevData == null ? Plane3D.Undefined : new Plane3D(prevData.Position, prevData.Forward);
                    checkLastRpPlane = true;
                }

                currentSegment.ApplyTransform(current, odometerOffsetForNextSegment);

                if (checkLastRpPlane)
                {
                    // Points of the new segment that land behind that plane are pinned to that
                    // last position. The check ends at the first point in front of the plane, so
                    // the joined trajectory does not step backwards at the junction.
                    if (lastRpPlane.SignedDistance(current.Position) < 0)
                    {
                        current.Position = lastRpPlane.Point;
                    }
                    else
                    {
                        checkLastRpPlane = false;
                    }
                }

                prevData = current;
            }
        }

        /// <summary>
        /// The odometer is scaled about the segment's start reading. With center 200, scale 1.01
        /// and reading 250, the result is 250.5 plus the offset from earlier segments. The position
        /// offset from RotationCenter is rotated and scaled, then Translation is added.
        /// </summary>
        private void ApplyTransform(TrolleyIMUDataPoint item, double odometerOffsetFromPreviousSegments)
        {
            var odometerScale = OdometerScale;
            var odometerScaleCenter = OdometerScaleCenter;
            var rotation = Rotation;
            var rotationCenter = RotationCenter;
            var translation = Translation;

            var odometerPosition = item.ModifiedOdometer - odometerScaleCenter;
            var originalPos = item.Position;

            item.ModifiedOdometer = odometerOffsetFromPreviousSegments + odometerScale * odometerPosition + odometerScaleCenter;
            item.RotateCoordinates(rotation);
            item.Position = rotation * (originalPos - rotationCenter) * odometerScale + rotationCenter + translation;
        }

        public DistantReferencePointConnection(DistantReferencePoint p1, DistantReferencePoint p2)
        {
            P1 = p1 ?? throw new ArgumentNullException(nameof(p1));
            P2 = p2 ?? throw new ArgumentNullException(nameof(p2));

            // P1 must be strictly earlier than P2, so every segment covers a positive time span.
            if (p1.IMUData.Position.IsUndefined || p2.IMUData.Position.IsUndefined)
            {
                throw new ArgumentException("trajectory undefined");
            }

            if (p1.IMUData.TimeStamp >= p2.IMUData.TimeStamp)
            {
                throw new ArgumentException("invalid timestamp order");
            }

            // actualP2 receives the scaled position of P2's reference point, so the rotation below
            // is built from the scaled line.
            OdometerScale = CalculateScale(p1, p2, out var actualP1, out var actualP2);

            var odometer1 = p1.IMUData.ModifiedOdometer;
            var odometer2 = p2.IMUData.ModifiedOdometer;
            // Centering on P1 leaves P1's reading unchanged, while P2's reading grows by exactly
            // OdometerOffsetForNextSegment. The next segment adds that amount to all its points,
            // so readings stay continuous across the joint.
            OdometerScaleCenter = odometer1;
            OdometerOffsetForNextSegment = (OdometerScale - 1) * (odometer2 - odometer1);

            // line-through-reference-point rotation considering possible distant reference point scale for left-rail-only data
            var actualRotation = new Vector3D(actualP1, actualP2);
            var targetRotation = new Vector3D(p1.ReferencePoint, p2.ReferencePoint);
            Rotation = CalculateRollInvariantRotation(actualRotation, targetRotation);
            RotationCenter = p1.IMUData.Position;

            // translation by (reference - actual) starting from rp1, considering rotation
            Translation = CalculateTranslationAndConsiderRotation(p1, actualP1, Rotation);
        }

        public DistantReferencePoint P1 { get; }

        public DistantReferencePoint P2 { get; }

        public double OdometerScale { get; }

        public double OdometerScaleCenter { get; }

        public double OdometerOffsetForNextSegment { get; }

        public Matrix3D Rotation { get; }

        public Point3D RotationCenter { get; }

        public Vector3D Translation { get; }

        /// <summary>
        /// Returns 1 and the unscaled P2 point when the left rail inner edges are under 1 mm apart.
        /// Otherwise it finds the point on the track-direction line through P2's local reference
        /// point that lies at the surveyed distance from P1's local reference point.
        /// </summary>
        private static double CalculateScale(DistantReferencePoint p1, DistantReferencePoint p2, out Point3D actualP1, out Point3D scaledActualP2)
        {
            var actualTrackNeighbourPositionP1 = p1.GetIMULeftRailInnerEdge();
            var actualTrackNeighbourPositionP2 = p2.GetIMULeftRailInnerEdge();
            actualP1 = p1.GetReferencePointInLocalImuSystem();
            var actualP2 = p2.GetReferencePointInLocalImuSystem();

            var actualTrackDirection = new Vector3D(actualTrackNeighbourPositionP1, actualTrackNeighbourPositionP2);
            var actualTrackLength = actualTrackDirection.Length();

            // scale only viable for reasonable track lengths
            if (actualTrackLength < 0.001)
            {
                scaledActualP2 = actualP2;
                return 1d;
            }

            var targetP2RefLocalReferencedFromP1Ref = Point3D.Distance(p1.ReferencePoint, p2.ReferencePoint);
            var possiblePointsTargetP2 = new Sphere3D(actualP1, targetP2RefLocalReferencedFromP1Ref);

            // use the track line through actual p2 as the scale model
            var actualTrackFitLine = new Line3D(actualP2, actualTrackDirection);

            // find the scaled solution for p2ref
            var scaledActualP2Tuple = possiblePointsTargetP2.Intersect(actualTrackFitLine)
                .OrderBy(tuple => Math.Abs(tuple.Item1))
                .FirstOrDefault();

            if (scaledActualP2Tuple == null)
            {
                // this case is a no-solution case, should never happen theoretically
                scaledActualP2 = actualP2;
                return 1d;
            }

            // calculate scale from actual track length and scaled actual track length
            scaledActualP2 = scaledActualP2Tuple.Item2;
            var scaledActualDisplacement = Point3D.Distance(actualP2, scaledActualP2);

            // The sign of Item1 decides whether the track is lengthened or shortened. With a 100 m
            // track and a 0.5 m displacement, a positive Item1 gives 1.005 and a negative one
            // gives 0.995.
            return (actualTrackLength + Math.Sign(scaledActualP2Tuple.Item1) * scaledActualDisplacement) / actualTrackLength;
        }

        /// <summary>
        /// Each frame is built from the direction, its cross product with global Z (a horizontal
        /// side axis) and a third axis perpendicular to both. The transpose inverts the orthonormal
        /// actual frame, so the product turns the actual direction onto the reference one. The side
        /// axis stays horizontal, so no roll is added.
        /// </summary>
        private static Matrix3D CalculateRollInvariantRotation(Vector3D actual, Vector3D reference)
        {
            var xAxisActual = actual.Normalize();
            var xAxisTmp = Vector3D.CrossProduct(xAxisActual, Vector3D.ZAxis).Normalize();
            var zAxisActual = Vector3D.CrossProduct(xAxisTmp, xAxisActual).Normalize();

            var actualToLocalTransform = new Matrix3D(xAxisTmp, xAxisActual, zAxisActual);

            var xAxisReference = reference.Normalize();
            var xAxisTmp2 = Vector3D.CrossProduct(xAxisReference, Vector3D.ZAxis).Normalize();
            var zAxisReference = Vector3D.CrossProduct(xAxisTmp2, xAxisReference).Normalize();
            var localToReferenceTransform = new Matrix3D(xAxisTmp2, xAxisReference, zAxisReference);

            return localToReferenceTransform * actualToLocalTransform.Transpose();
        }

        /// <summary>
        /// Rotating about the IMU position also moves actualP1, and the R·v − v term cancels that.
        /// With scale 1, ApplyTransform therefore carries actualP1 to actualP1 plus the target
        /// offset.
        /// </summary>
        private static Vector3D CalculateTranslationAndConsiderRotation(DistantReferencePoint p1, Point3D actualP1, Matrix3D rotation)
        {
            var displacement = p1.GetTargetOffset();
            var directionFromRotationCenterToP1 = new Vector3D(actualP1, p1.IMUData.Position);
            var translationFromRotation = rotation * directionFromRotationCenterToP1 - directionFromRotationCenterToP1;

            return displacement + translationFromRotation;
        }

        public override string ToString()
        {
            var rot = new Quaternion(Rotation);
            return string.Format(
                System.Globalization.NumberFormatInfo.InvariantInfo,
                "S:{0,7:F3}% R:{1:F4}° T:{2} ({3} -> {4})",
                100d * OdometerScale,
                rot.Angle * 180d / Math.PI,
                Translation,
                P1.Id,
                P2.Id);
        }

        /// <summary>
        /// Neighbouring pairs must be non-null, and the earlier P2 must equal the next P1 under !=.
        /// A gap or reordering throws and names both points.
        /// </summary>
        private static void ValidateOrder(DistantReferencePointConnection[] segments)
        {
            for (int i = 1; i < segments.Length; i++)
            {
                var prev = segments[i - 1];
                var next = segments[i];

                if (prev == null || next == null)
                {
                    throw new ArgumentNullException(nameof(segments));
                }

                if (prev.P2 != next.P1)
                {
                    throw new InvalidOperationException($"{prev.P2} != {next.P1}");
                }
            }
        }
    }
}
