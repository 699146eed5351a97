/*
 * Acts as a total station that only computes. It turns polar measurements of distance, Hz and V
 * into Cartesian points and moves points between three frames: its own instrument frame, the frame
 * of the pick-up point it sits on, and the origin frame. The instrument frame differs from the
 * pick-up point frame only by the translation _offset, with no rotation. Each Measurement overload
 * converts the measurement to a point and delegates to its Point3D twin. Each prism overload
 * applies the prism target offset in the instrument frame. The origin transforms chain this
 * translation with the pick-up point's own transform, so PickUpPoint must be set before they are
 * used.
 */
using System.Linq;
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
    public class CalculationTotalstation : ITotalstation
    {
        /// <summary>
        /// Vertical distance from pick up point (tribrach)
        /// to virtual total station center where en electronic
        /// total station would be located.
        /// </summary>
        private readonly Point3D _offset;

        private PickUpPoint _pup;

        /// <summary>
        /// Weather data (valid when ppmCorrectionConstants are valid).
        /// </summary>
        public Weather Weather { get; set; }

        /// <summary>
        /// Starts as a new default instance, so it is not null unless a caller assigns null.
        /// </summary>
        public PPMCorrectionConstants PPMCorrectionConstants { get; set; } = new PPMCorrectionConstants();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="offset">Vertical distance from pick up point (tribrach) to virtual total station center where en electronic total station
        /// would be located.</param>
        public CalculationTotalstation(Point3D offset)
        {
            this._offset = offset;
        }

        public PickUpPoint PickUpPoint
        {
            get { return this._pup; }
            set
            {
                // A repeated assignment does nothing. Otherwise the old point's PickUpee is
                // cleared while _pup is already null, and the new point is then attached to this
                // station. This is the point the origin transforms pass through.
                if (this._pup != value)
                {
                    PickUpPoint previous = this._pup;

                    this._pup = null;
                    if (previous != null) previous.PickUpee = null;
                    this._pup = value;
                    if (this._pup != null) this._pup.PickUpee = this;
                }
            }
        }

        // TO PICK UP POINT

        /// <summary>
        /// Calculates the raw measurements to a point in the local Cartesian coordinate system.
        /// </summary>
        /// <param name="measurement">The raw measurements of the total station.</param>
        /// <returns>Point coordinates in the local Cartesian coordinate system.</returns>
        public Point3D CalculateToPickUpPoint(Measurement measurement)
        {
            // The measurement becomes a point in the instrument frame and is then shifted into the
            // pick-up point frame.
            return this.CalculateToPickUpPoint(this._ConvertMeasurementToPoint3D(measurement));
        }

        /// <summary>
        /// Calculates the coordinates from a point in the Cartesian coordinate system into the local Cartesian coordinate system.
        /// </summary>
        /// <param name="point">Point coordinates in the Cartesian coordinate system.</param>
        /// <returns>Point coordinates in the local Cartesian coordinate system.</returns>
        public Point3D CalculateToPickUpPoint(Point3D point)
        {
            // 0.-6. Transformation of the Total-Station's Point in Mapping-Part
            return this.CreateTransformationMatrixToPickUpPoint() * point;
        }

        /// <summary>
        /// Calculates the raw measurements to the measured prism center point in the local Cartesian coordinate system.
        /// </summary>
        /// <param name="measurement">The raw measurements of the total station.</param>
        /// <param name="prism">The prism used for the measurement.</param>
        /// <returns>Measured prism center point coordinates in the local Cartesian coordinate system.</returns>
        public Point3D CalculateToPickUpPoint(Measurement measurement, Prism prism)
        {
            // The target offset is computed at the measured point and subtracted before the shift.
            // The correction therefore happens in the instrument frame, and only the corrected
            // point is moved.
            Point3D point = this._ConvertMeasurementToPoint3D(measurement);
            return this.CalculateToPickUpPoint(point - this.CalculateTargetOffset(point, prism));
        }

        /// <summary>
        /// Calculates the measured prism center point to a point in the local Cartesian coordinate system.
        /// </summary>
        /// <param name="point">Point coordinates in the Cartesian coordinate system.</param>
        /// <param name="prism">The prism used for the measurement.</param>
        /// <returns>Point coordinates in the local Cartesian coordinate system.</returns>
        public Point3D CalculateToPickUpPoint(Point3D point, Prism prism)
        {
            // Same order as the Measurement overload, for a point that is already in the
            // instrument frame.
            return this.CalculateToPickUpPoint(point - this.CalculateTargetOffset(point, prism));
        }

        // FROM PICK UP POINT

        /// <summary>
        /// Calculates the local Cartesian coordinates from raw measurements.
        /// </summary>
        /// <param name="measurement">The raw measurements of the total station.</param>
        /// <returns>Point coordinates in the Cartesian coordinate system.</returns>
        public Point3D CalculateFromPickUpPoint(Measurement measurement)
        {
            // Treats the converted measurement as a point in the pick-up point frame.
            return this.CalculateFromPickUpPoint(this._ConvertMeasurementToPoint3D(measurement));
        }

        /// <summary>
        /// Calculates the coordinates of a point in the local Cartesian coordinate system into the Cartesian coordinate system.
        /// </summary>
        /// <param name="point">Point coordinates in the local Cartesian coordinate system.</param>
        /// <returns>Point coordinates in the Cartesian coordinate system.</returns>
        public Point3D CalculateFromPickUpPoint(Point3D point)
        {
            // Subtracts _offset, undoing CalculateToPickUpPoint(Point3D).
            return this.CreateTransformationMatrixFromPickUpPoint() * point;
        }

        /// <summary>
        /// Calculates the local Cartesian coordinates of the measured prism center point from raw measurements.
        /// </summary>
        /// <param name="measurement">The raw measurements of the total station.</param>
        /// <param name="prism">The prism used for the measurement.</param>
        /// <returns>Measured prism center point coordinates in the Cartesian coordinate system.</returns>
        public Point3D CalculateFromPickUpPoint(Measurement measurement, Prism prism)
        {
            return this.CalculateFromPickUpPoint(this._ConvertMeasurementToPoint3D(measurement), prism);
        }

        /// <summary>
        /// Calculates the local Cartesian coordinates of the measured prism center point in the Cartesian coordinate system.
        /// </summary>
        /// <param name="point">Point coordinates in the local Cartesian coordinate system.</param>
        /// <param name="prism">The prism used for the measurement.</param>
        /// <returns>Measured prism center point coordinates in the Cartesian coordinate system.</returns>
        public Point3D CalculateFromPickUpPoint(Point3D point, Prism prism)
        {
            // This reverses the To path: the point is first brought into the instrument frame, and
            // only there is the target offset computed at that point and added.
            Point3D newPoint = this.CalculateFromPickUpPoint(point);
            return newPoint + this.CalculateTargetOffset(newPoint, prism);
        }

        // TO ORIGIN

        /// <summary>
        /// Calculates the raw measurements to a point in the Cartesian coordinate system.
        /// </summary>
        /// <param name="measurement">The raw measurements of the total station.</param>
        /// <returns>Point coordinates in the Cartesian coordinate system.</returns>
        public Point3D CalculateToOrigin(Measurement measurement)
        {
            return this.CalculateToOrigin(this._ConvertMeasurementToPoint3D(measurement));
        }

        /// <summary>
        /// Calculates the coordinates of a point into the Cartesian coordinate system.
        /// </summary>
        /// <param name="point">Point coordinates in the Cartesian coordinate system.</param>
        /// <returns>Point coordinates in the Cartesian coordinate system.</returns>
        public Point3D CalculateToOrigin(Point3D point)
        {
            // Uses the full chain built by CreateTransformationMatrixToOrigin, so it needs
            // PickUpPoint to be set.
            return this.CreateTransformationMatrixToOrigin() * point;
        }

        /// <summary>
        /// Calculates the raw measurements to the measured prism center point in the Cartesian coordinate system.
        /// </summary>
        /// <param name="measurement">The raw measurements of the total station.</param>
        /// <param name="prism">The prism used for the measurement.</param>
        /// <returns>Measured prism center point coordinates in the Cartesian coordinate system.</returns>
        public Point3D CalculateToOrigin(Measurement measurement, Prism prism)
        {
            Point3D point = this._ConvertMeasurementToPoint3D(measurement);
            // The target offset is removed in the instrument frame before the point travels to the
            // origin.
            return this.CalculateToOrigin(point - this.CalculateTargetOffset(point, prism));
        }

        /// <summary>
        /// Calculates the measured prism center point into the Cartesian coordinate system.
        /// </summary>
        /// <param name="point">Point coordinates in the Cartesian coordinate system.</param>
        /// <param name="prism">The prism used for the measurement.</param>
        /// <returns>Point coordinates in the Cartesian coordinate system.</returns>
        public Point3D CalculateToOrigin(Point3D point, Prism prism)
        {
            return this.CalculateToOrigin(point - this.CalculateTargetOffset(point, prism));
        }

        // FROM ORIGIN

        /// <summary>
        /// Calculates the local Cartesian coordinates from raw measurements.
        /// </summary>
        /// <param name="measurement">The raw measurements of the total station.</param>
        /// <returns>Point coordinates in the local Cartesian coordinate system.</returns>
        public Point3D CalculateFromOrigin(Measurement measurement)
        {
            return this.CalculateFromOrigin(this._ConvertMeasurementToPoint3D(measurement));
        }

        /// <summary>
        /// Calculates the coordinates of a point in the Cartesian coordinate system into the local Cartesian coordinate system.
        /// </summary>
        /// <param name="point">Point coordinates in the Cartesian coordinate system.</param>
        /// <returns>Point coordinates in the local Cartesian coordinate system.</returns>
        public Point3D CalculateFromOrigin(Point3D point)
        {
            // Uses the full chain from CreateTransformationMatrixFromOrigin, so it needs
            // PickUpPoint to be set.
            return this.CreateTransformationMatrixFromOrigin() * point;
        }

        /// <summary>
        /// Calculates the local Cartesian coordinates of the measured prism center point from raw measurements.
        /// </summary>
        /// <param name="measurement">The raw measurements of the total station.</param>
        /// <param name="prism">The prism used for the measurement.</param>
        /// <returns>Measured prism center point coordinates in the local Cartesian coordinate system.</returns>
        public Point3D CalculateFromOrigin(Measurement measurement, Prism prism)
        {
            return this.CalculateFromOrigin(this._ConvertMeasurementToPoint3D(measurement), prism);
        }

        /// <summary>
        /// Calculates the local Cartesian coordinates of the measured prism center point in the Cartesian coordinate system.
        /// </summary>
        /// <param name="point">Point coordinates in the Cartesian coordinate system.</param>
        /// <param name="prism">The prism used for the measurement.</param>
        /// <returns>Measured prism center point coordinates in the local Cartesian coordinate system.</returns>
        public Point3D CalculateFromOrigin(Point3D point, Prism prism)
        {
            // The point is first brought from the origin into the instrument frame, and the target
            // offset is added there.
            Point3D newPoint = this.CalculateFromOrigin(point);
            return newPoint + this.CalculateTargetOffset(newPoint, prism);
        }

        /// <summary>
        /// This is a pure translation by +_offset. Example: an _offset of (0, 0, 0.2) moves an
        /// instrument point (1, 2, 0) to (1, 2, 0.2).
        /// </summary>
        public AffineTransform3D CreateTransformationMatrixToPickUpPoint()
        {
            // 6. Transformation of the Total-Station's Point in Mapping-Part
            return new AffineTransform3D(Matrix3D.Identity, this._offset);
        }

        /// <summary>
        /// Translates by -_offset, the exact inverse of CreateTransformationMatrixToPickUpPoint.
        /// </summary>
        public AffineTransform3D CreateTransformationMatrixFromPickUpPoint()
        {
            return new AffineTransform3D(Matrix3D.Identity, -this._offset);
        }

        public AffineTransform3D CreateTransformationMatrixToOrigin()
        {
            // Transforms act as transform × point, so the right factor applies first. _offset
            // moves the point into the pick-up point frame, and the pick-up point's own transform
            // then carries it to the origin.
            return PickUpPoint.CreateTransformationMatrixToOrigin() * this.CreateTransformationMatrixToPickUpPoint();
        }

        public AffineTransform3D CreateTransformationMatrixFromOrigin()
        {
            // Mirrors the To chain: the pick-up point's transform brings an origin point into its
            // frame first, and -_offset then moves it into the instrument frame.
            return this.CreateTransformationMatrixFromPickUpPoint() * PickUpPoint.CreateTransformationMatrixFromOrigin();
        }

        private Point3D _ConvertMeasurementToPoint3D(Measurement measurement)
        {
            // The argument order is distance, Hz, V; the spherical point is turned into a Point3D
            // on return.
            return new SphericalPoint(measurement.Distance, measurement.Hz, measurement.V);
        }

    }
}
