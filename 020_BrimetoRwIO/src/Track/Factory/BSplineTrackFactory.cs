/*
 * Static entry points that choose the matching factory for each kind of input and run it. Design
 * alignment files go through the JalneLin-based factory, and measured complete-track tables go
 * through the table parser. Two existing tracks can also be combined, by copying either
 * reference-rail sections or design metadata onto the measured one. The measured-track helpers
 * pass a callback that never cancels, so these calls run until the track is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.Track.Factory
{
    public static class BSplineTrackFactory
    {
        /// <summary>
        /// Shared, mutable setting read each time JalneLin settings are built for a design-file
        /// factory; changing it affects every such factory constructed afterwards in the process.
        /// </summary>
        public static double JalneLinMaxOffset { get; set; } = 100d;

        [Obsolete("Create Brimeto.Rw.JalneLin.Alignment -> ConvertToBSplineTrackAlignment() -> GetBSplineTrack()")]
        public static BSplineTrack CreateTrackFromDesignData(DesignTrackType designTrackType,
            Side db2020FieldSide, string horizontalAlignmentFile, string verticalAlignmentFile,
                VerticalCurveType verticalCurveType, string cantFile,
                double referenceGauge, double cantBase, Func<int, bool> progressCallback)
        {
            // Files are given as horizontal, vertical and cant only, with no separate chainage
            // file.
            var files = new AngermeierGedoFiles(horizontalAlignmentFile, verticalAlignmentFile, cantFile);
            return new BSplineTrackAngermeierFactory(designTrackType, db2020FieldSide, verticalCurveType, files, referenceGauge, cantBase).CreateTrack(progressCallback);
        }

        [Obsolete("Create Brimeto.Rw.JalneLin.Alignment -> ConvertToBSplineTrackAlignment() -> GetBSplineTrack()")]
        public static BSplineTrack CreateTrackFromDesignData(DesignTrackType designTrackType, Side db2020FieldSide, string horizontalAlignmentFile, string verticalAlignmentFile,
            VerticalCurveType verticalCurveType, string cantFile, double referenceGauge, double cantBase,
            string chainageFile, bool vertAlignRefersToChainageline, bool cantRefersToChainageLine, Func<int, bool> progressCallback)
        {
            // This variant adds a chainage file and passes the two flags through to the files
            // object unchanged.
            var files = new AngermeierGedoFiles(horizontalAlignmentFile, chainageFile, verticalAlignmentFile, vertAlignRefersToChainageline, cantFile, cantRefersToChainageLine);
            return new BSplineTrackAngermeierFactory(designTrackType, db2020FieldSide, verticalCurveType, files, referenceGauge, cantBase).CreateTrack(progressCallback);
        }
        
        [Obsolete("Create Brimeto.Rw.JalneLin.Alignment -> ConvertToBSplineTrackAlignment() -> GetBSplineTrack()")]
        public static BSplineTrack CreateTrackFromDesignData(DesignTrackType designTrackType, Side db2020FieldSide,
            VerticalCurveType verticalCurveType, AngermeierGedoFiles files,
            double referenceGauge, double cantBase, Func<int, bool> progressCallback)
        {
            return new BSplineTrackAngermeierFactory(designTrackType, db2020FieldSide, verticalCurveType, files, referenceGauge, cantBase).CreateTrack(progressCallback);
        }

        public static BSplineTrack CreateTrackFromCompleteTrack(StreamReader fileStream, double minDistance, DistanceUnitSystem unitSystem,
            double referenceGauge , double baseCant)
        {
            // Smoothing is off in this overload; the next overload exposes it.
            var factory = new GedoOfficeCompleteTrackFactory(fileStream, minDistance, unitSystem, referenceGauge, baseCant, false);

            return factory.CreateTrack(i => false);
        }

        public static BSplineTrack CreateTrackFromCompleteTrack(StreamReader fileStream, double minDistance, DistanceUnitSystem unitSystem,
            double referenceGauge, double baseCant, bool smoothDataPoints)
        {
            var factory = new GedoOfficeCompleteTrackFactory(fileStream, minDistance, unitSystem, referenceGauge, baseCant, smoothDataPoints);

            return factory.CreateTrack(i => false);
        }

        // Extracts only (parametric,height-ref,position-ref) trio for every ref-rail change-beacon from refTrack.
        // All further import-data is discarded.
        public static BSplineTrack CreateTrackWithCustomReferences(BSplineTrack measuredTrack, BSplineTrack refTrack)
        {
            // The shared range supplies track infos at its two ends and tells whether refTrack
            // runs the same way as measuredTrack. Without any overlap nothing can be transferred,
            // so this throws.
            if (!refTrack.TryGetSharedLocalRange(measuredTrack, true, out ILocalTrackInfo start, out ILocalTrackInfo end, out Direction relativeDirection))
            {
                throw new ArgumentException("Tracks don't share any range");
            }

            // An undefined side at the start of the shared range means refTrack carries no usable
            // reference information.
            if (start.HeightReferenceRail == Side.Undefined || start.PositionReferenceRail == Side.Undefined)
            {
                throw new ArgumentException("refTrack has no references");
            }

            var localRefInfos = new List<LocalReferenceRailInfo>();
            // The first entry sits at parametric location 0. When the directions differ, the sides
            // are taken from end instead and flipped with Opposite(), since left and right
            // exchange when a track is traversed the other way.
            if (relativeDirection == Direction.Forward)
            {
                localRefInfos.Add(new LocalReferenceRailInfo(0, start.HeightReferenceRail, start.PositionReferenceRail));
            }
            else
            {
                localRefInfos.Add(new LocalReferenceRailInfo(0, end.HeightReferenceRail.Opposite(), end.PositionReferenceRail.Opposite()));
            }

            // Each rail change on refTrack is placed by projecting its track centre onto
            // measuredTrack; changes whose projection fails are dropped.
            foreach (ITrackInfo info in refTrack.EnumerateReferenceRailChanges())
            {
                if (measuredTrack.TryProject(true, info.TrackCenter, true,
                    out ITrackProjectionResult refTrackResult))
                {
                    localRefInfos.Add(new LocalReferenceRailInfo(refTrackResult.ParametricSplineLocation,
                        info.HeightReferenceRail, info.PositionReferenceRail));
                }
            }

            // Sorting is needed because a reversed refTrack yields its changes in descending
            // parametric order. The factory demands at least two entries in strictly ascending
            // order, so it throws when no change projects, or when a change lands exactly on 0 or
            // on another change's location.
            MeasuredTrackWithCustomReferenceRailsFactory factory = new MeasuredTrackWithCustomReferenceRailsFactory(measuredTrack,
                localRefInfos.OrderBy(o => o.ParametricLocation).ToArray());

            return factory.CreateTrack(i => false);
        }

        public static BSplineTrack CreateTrackWithDesignMetadata(BSplineTrack measuredTrack, BSplineTrack designTrack, bool useDesignChainage = false)
        {
            // The flag is passed straight to the metadata factory, which does all of the combining
            // work.
            MeasuredTrackWithDesignMetadataFactory factory = new MeasuredTrackWithDesignMetadataFactory(measuredTrack, designTrack, useDesignChainage);

            return factory.CreateTrack(i => false);
        }
    }
}
