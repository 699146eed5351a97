/*
 * Relates one surveyed distant reference point to the trolley's IMU sample taken at that spot. The
 * constructor validates the inputs and stores a fixed local offset (right, forward, up) from the
 * IMU left rail inner edge to the reference point, plus an optional inclination.
 * ComputeOffsetFromRailToRefPoint turns that offset into a vector along the sample's axes and can
 * rotate its right and up parts about the forward axis. The world rail edges subtract this vector
 * from ReferencePoint, and the local reference point adds it to the IMU position. ResidualError
 * compares the IMU left edge with the world left edge and expresses the gap along the IMU axes.
 */
using System;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    public class DistantReferencePoint
    {
        /// <summary>
        /// Create reference point for distant reference measurements with fixed inclination
        /// </summary>
        /// <remarks>create clone using <see cref="DistantReferencePoint.Clone"/>, don't include gauge offset in local offset and don't use this for bilinear offset</remarks>
        /// <param name="id"></param>
        /// <param name="imuData"></param>
        /// <param name="localOffsetRight"></param>
        /// <param name="localOffsetForward"></param>
        /// <param name="localOffsetUp"></param>
        /// <param name="referencePoint"></param>
        /// <param name="inclination"></param>
        public DistantReferencePoint(string id,
                                     TrolleyIMUDataPoint imuData,
                                     double localOffsetRight,
                                     double localOffsetForward,
                                     double localOffsetUp,
                                     Point3D referencePoint,
                                     double inclination)
        {
            // A null or empty id is rejected with ArgumentException. The id is also printed in
            // quotes by ToString.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("invalid id='" + id + "'");
            }

            // The null test must come first: || short-circuits, so Position is never read on a
            // null sample. Every later method reads IMUData without checking it again.
            if (imuData == null || imuData.Position.IsUndefined)
            {
                throw new ArgumentException("IMU trajectory is undefined");
            }

            if (referencePoint.IsUndefined)
            {
                throw new ArgumentException("referencePoint is undefined");
            }

            Id = id;
            IMUData = imuData;
            LocalOffsetRight = localOffsetRight;
            LocalOffsetForward = localOffsetForward;
            LocalOffsetUp = localOffsetUp;
            this.ReferencePoint = referencePoint;
            // Inclination is stored with the opposite sign. Clone negates it back before calling
            // this constructor, so the stored value survives a clone unchanged. NaN stays NaN and
            // switches the inclination rotation off.
            Inclination = -inclination;
        }

        /// <summary>
        /// Without an inclination the stored value is NaN, so the offset is applied along the
        /// unrotated right and up axes of the IMU sample.
        /// </summary>
        public DistantReferencePoint(string id,
                                     TrolleyIMUDataPoint imuData,
                                     double localOffsetRight,
                                     double localOffsetForward,
                                     double localOffsetUp,
                                     Point3D referencePoint)
            : this(id, imuData, localOffsetRight, localOffsetForward, localOffsetUp, referencePoint, double.NaN)
        { }

        public string Id { get; }

        public double Inclination { get; }

        public TrolleyIMUDataPoint IMUData { get; }

        /// <summary>
        /// Reference point position.
        /// May also be a point at an offset (not necessarily the real rail points)
        /// </summary>
        public Point3D ReferencePoint { get; }

        /// <summary>
        /// Local offset relative to imu left rail in [m].
        /// This local offset refers to the historical mode with constant fixed side rail. 
        /// If fixed right rail in legacy mode, convert via: localOffset= -(localOffset + imu.Gauge)
        /// To compare with today's modes, use <see cref="GetReferencePointInLocalImuSystem"/>
        /// </summary>
        /// <remarks>To be consistent with the <see cref="ResidualError"/> don't include the gauge offset. 
        /// Instead call <see cref="DistantReferencePoint.IncludeGaugeOffset"/> for every point</remarks>
        public double LocalOffsetRight { get; private set; }

        /// <summary>
        /// Local offset relative to imu left rail in [m]
        /// </summary>
        public double LocalOffsetForward { get; }

        /// <summary>
        /// Local offset relative to imu left rail in [m]
        /// </summary>
        public double LocalOffsetUp { get; }

        /// <summary>
        /// Clone this reference point (including a deep copy of the <see cref="IMUData"/>)
        /// </summary>
        /// <returns></returns>
        public DistantReferencePoint Clone()
        {
            // A new TrolleyIMUDataPoint is built from the current sample and its position, so the
            // clone does not share the IMUData instance with this point.
            var imuData = new TrolleyIMUDataPoint(this.IMUData, this.IMUData.Position);
            // Undoes the sign flip that the constructor applies. Passing Inclination straight
            // through would invert it on every clone.
            double incl = -Inclination;
            return new DistantReferencePoint(this.Id, imuData,
                this.LocalOffsetRight, this.LocalOffsetForward, this.LocalOffsetUp, this.ReferencePoint, incl);
        }

        /// <summary>
        /// Residual error to compensate for imu trajectory solving. 
        /// Tries to solve IMU trajectory to match corrected reference point RWX measurement
        /// </summary>
        public Vector3D ResidualError
        {
            get
            {
                var imu = IMUData;

                var imuPos = GetIMULeftRailInnerEdge();
                var measPos = GetWorldLeftRailInnerEdge();
                // The difference points from the reference-derived left edge to the IMU left edge.
                // It is the negative of GetTargetOffset.
                double[] vector = (imuPos - measPos).ToArray();

                // The difference is solved against the sample's Right, Forward and Up axes, giving
                // its components along those axes in metres. For example, a 2 mm gap purely along
                // Right yields (0.002, 0, 0).
                var svd = new SVD(imu.Right, imu.Forward, imu.Up);
                double[] res = svd.Solve(vector);
                return new Vector3D(res);
            }
        }

        /// <summary>
        /// Coordinate of the 3D inner edge of the left rail, mapped to world absolute coordinates
        /// </summary>
        public Point3D GetWorldLeftRailInnerEdge()
        {
            Vector3D offset = ComputeOffsetFromRailToRefPoint(leftRail: true);
            // The offset vector points from the rail edge to the reference point, so subtracting
            // it from the surveyed point recovers the rail edge in world coordinates.
            return ReferencePoint - offset;
        }

        /// <summary>
        /// Coordinate of the 3D inner edge of the right rail, mapped to world absolute coordinates
        /// </summary>
        public Point3D GetWorldRightRailInnerEdge()
        {
            // The gauge is taken off the right offset here. The result therefore lies one gauge
            // further along the (possibly rotated) Right axis than the world left edge.
            Vector3D offset = ComputeOffsetFromRailToRefPoint(leftRail: false);
            return ReferencePoint - offset;
        }

        /// <summary>
        /// Coordinate of the 3D inner edge of the left rail, mapped to the local left IMU coordinate system
        /// </summary>
        public Point3D GetIMULeftRailInnerEdge()
        {
            return IMUData.Position;
        }

        /// <summary>
        /// <see cref="ReferencePoint"/> in local IMU coordinate system.
        /// Equals <see cref="GetIMULeftRailInnerEdge"/> + <see cref="ComputeOffsetFromRailToRefPoint"/> (true)
        /// </summary>
        /// <returns></returns>
        public Point3D GetReferencePointInLocalImuSystem()
        {
            Point3D imuLeft = IMUData.Position;
            Vector3D offset = ComputeOffsetFromRailToRefPoint(leftRail: true);
            // Works in the opposite direction to GetWorldLeftRailInnerEdge: the offset is added to
            // the IMU left edge, which places the reference point in the trajectory's frame for
            // comparison with ReferencePoint.
            return imuLeft + offset;
        }

        public Point3D GetIMURightRailInnerEdge()
        {
            // The right edge is the left-edge position moved one gauge along the sample's Right
            // axis, with no inclination rotation applied.
            return IMUData.Position + (IMUData.Right * IMUData.Gauge);
        }

        /// <summary>
        /// Vector from start to target point in the left local IMU coordinate system
        /// </summary>
        /// <returns></returns>
        public Vector3D GetTargetOffset()
        {
            // Vector from the IMU left edge to the world left edge, built from the same two points
            // that ResidualError subtracts.
            return new Vector3D(GetIMULeftRailInnerEdge(), GetWorldLeftRailInnerEdge());
        }

        public override string ToString()
        {
            // Residuals are scaled to millimetres. The +0;-0;0 format rounds them to whole numbers
            // with an explicit sign, so 0.0012 m prints +1 and -0.0027 m prints -3.
            Vector3D errors = this.ResidualError * 1000;
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0,-6} odo:{1,8:F3}m dq/ds/dh({2:F3}/{3:F3}/{4:F3}m), residuals({5:+0;-0;0}/{6:+0;-0;0}/{7:+0;-0;0}mm)",
                "'"+Id+ "'", IMUData.UnmodifiedOdometer,
                LocalOffsetRight, LocalOffsetForward, LocalOffsetUp,
                errors.X, errors.Y, errors.Z);
        }

        /// <summary>
        /// Shifts the right offset by the difference between the given gauge and the sample's
        /// gauge. For example, 1.437 against 1.435 lowers LocalOffsetRight by 0.002 m. Each call
        /// applies the shift again, so call it only once per point.
        /// </summary>
        public void IncludeGaugeOffset(double unmodifiedGauge)
        {
            var gaugeCorrection = unmodifiedGauge - IMUData.Gauge;
            LocalOffsetRight -= gaugeCorrection;
        }

        [System.Diagnostics.Contracts.Pure]
        private Vector3D ComputeOffsetFromRailToRefPoint(bool leftRail)
        {
            // For the right rail the gauge is taken off the right offset, so the vector starts at
            // the right edge instead of the left.
            double railOffset = leftRail ? 0d : IMUData.Gauge;

            // With an inclination, the right and up parts are turned about the forward axis by the
            // inclination minus the sample's roll. The forward part is never rotated.
            Matrix3D R = double.IsNaN(this.Inclination) ?
                Matrix3D.Identity :
                Matrix3D.Rotate(IMUData.Forward, this.Inclination - IMUData.Roll);

            return R * IMUData.Right * (LocalOffsetRight - railOffset) +
                   IMUData.Forward * LocalOffsetForward +
                   R * IMUData.Up * LocalOffsetUp;
        }
    }
}
