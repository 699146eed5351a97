/*
 * Derives reference-rail sides along a track from its curvature. The local track is sampled at
 * fixed chainage steps, each step is classed as left, right or unknown against a curvature
 * threshold, and an entry is recorded only where that class changes. Unknown sides are then filled
 * in by the chosen ruleset, and neighbouring entries with identical sides are merged. All
 * parameters are checked once in the constructor and are read-only afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Core.Track.Geometry
{
    public sealed class RailReferenceEstimation
    {
        /// <summary>
        /// Accepted ranges: resolution and arcLength from 0.001 to 100, radiusThreshold from 1000
        /// to 100000, NaN rejected, and the ruleset must be a defined enum value.
        /// </summary>
        public RailReferenceEstimation(double resolution, double arcLength, double radiusThreshold, RailReferenceEstimationRuleset ruleset)
        {
            // Consistency checks
            if (double.IsNaN(resolution) || (resolution < 0.001) || (resolution > 100.0))
                throw new ArgumentOutOfRangeException(nameof(resolution), resolution, resolution.ToString(CultureInfo.InvariantCulture));
            if (double.IsNaN(arcLength) || (arcLength < 0.001) || (arcLength > 100.0))
                throw new ArgumentOutOfRangeException(nameof(arcLength), arcLength, arcLength.ToString(CultureInfo.InvariantCulture));
            if (double.IsNaN(radiusThreshold) || (radiusThreshold < 1000.0) || (radiusThreshold > 100000.0))
                throw new ArgumentOutOfRangeException(nameof(radiusThreshold), radiusThreshold, radiusThreshold.ToString(CultureInfo.InvariantCulture));

            if (!Enum.IsDefined(typeof(RailReferenceEstimationRuleset), ruleset))
                throw new ArgumentOutOfRangeException(nameof(ruleset), ruleset, ruleset.ToString());

            Resolution = resolution;
            ArcLength = arcLength;
            RadiusThreshold = radiusThreshold;
            Ruleset = ruleset;
        }

        public double Resolution { get; }

        public double ArcLength { get; }

        public double RadiusThreshold { get; }

        /// <summary>
        /// For example, a radius threshold of 2000 m gives a curvature threshold of 0.0005 per
        /// metre.
        /// </summary>
        public double CurvatureThreshold => 1.0 / RadiusThreshold;

        public RailReferenceEstimationRuleset Ruleset { get; }

        public List<LocalReferenceRailInfo> EstimateReferenceRailInfos(BSplineTrack track)
        {
            var localTrack = track?.LocalTrack;
            if (localTrack == null)
                throw new ArgumentNullException(nameof(track));

            var trk = localTrack;
            var startChainage = trk.LocalBeginStation;
            var endChainage = trk.LocalEndStation;
            var curvThreshold = CurvatureThreshold;

            var referenceRailInfos = new List<LocalReferenceRailInfo>();

            // prev starts as the default value. The Count check below forces the first step to be
            // recorded whatever that default compares equal to.
            LocalReferenceRailInfo prev;
            prev = new LocalReferenceRailInfo();

            var steps = DoubleRange.Uniform(startChainage, endChainage, Resolution);
            foreach (var localChainage in steps)
            {
                var curv = trk.EstimateCurvatureAtLocalChainage(localChainage, ArcLength);
                // With a 2000 m threshold, a curvature of -0.0006 gives Left, 0.0003 gives Unknown
                // and 0.0006 gives Right. The position rail is set to the opposite of the height
                // rail.
                var side = curv < -curvThreshold ? Side.Left : (curv > curvThreshold ? Side.Right : Side.Unknown);
                // Only changes of the height side create entries, so each entry marks where a new
                // class starts at that step's parametric location.
                if ((prev.HeightReferenceRail != side) || referenceRailInfos.Count <= 0)
                {
                    var t = trk.LocalChainage2Parametric(localChainage);
                    var opp = side.Opposite();
                    var rr = new LocalReferenceRailInfo(t, side, opp);
                    referenceRailInfos.Add(rr);
                    prev = rr;
                }
            }

            switch (Ruleset)
            {
                case RailReferenceEstimationRuleset.DbStandard:
                    return ApplyDbStandardRules(referenceRailInfos);

                case RailReferenceEstimationRuleset.Db2020Left:
                    return ApplyDb2020Rules(referenceRailInfos, Side.Left);

                case RailReferenceEstimationRuleset.Db2020Right:
                    return ApplyDb2020Rules(referenceRailInfos, Side.Right);

                default:
                    throw new ApplicationException(Ruleset.ToString());
            }
        }

        /// <summary>
        /// Each entry with an unknown side takes its height side from the nearest entry with a
        /// defined height side, and its position side likewise. Both sides are rewritten even if
        /// only one was unknown. If no defined side exists anywhere, Left and Right are used.
        /// Entries are replaced in place, so one filled earlier counts as defined when later
        /// entries search backwards.
        /// </summary>
        private static List<LocalReferenceRailInfo> ApplyDbStandardRules(List<LocalReferenceRailInfo> items)
        {
            foreach (var index in EnumerateUndefinedIndices(items))
            {
                // try find next defined height reference rail (this includes pos which does not matter)
                int iNext = SeekNextOrPrev(items, index, IsHeightRefDefined);

                // try find next defined pos reference rail (this includes height which does not matter)
                int iPos = SeekNextOrPrev(items, index, IsPosRefDefined);

                var nh = (iNext >= 0) ? items[iNext].HeightReferenceRail : Side.Left;
                var np = (iPos >= 0) ? items[iPos].PositionReferenceRail : Side.Right;
                var t = items[index].ParametricLocation;
                items[index] = new LocalReferenceRailInfo(t, nh, np);
            }
            return ConsolidateDuplicates(items);
        }

        /// <summary>
        /// Every entry with an unknown side gets fieldSide for both height and position, whatever
        /// its neighbours hold.
        /// </summary>
        private static List<LocalReferenceRailInfo> ApplyDb2020Rules(List<LocalReferenceRailInfo> items, Side fieldSide)
        {
            foreach (var index in EnumerateUndefinedIndices(items))
            {
                var rr = items[index];
                items[index] = new LocalReferenceRailInfo(rr.ParametricLocation, fieldSide, fieldSide);
            }

            return ConsolidateDuplicates(items);
        }

        private static IEnumerable<int> EnumerateUndefinedIndices(List<LocalReferenceRailInfo> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if ((item.HeightReferenceRail == Side.Unknown) || (item.PositionReferenceRail == Side.Unknown))
                    yield return i;
            }
        }

        /// <summary>
        /// Removes each entry whose height and position sides both equal those of the entry before
        /// it, keeping the first entry of each run. The list is changed in place and the same list
        /// is returned. Decrementing i keeps the scan on the element that moved into the removed
        /// slot.
        /// </summary>
        private static List<LocalReferenceRailInfo> ConsolidateDuplicates(List<LocalReferenceRailInfo> items)
        {
            for (int i = 1; i < items.Count; i++)
            {
                var prev = items[i - 1];
                var item = items[i];

                // remove duplicates
                if ((prev.HeightReferenceRail == item.HeightReferenceRail) && (prev.PositionReferenceRail == item.PositionReferenceRail))
                {
                    items.RemoveAt(i);
                    i--;
                }
            }

            return items;
        }

        /// <summary>
        /// Searches forward first and returns the first match after i. Only if there is none does
        /// it return the nearest match before i; otherwise it returns -1.
        /// </summary>
        private static int SeekNextOrPrev(List<LocalReferenceRailInfo> items, int i, Predicate<LocalReferenceRailInfo> predicate)
        {
            for (int iNext = i + 1; iNext < items.Count; ++iNext)
            {
                if (predicate(items[iNext]))
                {
                    return iNext;
                }
            }

            for (int iPrev = i - 1; iPrev >= 0; --iPrev)
            {
                if (predicate(items[iPrev]))
                {
                    return iPrev;
                }
            }

            return -1;
        }

        private static bool IsHeightRefDefined(LocalReferenceRailInfo item) => IsDefined(item.HeightReferenceRail);

        private static bool IsPosRefDefined(LocalReferenceRailInfo item) => IsDefined(item.PositionReferenceRail);

        private static bool IsDefined(Side refSide)
        {
            switch (refSide)
            {
                case Side.Left:
                case Side.Right:
                    return true;
            }

            return false;
        }
    }
}
