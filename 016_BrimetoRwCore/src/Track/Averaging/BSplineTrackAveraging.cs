/*
 * Merges two or more measured tracks into one averaged track, using the first track as the master.
 * TryCreate checks the inputs and settings, then narrows the station range to the part that every
 * track shares with the master. It then samples the master at uniform stations. At each sample it
 * averages the master's point with each other track's point cut by the master's plane at that
 * station. The averaged points form a new local track that takes the master's gauge, cant base,
 * begin station and a copy of its chainage line, and the master's point annotations are
 * re-projected onto it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Track.Averaging
{
    /// <summary>
    /// Instances come only from TryCreate, because the constructor is private; on any failure code
    /// the out value stays null.
    /// </summary>
    public sealed class BSplineTrackAveraging
    {
        public static BSplineTrackAveragingResult TryCreate(
            IList<BSplineTrack> tracks,
            BSplineTrackAveragingSettings settings,
            [NotNullWhen(true)] out BSplineTrackAveraging result, IProgress<int> progressCallback, CancellationToken ct)
        {
            result = null;
            // The null checks come first because every later step dereferences each track,
            // including tracks[0] as master.
            if (tracks == null || tracks.Count < 2 || tracks.Any(a => a == null)) {
                return BSplineTrackAveragingResult.InvalidTracks;
            }

            // A single design-data track rejects the whole set, even if every other track is
            // measured.
            if (tracks.Any(a => a.TrackSource == BSplineTrackSource.GedoDesignData)) {
                return BSplineTrackAveragingResult.DesignTrackAveragingNotAllowed;
            }

            if (settings == null || !settings.IsValid()) {
                return BSplineTrackAveragingResult.InvalidSettings;
            }

            // The shared range is fixed before sampling, so every sampled master station has a
            // counterpart on each other track.
            BSplineTrackAveragingResult continueResult = TryGetSharedRange(tracks, settings, out double sharedLocalMin, out double sharedLocalMax);
            if (continueResult != BSplineTrackAveragingResult.Success) {
                return continueResult;
            }

            // Sampling can stop early with Cancelled or TangentialDirectionTooDifferent; the
            // partly filled point list is then discarded, because the method returns before using
            // it.
            continueResult = TryCreatedMergedPoints(tracks, settings, sharedLocalMin, sharedLocalMax, out List<TrackDataPoint> avgData, progressCallback, ct);
            if (continueResult != BSplineTrackAveragingResult.Success) {
                return continueResult;
            }

            // The master supplies the gauge, cant base and begin station of the result; the end
            // station is passed as NaN rather than copied.
            BSplineTrack master = tracks[0];
            LocalBSplineTrack avgTrack = new LocalBSplineTrack(avgData, BSplineTrackSource.Merged, referenceGauge: master.ReferenceGauge,
                baseCant: master.BaseCant, localBeginStation: master.LocalBeginStation, localEndStation: Double.NaN);
            TrackMetadata avgMetadata = ConvertMetadata(master, avgTrack);
            BSplineTrack t = new BSplineTrack(avgTrack, master.ChainageLine.Copy(), avgMetadata);
            // continueResult is always Success here, so result is assigned only on the success
            // path.
            result = new BSplineTrackAveraging(t, tracks);
            return continueResult;
        }

        /// <summary>
        /// Intersects the master's station range with the range that each other track shares with
        /// it. Example: master 0 to 100, track 1 shares 10 to 90 and track 2 shares 5 to 80, so the
        /// range becomes 10 to 80, a width of 70, which passes the default minimum of 5.
        /// </summary>
        private static BSplineTrackAveragingResult TryGetSharedRange(IList<BSplineTrack> tracks, BSplineTrackAveragingSettings settings,
            out double sharedLocalMin, out double sharedLocalMax)
        {
            BSplineTrack master = tracks[0];
            sharedLocalMin = master.LocalBeginStation;
            sharedLocalMax = master.LocalEndStation;
            for (int i = 1; i < tracks.Count; i++) {
                BSplineTrack track = tracks[i];
                // Gauge and cant base must equal the master's exactly, because the averaged track
                // reuses the master's values for both.
                if (!track.ReferenceGauge.Equals(master.ReferenceGauge) || !track.BaseCant.Equals(master.BaseCant)) {
                    return BSplineTrackAveragingResult.ReferenceGaugeOrCantBaseMismatch;
                }

                if (!BSplineTrackExtensions.TryGetSharedLocalRange(master, track, true, out ILocalTrackInfo rangeBegin,
                    out ILocalTrackInfo rangeEnd, out Direction _)) {
                    return BSplineTrackAveragingResult.NotEnoughSharedRange;
                }

                // Narrowing only raises the minimum and lowers the maximum, so the final range
                // lies inside every pairwise range.
                sharedLocalMin = Math.Max(sharedLocalMin, rangeBegin.LocalStation);
                sharedLocalMax = Math.Min(sharedLocalMax, rangeEnd.LocalStation);
            }

            // A width exactly equal to MinimumSharedRange is accepted; only a strictly smaller
            // width fails.
            return !(sharedLocalMax - sharedLocalMin < settings.MinimumSharedRange) ? BSplineTrackAveragingResult.Success : BSplineTrackAveragingResult.NotEnoughSharedRange;
        }

        /// <summary>
        /// Walks the shared range in SplinePointResolution steps and builds one averaged point per
        /// step, stopping at the first sample that cannot be averaged.
        /// </summary>
        private static BSplineTrackAveragingResult TryCreatedMergedPoints(IList<BSplineTrack> tracks, BSplineTrackAveragingSettings settings,
            double sharedLocalMin, double sharedLocalMax, out List<TrackDataPoint> avgData, IProgress<int> progressCallback, CancellationToken ct)
        {
            int nbTracks = tracks.Count;
            // One projection helper is built per non-master track and reused for every sample.
            // Slot 0 stays null because the master is evaluated directly, and the averaging loop
            // also starts at 1.
            LocalTrackPlaneProjection[] ltp = new LocalTrackPlaneProjection[nbTracks];
            for (int i = 1; i < nbTracks; i++) {
                Plane3D planek1 = new Plane3D(default(Point3D), Vector3D.YAxis);
                ltp[i] = new LocalTrackPlaneProjection(tracks[i].LocalTrack, planek1, Side.Left);
            }

            LocalBSplineTrack kref = tracks[0].LocalTrack;
            avgData = new List<TrackDataPoint>();
            const double factor = 100d;
            int previousProgress = -1;
            // Cancellation is checked once per sample, before any work is done on that sample.
            foreach (double dkm in DoubleRange.Uniform(sharedLocalMin, sharedLocalMax, settings.SplinePointResolution)) {
                if (ct.IsCancellationRequested) {
                    return BSplineTrackAveragingResult.Cancelled;
                }

                // Every other track is cut with the master's plane at this station, so all tracks
                // are compared at the same physical place rather than at equal station numbers.
                ILocalTrackInfo tiref = kref.EvaluateAtLocalStation(dkm);
                Plane3D absPlaneK1 = GetTrackPlane(tiref);
                if (!TryCreateAverageTrackDataPoint(tiref, absPlaneK1, ltp, settings, out TrackDataPoint data)) {
                    return BSplineTrackAveragingResult.TangentialDirectionTooDifferent;
                }

                avgData.Add(data);

                // Progress is the whole percentage of the range covered. Example: for a range of
                // 10 to 80, station 45 gives 100 × 35 / 70 = 50. It is reported only when it
                // rises, so at most once per percent; previousProgress starts at -1 so the first
                // sample, at 0, is reported.
                int progress = (int)(factor * (dkm - sharedLocalMin) / (sharedLocalMax - sharedLocalMin));
                if (progress > previousProgress) {
                    previousProgress = progress;
                    progressCallback.Report(previousProgress);
                }
            }

            return BSplineTrackAveragingResult.Success;
        }

        /// <summary>
        /// Builds the plane from the track center and the forward direction;
        /// TryCreateAverageTrackDataPoint cuts the other tracks with it.
        /// </summary>
        private static Plane3D GetTrackPlane(ILocalTrackInfo ti)
        {
            return new Plane3D(ti.TrackCenter, ti.DirectionForward);
        }

        /// <summary>
        /// The sums start from the master's own values, and nbTracks is the full track count
        /// including the master, so the final division is a plain mean over all tracks.
        /// </summary>
        private static bool TryCreateAverageTrackDataPoint(ILocalTrackInfo ti, Plane3D absPlane, LocalTrackPlaneProjection[] ltp, BSplineTrackAveragingSettings settings,
            out TrackDataPoint data)
        {
            int nbTracks = ltp.Length;
            Point3D pAvg = ti.TrackCenter;
            double avgInclination = ti.Inclination;
            double avgGauge = ti.Gauge;
            Side heightRefSide = ti.HeightReferenceRail;
            Side positionRefSide = ti.PositionReferenceRail;
            for (int i = 1; i < nbTracks; i++) {
                // first project the point
                LocalTrackPlaneProjection tp = ltp[i];
                if (!tp.TryIntersectAbsolutePlane(absPlane, out ILocalTrackPlaneProjectionResult projResp1)) {
                    data = null;
                    return false;
                }

                // The check uses the absolute dot product, so a track recorded in the opposite
                // direction still passes. Example: with the default of 45° the limit is cos 45° ≈
                // 0.707; a projected direction 50° off gives about 0.643 and fails the whole
                // averaging.
                double dot = Vector3D.DotProductNormalized(ti.DirectionForward, projResp1.DirectionForward);
                double maxAngle = Math.Cos(settings.AllowedTangentialDeviation.Rad);
                if (Math.Abs(dot) < maxAngle) {
                    data = null;
                    return false;
                }

                pAvg += projResp1.TrackCenter;
                // Math.Sign(dot) flips the inclination of an opposite-running track, so it is
                // added in the master's direction.
                avgInclination += projResp1.Inclination * Math.Sign(dot);
                avgGauge += projResp1.Gauge;
            }

            // The reference rail sides come from the master alone; the other tracks only
            // contribute position, inclination and gauge.
            data = new TrackDataPoint(pAvg.X / nbTracks, pAvg.Y / nbTracks, pAvg.Z / nbTracks, avgInclination / nbTracks, avgGauge / nbTracks,
                heightRefSide, positionRefSide);
            return true;
        }

        /// <summary>
        /// Only the point annotations from the master's first annotation item are carried over; the
        /// result's chainage and interval metadata are always empty.
        /// </summary>
        private static TrackMetadata ConvertMetadata(BSplineTrack master, LocalBSplineTrack localAvg)
        {
            IList<ChainageMetadataItemBase> newChainageMD = Array.Empty<ChainageMetadataItemBase>();
            IList<Metadata.IntervalData.IntervalMetadataItemBase> newIntervalData = Array.Empty<Metadata.IntervalData.IntervalMetadataItemBase>();
            IList<GenericMetadata> newGenericMD = new List<GenericMetadata>();
            LocalTrackProjection projector = null;

            TrackAnnotationMetadata annotations = master.Metadata.GenericItems.OfType<TrackAnnotationMetadata>().FirstOrDefault();
            if (annotations != null) {
                List<TrackAnnotation> newAnnotations = new List<TrackAnnotation>();
                foreach (TrackPointAnnotation trackPointAnnotation in annotations.Annotations.OfType<TrackPointAnnotation>()) {
                    // projector is passed by ref, so it is created at most once and then shared by
                    // all annotations; an annotation whose station cannot be projected is dropped.
                    if (TryConvertLocalStation(master, trackPointAnnotation.LocalStation, localAvg, ref projector, out double newPos)) {
                        newAnnotations.Add(new TrackPointAnnotation(newPos, trackPointAnnotation.Name, trackPointAnnotation.Code));
                    }
                }

                // An annotation item is added only when at least one annotation survived the
                // conversion.
                if (newAnnotations.Count > 0) {
                    newGenericMD.Add(new TrackAnnotationMetadata(newAnnotations));
                }
            }

            return new TrackMetadata(newChainageMD, newIntervalData, newGenericMD);
        }

        /// <summary>
        /// find the attribute position in the averaging track
        /// </summary>
        /// <param name="master">the original track where the attribute was defined</param>
        /// <param name="masterLocalStation">attribute position</param>
        /// <param name="targetTrack">the averaging track</param>
        /// <param name="projector">an object for the attribute projection</param>
        /// <param name="result">the attribut position in the averaging track</param>
        private static bool TryConvertLocalStation(BSplineTrack master, double masterLocalStation, LocalBSplineTrack targetTrack, ref LocalTrackProjection projector, out double result)
        {
            // The projector is created lazily, so none is built when the master has no point
            // annotations.
            if (projector == null) {
                projector = new LocalTrackProjection(targetTrack);
            }

            // The conversion goes through 3D space: the master's center at the annotation station
            // is projected onto the averaged track, and the station found there is returned.
            Point3D pointtoFind = master.EvaluateAtLocalStation(masterLocalStation).TrackCenter;
            ILocalTrackProjectionResult resAfter = projector.Project(pointtoFind, false);
            result = resAfter.LocalStation;
            return resAfter.IsValid();
        }

        private BSplineTrackAveraging(BSplineTrack averageTrack, IEnumerable<BSplineTrack> sourceTracks)
        {
            this.AverageTrack = averageTrack;
            // ToArray takes a snapshot, so later changes to the caller's list do not alter
            // SourceTracks.
            this.SourceTracks = sourceTracks.ToArray();
        }

        public BSplineTrack AverageTrack { get; }

        public BSplineTrack[] SourceTracks { get; }
    }
}
