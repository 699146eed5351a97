/*
 * Adds a vertical precamber correction to each computed position. After the core alignment maps a
 * track point to coordinates, the height difference from a PrecamberCalculator at the result
 * station is added to the reference-line elevation. Records come from a file read by
 * PrecamberReader or from a list passed in, and ConfigurePrecamber decides whether the correction
 * is active. The uncorrected result is cloned before each correction, so InitialTrafoResult always
 * holds the last pre-precamber position. Only the forward direction is supported.
 */
namespace Brimeto.Rw.JalneLin.Alignments
{
    using ASTCalc;
    using System;
    using System.Collections.Generic;
    using Brimeto.Rw.JalneLin.Interfaces;
    using Brimeto.Rw.JalneLin.IO.Import;
    using Brimeto.Rw.JalneLin.Precamber;

    internal class PrecamberAlignment : AstCalcAlignment
    {
        /// <summary>
        /// True only after ConfigurePrecamber has received a non-null, non-empty list.
        /// </summary>
        protected bool _PrecamberCalculation;
        /// <summary>
        /// An empty calculator stays in place when no records are configured; it is never queried
        /// then, because _PrecamberCalculation is false.
        /// </summary>
        protected PrecamberCalculator _PrecamberCalculator = new PrecamberCalculator();
        private TrafoResult _InitialTrafoResult;

        public PrecamberAlignment()
        {
        }

        public PrecamberAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveType, double maxOffsetValue) : base(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveType, maxOffsetValue)
        {
        }

        public PrecamberAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveTyp, double maxOffsetValue, string precamberFile) : base(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue)
        {
            this._PrecamberFile = precamberFile;
            // The file is read in the constructor, so a missing or malformed file surfaces at
            // construction time.
            this._PrecamberRecords = new PrecamberReader().Read(precamberFile);
            this.ConfigurePrecamber(this._PrecamberRecords);
        }

        public PrecamberAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveTyp, double maxOffsetValue, List<IPrecamberRecord> precamberRecords) : base(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue)
        {
            // An empty file name marks records that were supplied directly rather than read from a
            // file.
            this._PrecamberFile = "";
            this._PrecamberRecords = precamberRecords;
            this.ConfigurePrecamber(this._PrecamberRecords);
        }

        public override TrafoResult Align2Cart(double internalChainage, double lateral, double height, double refGauge, double incBase)
        {
            TrafoResult result = base.Align2Cart(internalChainage, lateral, height, refGauge, incBase);
            // The clone must be taken before the elevation is changed below; derived classes
            // override InitialTrafoResult with their own snapshots.
            this._InitialTrafoResult = result.Clone();
            if (this._PrecamberCalculation)
            {
                double heightDiff = this._PrecamberCalculator.GetHeightDiff(result.Station);
                // Height differences up to 1E-07 in magnitude are treated as zero and leave the
                // elevation as it is.
                if (Math.Abs(heightDiff) > 1E-07)
                {
                    result.RefLinePoint.Elevation += heightDiff;
                }
            }
            return result;
        }

        public override TrafoResult Cart2Align(Measurement m, double refGauge, double incBase) => 
            throw new NotSupportedException();

        public override TrafoResult Cart2Align(Measurement m, Parameter p) => 
            throw new NotSupportedException();

        private void ConfigurePrecamber(List<IPrecamberRecord> precamberRecords)
        {
            // A null list leaves the default calculator and a disabled correction. An empty list
            // installs a calculator but still disables the correction.
            if (precamberRecords != null)
            {
                List<IPrecamberRecord> defSequence = precamberRecords;
                this._PrecamberCalculator = new PrecamberCalculator(defSequence);
                this._PrecamberCalculation = defSequence.Count > 0;
            }
        }

        public override TrafoResult InitialTrafoResult =>
            this._InitialTrafoResult;
    }
}
