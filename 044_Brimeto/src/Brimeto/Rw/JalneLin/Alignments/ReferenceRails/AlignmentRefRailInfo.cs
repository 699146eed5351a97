/*
 * Holds a track position with its height and position reference rails, plus a one-line text form
 * used for display or tracing.
 */
namespace Brimeto.Rw.JalneLin.Alignments.ReferenceRails
{
    using System.Globalization;
    using Brimeto.Rw.Core;
    using Brimeto.Rw.Core.VectorMath;

    /// <summary>
    /// A read-only value type; all fields are set only in the constructor.
    /// </summary>
    internal struct AlignmentRefRailInfo
    {
        public readonly double InternalStation;
        public readonly Point3D TrackCenter;
        public readonly Side HeightReferenceRail;
        public readonly Side PositionReferenceRail;
        public AlignmentRefRailInfo(double internalStation, Point3D trackCenter, Side heightReferenceRail, Side positionReferenceRail)
        {
            this.InternalStation = internalStation;
            this.TrackCenter = trackCenter;
            this.HeightReferenceRail = heightReferenceRail;
            this.PositionReferenceRail = positionReferenceRail;
        }

        /// <summary>
        /// Formats the station right-aligned in 10 characters with 3 decimals, then a small rail
        /// picture, then the first letter of each side's name, then the track center. For example,
        /// LEFT and RIGHT give "_ . &gt;" followed by "LR".
        /// </summary>
        public override string ToString() => 
            string.Format(NumberFormatInfo.InvariantInfo, "{0,10:F3} {1} | {2}{3} at {4}", new object[] { 
                this.InternalStation, IndicatorString(this.HeightReferenceRail, this.PositionReferenceRail), this.HeightReferenceRail.ToString()[0], this.PositionReferenceRail.ToString()[0], this.TrackCenter
             });

        /// <summary>
        /// In the picture, '_' marks the height reference side and '&lt;' or '&gt;' the position
        /// reference side. Any side value other than LEFT or RIGHT shows as '?'. For example, a
        /// LEFT height side with an unknown position side gives "_ . ?".
        /// </summary>
        private static string IndicatorString(Side href, Side pref)
        {
            switch (href)
            {
                case Side.LEFT:
                {
                    switch (pref)
                    {
                        case Side.LEFT:
                            return "<_.  ";

                        case Side.RIGHT:
                            return "_ . >";
                    }
                    return "_ . ?";
                }
                case Side.RIGHT:
                {
                    switch (pref)
                    {
                        case Side.LEFT:
                            return "< . _";

                        case Side.RIGHT:
                            return "  ._>";
                    }
                    return "? . _";
                }
            }
            // Reached only when href is neither LEFT nor RIGHT, so the height side is always shown
            // as '?'.
            switch (pref)
            {
                case Side.LEFT:
                    return "< . ?";

                case Side.RIGHT:
                    return "? . >";
            }
            return "? . ?";
        }
    }
}
