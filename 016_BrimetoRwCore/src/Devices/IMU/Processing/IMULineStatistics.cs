/*
 * Derives how a surveyed reference frame is rotated and scaled relative to a measured stretch of
 * track. From a 3D rotation, an odometer scale and an ordered list of points, it keeps only the
 * first and last points. GetRotationAngles forms the straight line between their left rail inner
 * edges, removes that line's own yaw and pitch from the rotation, and extracts the yaw and pitch
 * that remain. Track lengths are absolute odometer differences between the first and last point.
 * The array constructor first reduces distant reference points to such a two-point list.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    public class IMULineStatistics
    {
        /// <summary>
        /// 3d reference point rotation in matrix form
        /// </summary>
        internal readonly Matrix3D Rotation;

        /// <summary>
        /// yaw angle in [rad]
        /// </summary>
        public double RefPointHorizontalRotation { get; private set; }

        /// <summary>
        /// pitch angle in [rad], positive pitch up
        /// </summary>
        public double RefPointVerticalRotation { get; private set; }

        /// <summary>
        /// Scale factor between the length of the offset vector connecting the measured points and the
        /// odometer distance between the respective positions, normalized to 1            
        /// </summary>
        public double RefPointOdometerScale { get; private set; }

        public MeasuredImuPoint StartPoint { get; private set; }

        public MeasuredImuPoint EndPoint { get; private set; }

        /// <summary>
        /// length of the trajectory according to the unmodifed odometer distance [m]
        /// </summary>
        public double OdometerUnmodifiedLength { get; private set; }

        /// <summary>
        /// length of the trajectory according to the odometer distance modified by the fixed-side convention [m]
        /// </summary>
        public double FixedSideOdometerLength { get; private set; }

        /// <summary>
        /// Compute Yaw (horizontal rotation) and Pitch (vertical rotation) of the reference point coordinates, relative
        /// to the measured position of the inner rail edge. Also compute odometer deviation/scale.
        /// </summary>
        /// <param name="rotation"></param>
        /// <param name="odometerScale"></param>
        /// <param name="referencePoints"></param>
        public IMULineStatistics(Matrix3D rotation, double odometerScale, DistantReferencePoint[] referencePoints)
                : this(rotation, odometerScale, GetMeasuredPoints(referencePoints))
        { }

        public IMULineStatistics(Matrix3D rotation, double odometerScale, IList<MeasuredImuPoint> referencePoints)
        {
            Rotation = rotation;
            RefPointOdometerScale = odometerScale;

            // Only the first and last entries are used. The list must not be empty, because
            // GetRotationAngles and First() below dereference them.
            StartPoint = referencePoints.FirstOrDefault();
            EndPoint = referencePoints.LastOrDefault();

            // Needs Rotation, StartPoint and EndPoint to be set already, which is why it runs
            // after the assignments above.
            GetRotationAngles(out double vertical, out double horizontal);
            RefPointVerticalRotation = vertical;
            RefPointHorizontalRotation = horizontal;

            // The absolute difference makes the length independent of whether odometer readings
            // grow or shrink along the run. For example, readings of 1000.1 and 1250.4 give 250.3.
            OdometerUnmodifiedLength = System.Math.Abs(referencePoints.First().IMUData.UnmodifiedOdometer - referencePoints.Last().IMUData.UnmodifiedOdometer);
            FixedSideOdometerLength = System.Math.Abs(referencePoints.First().IMUData.ModifiedOdometer - referencePoints.Last().IMUData.ModifiedOdometer);
        }

        private void GetRotationAngles(out double vertical, out double horizontal)
        {
            // compute the angles

            Vector3D axis = new Vector3D(this.StartPoint.LeftRailInnerEdge, this.EndPoint.LeftRailInnerEdge);

            double vertAngle = axis.VerticalAngle();                        // pitch angle around Y-Axis
            // The yaw sign is flipped before the rotation about Z is built. The same negated value
            // is subtracted again when the final yaw is formed.
            double horiAngle = -axis.HorizontalAngle();                     // yaw angle around Z-Axis

            // compute the inverse rotation that matches the line's orientation exactly, but with zero roll
            var verticalRotation = Matrix3D.Rotate(Vector3D.XAxis, vertAngle);
            var horizontalRotation = Matrix3D.Rotate(Vector3D.ZAxis, horiAngle);
            // Yaw about Z is applied first and pitch about X second, giving the orientation of a
            // roll-free line from start to end.
            var straightLineOrientation = verticalRotation * horizontalRotation;

            // use this inverse rotation to determine the internal rotation of the measured reference point system
            var reversedRotation = this.Rotation * straightLineOrientation.Transpose();
            // The transpose of a rotation is its inverse. The result is therefore
            // straightLineOrientation times the inverse of Rotation, the relative rotation between
            // the line and the reference system.
            reversedRotation = reversedRotation.Transpose();

            // extract Euler angles
            double[] lineAngles = reversedRotation.EulerAnglesFromRotationZyx();
            // Index 2 of the Euler result supplies the yaw and index 0 the pitch. The line's own
            // angles are taken back out, so only the reference system's rotation remains.
            horizontal = lineAngles[2] - horiAngle;
            vertical = -(vertAngle + lineAngles[0]);                        // pitch up = negative

            // normalize angle around 0
            horizontal = NormalizeAngleSymmetric(horizontal);
            // Both angles end up in [-π, π]. For example, 6.0 rad becomes 6.0 − 2π ≈ -0.283.
            vertical = NormalizeAngleSymmetric(vertical);
        }

        private static double NormalizeAngleSymmetric(double rad) // symmetric between -pi and pi
        {
            // Whole turns are added or removed until the angle is in range. Exactly π or -π is
            // kept, and NaN fails both tests and is returned unchanged.
            for (; rad < -System.Math.PI; rad += 2 * System.Math.PI) ;

            for (; rad > System.Math.PI; rad -= 2 * System.Math.PI) ;

            return rad;
        }

        private static List<MeasuredImuPoint> GetMeasuredPoints(DistantReferencePoint[] referencePoints)
        {
            // Reduces the array to its first and last points, typed as interval start and end.
            // Their timestamps are turned into whole milliseconds by truncation, so 12.3456
            // becomes 12345. An empty array throws from First().
            return new List<MeasuredImuPoint>
            {
                new MeasuredImuPoint(MeasurementPointType.MeasurementInterval, referencePoints.First().Id, (int)(referencePoints.First().IMUData.TimeStamp * 1000), 0, referencePoints.First().IMUData),
                new MeasuredImuPoint(MeasurementPointType.MeasurementIntervalEnd, referencePoints.Last().Id, (int)(referencePoints.Last().IMUData.TimeStamp * 1000), 0, referencePoints.Last().IMUData),
            };
        }
    }
}
