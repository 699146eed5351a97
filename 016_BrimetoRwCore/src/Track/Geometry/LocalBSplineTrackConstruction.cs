/*
 * Builds the interpolators that a local spline track uses: a linear interpolator for inclination
 * and gauge over the parametric location, step functions for the height and position reference
 * rails, and a linear map from one track's local stations to another's. Reference-rail sides are
 * stored as numbers in the interpolator tables, with -1 for left, +1 for right and 0 for anything
 * else. They are read back with cut-offs at ±0.5. Inclination and gauge data must run from t=0 to
 * t=1, within 0.001 at each end, and every gauge must lie within 0.15 m of the reference gauge.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track.Factory;

namespace Brimeto.Rw.Core.Track.Geometry
{
    internal static class LocalBSplineTrackConstruction
    {
        /// <summary>
        /// Column 0 of the result holds inclination and column 1 holds gauge, both indexed by
        /// parametric t. At least two samples are needed so that there is a segment to interpolate
        /// between; fewer samples throw ArgumentException.
        /// </summary>
        internal static LinearInterpolation CreateInclinationAndGaugeInterpolator(List<InclinationAndGauge> inclinationAndGaugeValues, double referenceGauge)
        {
            var numValues = inclinationAndGaugeValues.Count;
            if (numValues < 2)
            {
                throw new ArgumentException("not enough trolley data points");
            }

            // The end checks allow 0.001 of slack, so a first sample at t=0.0005 passes and one at
            // t=0.002 throws.
            if (Math.Abs(inclinationAndGaugeValues[0].ParametricLocation) > 0.001)
                throw new ArgumentOutOfRangeException("inclinationAndGaugeValues", $"inclination and gauge must start at t=0.0, not {inclinationAndGaugeValues[0]}");

            if (Math.Abs(inclinationAndGaugeValues[numValues - 1].ParametricLocation - 1.0) > 0.001)
                throw new ArgumentOutOfRangeException("inclinationAndGaugeValues", $"inclination and gauge must end at t=1.0, not {inclinationAndGaugeValues[numValues - 1]}");

            var ts = new double[numValues];
            var igs = new double[numValues, 2];
            for (int i = 0; i < numValues; ++i)
            {
                var inclAndGauge = inclinationAndGaugeValues[i];
                // Every sample is checked, not only the first one. For example, with a reference
                // gauge of 1.435 m, a sample gauge of 1.60 m differs by 0.165 m and throws.
                if (Math.Abs(referenceGauge - inclAndGauge.Gauge) > 0.15)
                    throw new ArgumentOutOfRangeException(
                        nameof(referenceGauge),
                        string.Format(CultureInfo.InvariantCulture, "The actual gauge {0} [m] does not match the given reference gauge {1} [m] (differ by more than {2} [m])", inclAndGauge.Gauge, referenceGauge, 0.15));

                ts[i] = inclAndGauge.ParametricLocation;
                igs[i, 0] = inclAndGauge.Inclination;
                igs[i, 1] = inclAndGauge.Gauge;
            }

            return new LinearInterpolation(ts, igs);
        }

        /// <summary>
        /// No count or range checks are made here. The flag passed to the step function is true
        /// only for StepFunctionSnapToNext; every other mode passes false.
        /// </summary>
        internal static StepFunctionInterpolation CreateReferenceRailInterpolator(IList<LocalReferenceRailInfo> referenceRailInfos, ReferenceRailCalculationMode mode)
        {
            var numValues = referenceRailInfos.Count;
            var ts = new double[numValues];
            var rrs = new double[numValues, 2];
            for (int i = 0; i < numValues; ++i)
            {
                var rr = referenceRailInfos[i];
                ts[i] = rr.ParametricLocation;
                rrs[i, 0] = SideToDouble(rr.HeightReferenceRail);
                rrs[i, 1] = SideToDouble(rr.PositionReferenceRail);
            }

            return new StepFunctionInterpolation(ts, rrs, mode == ReferenceRailCalculationMode.StepFunctionSnapToNext);
        }

        /// <summary>
        /// Unknown and any other enum value both map to 0.0, so after encoding they cannot be told
        /// apart.
        /// </summary>
        internal static double SideToDouble(Side side)
        {
            switch (side)
            {
                case Side.Left:
                    return -1.0;

                case Side.Right:
                    return +1.0;

                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// The ±0.5 cut-offs turn any interpolated value back into a side. For example, -0.7 gives
        /// Left, 0.3 gives Unknown and 0.9 gives Right.
        /// </summary>
        internal static Side DoubleToSide(double value)
        {
            if (value < -0.5)
                return Side.Left;

            if (value > +0.5)
                return Side.Right;

            return Side.Unknown;
        }

        /// <summary>
        /// Reduces the per-sample sides to their change points before building the step function,
        /// so long runs of equal sides add no breakpoints. The snapToNext flag is passed through
        /// unchanged.
        /// </summary>
        internal static StepFunctionInterpolation CondenseDataAndCreateStepFunction(double[] xs, Side[] hRefRailValues, Side[] pRefRailValues, bool snapToNext)
        {
            var resultArray = EnumerateCondensedReferenceRailValues(xs, hRefRailValues, pRefRailValues).ToArray();
            var numOutputValues = resultArray.Length;

            var ts = new double[numOutputValues];
            var yss = new double[numOutputValues, 2];
            for (int i = 0; i < numOutputValues; ++i)
            {
                var a = resultArray[i];
                ts[i] = a[0];
                yss[i, 0] = a[1];
                yss[i, 1] = a[2];
            }

            return new StepFunctionInterpolation(ts, yss, snapToNext);
        }

        /// <summary>
        /// The three arrays are read by the same index. The first and last samples are always kept.
        /// An interior sample is kept only if its height or position side differs from the sample
        /// before or after it, so each run of equal sides shrinks to its first and last sample. For
        /// example, height sides L,L,L,R,R with a constant position side keep indices 0, 2, 3 and
        /// 4.
        /// </summary>
        private static IEnumerable<double[]> EnumerateCondensedReferenceRailValues(double[] xs, Side[] heightReferenceRailValues, Side[] positionReferenceRailValues)
        {
            int n = xs.Length;

            double[] create(double t, Side h, Side p)
            {
                return new double[] { t, SideToDouble(h), SideToDouble(p) };
            }

            for (int i = 0; i < n; ++i)
            {
                var hCurr = heightReferenceRailValues[i];
                var pCurr = positionReferenceRailValues[i];

                // With a single sample, i is both 0 and n-1, and that sample is returned once.
                // With empty arrays, nothing is returned.
                if (i == 0 || i == n - 1)
                {
                    yield return create(xs[i], hCurr, pCurr);
                }
                else if (hCurr != heightReferenceRailValues[i - 1] || hCurr != heightReferenceRailValues[i + 1] ||
                         positionReferenceRailValues[i - 1] != pCurr || pCurr != positionReferenceRailValues[i + 1])
                {
                    yield return create(xs[i], hCurr, pCurr);
                }
            }
        }

        /// <summary>
        /// At each knot of the source reference spline, the source track centre is projected onto
        /// dst, and the source local station is paired with the projected dst local station. The
        /// result maps a source station to a dst station, linear between knots.
        /// </summary>
        internal static LinearInterpolation CreateLocalStationConverter(LocalBSplineTrack src, LocalBSplineTrack dst)
        {
            var ss = src.ReferenceSpline;
            var nKnots = ss.NumDataPoints;
            var ts = new double[nKnots];
            var yss = new double[nKnots, 1];
            var proj = new Projections.LocalTrackProjection(dst);
            for (int iKnot = 0; iKnot < nKnots; ++iKnot)
            {
                var t = ss.KnotValueForIndex(iKnot);
                var srcInfo = src.EvaluateAtParametric(t);

                var result = proj.ProjectAndExtrapolate(srcInfo.TrackCenter, false);
                ts[iKnot] = srcInfo.LocalStation;
                yss[iKnot, 0] = result.LocalStation;
            }

            return new LinearInterpolation(ts, yss);
        }
    }
}
