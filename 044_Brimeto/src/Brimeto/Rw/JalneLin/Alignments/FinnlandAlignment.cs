/*
 * Adds a fixed rail-height offset to the elevation of the reference-line point, scaled by the
 * cosine of the cant angle. It runs after the precamber and cant-offset corrections of its base.
 * The result before this last step is kept as InitialTrafoResult.
 */
namespace Brimeto.Rw.JalneLin.Alignments
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset;
    using Brimeto.Rw.JalneLin.Interfaces;

    internal class FinnlandAlignment : CantOffsetAlignment
    {
        private readonly double _railHeightOffset;
        private ASTCalc.TrafoResult _initialTrafoResult;

        public FinnlandAlignment(global::JalneLin.AlignmentFiles files, AlignmentSettings settings, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets) : base(files, settings, precamber, heightOffsets)
        {
            double railHeightOffset = settings.FinnlandRailHeightOffset;
            // Rejects NaN and infinite offsets up front, so the elevation correction is always
            // finite whenever the cant is valid.
            if (double.IsNaN(railHeightOffset) || double.IsInfinity(railHeightOffset))
            {
                throw new ArgumentOutOfRangeException("settings", railHeightOffset, railHeightOffset.ToString(CultureInfo.InvariantCulture));
            }
            this._railHeightOffset = railHeightOffset;
        }

        public override ASTCalc.TrafoResult Align2Cart(double internalChainage, double lateral, double height, double refGauge, double incBase)
        {
            ASTCalc.TrafoResult result = base.Align2Cart(internalChainage, lateral, height, refGauge, incBase);
            // The snapshot includes the base corrections but not the rail-height offset. This
            // property overrides the snapshot held by the precamber base.
            this._initialTrafoResult = result.Clone();
            // A NaN cant leaves the elevation uncorrected.
            if (!double.IsNaN(result.RefCant))
            {
                double cantAngle = Math.Asin(result.RefCant / incBase);
                // For example, offset 0.1 with cant 0.15 on a base of 1.5 gives 0.1·cos(asin(0.1))
                // ≈ 0.0995. Zero cant adds the full offset.
                double elevationOffset = this._railHeightOffset * Math.Cos(cantAngle);
                result.RefLinePoint.Elevation += elevationOffset;
            }
            return result;
        }

        public double RailHeightOffset =>
            this._railHeightOffset;

        public override ASTCalc.TrafoResult InitialTrafoResult =>
            this._initialTrafoResult;
    }
}
