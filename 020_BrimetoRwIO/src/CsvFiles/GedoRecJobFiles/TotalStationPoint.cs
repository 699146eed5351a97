/*
 * Holds one total-station measurement: the polar values, the setup they were taken from and a
 * prism centre computed from them. The constructor computes the centre with CalculatePrismPoint
 * and compares it with the coordinate stored in the file. Changing the prism constant recomputes
 * the centre; the target height is subtracted only when converting to a reference point.
 * GatherDistinctTotalStationPoints collects station locations across points while skipping
 * near-duplicates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles
{
    public class TotalStationPoint
    {
        /// <summary>
        /// Prism constants are in metres; ±0.04 m bounds the accepted range, shown as ±40 mm in the
        /// error message.
        /// </summary>
        public const double PrismConstantMinimum = -0.04;
        public const double PrismConstantMaximum = 0.04;

        private double _prismConstant;

        public TotalStationPoint(string ptNo, string code, Point3D prismCenter, TotalStationSetup totalStation
            , double measuredDistance, double measuredHorizontalAngle, double measuredVerticalAngle
            , double prismConstant, double targetHeight)
        {
            // Requires a non-empty point number and a setup; a null code becomes an empty string.
            if (string.IsNullOrEmpty(ptNo)) throw new ArgumentException("ptno null/empty", nameof(ptNo));
            if (totalStation == null) throw new ArgumentNullException(nameof(totalStation));

            PtNo = ptNo;
            Code = code ?? string.Empty;

            // Legacy: Prism = TotalStationPoint + PrismConstant + TargetHeight
            // Recent: Now we use the target height to assign the reduced position

            PrismCenter = CalculatePrismPoint(totalStation, measuredHorizontalAngle, measuredVerticalAngle, measuredDistance, prismConstant);
            TotalStation = totalStation;
            MeasuredDistance = measuredDistance;
            MeasuredHorizontalAngle = measuredHorizontalAngle;
            MeasuredVerticalAngle = measuredVerticalAngle;
            _prismConstant = prismConstant;
            TargetHeight = targetHeight;

            // Difference from the file coordinate to the computed centre; up to 1 mm is accepted
            // as is.
            var validate = new Vector3D(prismCenter, PrismCenter);
            if (validate.Length() > 0.001)
            {
                // A larger difference is still accepted when it is purely vertical and equals the
                // target height within 1 mm, e.g. a computed centre 1.500 m above the file point
                // with a target height of 1.500; anything else throws with the residual in the
                // message.
                if (Math.Abs(validate.Z - targetHeight) < 0.001 && Math.Abs(validate.X) < 0.001 && Math.Abs(validate.Y) < 0.001)
                    return;

                throw new InvalidDataException($"'{ptNo}' Invalid PrismCoordinate for sd={measuredDistance:F3}m hz={measuredHorizontalAngle * 180.0 / Math.PI:F3}° v={measuredVerticalAngle * 180.0 / Math.PI:F3}° pk={prismConstant:F3}m th={targetHeight:F3}m: error(ENH) {validate}");
            }
        }

        #region TotalStationPoint derived properties

        /// <summary>
        /// Record Index in total station measurements.
        /// </summary>
        public string PtNo { get; }

        public string Code { get; }

        /// <summary>
        /// Position that was measured with total station + offset prism.
        /// </summary>
        public Point3D PrismCenter { get; private set; }

        /// <summary>
        /// Total Station Setup that provides task defining settings.
        /// </summary>
        public TotalStationSetup TotalStation { get; }

        /// <summary>
        /// Measured Slope Distance in meters.
        /// </summary>
        public double MeasuredDistance { get; }

        /// <summary>
        /// Measured Horizontal Angle in radians.
        /// </summary>
        public double MeasuredHorizontalAngle { get; }

        /// <summary>
        /// Measured Vertical Angle in radians.
        /// </summary>
        public double MeasuredVerticalAngle { get; }

        /// <summary>
        /// A constant that depends solely on the specific prism with reflector.
        /// </summary>
        public double PrismConstant
        {
            get => _prismConstant;
            set
            {
                // Recomputes the centre from the stored polar values so that it stays consistent
                // with the new constant.
                PrismCenter = CalculatePrismPoint(TotalStation, MeasuredHorizontalAngle, MeasuredVerticalAngle, MeasuredDistance, value);
                _prismConstant = value;
            }
        }

        /// <summary>
        /// Not part of the prism centre; only ToReferencePoint subtracts it.
        /// </summary>
        public double TargetHeight { get; set; }

        #endregion

        #region Setter Functions

        /// <summary>
        /// The first station within tolerance wins, so call order decides which of several nearby
        /// setups is kept; e.g. with tolerance 0.01, two stations 0.005 apart add only the first.
        /// </summary>
        internal void GatherDistinctTotalStationPoints(IList<Point3D> totalStations, double tolerance)
        {
            if (TotalStation == null)
                return;

            var targetPoint = TotalStation.Point;

            //filter pt near another point
            var isNear = totalStations.Any(a => a.Distance(targetPoint) <= tolerance);
            if (isNear) return;

            totalStations.Add(targetPoint);
        }

        #endregion

        #region Reco Integration

        public ReferencePoints.ReferencePoint ToReferencePoint()
        {
            var ctr = PrismCenter;
            // Ground point below the prism: Z minus the current target height.
            var location = new Point3D(ctr.X, ctr.Y, ctr.Z - TargetHeight);
            return new ReferencePoints.ReferencePoint(PtNo, location, Code);
        }

        #endregion

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Code))
                return $"'{PtNo}' at {PrismCenter} (pk={PrismConstant:F3} th={TargetHeight:F3})";

            return $"'{PtNo}' ({Code}) at {PrismCenter} (pk={PrismConstant:F3} th={TargetHeight:F3})";
        }

        /// <summary>
        /// Calculation of prism point from tachymeter polar measurements.
        /// </summary>
        /// <param name="station">setting parameter of tachymeter</param>
        /// <param name="angleHor">horizontal angle</param>
        /// <param name="angleVer">vertical angle</param>
        /// <param name="distance">distance</param>
        /// <param name="prismConstant">prism constant</param>
        /// <returns>calculated coordinates of prism point</returns>
        public static Point3D CalculatePrismPoint(TotalStationSetup station, double angleHor, double angleVer, double distance, double prismConstant)
        {
            // return value in [m]
            if (station == null) throw new InvalidOperationException("no total station setup");
            // Rejects a negative distance and a prism constant outside the allowed range before
            // any computation.
            if (distance < 0) throw new ArgumentOutOfRangeException(nameof(distance));
            if (prismConstant < PrismConstantMinimum || prismConstant > PrismConstantMaximum)
                throw new ArgumentOutOfRangeException(nameof(prismConstant), string.Format(NumberFormatInfo.InvariantInfo, "prism constant {0:+0.0;-0.0}mm out of range [{1:F1} : {2:F1}]", prismConstant * 1000.0, PrismConstantMinimum * 1000.0, PrismConstantMaximum * 1000.0));

            // The prism constant lengthens the slope distance, e.g. 10.000 m with +0.020 gives
            // 10.020 m.
            distance += prismConstant;

            // add instrument orientation
            angleHor += station.Orientation;

            // calculate sine and cosine of angles
            var sinAng = Math.Sin(angleHor);
            // Easting uses the sine and northing the cosine of the oriented horizontal angle, so
            // bearing 0 points along northing; the vertical angle is a zenith angle whose sine
            // scales the horizontal part and whose cosine gives the height.
            var cosAng = Math.Cos(angleHor);
            var sinAngVertical = Math.Sin(angleVer);
            var cosAngVertical = Math.Cos(angleVer);

            // calculate RW-File XY Offset
            var xy = new Vector3D(distance * sinAngVertical * sinAng * station.Scale, distance * sinAngVertical * cosAng * station.Scale, distance * cosAngVertical + station.InstrumentHeight);

            // Worked example: distance 10 m, prism constant 0, bearing 100 gon (π/2), zenith 100
            // gon, scale 1 and instrument height 1.6 give an offset of (10, 0, 1.6) from the
            // station point; the scale applies to easting and northing only.
            return station.Point + xy;
        }
    }
}
