/*
 * Computes the band of rail inclinations allowed at the next sample from the previous inclination
 * and the distance travelled, clamped to an absolute limit of ±10°. The parameterised constructor
 * derives the band, and the parameterless one gives the full ±10° band with NaN for the previous
 * values. IsWithinRange tests candidates against the band.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Core.RailDetection
{
    /// <summary>
    /// Defines the allowed range of inclination (in radians) for the rail at the next sample position,
    /// given the previous inclination and the distance between positions.
    /// </summary>
    public class AllowedRailTwist
    {
        // Absolute maximum inclination in CW and CCW direction, expressed in radians.
        private const double AbsoluteInclinationMaximum = 10.0 * Math.PI / 180;

        private const double MaxCantChangePerMeter = 0.01;

        /// <summary>
        /// see https://www.kommunalwiki.boku.ac.at/images/c/c1/Isek_1_Rechnungsgrundlagen_Eisenbahn.pdf
        /// </summary>
        private static readonly double MaxInclinationChangePerMeter = Math.Asin(0.01);

        /// <summary>
        /// previousInclination must lie within ±10° and distance must be at least 0.001, otherwise
        /// ArgumentOutOfRangeException is thrown.
        /// </summary>
        public AllowedRailTwist(double previousInclination, double distance)
        {
            PreviousInclination = previousInclination;

            if (previousInclination < -AbsoluteInclinationMaximum ||
                previousInclination > AbsoluteInclinationMaximum)
            {
                throw new ArgumentOutOfRangeException(nameof(previousInclination));
            }

            if (distance < 0.001)
            {
                throw new ArgumentOutOfRangeException(nameof(distance));
            }

            Distance = distance;

            // The allowed change grows linearly with distance, at about 0.0100002 rad per metre.
            // From 0 over 2 m the delta is about 0.02 rad, giving [-0.02, 0.02]. From 0.17 rad the
            // upper bound would be 0.19 but is clamped to 10°, about 0.1745 rad.
            var maxDeltaAngle = distance * MaxInclinationChangePerMeter;

            // Clamp to absolute limits
            InclinationMin = Math.Max(previousInclination - maxDeltaAngle, -AbsoluteInclinationMaximum);
            InclinationMax = Math.Min(previousInclination + maxDeltaAngle, AbsoluteInclinationMaximum);
        }

        /// <summary>
        /// Used when there is no previous inclination: the band is the full absolute range, and
        /// ToString shows the NaN fields as NaN.
        /// </summary>
        public AllowedRailTwist()
        {
            PreviousInclination = double.NaN;
            Distance = double.NaN;
            InclinationMin = -AbsoluteInclinationMaximum;
            InclinationMax = AbsoluteInclinationMaximum;
        }

        public double PreviousInclination { get; }

        public double Distance { get; }

        /// <summary>
        /// Minimum inclination in radians.
        /// </summary>
        public double InclinationMin { get; }

        /// <summary>
        /// Maximum inclination in radians.
        /// </summary>
        public double InclinationMax { get; }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public bool IsWithinRange(double newInclination)
        {
            return newInclination >= InclinationMin && newInclination <= InclinationMax;
        }

        public override string ToString()
        {
            return string.Format(
                System.Globalization.NumberFormatInfo.InvariantInfo,
                "from {0:F}° +{1:F3}m => [{2:F}° : {3:F}°]",
                PreviousInclination * 180 / Math.PI,
                Distance,
                InclinationMin * 180 / Math.PI,
                InclinationMax * 180 / Math.PI);
        }
    }
}
