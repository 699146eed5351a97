/*
 * Wraps LocalTrackMerge to produce a full BSplineTrack. CreateTrack builds the joined local track
 * and attaches a chainage line, plus merged metadata only for design data. GetMergeInfo projects a
 * join point that depends on the strategy onto the result. The chainage line is copied when both
 * segments' unmodified tracks have equal lines; otherwise one is built from the merged reference
 * spline. Metadata is merged only when neither segment is reversed and the merged track keeps the
 * left begin and right end stations within 0.001; every other case gets empty metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Merge
{

    /// <summary>
    /// Helper class used to create a merge of two <see cref="BSplineTrack"/>.
    /// </summary>
    public sealed class TrackMerge
    {
        public static bool TryCreate(TrackSegment master, TrackSegment slave, TrackMergeSettings settings,
                                    out TrackMerge result)
        {
            // All validation lives in LocalTrackMerge.TryCreate; if it fails, result is left null.
            if (LocalTrackMerge.TryCreate(master, slave, settings, out LocalTrackMerge localTrackMerge))
            {
                result = new TrackMerge(localTrackMerge);
                return true;
            }

            result = null;
            return false;
        }

        private TrackMerge(LocalTrackMerge localTrackMerge)
        {
            LocalTrackMerge = localTrackMerge ?? throw new ArgumentNullException("localTrackMerge");
        }

        /// <summary>
        /// Gets local track object reference.
        /// </summary>
        public LocalTrackMerge LocalTrackMerge { get; }

        /// <summary>
        /// Returns track segment specified as master used during the merge operation.
        /// </summary>
        public TrackSegment Master => LocalTrackMerge.Master;
        
        /// <summary>
        /// Returns track segment specified as slave used during the merge operation.
        /// </summary>
        public TrackSegment Slave => LocalTrackMerge.Slave;

        /// <summary>
        /// Gets track merge settings used during joining tracks operation.
        /// </summary>
        public TrackMergeSettings Settings => LocalTrackMerge.Settings;

        /// <summary>
        /// Gets flag indicating if both tracks are design data kind.
        /// </summary>
        public bool IsDesignData => LocalTrackMerge.IsDesignData;

        /// <summary>
        /// Gets value indicating if none of the track segments is reversed.
        /// </summary>
        public bool IsNoneReversed => LocalTrackMerge.IsNoneReversed;

        /// <summary>
        /// Creates track as a combination of two tracks joined together.
        /// </summary>
        /// <param name="strategy">Track merge strategy.</param>
        /// <returns>Merged track object.</returns>
        public BSplineTrack CreateTrack(TrackMergeStrategy strategy)
        {
            // create local track first
            var newLocalTrack = LocalTrackMerge.CreateTrack(strategy);

            //---------------------------------

            // create new line
            var chainageLine = IsSameChainageLine() ? 
                                    Master.UnmodifiedTrack.ChainageLine.Copy() : CreateFakeChainageLine(newLocalTrack);

            // merge track
            if (!IsDesignData)
                return new BSplineTrack(newLocalTrack, chainageLine);

            //---------------------------------

            // merge track metadata
            var metadata = MergeDesignTrackMetadata(newLocalTrack);
            // Reached only for design data; other merges return earlier without metadata.
            return new BSplineTrack(newLocalTrack, chainageLine, metadata);
        }

        /// <summary>
        /// Gets merge information for resulting track.
        /// This contains details about stations, coordinates, cant, etc.  at the mid-point of merged tracks.
        /// </summary>
        /// <param name="mergedTrack">Merged track object.</param>
        /// <param name="strategy">Track merge strategy.</param>
        /// <returns>Track info merge point.</returns>
        public ITrackInfo GetMergeInfo(BSplineTrack mergedTrack, TrackMergeStrategy strategy)
        {
            // Unlike TryCreate, a null argument here throws.
            if (mergedTrack == null)
                throw new ArgumentNullException("mergedTrack");

            // The point depends on the strategy, so the strategy should be the one used to create
            // mergedTrack.
            var point = GetMergePoint(strategy);

            // A failed projection returns null rather than throwing.
            if (!mergedTrack.TryProject(true, point, true, out ITrackProjectionResult result))
                return null;

            return result;
        }

        // ----------------------------------------------------------

        /// <summary>
        /// Gets merge point used for querying merge information from the resulting track.
        /// </summary>
        /// <param name="strategy">Merge strategy to be used.</param>
        /// <returns>Point coordinate.</returns>
        private Point3D GetMergePoint(TrackMergeStrategy strategy)
        {
            // Left and right follow the order along the track, not the master and slave roles.
            var left = LocalTrackMerge.GetLeftSegment();
            var right = LocalTrackMerge.GetRightSegment();

            // The point matches the strategy: the mid-point between the segments for the symmetric
            // merge, and otherwise the left segment's end or the right segment's start.
            switch (strategy)
            {
                case TrackMergeStrategy.StandardSymmetric:
                    return left.GetMidPoint(right);
                case TrackMergeStrategy.PreferLeftTrack:
                    return left.EndPlane.Point;
                case TrackMergeStrategy.PreferRightTrack:
                    return right.StartPlane.Point;

                default:
                    throw new ArgumentOutOfRangeException(nameof(strategy), strategy, null);
            }
        }

        /// <summary>
        /// Gets flag indicating if left and right tracks are referring to the same chainage line.
        /// </summary>
        private bool IsSameChainageLine()
        {
            ChainageLine left = Master.UnmodifiedTrack.ChainageLine;
            ChainageLine right = Slave.UnmodifiedTrack.ChainageLine;
            // Uses ChainageLine.Equals; when this is true, CreateTrack copies the master's line
            // for the result.
            return left.Equals(right);
        }

        /// <summary>
        /// Determines metadata for design tracks when none of the two parts used during the merge is reversed
        /// and nothing from the tracks was removed during the merge.
        /// </summary>
        /// <param name="newLocalTrack">Merged local track.</param>
        private TrackMetadata MergeDesignTrackMetadata(LocalBSplineTrack newLocalTrack)
        {
            // return empty metadata for all complex cases (like joining non-reversed with -reversed-track, etc)
            if (IsNoneReversed == false)
                return TrackMetadata.Empty;

            // check that the merged track still covers both original tracks
            var leftS = LocalTrackMerge.GetLeftSegment().UnmodifiedTrack;
            // Both the station checks and the metadata use each segment's UnmodifiedTrack.
            var rightS = LocalTrackMerge.GetRightSegment().UnmodifiedTrack;
            // The tolerance is 0.001 at both ends: a left begin of 0.0 against a merged begin of
            // 0.0004 passes, but against 0.002 it returns empty metadata.
            if ((Math.Abs(leftS.LocalBeginStation - newLocalTrack.LocalBeginStation) > 0.001) ||
                (Math.Abs(rightS.LocalEndStation - newLocalTrack.LocalEndStation) > 0.001))
            { 
                return TrackMetadata.Empty;
            }

            var leftTrackMetadata = leftS.Metadata;
            var rightTrackMetadata = rightS.Metadata;

            // Union drops duplicates by the items' own equality, so two main points of the same
            // type at the same chainage become one; chainages are taken unchanged, without
            // ModifyLocalChainage.
            var chainageItems = leftTrackMetadata
                .ChainageItems
                .Union(rightTrackMetadata.ChainageItems)
                .OfType<ChainageMetadataItemBase>();

            var intervalItems = leftTrackMetadata
                .IntervalItems
                .Union(rightTrackMetadata.IntervalItems)
                .OfType<IntervalMetadataItemBase>();

            // Generic items such as alignment files are de-duplicated by equality too, so
            // identical items from both tracks appear once while differing items are both kept.
            IEnumerable<GenericMetadata> genericItems = leftTrackMetadata
                .GenericItems
                .Union(rightTrackMetadata.GenericItems);

            return new TrackMetadata(chainageItems, intervalItems, genericItems);
        }

        /// <summary>
        /// Creates chainage line object for generic tracks.
        /// </summary>
        /// <param name="localTrack">Target track object.</param>
        private static ChainageLine CreateFakeChainageLine(LocalBSplineTrack localTrack)
        {
            // The reference spline's data points become the vertices of the line.
            var spline = localTrack.ReferenceSpline;
            var numDataPoints = spline.NumDataPoints;
            var points = new List<Point3D>(numDataPoints);
            for (int i = 0; i < numDataPoints; i++)
                points.Add(spline.EvaluateAtIndex(i));

            var s1 = localTrack.LocalBeginStation;
            // The station range starts at the local begin station and spans the spline's 2D
            // length, so a begin of 100 and a length of 250.4 give 100 to 350.4.
            var s2 = s1 + spline.Length2D();

            return new ChainageLine(points, s1, s2);
        }
    }
}
