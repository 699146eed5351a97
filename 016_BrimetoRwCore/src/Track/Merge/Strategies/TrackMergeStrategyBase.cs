/*
 * Builds one continuous track from two segments. A subclass supplies trimmed copies of both in
 * travel direction. CreateTrack joins their reference splines directly when the measured gap is
 * small. Otherwise FillGap inserts a bridging spline and merges in two steps, left with the bridge
 * and then the result with right. Each merge maps the inclination, gauge and reference rail tables
 * into the merged spline's parameter range through the knot transforms that BSplineMerging
 * returns.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Interpolation.Parametric.Internal;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Merge.Strategies
{
    internal abstract class TrackMergeStrategyBase : ITrackMergeStrategy
    {
        protected TrackMergeStrategyBase(TrackMergeStrategy strategyType, LocalTrackMerge data)
        {
            StrategyType = strategyType;
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public TrackMergeStrategy StrategyType { get; }
        public LocalTrackMerge Data { get; }

        internal abstract void GetDirectionalTrackLocalCopies(out LocalBSplineTrack left, out LocalBSplineTrack right);

        /// <summary>
        /// Gauge, cant and source come from the left copy and Data.
        /// </summary>
        public virtual LocalBSplineTrack CreateTrack()
        {
            var leftSegment = Data.GetLeftSegment();
            var rightSegment = Data.GetRightSegment();
            var settings = Data.Settings;
            GetDirectionalTrackLocalCopies(out var leftTrack, out var rightTrack);
            var localBeginChainage = leftTrack.LocalBeginStation;
            var localEndChainage = GetLocalEndChainage(rightTrack);
            // The signed distance is measured on the segments before trimming. Any gap larger than
            // MaximumLateralHeightOffset (0.005 m by default) is bridged, while overlaps and
            // smaller gaps are merged directly.
            if(leftSegment.SignedDistance(rightSegment) > settings.MaximumLateralHeightOffset)
            {
                return FillGap(leftTrack, rightTrack, localBeginChainage, localEndChainage);
            }

            var mergeResult = BSplineMerging.Create(leftTrack.ReferenceSpline, rightTrack.ReferenceSpline);
            var spline = mergeResult.Spline;
            var inclinationAndGaugeValues = MergeInclinationAndGaugeValues(mergeResult, leftTrack, rightTrack);
            var referenceRailInfos = MergeReferenceRailInfos(mergeResult, leftTrack, rightTrack);

            var src = Data.TrackSource;
            var gauge = leftTrack.ReferenceGauge;
            var cant = leftTrack.BaseCant;
            return new LocalBSplineTrack(spline, inclinationAndGaugeValues, referenceRailInfos, src, gauge, cant, localBeginChainage, localEndChainage);
        }

        internal double GetLocalEndChainage(LocalBSplineTrack rightTrack)
        {
            // The end chainage is carried over only for design data in which neither segment is
            // reversed; otherwise it is NaN.
            if(!Data.IsDesignData || !Data.IsNoneReversed) return double.NaN;
            return rightTrack.LocalEndStation;
        }

        /// <summary>
        /// Left entries are mapped first, and the left's last entry is dropped. Right entries
        /// before that entry's location are skipped, and so is the first one at or after it.
        /// </summary>
        internal static List<InclinationAndGauge> MergeInclinationAndGaugeValues(BSplineMerging mergeResult, LocalBSplineTrack left, LocalBSplineTrack right)
        {
            var result = new List<InclinationAndGauge>();
            var transform = mergeResult.LeftKnotTransform;

            foreach(var ig in left.EnumerateInclinationAndGaugeValues())
            {
                var paraLoc = transform.Transform(ig.ParametricLocation);
                result.Add(new InclinationAndGauge(paraLoc, ig.Inclination, ig.Gauge));
            }

            // An empty left table makes this index throw.
            var parametricMax = result[result.Count - 1].ParametricLocation;
            result.RemoveAt(result.Count - 1); // this is the restriction for the left track

            var first = true;
            transform = mergeResult.RightKnotTransform;

            foreach(var ig in right.EnumerateInclinationAndGaugeValues())
            {
                var paraLoc = transform.Transform(ig.ParametricLocation);
                if(paraLoc < parametricMax) continue;
                if(first)
                {
                    first = false;
                    continue;
                }

                result.Add(new InclinationAndGauge(paraLoc, ig.Inclination, ig.Gauge));
            }

            return result;
        }


        /// <summary>
        /// Keeps parametric locations strictly increasing. Where the two tracks share a location,
        /// the left value wins, and right entries at or before the last left location are dropped.
        /// </summary>
        internal static List<LocalReferenceRailInfo> MergeReferenceRailInfos(BSplineMerging mergeResult, LocalBSplineTrack left, LocalBSplineTrack right)
        {
            var result = new List<LocalReferenceRailInfo>();
            var transform = mergeResult.LeftKnotTransform;

            var maxParaLoc = double.NegativeInfinity;
            foreach(var ig in left.EnumerateReferenceRailData())
            {
                var paraLoc = transform.Transform(ig.ParametricLocation);
                if(paraLoc <= maxParaLoc) continue;
                result.Add(new LocalReferenceRailInfo(paraLoc, ig.HeightReferenceRail, ig.PositionReferenceRail));
                maxParaLoc = paraLoc;
            }

            transform = mergeResult.RightKnotTransform;
            foreach(var ig in right.EnumerateReferenceRailData())
            {
                var paraLoc = transform.Transform(ig.ParametricLocation);
                if(paraLoc <= maxParaLoc) continue;
                result.Add(new LocalReferenceRailInfo(paraLoc, ig.HeightReferenceRail, ig.PositionReferenceRail));
                maxParaLoc = paraLoc;
            }

            return result;
        }


        /// <summary>
        /// The bridge is merged with the left copy first, and that intermediate track gets a NaN
        /// end chainage. The result is then merged with the right copy and receives the real begin
        /// and end chainage.
        /// </summary>
        internal LocalBSplineTrack FillGap(LocalBSplineTrack leftTrack, LocalBSplineTrack rightTrack, double localBeginChainage, double localEndChainage)
        {
            var src = Data.TrackSource;
            var gauge = leftTrack.ReferenceGauge;
            var cant = leftTrack.BaseCant;

            var gapSpline = BSplineMerging.FillGap(leftTrack.ReferenceSpline, rightTrack.ReferenceSpline);
            var gapTrack = CreateGapTrack(leftTrack, rightTrack, gapSpline, src);

            {
                var mergeResult = BSplineMerging.Create(leftTrack.ReferenceSpline, gapSpline);
                var igValues = MergeInclinationAndGaugeValues(mergeResult, leftTrack, gapTrack);
                var rrInfo = MergeReferenceRailInfos(mergeResult, leftTrack, gapTrack);
                var spline = mergeResult.Spline;
                var mergedTrack = new LocalBSplineTrack(spline, igValues, rrInfo, src, gauge, cant, localBeginChainage, double.NaN);
                {
                    var mergeResult2 = BSplineMerging.Create(spline, rightTrack.ReferenceSpline);
                    igValues = MergeInclinationAndGaugeValues(mergeResult2, mergedTrack, rightTrack);
                    rrInfo = MergeReferenceRailInfos(mergeResult2, mergedTrack, rightTrack);
                    spline = mergeResult2.Spline;
                    return new LocalBSplineTrack(spline, igValues, rrInfo, src, gauge, cant, localBeginChainage, localEndChainage);
                }
            }
        }

        /// <summary>
        /// The bridge has only two table entries, at parametric 0 and 1. They hold the left end
        /// values and the right start values, so inclination, gauge and rail data run between them
        /// across the gap.
        /// </summary>
        private static LocalBSplineTrack CreateGapTrack(LocalBSplineTrack leftTrack, LocalBSplineTrack rightTrack, BSpline gapSpline, BSplineTrackSource src)
        {
            var gauge = leftTrack.ReferenceGauge;
            var cant = leftTrack.BaseCant;
            var localBeginChainage = leftTrack.LocalBeginStation;
            var leftInfo = leftTrack.EvaluateAtParametric(1.0);
            var rightInfo = rightTrack.EvaluateAtParametric(0.0);
            var igValues = new List<InclinationAndGauge>
                           {
                               new InclinationAndGauge(0.0, leftInfo.Inclination, leftInfo.Gauge),
                               new InclinationAndGauge(1.0, rightInfo.Inclination, rightInfo.Gauge),
                           };
            var rrInfo = new List<LocalReferenceRailInfo>
                         {
                             new LocalReferenceRailInfo(0.0, leftInfo.HeightReferenceRail, leftInfo.PositionReferenceRail),
                             new LocalReferenceRailInfo(1.0, rightInfo.HeightReferenceRail, rightInfo.PositionReferenceRail),
                         };

            return new LocalBSplineTrack(gapSpline, igValues, rrInfo, src, gauge, cant, localBeginChainage, double.NaN);
        }
    }
}
