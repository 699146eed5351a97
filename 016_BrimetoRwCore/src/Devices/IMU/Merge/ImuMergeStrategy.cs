/*
 * Builds one B-spline track from an ordered list of survey segments. Each segment except the last
 * adds its points through its own connection to the following segment: an overlap goes to the
 * subclass's OverlapStrategy, and a gap adds the whole segment. The last segment is always added
 * in full. The point list is turned into a spline once without reference-rail data. That spline is
 * used to project every segment's reference-rail changes into its parameter space, and the track
 * is then rebuilt with those changes. A distance line spanning the spline's 2D length is attached
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Merge.Strategies;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Devices.IMU.Merge
{
    /// <summary>
    /// Subclasses choose only how an overlapping pair is cut; gaps, the final segment,
    /// reference-rail merging and the distance line are all handled here.
    /// </summary>
    public abstract class ImuMergeStrategy : IImuMergeStrategy
    {
        /// <summary>
        /// Instance used when no strategy is chosen: the earlier segment's points stop where the
        /// next segment starts.
        /// </summary>
        public static readonly IImuMergeStrategy Default = new SimpleNextOverridesStrategy();
        
        protected ImuMergeStrategy() { }

        /// <summary>
        /// Needs at least two segments. For segments A, B, C the loop adds A (cut or whole,
        /// depending on A's connection), then B (depending on B's connection), and afterwards C in
        /// full.
        /// </summary>
        public virtual BSplineTrack Merge(IList<ImuDataSegment> segments, ImuMergeSettings settings)
        {
            if (segments == null || settings == null)
            {
                throw new ArgumentNullException();
            }

            if (segments.Count < 2)
            {
                throw new InvalidOperationException("nothing to merge");
            }
            
            // Gauge and base cant come only from the first segment and are applied to the whole
            // merged track.
            var first = segments[0].Data.IMUTrack;

            var refGauge = first.ReferenceGauge;
            var baseCant = first.BaseCant;
            
            var trackData = new List<TrackDataPoint>();

            for (var i = 1; i < segments.Count; i++)
            {
                var previous = segments[i - 1];
                var next = segments[i];

                // The connection stored on the earlier segment describes its link to the following
                // one, which is why it decides how the earlier segment is added.
                if (previous.Connection.IsOverlap)
                {
                    trackData.AddRange(OverlapStrategy(previous, next, settings));
                }
                else
                {
                    trackData.AddRange(EnumerateReducedTrackData(previous, settings));
                }
            }

            var lastSegment = segments.Last();
            
            // always use last segment until its very end
            trackData.AddRange(EnumerateReducedTrackData(lastSegment, settings));
            
            var minDistance = settings.TargetSplineResolution;
            
            // This first track exists only to give GetCombinedReferenceInfos a spline to project
            // onto; it is replaced two lines later.
            var localTrack = new LocalBSplineTrack(trackData, minDistance, BSplineTrackSource.IMUTrajectory, refGauge, baseCant, 0);

            var referenceRailInfo = GetCombinedReferenceInfos(segments, localTrack);
            
            // StepFunctionStayAtValue keeps each reference rail in force until the next change
            // location.
            localTrack = new LocalBSplineTrack(localTrack, referenceRailInfo, ReferenceRailCalculationMode.StepFunctionStayAtValue);
            
            var chainageLine = FakeChainageLine(trackData, minDistance, localTrack);
            
            return new BSplineTrack(localTrack, chainageLine);
        }

        protected abstract IEnumerable<TrackDataPoint> OverlapStrategy(ImuDataSegment current, ImuDataSegment next, ImuMergeSettings settings);

        /// <summary>
        /// Not an iterator, so null arguments throw at the call itself. Points are thinned to the
        /// target spline resolution in travel order, and the segment's direction is passed on so
        /// each point is converted the right way round.
        /// </summary>
        protected IEnumerable<TrackDataPoint> EnumerateReducedTrackData(ImuDataSegment segment, ImuMergeSettings settings)
        {
            if (segment == null || settings == null)
            {
                throw new ArgumentNullException();
            }
            
            var reverse = segment.IsReversed;

            var minDistance = settings.TargetSplineResolution;

            var reducedRawData = EnumerateRawData(segment).FilterMinDistance(f => f.Position, minDistance);

            return reducedRawData.Select(s => s.GetTrackDataPoint(reverse));
        }
        
        /// <summary>
        /// Yields the stored points unchanged, either in stored order or from last to first for
        /// reversed segments. Because this is an iterator, the null check runs only when
        /// enumeration starts, not when the method is called.
        /// </summary>
        protected IEnumerable<TrolleyIMUDataPoint> EnumerateRawData(ImuDataSegment segment)
        {
            if (segment == null)
            {
                throw new ArgumentNullException();
            }
            
            var reverse = segment.IsReversed;
            var all = segment.Data.Data;

            var n = all.Count;
            
            if (!reverse)
            {
                for (var i = 0; i < n; i++)
                {
                    yield return all[i];
                }
                yield break;
            }
            
            for (var i = n - 1; i >= 0; i--)
            {
                yield return all[i];
            }
        }
        
        
        /// <summary>
        /// Distance runs from 0 to the merged spline's 2D length and is spread over the merged
        /// points, at the same minimum spacing used for the spline.
        /// </summary>
        protected ChainageLine FakeChainageLine(List<TrackDataPoint> trackData, double minDistance, LocalBSplineTrack localTrack)
        {
            if (trackData == null || localTrack == null)
            {
                throw new ArgumentNullException();
            }

            var totalLength = 0.0;
            
            // Merged data is NOT linear. We need to set the length accordingly
            // but should use the 2D length of the spline otherwise the addStation
            // for the track geometry is wrong.
            totalLength += localTrack.ReferenceSpline.Length2D();
            
            return new ChainageLine(trackData.Select(s => s.GetPoint()), minDistance, 0.0, totalLength);
        }

        /// <summary>
        /// Each entry is compared only with the last kept entry. For example, locations 0, 10, 20,
        /// then 18, then 30 give 0, 10, 18, 30: a change at or before the last kept location
        /// replaces it, so a later segment's reading wins at a shared location.
        /// </summary>
        private static IList<LocalReferenceRailInfo> GetCombinedReferenceInfos(IEnumerable<ImuDataSegment> segments, LocalBSplineTrack localTrack)
        {
            var projector = new LocalTrackProjection(localTrack);

            var allRailInfos = 
                segments.SelectMany(s => EnumerateReferenceInfos(s, projector));

            var distinctRailInfos = new List<LocalReferenceRailInfo>();
            
            foreach (var refInfo in allRailInfos)
            {
                var c = distinctRailInfos.Count;

                if (c == 0)
                {
                    distinctRailInfos.Add(refInfo);
                    continue;
                }

                var last = distinctRailInfos[c - 1];
                var lastLocation = last.ParametricLocation;

                if (refInfo.ParametricLocation <= lastLocation)
                {
                    distinctRailInfos[c - 1] = refInfo;
                }
                else
                {
                    distinctRailInfos.Add(refInfo);
                }
            }

            return distinctRailInfos;
        }

        /// <summary>
        /// Takes each reference-rail change from the segment's own local track, evaluates the track
        /// centre there, and projects that point onto the merged track so the change gets a
        /// parametric location in merged space. Reversed segments list their changes back to front.
        /// </summary>
        private static IEnumerable<LocalReferenceRailInfo> EnumerateReferenceInfos(ImuDataSegment imuDataSegment, LocalTrackProjection projector)
        {
            var reversed = imuDataSegment.IsReversed;
            var data = imuDataSegment.Data;
            var localTrack = data.IMUTrack.LocalTrack;

            var localChanges = reversed
                ? localTrack.EnumerateReferenceRailData().Reverse().ToList()
                : localTrack.EnumerateReferenceRailData().ToList();

            for (var i = 0; i < localChanges.Count; i++)
            {
                // Only the first and last changes of a reversed segment have their rails swapped
                // below; changes in between keep their recorded rails.
                var isBoundsCorrection = i == 0 || i == localChanges.Count - 1;

                var changeInfo = localChanges[i];
                var changeParametric = changeInfo.ParametricLocation;
                var changeReferenceRail = changeInfo.HeightReferenceRail;
                var changePositionReferenceRail = changeInfo.PositionReferenceRail;

                var trackInfo = localTrack.EvaluateAtParametric(changeParametric);
                var trackCenter = trackInfo.TrackCenter;

                // Extrapolation lets changes that lie past either end of the merged spline still
                // receive a location.
                var result = projector.ProjectAndExtrapolate(trackCenter, true);
                
                var parametric = result.ParametricSplineLocation;
                
                // fix: the last segment inverts which track the loco is driving on
                // AND that we are seeing it backwards...
                // It keeps the correctness intact but flips back / invert
                // the reference rail changes since we are looking from the wrong direction
                var fixedReferenceRail = isBoundsCorrection && reversed
                    ? changeReferenceRail.Opposite()
                    : changeReferenceRail;

                var fixedPositionReferenceRail = isBoundsCorrection && reversed
                    ? changePositionReferenceRail.Opposite()
                    : changePositionReferenceRail;
                
                yield return new LocalReferenceRailInfo(parametric, fixedReferenceRail, fixedPositionReferenceRail);
            }
        }
    }
}
