/*
 * Holds the limits used to accept a connection and to trim tracks before merging. An overlap uses
 * fixed limits for angle and offset, while a gap gets limits that grow with its length. Lengths
 * are in metres and angles in radians.
 */
using System;

namespace Brimeto.Rw.Core.Track.Merge
{
    public sealed class TrackMergeSettings
    {
        public TrackMergeSettings()
        {
            // Defaults: overlap up to 10 m, gap up to 5 m, offset 0.005 m, overlap angle 2°, and a
            // gap angle of 6° per 14 m.
            MaximumOverlap = 10.0;
            MaximumGap = 5.0;
            MaximumLateralHeightOffset = 0.005;
            OverlapMaxDeltaTangentAngle = Units.Angle.FromDeg(2.0)
                                                    .Rad;
            GapMaxDeltaTangentAnglePerMeter = Units.Angle.FromDeg(6.0)
                                                       .Rad / 14.0;
            GapSmoothingDistance = 1.0;
        }

        /// <summary>
        /// The maximum overlap between tracks.
        /// </summary>
        public double MaximumOverlap { get; set; }

        /// <summary>
        /// The maximum gap between tracks.
        /// </summary>
        public double MaximumGap { get; set; }

        /// <summary>
        /// The maximum offset in any direction (lateral or height) at the point where the tracks are connected.
        /// </summary>
        public double MaximumLateralHeightOffset { get; set; }

        /// <summary>
        /// The maximum tangent angle between to track ends, in case of an overlap.
        /// </summary>
        public double OverlapMaxDeltaTangentAngle { get; set; }

        /// <summary>
        /// The maximum tangent angle between to track ends, in case of a gap. The maximum gap angle is the length of the gap multiplied by this value.
        /// </summary>
        public double GapMaxDeltaTangentAnglePerMeter { get; set; }

        /// <summary>
        /// The 'zero' transition angle and location.
        /// </summary>
        public double GapSmoothingDistance { get; set; }

        /// <summary>
        /// Calculates the maximum angle between the tangents.
        /// </summary>
        /// <param name="signedTrackDistance"></param>
        /// <returns></returns>
        public double GetMaxDeltaTangentAngle(double signedTrackDistance)
        {
            // Example: a 7 m gap allows 6°/14 × 7 = 3°, which is more than 2°, so the result is
            // 3°. A 2 m gap gives about 0.86°, so the 2° floor applies.
            if(signedTrackDistance <= 0) return OverlapMaxDeltaTangentAngle;
            var maxGapAngle = GapMaxDeltaTangentAnglePerMeter * signedTrackDistance;
            return Math.Max(OverlapMaxDeltaTangentAngle, maxGapAngle);
        }

        /// <summary>
        /// Calculates the maximum distance height (dh) and lateral (dq) between the tracks
        /// </summary>
        /// <param name="signedTrackDistance"></param>
        /// <param name="deltaTangentAngle"></param>
        /// <returns></returns>
        public double GetMaxDqDhThreshold(double signedTrackDistance, double deltaTangentAngle)
        {
            if(signedTrackDistance <= 0) return MaximumLateralHeightOffset;
            // Near-zero angles keep the fixed offset; this also keeps the division below away from
            // zero.
            if(deltaTangentAngle <= 1.0E-10) return MaximumLateralHeightOffset;

            var missingLateralOffset = 1.0 - Math.Cos(deltaTangentAngle);
            var missingRadiusOfCurvature = signedTrackDistance / deltaTangentAngle;
            // The fixed offset is widened by the radius of an arc through the gap times (1 − cos
            // angle). Example: 7 m and 3° give a radius of about 133.7 and a factor of about
            // 0.00137, so the limit is about 0.005 + 0.183 = 0.188 m.
            return MaximumLateralHeightOffset + (missingLateralOffset * missingRadiusOfCurvature);
        }

        /// <summary>
        /// The setters are public, so changing Default changes the limits for every caller that
        /// uses it.
        /// </summary>
        public static readonly TrackMergeSettings Default = new TrackMergeSettings();
    }
}
