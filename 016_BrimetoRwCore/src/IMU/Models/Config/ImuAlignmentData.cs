/*
 * Carries the geographic position used to align the IMU: latitude and longitude in radians, height
 * in meters, plus three fixed reference positions. The validating constructor rejects NaN or
 * infinite angles, latitudes outside [-pi/2, pi/2] and longitudes outside [-pi, pi], but takes
 * height unchecked; the parameterless constructor and the setters bypass all these checks.
 * IsSimilar compares only the two angles, each with a strict less-than against the tolerance,
 * returns false for null and ignores height. With tolerance 0.001, a latitude difference of 0.0005
 * matches and one of exactly 0.001 does not. Equals compares all three values exactly, GetHashCode
 * mixes the same three values, and ToString prints the angles converted to degrees with three
 * decimals.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.IMU.Models.Config
{
    /// <summary>
    /// IMU alignment data.
    /// </summary>
    public sealed class ImuAlignmentData : IEquatable<ImuAlignmentData>
    {
        /// <summary>
        /// Reference point for Prosselsheim station.
        /// </summary>
        public static readonly ImuAlignmentData ProsselsheimStation =
            new ImuAlignmentData(0.870298413317066, 0.17669083283330625, 250);

        /// <summary>
        /// Reference point for Wiesentheid HQ.
        /// </summary>
        public static readonly ImuAlignmentData WiesentheidHeadquarters =
            new ImuAlignmentData(0.8689367423412451, 0.180526839636387, 250);

        /// <summary>
        /// Default alignment used for setting of the firmware.
        /// </summary>
        public static readonly ImuAlignmentData DefaultAlignment = new ImuAlignmentData(0.8690244, 0.18052800028033958, 250);

        /// <summary>
        /// Ctor for deserializer.
        /// </summary>
        [Obsolete("CTOR for deserialization only")]
        public ImuAlignmentData() { }

        private const double ToRad = Math.PI / 180;

        /// <summary>
        /// CTOR.
        /// </summary>
        /// <param name="latitude">latitude in radians.</param>
        /// <param name="longitude">longitude in radians.</param>
        /// <param name="height">height in meters.</param>
        /// <exception cref="ArgumentException">latitude or longitude values are Nan or Infinity.</exception>
        /// <exception cref="ArgumentOutOfRangeException">latitude or longitude are out of range.</exception>
        public ImuAlignmentData(double latitude, double longitude, double height)
        {
            // NaN and infinity are checked first because every comparison with NaN is false, so a
            // NaN latitude would otherwise slip past the range checks below.
            if (double.IsNaN(latitude) || double.IsNaN(longitude) ||
                double.IsInfinity(latitude) || double.IsInfinity(longitude))
            {
                throw new ArgumentException("NaN/Inf");
            }

            // The bounds are inclusive: exactly pi/2 or -pi/2 is accepted, and anything beyond
            // throws with the offending value in the message.
            if ((latitude < -Math.PI / 2) || (latitude > Math.PI / 2))
            {
                // Invariant formatting keeps the decimal point in the message independent of the
                // current culture.
                string msg = string.Format(
                    NumberFormatInfo.InvariantInfo,
                    "latitude {0} out of range [-pi/2:+pi/2]",
                    latitude);
                // The parameter name is passed so the exception identifies which angle failed.
                throw new ArgumentOutOfRangeException(nameof(latitude), msg);
            }

            // Longitude allows the full circle from -pi to +pi inclusive, so both ends of the
            // wrap-around are valid.
            if ((longitude < -Math.PI) || (longitude > Math.PI))
            {
                string msg = string.Format(
                    NumberFormatInfo.InvariantInfo,
                    "longitude {0} out of range [-pi:+pi]",
                    longitude);
                throw new ArgumentOutOfRangeException(nameof(longitude), msg);
            }

            // Height has no range check, so any double, including NaN, is stored as given.
            Latitude = latitude;
            Longitude = longitude;
            Height = height;
        }

        /// <summary>
        /// Latitude in radians.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Longitude in radians.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Height in meters.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Similar-checking with tolerance.
        /// </summary>
        /// <param name="other">other instance.</param>
        /// <param name="angleTolerance">angle tolerance in radians </param>
        /// <returns><c>true</c> if similar within angle tolerance for latitude and longitude.</returns>
        public bool IsSimilar(ImuAlignmentData other, double angleTolerance)
            => (other != null)
               && Math.Abs(Latitude - other.Latitude) < angleTolerance
               && Math.Abs(Longitude - other.Longitude) < angleTolerance;

        #region equality and basic stuff

        /// <summary>
        /// Compares one value to another.
        /// </summary>
        public bool Equals(ImuAlignmentData other)
            => (other != null) &&
               Latitude.Equals(other.Latitude) &&
               Longitude.Equals(other.Longitude) &&
               Height.Equals(other.Height);

        /// <summary>
        /// Compares one value to another.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as ImuAlignmentData);

        /// <summary>
        /// Provides a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
            => (((Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode()) * 397) ^ Height.GetHashCode();

        /// <inheritdoc />
        public override string ToString()
            => string.Format(
                NumberFormatInfo.InvariantInfo,
                "Lat {0:F3}° Lon {1:F3}° Height {2:F3}m",
                Latitude * (180 / Math.PI),
                Longitude * (180 / Math.PI),
                Height);

        #endregion
    }
}
