/*
 * Models a profiler mounted on a trolley through a chain of pick-up points. Each reading arrives
 * as a distance and an angle and is turned into a Cartesian point. If a prism was used, the code
 * subtracts an offset made of the prism constant along the line of sight plus the prism's lever
 * tilted by the trolley inclination. The point is then moved by the Dq, Ds, Dh translation to the
 * pick-up point, and the origin variants pass it further through the attached PickUpPoint's
 * transform, so those variants and the prism correction need PickUpPoint to be set, and the
 * correction also needs a trolley among the connected devices. A static routine derives a new
 * calibration angle from two readings on opposite sides and checks that angle before returning it.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

#endregion

namespace Brimeto.Rw.Core.Devices.Profilers
{
    /// <summary>
    /// Acts both as a device hanging on a pick-up point, through PickUpPoint, and as a device
    /// offering its own connector, through PuPExtension.
    /// </summary>
    public class GEDOProfiler20 : IProfiler, IPickUpee, IDevice, IPickUper
    {
        /// <summary>
        ///     Minimum distance from trolley point to prism in X-Direction. All measurements to points with a shorter distance
        ///     can have greater errors.
        /// </summary>
        public static readonly double MinimumMeasuringDistance = 2.0;

        /// <summary>
        ///     Minimum angle between a point and the trolley in X-Axis. All measurements to points with a lower angle can
        ///     have greater errors.
        /// </summary>
        public static readonly double MinimumMeasuringAngle = 5.0;

        /// <summary>
        /// Backing field of PickUpPoint; only the property setter changes it, so the back-reference
        /// held by the point stays in step.
        /// </summary>
        private PickUpPoint _pup;

        public GEDOProfiler20()
        {
            // The extension connector belongs to this profiler and gets a fixed Dh of 0.22 when it
            // is created.
            PuPExtension = new PickUpPoint.CommonPickUpPoint(this)
            {
                Dh = 0.22
            };
        }

        /// <summary>
        /// Both are virtual, so a derived class can report its own name and version.
        /// </summary>
        public virtual string Name => "Profiler_2.0";
        public virtual Version Version => new Version(2, 0);

        #region offset PickUpPoint

        /// <summary>
        /// Translation from the profiler's own frame to its pick-up point; the matrix helpers below
        /// apply it with no rotation.
        /// </summary>
        public double Dq { get; set; }
        public double Ds { get; set; }
        public double Dh { get; set; }

        /// <summary>
        ///     Calculates an offset vector out of a point and a prism that can be added to the point to result an corrected point.
        /// </summary>
        /// <param name="point">the point that wasn't measured from the reflector</param>
        /// <param name="prism">the prism that was used, for getting prism constant and offset</param>
        /// <returns>a offset vector that has to added to the point</returns>
        private Point3D _calculateTargetOffset(Point3D point, Prism prism)
        {
            // The first trolley found among the connected devices supplies the reference frame;
            // without one the correction cannot run.
            var trolley = this.FindDevicesByType<ITrolley>().FirstOrDefault() ?? throw new InvalidOperationException("No trolley found!");
            var trolleyMatrix = trolley.CreateTransformationMatrixFromOrigin(Abscissa.RailfixedInner, Ordinate.TrackTop, CoordinateSystem.PerpendicularTrolley);
            var targetMatrix = CreateTransformationMatrixToOrigin();
            // The inclination is the negated sum of the M13 entries of the trolley's from-origin
            // matrix and this profiler's to-origin matrix, read as radians.
            var calculatedInclination = Angle.FromRad(-(trolleyMatrix.Transformation.M13 + targetMatrix.Transformation.M13));
            // An undefined angle from the matrices is reported as a missing inclination sensor.
            if (calculatedInclination.IsUndefined)
                throw new InvalidOperationException("Inclination sensor is not set!");
            // Inclinations outside -30° to +30° are rejected, with the value printed to three
            // decimals in the message.
            if (calculatedInclination.Deg < -30.0 || calculatedInclination.Deg > 30.0)
                throw new ArgumentOutOfRangeException(string.Format(NumberFormatInfo.InvariantInfo, "invalid inclination {0:F3}°", calculatedInclination.Deg));

            // For a reading (4, 0, 3) the length is 5, so a prism constant of 0.01 gives a move of
            // -0.002 × (4, 0, 3) = (-0.008, 0, -0.006), a vector the size of the prism constant
            // pointing back along the line of sight.
            var length = ((Vector3D)point).Length();
            var pointMove = point;
            //If the distance is 0, there is no prism, then the measurement will be without prism. Without prism there should be no prism constant
            if (!length.Equals(0.0))
                pointMove = -prism.PrismConstant / length * point;

            //Trolley is inside track, distance from track to target has positive or negative value
            if (point.X < 0.0)
            {
                //Because the trolley is inside the track, the lever need to be switched
                var reflector = prism.CalculateToOrigin(new Point3D(0, 0, 0));
                // For targets at negative X, the prism lever, taken from the zero point in the
                // prism's frame, is tilted about the Y axis by the inclination.
                var rotated = reflector.RotateAboutOrigin(Vector3D.YAxis, calculatedInclination.Rad);
                // The sum is the full offset; callers subtract it from the reading.
                return pointMove + rotated;
            }
            else
            {
                //trolley is outside track, distance from track to target is invisible or negative, so you have to subtract the distance vector
                var reflector = prism.CalculateToOrigin(new Point3D(0, 0, 0));
                // At X of zero or more, the tilt uses the opposite sign.
                var rotated = reflector.RotateAboutOrigin(Vector3D.YAxis, -calculatedInclination.Rad);
                // X and Y of the tilted lever are subtracted here, but Z is still added as in the
                // other branch, so only the horizontal part changes side.
                return new Point3D(pointMove.X - rotated.X, pointMove.Y - rotated.Y, pointMove.Z + rotated.Z);
            }
        }

        #region CalculateToPickUpPoint

        /// <summary>
        ///     Calculate a point to the origin of the pickUpPoint.
        /// </summary>
        /// <param name="point">Point to calculate from.</param>
        /// <returns></returns>
        /// <seealso cref="Brimeto.Rw.Core.Devices.Profilers.PickUpPoint "/>
        public Point3D CalculateToPickUpPoint(Point3D point)
        {
            // Pure translation, e.g. with Dq = 0, Ds = 0 and Dh = 0.1 the point (1, 2, 3) becomes
            // (1, 2, 3.1).
            var transformationMatrix = CreateTransformationMatrixToPickUpPoint();
            return transformationMatrix * point;
        }

        /// <summary>
        ///     Calculate a point to the origin, but gets the point calculated to the pickup point.
        /// </summary>
        /// <param name="point">Point as a vector or coordinates to calculate from.</param>
        /// <param name="prism">the prism that was used, for getting prism constant and offset</param>
        /// <returns>Point to the origin.</returns>
        /// <seealso cref="Brimeto.Rw.Core.Devices.Profilers.PickUpPoint"/>
        public Point3D CalculateToPickUpPoint(Point3D point, Prism prism)
        {
            // The prism offset is removed before the translation, so the correction happens in the
            // profiler's own frame.
            point -= _calculateTargetOffset(point, prism);
            return CalculateToPickUpPoint(point);
        }

        /// <summary>
        ///     Calculate a point to the origin of the offset profiler pickUpPoint.
        /// </summary>
        /// <param name="distance">the distance to the target [m]</param>
        /// <param name="theta">the angle to the target [rad]</param>
        /// <returns>The point calculated to the origin.</returns>
        /// <seealso cref="Brimeto.Rw.Core.Devices.Profilers.PickUpPoint"/>
        public Point3D CalculateToPickUpPoint(double distance, Angle theta)
        {
            // Polar readings are converted first; without a prism, no offset is removed.
            var point = _ConvertDistanceThetaToPoint3D(distance, theta);
            return CalculateToPickUpPoint(point);
        }

        /// <summary>
        ///     Calculate a point to the origin, but gets the point calculated to the pickup point.
        /// </summary>
        /// <param name="distance">the distance to the target [m]</param>
        /// <param name="theta">the angle to the target [rad]</param>
        /// <param name="prism">the prism that was used, for getting prism constant and offset</param>
        /// <returns>The point calculated to the origin.</returns>
        /// <seealso cref="Brimeto.Rw.Core.Devices.Profilers.PickUpPoint"/>
        public Point3D CalculateToPickUpPoint(double distance, Angle theta, Prism prism)
        {
            // Same order as the point overload: convert, remove the prism offset, then translate.
            var point = _ConvertDistanceThetaToPoint3D(distance, theta);
            point -= _calculateTargetOffset(point, prism);
            return CalculateToPickUpPoint(point);
        }

        /// <summary>
        ///     Calculate the point back from the pickUpPoint.
        /// </summary>
        /// <param name="point">Point to calculate from.</param>
        /// <returns>Point from the profilers pickUpPoint.</returns>
        public Point3D CalculateFromPickUpPoint(Point3D point)
        {
            // Translates by (-Dq, -Ds, -Dh), which undoes CalculateToPickUpPoint.
            var transformationMatrix = CreateTransformationMatrixFromPickUpPoint();
            return transformationMatrix * point;
        }

        #endregion

        #region CalculateToOrigin

        /// <summary>
        ///     Calculate a point to the origin of the offset profiler.
        /// </summary>
        /// <param name="point">Point as a vector or coordinates to calculate from.</param>
        /// <returns>Point to the origin.</returns>
        public Point3D CalculateToOrigin(Point3D point)
        {
            // Uses the full chain to the origin, so a PickUpPoint must be attached.
            var transformationMatrix = CreateTransformationMatrixToOrigin();
            return transformationMatrix * point;
        }

        /// <summary>
        ///     Calculate a point to the origin, but gets the point calculated to the pickup point.
        /// </summary>
        /// <param name="point">Point as a vector or coordinates to calculate from.</param>
        /// <param name="prism">the prism that was used, for getting prism constant and offset</param>
        /// <returns>Point to the origin.</returns>
        /// <seealso cref="Brimeto.Rw.Core.Devices.Profilers.PickUpPoint"/>
        public Point3D CalculateToOrigin(Point3D point, Prism prism)
        {
            // As in CalculateToPickUpPoint, the prism offset is removed in the profiler frame
            // before the transform.
            point -= _calculateTargetOffset(point, prism);
            return CalculateToOrigin(point);
        }

        /// <summary>
        ///     Calculate a point to the origin of the offset profiler.
        /// </summary>
        /// <param name="distance">the distance to the target [m]</param>
        /// <param name="theta">the angle to the target [rad]</param>
        /// <returns>The point calculated to the origin.</returns>
        public Point3D CalculateToOrigin(double distance, Angle theta)
        {
            // The polar reading is converted, then sent through the full chain to the origin.
            var point = _ConvertDistanceThetaToPoint3D(distance, theta);
            return CalculateToOrigin(point);
        }

        /// <summary>
        ///     Calculate a point to the origin, but gets the point calculated to the pickup point.
        /// </summary>
        /// <param name="distance">the distance to the target [m]</param>
        /// <param name="theta">the angle to the target [rad]</param>
        /// <param name="prism">the prism that was used, for getting prism constant and offset</param>
        /// <returns>The point calculated to the origin.</returns>
        /// <seealso cref="Brimeto.Rw.Core.Devices.Profilers.PickUpPoint"/>
        public Point3D CalculateToOrigin(double distance, Angle theta, Prism prism)
        {
            // Convert, remove the prism offset, then transform to the origin.
            var point = _ConvertDistanceThetaToPoint3D(distance, theta);
            point -= _calculateTargetOffset(point, prism);
            return CalculateToOrigin(point);
        }

        /// <summary>
        ///     Calculate the point back from the origin.
        /// </summary>
        /// <param name="point">Point as a vector or coordinates to calculate from.</param>
        /// <returns>Point from the origin.</returns>
        public Point3D CalculateFromOrigin(Point3D point)
        {
            // Applies the backward chain built by CreateTransformationMatrixFromOrigin.
            var transformationMatrix = CreateTransformationMatrixFromOrigin();
            return transformationMatrix * point;
        }

        /// <summary>
        /// The from-origin transform is applied first; the offset is then computed from the point
        /// in the profiler's frame and added to it, not subtracted.
        /// </summary>
        public Point3D CalculateFromOrigin(Point3D point, Prism prism)
        {
            var transformationMatrix = CreateTransformationMatrixFromOrigin();
            point = transformationMatrix * point;
            point += _calculateTargetOffset(point, prism);
            return point;
        }

        #endregion

        #region helper functions for calculations

        /// <summary>
        ///     Create a transformation matrix between origin and pickupPoint. The pickUpPoint has to be in the origin.
        /// </summary>
        /// <returns>Transformation matrix to transform from origin to pickUpPoint and backwards.</returns>
        public AffineTransform3D CreateTransformationMatrixToPickUpPoint()
        {
            // With an identity rotation, the pick-up point differs from the profiler frame only by
            // the translation (Dq, Ds, Dh).
            return new AffineTransform3D(Matrix3D.Identity, new Vector3D(Dq, Ds, Dh));
        }

        /// <summary>
        ///     Create a transformation matrix between origin and pickupPoint. The pickUpPoint has to be in the origin.
        ///     Returns matrix to transform backwards.
        /// </summary>
        /// <returns>Transformation matrix to transforms backwards.</returns>
        public AffineTransform3D CreateTransformationMatrixFromPickUpPoint()
        {
            // The negated translation, which is the inverse of
            // CreateTransformationMatrixToPickUpPoint.
            return new AffineTransform3D(Matrix3D.Identity, new Vector3D(-Dq, -Ds, -Dh));
        }

        /// <summary>
        ///     Create a transformation matrix between the origin and the pickUpPoint
        /// </summary>
        public AffineTransform3D CreateTransformationMatrixToOrigin()
        {
            // Chains the local translation with the attached PickUpPoint's own transform to the
            // origin; PickUpPoint must be set.
            return CreateTransformationMatrixToPickUpPoint() * PickUpPoint.CreateTransformationMatrixToOrigin();
        }

        /// <summary>
        ///     Create transformation matrix between the pickUpPoint and the origin.
        /// </summary>
        /// <returns>Transformation matrix to transform backwards.</returns>
        public AffineTransform3D CreateTransformationMatrixFromOrigin()
        {
            // The factors appear in reverse order, each in its backward form, as the inverse of a
            // product requires.
            return PickUpPoint.CreateTransformationMatrixFromOrigin() * CreateTransformationMatrixFromPickUpPoint();
        }

        private static Point3D _ConvertDistanceThetaToPoint3D(double distance, Angle theta)
        {
            // The angle is negated and the second angle fixed at zero before the conversion
            // through SphericalPoint.
            return (Point3D)new SphericalPoint(distance, Angle.Zero, -theta);
        }

        #endregion

        #endregion

        #region implement IPickUpee

        /// <summary>
        /// Keeps a two-way link: setting a point also sets that point's PickUpee to this profiler,
        /// and replacing it clears the old point's PickUpee.
        /// </summary>
        public PickUpPoint PickUpPoint
        {
            get => _pup;
            set
            {
                // Assigning the same point again does nothing, which also stops any call coming
                // back from the PickUpee setter.
                if (_pup != value)
                {
                    PickUpPoint _tempPup = _pup;
                    // _pup is cleared before the old point is released, so a call back into this
                    // setter during the release finds nothing left to detach.
                    _pup = null;
                    if (_tempPup != null)
                        _tempPup.PickUpee = null;
                    _pup = value;
                    if (_pup != null)
                        _pup.PickUpee = this;
                }
            }
        }

        /// <summary>
        /// Rejects undefined or NaN inputs with ArgumentOutOfRangeException, computes the new
        /// angle, and throws MeasurementErrorException when the result fails the plausibility
        /// checks below.
        /// </summary>
        public static Angle CalculateCalibration(Angle oldCalibrationAngle, Angle roughlyTop, double measurement1DistanceInMeter, Angle measurement1Angle, double measurement2DistanceInMeter, Angle measurement2Angle, double offsetInMeter)
        {
            if (oldCalibrationAngle.IsUndefined)
                throw new ArgumentOutOfRangeException(nameof(oldCalibrationAngle));
            if (roughlyTop.IsUndefined)
                throw new ArgumentOutOfRangeException(nameof(roughlyTop));
            if (double.IsNaN(measurement1DistanceInMeter))
                throw new ArgumentOutOfRangeException(nameof(measurement1DistanceInMeter));
            if (measurement1Angle.IsUndefined)
                throw new ArgumentOutOfRangeException(nameof(measurement1Angle));
            if (double.IsNaN(measurement2DistanceInMeter))
                throw new ArgumentOutOfRangeException(nameof(measurement2DistanceInMeter));
            if (measurement2Angle.IsUndefined)
                throw new ArgumentOutOfRangeException(nameof(measurement2Angle));
            if (double.IsNaN(offsetInMeter))
                throw new ArgumentOutOfRangeException(nameof(offsetInMeter));

            // _calculateCalibration returns a correction, and the correction is subtracted from
            // the old angle.
            var calculatedCalibrationAngle = _calculateCalibration(oldCalibrationAngle, roughlyTop,
                measurement1DistanceInMeter, measurement1Angle, measurement2DistanceInMeter, measurement2Angle, offsetInMeter);
            var newCalibrationAngle = oldCalibrationAngle - calculatedCalibrationAngle;

            // Validate new calibration angle
            var measurementDiff = (roughlyTop + newCalibrationAngle - oldCalibrationAngle).Normalize();
            // measurementDiff is where roughlyTop lies once the old calibration is replaced by the
            // new one; 10 gon is 9°, about 0.157 rad.
            var threshold = Angle.FromGon(10);
            var measurementDiffTest = measurementDiff;

            // If measurement below half plane above -> invert
            if (measurementDiff > Angle.FromRad(Math.PI / 2) && measurementDiff.Rad < 1.5 * Math.PI)
            {
                // A difference between a quarter and three quarters of a turn is turned by half a
                // turn, and the new calibration angle with it, so a result pointing the opposite
                // way is still accepted.
                measurementDiffTest = (measurementDiff - Angle.FromRad(Math.PI)).Normalize();
                newCalibrationAngle = newCalibrationAngle - Angle.FromRad(Math.PI);
            }

            // After that flip, more than 10 gon between the tested difference and zero is
            // rejected; e.g. 0.1 rad, about 6.4 gon, passes, while 0.2 rad, about 12.7 gon,
            // throws.
            if (Angle.InnerAngle(measurementDiffTest, Angle.FromRad(0.0)) > threshold)
                throw new MeasurementErrorException(MeasurementErrorType.Angle);

            // Both readings are projected again with the new calibration in place of the old one.
            var measurement1 =
                _ConvertDistanceThetaToPoint3D(measurement1DistanceInMeter, measurement1Angle + newCalibrationAngle - oldCalibrationAngle);
            var measurement2 =
                _ConvertDistanceThetaToPoint3D(measurement2DistanceInMeter, measurement2Angle + newCalibrationAngle - oldCalibrationAngle);
            // The two points must lie on opposite sides of X = 0; equal signs, or a point exactly
            // at 0, raise a MeasurementErrorException.
            if (measurement1.X > 0 && measurement2.X < 0)
            {
                var _ = Math.Abs(measurement1.X - offsetInMeter - Math.Abs(measurement2.X));
            }
            else if (measurement2.X > 0 && measurement1.X < 0)
            {
                var _ = Math.Abs(measurement2.X - offsetInMeter - Math.Abs(measurement1.X));
            }
            else
            {
                throw new MeasurementErrorException(MeasurementErrorType.Angle);
            }

            // The half-turn flip can change the angle, so the result is normalized again.
            return newCalibrationAngle.Normalize();
        }

        private static Angle _calculateCalibration(Angle oldCalibrationAngle, Angle roughlyTop, double measurement1DistanceInMeter,
            Angle measurement1Angle, double measurement2DistanceInMeter, Angle measurement2Angle, double offsetInMeter)
        {
            // Either distance below MinimumMeasuringDistance, which is 2.0, raises
            // MinimumDistanceException carrying the limit and the measured value.
            if (measurement1DistanceInMeter < MinimumMeasuringDistance)
                throw new MinimumDistanceException(MinimumMeasuringDistance, measurement1DistanceInMeter);

            if (measurement2DistanceInMeter < MinimumMeasuringDistance)
                throw new MinimumDistanceException(MinimumMeasuringDistance, measurement2DistanceInMeter);

            // Both angles are shifted back by a quarter turn before use.
            measurement1Angle = measurement1Angle - Angle.FromRad(Math.PI / 2);
            measurement2Angle = measurement2Angle - Angle.FromRad(Math.PI / 2);

            var radius1 = measurement1DistanceInMeter;
            var radius2 = measurement2DistanceInMeter;
            var theta1 = measurement1Angle.Normalize();
            var theta2 = measurement2Angle.Normalize();

            // Ratio of the two distances, e.g. 4 m and 2 m give 2.
            var factor = radius1 / radius2;
            var theta1Abs = theta1.Rad;
            // The second angle enters with its sign flipped, so y is factor·sin θ1 − sin θ2 and x
            // is factor·cos θ1 − cos θ2.
            var theta2Abs = -theta2.Rad;
            var y = factor * Math.Sin(theta1Abs) + Math.Sin(theta2Abs);
            var x = factor * Math.Cos(theta1Abs) - Math.Cos(theta2Abs);
            // E.g. distances 4 and 2 with both shifted angles at 0 give y = 0 and x = 2 − 1 = 1,
            // so the correction is 0; Atan of y/x keeps the result between −π/2 and π/2.
            var z = Math.Atan(y / x);

            // Equal distances with equal shifted angles make both x and y 0, so y/x is NaN and
            // this throws with an error value of positive infinity.
            if (double.IsNaN(z) || double.IsInfinity(z))
                throw new MeasurementErrorException(MeasurementErrorType.Angle | MeasurementErrorType.Distance, double.PositiveInfinity);

            return Angle.FromRad(z);
        }

        private static Angle _LawOfCosine(double adjacent1, double adjacent2, double opposite)
        {
            var _ = (Math.Pow(adjacent1, 2) + Math.Pow(adjacent2, 2) - Math.Pow(opposite, 2)) / (2 * adjacent1 * adjacent2);
            if (_ < -1 || _ > 1)
                throw new ArgumentException();

            return Angle.FromRad(Math.Acos(_));
        }

        /// <summary>
        /// Connector this profiler offers to other devices, created once in the constructor.
        /// </summary>
        public PickUpPoint.CommonPickUpPoint PuPExtension { get; }
        /// <summary>
        /// Returns a fresh list on each read holding only PuPExtension, so changing the list does
        /// not change the device.
        /// </summary>
        public ICollection<PickUpPoint> Connectors => new List<PickUpPoint> { PuPExtension };

        #endregion
    }
}
