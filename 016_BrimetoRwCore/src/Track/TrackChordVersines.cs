/*
 * Immutable result of a chord measurement: the two versine components in meters, the cross-section
 * point they refer to, and whether their frame is rotated by cant. Radii are derived from the
 * versines with the circle sagitta relation.
 */
using System.Globalization;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// Versine values (displacement from chord to target vector in local coordinate system (along- and across-track)).
    /// </summary>
    public readonly struct TrackChordVersines
    {
        public readonly TrackChordPosition Position;

        /// <summary>
        /// Indicates whether the local coordinate system of the versines is rotated by the cant (<c>true</c>) or not (<c>false</c>).
        /// </summary>
        public readonly bool PerpendicularToCant;

        /// <summary>
        /// Horizontal versine in meters.
        /// </summary>
        public readonly double Horizontal;

        /// <summary>
        /// Vertical versine in meters
        /// </summary>
        public readonly double Vertical;

        public TrackChordVersines(TrackChordPosition position, bool perpendicularToCant, double horizontal, double vertical)
        {
            Position = position;
            PerpendicularToCant = perpendicularToCant;
            Horizontal = horizontal;
            Vertical = vertical;
        }

        internal void EstimateRadii(double chordLength, out double horizontalRadius, out double verticalRadius)
        {
            // The horizontal radius is negated, so a positive horizontal versine yields a negative
            // radius; the vertical sign is kept.
            horizontalRadius = -EstimateRadius(chordLength, Horizontal);
            verticalRadius = EstimateRadius(chordLength, Vertical);
        }

        /// <summary>
        /// Radius of the circle through a chord of length c with sagitta s is s/2 + c²/(8s).
        /// Example: c = 20 m and s = 0.05 m give 0.025 + 400/0.4 = 1000.025 m.
        /// </summary>
        private static double EstimateRadius(double chordLength, double sagitta)
        {
            if (sagitta < -1e-20 || sagitta > 1e-20)
                return sagitta/2 + chordLength*chordLength/(8*sagitta);
            // A sagitta within 1e-20 of zero is treated as a straight line; zero itself gives
            // positive infinity.
            if (sagitta >= 0)
                return double.PositiveInfinity;
            return double.NegativeInfinity;
        }

        public override string ToString()
        {
            // Shown in millimeters with one decimal; for example, 0.0123 m prints as 12.3mm.
            return string.Format(NumberFormatInfo.InvariantInfo, "dq={0:F1}mm dh={1:F1}mm at {2}", Horizontal*1000, Vertical*1000, Position);
        }
    }
}
