/*
 * Extracts the part of a local spline track between two parametric locations. It cuts the
 * reference spline, then rebuilds the inclination and gauge samples and the reference-rail samples
 * so that they start and end exactly at the cut points. It then rescales their locations onto the
 * new 0 to 1 parameter. The new track keeps the source, reference gauge and base cant, and
 * receives the local stations evaluated at the two cut ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Track.Factory;

namespace Brimeto.Rw.Core.Track.Geometry
{
    public static class LocalBSplineTrackSplitting
    {
        public static LocalBSplineTrack GetSection(this LocalBSplineTrack track, double parametricFrom, double parametricTo)
        {
            if (track == null)
                throw new ArgumentNullException(nameof(track));

            // The bounds must satisfy 0 ≤ parametricFrom < parametricTo ≤ 1; anything else throws.
            if (parametricFrom < 0.0)
                throw new ArgumentOutOfRangeException(nameof(parametricFrom));

            if ((parametricTo <= parametricFrom) || (parametricTo > 1.0))
                throw new ArgumentOutOfRangeException(nameof(parametricTo));

            var ti1 = track.EvaluateAtParametric(parametricFrom);
            var ti2 = track.EvaluateAtParametric(parametricTo);

            // This is the length of the full spline, taken before cutting. Filter multiplies
            // parametric differences by it to compare them in metres.
            var refSplineLength = track.ReferenceSpline.Length();
            var refSpline = track.ReferenceSpline.GetSection(parametricFrom, parametricTo);

            var infos = track.EnumerateInclinationAndGaugeValues();
            // Rescaling maps [from, to] onto [0, 1]. For example, with from 0.2 and to 0.6, a
            // sample at 0.4 becomes 0.5. The cut-end samples become 0 and 1, which the 0..1 check
            // in CreateInclinationAndGaugeInterpolator requires.
            var inclinationAndGaugeValues = Filter<InclinationAndGauge>(infos, SelectParametricLocation, CreateInclAndGauge, refSplineLength, ti1, ti2).Select(s => Rescale(s, parametricFrom, parametricTo)).ToList();
            var rrinfos = track.EnumerateReferenceRailData();
            var referenceRailInfos = Filter<LocalReferenceRailInfo>(rrinfos, SelectParametricLocation, CreateRefRailInfo, refSplineLength, ti1, ti2).Select(s => Rescale(s, parametricFrom, parametricTo)).ToList();

            return new LocalBSplineTrack(refSpline, inclinationAndGaugeValues, referenceRailInfos, track.Source, track.ReferenceGauge, track.BaseCant, ti1.LocalStation, ti2.LocalStation);
        }

        /// <summary>
        /// Samples before t0 are skipped. At the first remaining sample, a sample built from
        /// fromInfo is emitted first. Samples are then passed through until one lies within 1 mm of
        /// t1 or beyond it; there a sample built from toInfo is emitted and the loop stops. The
        /// source is read in order, so it is expected to ascend in t.
        /// </summary>
        private static IEnumerable<T> Filter<T>(IEnumerable<T> source, Func<T, double> selector, Func<ILocalTrackInfo, T> factory, double splineLength, ILocalTrackInfo fromInfo, ILocalTrackInfo toInfo)
        {
            var t0 = fromInfo.ParametricSplineLocation;
            var t1 = toInfo.ParametricSplineLocation;

            bool startIsFixed = false;
            foreach (var item in source)
            {
                var t = selector(item);
                if (t < t0)
                    continue;

                if (!startIsFixed)
                {
                    startIsFixed = true;
                    yield return factory(fromInfo);

                    // An original sample within 1 mm of the new start is dropped, so two nearly
                    // equal t values are never emitted.
                    if ((t - t0) * splineLength <= 0.001)
                        continue;
                }

                // A negative difference also passes this test, so the first sample past t1 also
                // closes the list. For example, with a 1000 m spline and t1=0.5, a sample at
                // 0.4999995 lies 0.5 mm short and is replaced by the end sample.
                if ((t1 - t) * splineLength < 0.001)
                {
                    yield return factory(toInfo);
                    break;
                }

                yield return item;
            }
        }

        private static double SelectParametricLocation(InclinationAndGauge ig) => ig.ParametricLocation;

        private static double SelectParametricLocation(LocalReferenceRailInfo rr) => rr.ParametricLocation;

        private static InclinationAndGauge CreateInclAndGauge(ILocalTrackInfo ti) => new InclinationAndGauge(ti.ParametricSplineLocation, ti.Inclination, ti.Gauge);

        private static LocalReferenceRailInfo CreateRefRailInfo(ILocalTrackInfo ti) => new LocalReferenceRailInfo(ti.ParametricSplineLocation, ti.HeightReferenceRail, ti.PositionReferenceRail);

        private static InclinationAndGauge Rescale(InclinationAndGauge ig, double parametricFrom, double parametricTo) => new InclinationAndGauge((ig.ParametricLocation - parametricFrom) / (parametricTo - parametricFrom), ig.Inclination, ig.Gauge);

        private static LocalReferenceRailInfo Rescale(LocalReferenceRailInfo rr, double parametricFrom, double parametricTo) => new LocalReferenceRailInfo((rr.ParametricLocation - parametricFrom) / (parametricTo - parametricFrom), rr.HeightReferenceRail, rr.PositionReferenceRail);
    }
}
