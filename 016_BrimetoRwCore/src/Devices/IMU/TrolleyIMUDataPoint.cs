/*
 * Holds one trolley reading: timestamp, raw and modified odometer, gauge, orientation kept as
 * three orthonormal vectors Forward, Right and Up, and a Position filled in by trajectory code.
 * Roll, Pitch and Yaw are derived from the vectors on each read, while the Unmodified angles keep
 * the values set at construction. Building from angles creates the vectors with
 * ComputeCoordinateSystem; building from vectors checks that they are orthogonal and derives the
 * angles back. Rotating the vectors resets Position to Undefined, and GetTrackDataPoint refuses a
 * reading whose Position is undefined.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU
{
    public class TrolleyIMUDataPoint
    {
        /// <summary>
        /// Timestamp (in seconds) from the UMT. Precision corresponds to 15 minutes, higher precision given by gps-time
        /// </summary>
        public double TimeStamp { get; }

        /// <summary>
        /// Raw odometer value (in meter)
        /// </summary>
        public double UnmodifiedOdometer { get; internal set; }

        /// <summary>
        /// Modified odometer value (in meter)
        /// </summary>
        public double ModifiedOdometer { get; internal set; }

        /// <summary>
        /// Gauge in meters, measured on the left (fixed) side
        /// </summary>
        /// <remark>
        /// I can't figure out which wheel is the fixed one, the left one is fixed as that's what
        /// it looks like. In RailWorks, the fixed side is selected by the user.
        /// </remark>
        public double Gauge { get; internal set; }

        /// <summary>
        /// Roll in radians
        /// </summary>
        public double UnmodifiedRoll { get; private set; }

        /// <summary>
        /// Pitch in radians
        /// </summary>
        public double UnmodifiedPitch { get; private set; }

        /// <summary>
        /// Yaw in radians
        /// </summary>
        public double UnmodifiedYaw { get; private set; }

        /// <summary>
        /// Roll in radians.
        /// </summary>
        public double Roll { get { return GetRoll(_right, _up); } }

        /// <summary>
        /// Pitch in radians, a positive Pitch indicates that the device is tilted toward the up direction.
        /// </summary>
        public double Pitch { get { return GetPitch(_forward); } }

        /// <summary>
        /// Ya in radians, positive yaw goes clockwise.
        /// </summary>
        public double Yaw { get { return GetYaw(_forward); } }
        
        /// <summary>
        /// The setters do no checking, and the angle constructor and rotation methods write the
        /// backing fields directly. Orthogonality is verified only in the vector constructor.
        /// </summary>
        private Vector3D _right;
        public Vector3D Right
        {
            get { return _right; }
            internal set
            {
                _right = value;
            }
        }

        private Vector3D _forward;
        public Vector3D Forward
        {
            get { return _forward; }
            internal set
            {
                _forward = value;
            }
        }

        private Vector3D _up;
        public Vector3D Up
        {
            get { return _up; }
            internal set
            {
                _up = value;
            }
        }

        /// <summary>
        /// The 3D coordinate describing the position of the middle of the rail at the tractor
        /// </summary>
        public Point3D Position { get; internal set; }

        public TrolleyIMUDataPoint(double time, double unmodifiedOdo, double modifiedOdo, 
            double gauge, double roll, double pitch, double yaw)
            : this(time,unmodifiedOdo,modifiedOdo,gauge, roll, pitch, yaw, Point3D.Undefined)
        {
        }

        public TrolleyIMUDataPoint(double time, double unmodifiedOdo, double modifiedOdo,
            double gauge, double roll, double pitch, double yaw, Point3D position)
        {
            // The angles are stored as given in the Unmodified properties and then turned into
            // vectors. Roll, Pitch and Yaw never read these fields; they are always recomputed
            // from the vectors.
            TimeStamp = time;
            UnmodifiedOdometer = unmodifiedOdo;
            ModifiedOdometer = modifiedOdo;

            UnmodifiedRoll = roll;
            UnmodifiedPitch = pitch;
            UnmodifiedYaw = yaw;
            Gauge = gauge;

            ComputeCoordinateSystem(yaw, pitch, roll, out _forward, out _right, out _up);
            Position = position;
        }

        /// <summary>
        /// Copies the vectors rather than the angles, so the copy's Unmodified angles are the
        /// source's current derived angles.
        /// </summary>
        public TrolleyIMUDataPoint(TrolleyIMUDataPoint clone, Point3D newPosition) 
            : this(clone.TimeStamp, 
                   clone.UnmodifiedOdometer, 
                   clone.ModifiedOdometer, 
                   clone.Gauge,             
                   clone.Forward, clone.Right, clone.Up,
                   newPosition)
        {
        }

        public TrolleyIMUDataPoint(double time, double unmodifiedOdo, double modifiedOdo,
            double gauge, Vector3D forward, Vector3D right, Vector3D up, Point3D position)
        {
            TimeStamp = time;
            UnmodifiedOdometer = unmodifiedOdo;
            ModifiedOdometer = modifiedOdo;

            Gauge = gauge;
            Forward = forward;
            Right = right;
            Up = up;
            Position = position;

            // for sanity always verify
            VerifyOrthogonality();
            // The Unmodified angles are derived from the given vectors after the orthogonality
            // check. That check throws ArgumentException if any pair's dot product exceeds 1e-6.
            UnmodifiedRoll = Roll;
            UnmodifiedPitch = Pitch;
            UnmodifiedYaw = Yaw;
        }

        /// <summary>
        /// Computes the coordinate system from the three angles, roll, pitch, yaw.
        /// </summary>
        /// <param name="yaw">yaw in radians</param>
        /// <param name="pitch">pitch in radians</param>
        /// <param name="roll">roll in radians</param>
        internal void SetCoordinateSystem(double yaw, double pitch, double roll)
        {
            // Replaces the vectors but leaves the Unmodified angles and Position as they were.
            ComputeCoordinateSystem(yaw, pitch, roll, out _forward, out _right, out _up);
        }

        /// <summary>
        /// Rotates the coordinate system around its origin (which is fixed). Make sure you reset
        /// 'Position' if you don't update Position explicitly to avoid that coordinate system is
        /// mangled
        /// </summary>
        /// <param name="rotation">The rotation matrix, must be 3x3 unitary with determinant 1 (right-handed, not reflections).</param>
        public void RotateCoordinates(Matrix3D rotation)
        {
            // Only the determinant is checked, within 1e-6; a reflection has determinant -1 and is
            // rejected.
            if (Math.Abs(rotation.Determinant() - 1) > 1e-6)
            {
                throw new ArgumentException("Given matrix is not a rotation");
            }
            _forward = rotation * _forward;
            _right = rotation * _right;
            _up = rotation * _up;
            Position = Point3D.Undefined;
        }

        /// <summary>
        /// Rotate coordinate system with quaternion. Same as RotateCoordinates(), but with a Quaternion as input.
        /// </summary>
        /// <param name="quaternion">The quaternion, or product of quaternions, to use for rotation.</param>
        public void RotateCoordinateSystem(Quaternion quaternion)
        {
            // Unlike RotateCoordinates, no check is made on the input here.
            this._forward = quaternion.Rotate(this._forward);
            this._right = quaternion.Rotate(this._right);
            this._up = quaternion.Rotate(this._up);
            
            Position = Point3D.Undefined;
        }
        
        /// <summary>
        /// Returns the TrackDataPoint corresponding to this TrolleyIMUDataPoint. The
        /// TrackDataPoint uses the geometry (roll, cant) opposite to the track direction.
        /// Yes this is very stupid, but we follow the rule of least surprise.
        /// </summary>
        /// <param name="reverse">if set to <c>true</c> flip the cant angle to the reverse kilometer.</param>
        /// <returns>TrackDataPoint corresponding to this TrolleyIMUDataPoint </returns>
        /// <exception cref="System.ArgumentException">IMU trajectory invalid, point undefined</exception>
        public TrackDataPoint GetTrackDataPoint(bool reverse)
        {
            var position = Position;
            if (position.IsUndefined)
            {
                throw new ArgumentException("IMU trajectory invalid, point undefined");
            }

            var gauge = Gauge;
            // The track point lies half the gauge along Right from Position. Example: a gauge of
            // 1.435 m puts it 0.7175 m along Right.
            var point = position + Right.ScaleToLength(gauge / 2);
            // Roll is negated unless reverse is true.
            var roll = reverse ? Roll : -Roll;
            // Both sides are left Unknown.
            return new TrackDataPoint(point.X, point.Y, point.Z, roll, gauge, Side.Unknown, Side.Unknown);
        }

        /// <summary>
        /// Verify that the vectors are orthogonal.
        /// </summary>
        private void VerifyOrthogonality()
        {
            // See more: https://en.wikipedia.org/wiki/Dot_product
            var forwardRightAngle = _forward.DotProduct(_right);
            var forwardUpAngle = _forward.DotProduct(_up);
            var rightUpAngle = _right.DotProduct(_up);

            // Each dot product has a tolerance of 1e-6; the vectors' lengths are not checked.
            if (Math.Abs(forwardRightAngle) > 1e-6 || Math.Abs(forwardUpAngle) > 1e-6 || Math.Abs(rightUpAngle) > 1e-6)
            {
                throw new ArgumentException("Given vectors are not othagonal");
            }
        }

        public override string ToString()
        {
            // Gauge is printed in millimetres and the angles in degrees, using the invariant
            // culture.
            return string.Format(CultureInfo.InvariantCulture,  "{0:F3}s odo={1:F3}m gauge={2:F1}mm rpy[{3:F1}° {4:F1}° {5:F1}°]", 
                TimeStamp, ModifiedOdometer, Gauge * 1000, 
                Roll*180/Math.PI, Pitch*180/Math.PI, Yaw*180/Math.PI);
        }

        /// <summary>
        /// Calculates the right handed rotation y*x*z.
        /// </summary>
        /// <param name="yaw">yaw in radians</param>
        /// <param name="pitch">pitch in radians</param>
        /// <param name="roll">roll in radians</param>
        /// <param name="fw">The fw.</param>
        /// <param name="ri">The ri.</param>
        /// <param name="up">The up.</param>
        public static void ComputeCoordinateSystem(double yaw, double pitch, double roll,
            out Vector3D fw, out Vector3D ri, out Vector3D up)
        {
            // Set input to ux, uy, uz basis
            ri = Vector3D.XAxis; fw = Vector3D.YAxis; up = Vector3D.ZAxis;

            // Rotation is per definition around z (on the map that is)
            ri = ri.RotateAbout(Vector3D.ZAxis, yaw);
            // Yaw turns Right and Forward about the map's Z axis; Up stays Z.
            fw = fw.RotateAbout(Vector3D.ZAxis, yaw);

            // Pitch is then around x (ri)
            fw = fw.RotateAbout(ri, pitch);
            // Pitch turns about the already yawed Right, and roll turns about the already pitched
            // Forward, so each later angle acts on turned axes. Example: all angles 0 leave Right
            // = X, Forward = Y and Up = Z.
            up = up.RotateAbout(ri, pitch);
            
            // Lastly roll is around y (fw)
            ri = ri.RotateAbout(fw, roll);
            up = up.RotateAbout(fw, roll);

            // Normalizing removes any length drift left by the rotations.
            ri = ri.Normalize();
            fw = fw.Normalize();
            up = up.Normalize();
        }

        /// <summary>
        /// Computes the rotation matrix from the three angles, roll, pitch, yaw.
        /// </summary>
        /// <param name="yaw">yaw in radians</param>
        /// <param name="pitch">pitch in radians</param>
        /// <param name="roll">roll in radians</param>
        /// <returns>The transformation matrix: v2=matrix*v1 </returns>
        public static Matrix3D ComputeRotationMatrix(double yaw, double pitch, double roll)
        {
            // Takes the angles in the same yaw, pitch, roll order as ComputeCoordinateSystem.
            return Matrix3D.RotateIntrinsic3D(RotationConvention.ZXY, yaw, pitch, roll);
        }

        /// <summary>
        /// Derives the yaw from the device forward pointing direction.
        /// </summary>
        /// <param name="forward">The forward direction, must be normalized</param>
        /// <returns>Heading in radians.</returns>
        public static double GetYaw(Vector3D forward)
        {
            // The horizontal angle is negated, so positive yaw means clockwise on the map, as the
            // Yaw property states.
            return -forward.HorizontalAngle();
        }

        /// <summary>
        /// Derives the pitch from the device forward pointing direction.
        /// </summary>
        /// <param name="forward">The forward direction, must be normalized</param>
        /// <returns>Pitch in radians</returns>
        public static double GetPitch(Vector3D forward)
        {
            return forward.VerticalAngle();
        }

        /// <summary>
        /// Derives the roll from the device coordinate system. Roll is defined as the angle to the
        /// left running direction of the railtop model (-Y). Positive roll indicates that the device
        /// is tilted towards direction where yaw goes clockwise on the map.
        /// </summary>
        /// <param name="right">right pointing direction on device, must be normalized</param>
        /// <param name="up">up pointing direction, must be normalized</param>
        /// <returns></returns>
        public static double GetRoll(Vector3D right, Vector3D up)
        {
            // Example: a level reading with Right (1,0,0) and Up (0,0,1) gives atan2(0, 1) = 0;
            // lowering Right makes -right.Z positive, so the roll becomes positive.
            return Math.Atan2(-right.Z, up.Z);
        }
    }
}
