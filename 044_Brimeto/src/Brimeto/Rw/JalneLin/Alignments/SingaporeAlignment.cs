/*
 * Shifts the reference-line point sideways in proportion to the cant, after the precamber and
 * cant-offset corrections of its base. The shift is perpendicular to the track bearing at the
 * result station, on a side chosen by the height reference rail. Bearings are handled on a
 * 400-unit full circle. The result before the shift is kept as InitialTrafoResult.
 */
namespace Brimeto.Rw.JalneLin.Alignments
{
    using ASTCalc;
    using System;
    using System.Collections.Generic;
    using Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset;
    using Brimeto.Rw.JalneLin.Interfaces;

    internal class SingaporeAlignment : CantOffsetAlignment
    {
        private TrafoResult _InitialTrafoResult;

        public SingaporeAlignment()
        {
        }

        public SingaporeAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveTyp, double maxOffsetValue, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets) : base(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue, precamber, heightOffsets)
        {
        }

        public override TrafoResult Align2Cart(double internalChainage, double lateral, double height, double refGauge, double incBase)
        {
            TrafoResult start = base.Align2Cart(internalChainage, lateral, height, refGauge, incBase);
            this._InitialTrafoResult = start.Clone();
            // double.Equals treats NaN as equal to NaN, so a NaN cant is skipped here. The
            // comparison alone would not skip it. Cants of 1E-05 or less, including negative ones,
            // also leave the point unchanged.
            if (!(start.RefCant.Equals(double.NaN) || (start.RefCant <= 1E-05)))
            {
                double cantAngle = Math.Asin(start.RefCant / incBase);
                double trackBearing = base.Bearing(start.Station);
                // sin(asin(c)) is c, so the shift is 1.6·RefCant/incBase. For example, cant 0.15
                // on base 1.5 gives 0.16.
                double shiftLength = 1.6 * Math.Sin(cantAngle);
                double shiftBearing = trackBearing;
                // A quarter circle, 100 on the 400 scale, is added for a LEFT height reference
                // rail and subtracted otherwise. Either way the direction is turned perpendicular
                // to the track, and the result is wrapped back into range.
                if (start.HeightRefLine == Direction.LEFT)
                {
                    shiftBearing += 100.0;
                    if (shiftBearing > 400.0)
                    {
                        shiftBearing -= 400.0;
                    }
                }
                else
                {
                    shiftBearing -= 100.0;
                    if (shiftBearing < 0.0)
                    {
                        shiftBearing += 400.0;
                    }
                }
                // East takes the sine and North the cosine, so the bearing is measured from North.
                // It is divided by RHO before the trigonometric calls.
                double shiftEast = shiftLength * Math.Sin(shiftBearing / RHO);
                double shiftNorth = shiftLength * Math.Cos(shiftBearing / RHO);
                start.RefLinePoint.East += shiftEast;
                start.RefLinePoint.North += shiftNorth;
            }
            return start;
        }

        public override TrafoResult Cart2Align(Measurement m, Parameter p) => 
            throw new NotSupportedException();

        public override TrafoResult Cart2Align(Measurement m, double refGauge, double incBase) => 
            throw new NotSupportedException();

        public override TrafoResult InitialTrafoResult =>
            this._InitialTrafoResult;
    }
}
