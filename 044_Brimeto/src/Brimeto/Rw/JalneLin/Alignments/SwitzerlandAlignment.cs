/*
 * Removes cant from the elevation inside cant ramps that span reverse curves. At construction,
 * CheckForXramps scans the curve elements for ones of art 14 whose two radii are nonzero and of
 * opposite sign. It then matches them against consecutive cant elements that start and end at the
 * curve's ends and swap which of their two cant values is positive. The start and end stations of
 * each match are stored in parallel lists. Align2Cart looks up the cant values at the result
 * station and, strictly inside a stored ramp, subtracts one of them from the elevation.
 */
namespace Brimeto.Rw.JalneLin.Alignments
{
    using ASTCalc;
    using SurvComCE.Berechnung;
    using System;
    using System.Collections.Generic;
    using Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset;
    using Brimeto.Rw.JalneLin.Interfaces;

    internal class SwitzerlandAlignment : CantOffsetAlignment
    {
        private TrafoResult _InitialTrafoResult;
        private bool _WithXramps;
        /// <summary>
        /// Parallel lists: entry i of the start and end lists bounds one ramp.
        /// </summary>
        private List<double> _XrampsEndChainage;
        private List<double> _XrampsStartChainage;

        /// <summary>
        /// This constructor does not scan for ramps; _WithXramps stays false, so the null lists are
        /// never read.
        /// </summary>
        public SwitzerlandAlignment()
        {
        }

        public SwitzerlandAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveTyp, double maxOffsetValue, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets) : base(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue, precamber, heightOffsets)
        {
            this.CheckForXramps();
        }

        private void CheckForXramps()
        {
            this._XrampsStartChainage = new List<double>();
            this._XrampsEndChainage = new List<double>();
            if ((this._Alignment.Achse == null) || (this._Alignment.Achse.K == null))
            {
                this._WithXramps = false;
            }
            else
            {
                int count = this._Alignment.Achse.K.Count;
                // No ramps are searched when UeBezugZuKmtr is set.
                if (!this._Alignment.UeBezugZuKmtr)
                {
                    for (int i = 0; i < count; i++)
                    {
                        CTrasse.ELEMENT_KURVE curve = this._Alignment.Achse.K[i];
                        // Radii within 0.0001 of zero are treated as zero, so a curve with a
                        // straight end never qualifies. Opposite signs of radius1 and radius2 are
                        // required.
                        if (((curve.art == 14) && (Math.Abs(curve.radius1) > 0.0001)) && ((Math.Abs(curve.radius2) > 0.0001) && (Math.Sign(curve.radius1) != Math.Sign(curve.radius2))))
                        {
                            // The curve's end station is its start plus its length.
                            double curveEndStation = curve.station + curve.laenge;
                            int cantElementCount = this._Alignment.Achse.U.Count;
                            for (int j = 1; j < cantElementCount; j++)
                            {
                                CTrasse.ELEMENT_UEBER eleUeber0 = this._Alignment.Achse.U[j - 1];
                                CTrasse.ELEMENT_UEBER eleUeber = this._Alignment.Achse.U[j];
                                // Both stations must match the curve ends within 0.001. For
                                // example, ueber1 > 0 with ueber2 ≈ 0 at the start, followed by
                                // ueber1 ≈ 0 with ueber2 > 0 at the end, qualifies, as does the
                                // mirrored pattern. Zero tests use a tolerance of 0.0001.
                                if (((Math.Abs(eleUeber0.station - curve.station) < 0.001) && (Math.Abs(eleUeber.station - curveEndStation) < 0.001)) && ((((eleUeber0.ueber1 > 0.0001) && (Math.Abs(eleUeber0.ueber2) < 0.0001)) && ((Math.Abs(eleUeber.ueber1) < 0.0001) && (eleUeber.ueber2 > 0.0001))) || (((Math.Abs(eleUeber0.ueber1) < 0.0001) && (eleUeber0.ueber2 > 0.0001)) && ((eleUeber.ueber1 > 0.0001) && (Math.Abs(eleUeber.ueber2) < 0.0001)))))
                                {
                                    this._WithXramps = true;
                                    this._XrampsStartChainage.Add(eleUeber0.station);
                                    this._XrampsEndChainage.Add(eleUeber.station);
                                }
                            }
                        }
                    }
                }
            }
        }

        public override TrafoResult Align2Cart(double internalChainage, double lateral, double height, double refGauge, double incBase)
        {
            TrafoResult start = base.Align2Cart(internalChainage, lateral, height, refGauge, incBase);
            // The snapshot includes the base corrections but excludes the ramp correction below.
            this._InitialTrafoResult = start.Clone();
            double ue = 0.0;
            double uvues = 0.0;
            double uvuea = 0.0;
            double uva = 0.0;
            CTrasse.CALC_ISOLAGE isolage = CTrasse.CALC_ISOLAGE.UNBEFANNT;
            // A failing cant lookup is swallowed; ue and uvues stay 0.0, so subtracting them
            // changes nothing.
            try
            {
                this._Alignment.Achse.ErmittleUe(start.Station, ref ue, ref uvues, ref uvuea, ref uva, ref isolage);
            }
            catch
            {
            }
            if (this._WithXramps)
            {
                for (int i = 0; i < this._XrampsStartChainage.Count; i++)
                {
                    // The bounds are exclusive, so points exactly at a ramp's start or end are
                    // untouched. Only the first matching ramp is applied.
                    if ((start.Station > this._XrampsStartChainage[i]) && (start.Station < this._XrampsEndChainage[i]))
                    {
                        double cantCorrection = ue;
                        // ue is subtracted by default, and uvues when the height reference rail is
                        // LEFT.
                        if (start.HeightRefLine == Direction.LEFT)
                        {
                            cantCorrection = uvues;
                        }
                        start.RefLinePoint.Elevation -= cantCorrection;
                        break;
                    }
                }
            }
            return start;
        }

        public override TrafoResult Cart2Align(Measurement m, double refGauge, double incBase) => 
            throw new NotSupportedException();

        public override TrafoResult Cart2Align(Measurement m, Parameter p) => 
            throw new NotSupportedException();

        public override TrafoResult InitialTrafoResult =>
            this._InitialTrafoResult;
    }
}
