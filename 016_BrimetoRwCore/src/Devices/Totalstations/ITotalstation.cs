/*
 * Declares the contract for a total station that plugs into another device through its pick-up
 * point, and keeps an obsolete enum of atmospheric correction choices. The interface converts
 * measurements and points between the instrument's frame, its pick-up point and its origin,
 * optionally taking a prism into account. It also exposes the matching 4x4 affine transforms and
 * holds the weather and PPM correction settings.
 */
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.VectorMath;
using System;
using System.Linq;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
    /// <summary>
    /// Every conversion comes in four overloads, taking a raw Measurement or a Point3D, each with
    /// or without a Prism; the Prism overloads are the ones the summaries point to for including
    /// prism height. The To and From directions are paired for both the pick-up point and the
    /// origin, and the four Create matrix methods return the corresponding transforms as
    /// AffineTransform3D values. Because the interface extends IPickUpee, an implementation also
    /// carries a settable PickUpPoint that links it to the device it sits on.
    /// </summary>
    public interface ITotalstation : IPickUpee
    {  
        #region Transformations

        #region PickUpPoint

        /// <summary>
        /// Calculates the pick up points coordinates relative to the total stations origin (0/0/0).
        /// If you want to set the prism height in the calculation, refer to <see cref="CalculateToPickUpPoint(Measurement, Brimeto.Rw.Core.Devices.Prisms.Prism)"/>
        /// </summary>
        /// <param name="measurement">The raw data of a measurement.</param>
        /// <returns>The position of the pick up point relative to the total stations origin.</returns>
        Point3D CalculateToPickUpPoint(Measurement measurement);

        /// <summary>
        /// Calculates the pick up points coordinates relative to the total stations origin (0/0/0).
        /// If you want to set the prism height in the calculation, refer to <see cref="CalculateToPickUpPoint(Measurement, Brimeto.Rw.Core.Devices.Prisms.Prism)"/>
        /// </summary>
        /// <param name="point">Point3D object holding the raw data.</param>
        /// <returns>The position of the pick up point relative to the total stations origin.</returns>
        Point3D CalculateToPickUpPoint(Point3D point);

        /// <summary>
        /// Calculates the pick up points coordinates relative to the total stations origin (0/0/0).
        /// If you want to set the prism height in the calculation, refer to <see cref="CalculateToPickUpPoint(Measurement, Brimeto.Rw.Core.Devices.Prisms.Prism)"/>
        /// </summary>
        /// <param name="measurement">The raw data of a measurement.</param>
        /// <returns>The position of the pick up point relative to the total stations origin.</returns>
        Point3D CalculateToPickUpPoint(Measurement measurement, Prism prism);

        /// <summary>
        /// Calculates the pick up points coordinates relative to the total stations origin (0/0/0).
        /// If you want to set the prism height in the calculation, refer to <see cref="CalculateToPickUpPoint(Measurement, Brimeto.Rw.Core.Devices.Prisms.Prism)"/>
        /// </summary>
        /// <param name="point">Point3D object holding the raw data.</param>
        /// <returns>The position of the pick up point relative to the total stations origin.</returns>
        Point3D CalculateToPickUpPoint(Point3D point, Prism prism);

        /// <summary>
        /// Calculates the measurement based on the pick up points position.
        /// The effect is like having a fixed point at 45 m in front of the total station and the effect of a theodolite with gyros.
        /// </summary>
        /// <param name="measurement">Raw data of a measurement, to be transformed.</param>
        /// <returns>Point3D object holding the raw data transformed to the pick up point.</returns>
        Point3D CalculateFromPickUpPoint(Measurement measurement);

        /// <summary>
        /// Calculates the measurement based on the pick up points position.
        /// </summary>
        /// <param name="point">Point holding the raw data.</param>
        /// <returns></returns>
        Point3D CalculateFromPickUpPoint(Point3D point);

        /// <summary>
        /// Calculates the measurement based on the pick up points position.
        /// </summary>
        /// <param name="measurement">Raw data of a measurement, to be transformed.</param>
        /// <returns>Point3D object holding the raw data transformed to the pick up point.</returns>
        Point3D CalculateFromPickUpPoint(Measurement measurement, Prism prism);

        /// <summary>
        /// Calculates the measurement based on the pick up points position.
        /// The effect is like having a fixed point at 45 m in front of the total station and the effect of a theodolite with gyros.
        /// </summary>
        /// <param name="point">Point holding the raw data.</param>
        /// <returns></returns>
        Point3D CalculateFromPickUpPoint(Point3D point, Prism prism);
        #endregion

        #region Origin

        /// <summary>
        /// Calculates the position of a measurement relative to the instruments origin (identity).
        /// The effect is like having the zero point at the total station so the result has no effect of a theodolite with gyros.
        /// </summary>
        /// <param name="measurement">Raw data of a measurement, to be transformed.</param>
        /// <returns>Point3D object holding the raw data transformed to instruments origin.</returns>
        Point3D CalculateToOrigin(Measurement measurement);

        /// <summary>
        /// Calculates the position of a measurement relative to the instruments origin (identity).
        /// </summary>
        /// <param name="point">Point holding the raw data.</param>
        /// <returns></returns>
        Point3D CalculateToOrigin(Point3D point); 
       
        /// <summary>
        /// Calculates the position of a measurement relative to the instruments origin (identity).
        /// The effect is like having the zero point at the total station so the result has no effect of a theodolite with gyros.
        /// </summary>
        /// <param name="measurement">Raw data of a measurement, to be transformed.</param>
        /// <returns>Point3D object holding the raw data transformed to instruments origin.</returns>
        Point3D CalculateToOrigin(Measurement measurement, Prism prism);

        /// <summary>
        /// Calculates the position of a measurement relative to the instruments origin (identity).
        /// The effect is like having the zero point at the total station so the result has no effect of a theodolite with gyros.
        /// </summary>
        /// <param name="point">Point holding the raw data.</param>
        /// <returns></returns>
        Point3D CalculateToOrigin(Point3D point, Prism prism);

        /// <summary>
        /// Calculates the measurement based on a given transformation matrix.
        /// The effect is like having a fixed point in front of the total station and the effect of a theodolite with gyros.
        /// </summary>
        /// <param name="measurement">Raw data of a measurement, to be transformed.</param>
        /// <returns>Point3D object holding the raw data transformed to instruments origin.</returns>
        Point3D CalculateFromOrigin(Measurement measurement);

        /// <summary>
        /// Calculates the measurement based on a given transformation matrix.
        /// </summary>
        /// <param name="point">Point holding the raw data.</param>
        /// <returns></returns>
        Point3D CalculateFromOrigin(Point3D point);

        /// <summary>
        /// Calculates the measurement based on a given transformation matrix.
        /// </summary>
        /// <param name="measurement">Raw data of a measurement, to be transformed.</param>
        /// <returns>Point3D object holding the raw data transformed to instruments origin.</returns>
        Point3D CalculateFromOrigin(Measurement measurement, Prism prism);

        /// <summary>
        /// Calculates the measurement based on a given transformation matrix.
        /// The effect is like having a fixed point in front of the total station and the effect of a theodolite with gyros.
        /// </summary>
        /// <param name="point">Point holding the raw data.</param>
        /// <returns></returns>
        Point3D CalculateFromOrigin(Point3D point, Prism prism);
        #endregion

        #endregion

        #region Transformations Matrices

        #region PickUpPoint

        /// <summary>
        /// Creates transformation matrix for a measurement to the pick up point.
        /// </summary>
        /// <returns>4x4 Transformation matrix to the pick up point.</returns>
        AffineTransform3D CreateTransformationMatrixToPickUpPoint();

        /// <summary>
        /// Creates transformation matrix for a measurement from the pick up point.
        /// </summary>
        /// <returns>4x4 Transformation matrix from the pick up point.</returns>
        AffineTransform3D CreateTransformationMatrixFromPickUpPoint();
        #endregion


        /// <summary>
        /// Creates the transformation matrix for transforming measurments to the origin.
        /// <seealso cref="CalculateToOrigin(Measurement measurement)"/>
        /// <seealso cref="CalculateToOrigin(Point3D point)"/>
        /// </summary>
        /// <returns>4x4 Transformation matrix from total stations pick up point to the instruments origin.</returns>
        AffineTransform3D CreateTransformationMatrixToOrigin();

        /// <summary>
        /// Creates a transformation matrix for transforming coordinates to the instruments pick up point. 
        /// <seealso cref="CalculateFromOrigin(Measurement measurement)"/>
        /// <seealso cref="CalculateFromOrigin(Point3D point)"/>
        /// </summary>
        /// <returns>4x4 Transformation matrix from the instruments origin to tahe instruments pick up point.</returns>
        AffineTransform3D CreateTransformationMatrixFromOrigin();
        #endregion
        #region Weather and PPM Correction
        /// <summary>
        /// Gets or sets the weather data used to correct the total station's measurements for atmospheric refraction and to correct the distances for PPM.
        /// </summary>
        Weather Weather { get; set; }

        /// <summary>
        /// Gets or sets the PPM correction constants.
        /// </summary>
        PPMCorrectionConstants PPMCorrectionConstants { get; set; }
        #endregion
    }

    /// <summary>
    /// Deprecated enum to specify whether atmospheric correction has to be taken into account or not.
    /// </summary>
    /// <remarks>
    /// Use <see cref="ITotalstation.Weather"/> instead.
    /// Setting weather to null is equivalent to <see cref="AtmosphericCorrection.None"/>.
    /// </remarks>
    [Obsolete("Use Brimeto.Rw.Core.Devices.Totalstations.AtmosphericCorrection instead!")]
    public enum RefractionType
    {
        /// <summary>
        /// The members take the values 0 to 3 in declaration order, so None is also the enum's
        /// default value; each member's Obsolete message names its AtmosphericCorrection
        /// replacement.
        /// </summary>
        [Obsolete("Use Brimeto.Rw.Core.Devices.Totalstations.AtmosphericCorrection.None instead!")]
        None,
        [Obsolete("Use Brimeto.Rw.Core.Devices.Totalstations.AtmosphericCorrection.Curv_Only instead!")]
        Curv_Only,
        [Obsolete("Use Brimeto.Rw.Core.Devices.Totalstations.AtmosphericCorrection.Factor_0_13 instead!")]
        Factor_0_13,
        /// <summary>
        /// Value 3, the last member.
        /// </summary>
        [Obsolete("Use Brimeto.Rw.Core.Devices.Totalstations.AtmosphericCorrection.Factor_0_142 instead!")]
        Factor_0_142
    }
}
