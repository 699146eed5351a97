/*
 * Builds a compact slash-separated text summary of the track alignment within 40 on either side of
 * a scan section's track centre. CreateMiniTrack projects the track centre onto a track that
 * carries alignment metadata. It turns each horizontal element in range into a MiniTrackInfo and
 * trims the list to the index range of elements covering the station window. It then appends the
 * smallest radius and the largest cant it found. As a side effect the projected axis point and
 * bearing are stored in the public Axis and Bearing fields, so read them only after
 * CreateMiniTrack has run.
 */
using log4net;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace Brimeto.Rw.GedoScan2.Profile.Export.WinLue
{
    public class MiniTrackFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(MiniTrackFactory));

        private const char Separator = '/';
        /// <summary>
        /// Half-width of the station window. It is used both in local chainage (CreateTrackInfos)
        /// and in internal station (FindRelevantElements), and the exception messages repeat the
        /// same 40.
        /// </summary>
        private const double StationOffset = 40;

        private readonly ScanSection _scanSection;

        /// <summary>
        /// Holds its default value until CreateMiniTrack sets it from the projected track info.
        /// </summary>
        public Point3D Axis;
        public Angle Bearing;
        
        public MiniTrackFactory(ScanSection scanSection)
        {
            _scanSection = scanSection;
        }

        public string CreateMiniTrack(BSplineTrack bSplineTrack)
        {
            if (!bSplineTrack.Metadata.HasMetadata)
            {
                // A track without metadata is replaced by the section's own track; if that is
                // null, NotSupportedException is thrown.
                bSplineTrack = _scanSection.Track ?? throw new NotSupportedException();
            }

            if (!bSplineTrack.Metadata.HasMetadata)
            {
                // Reached when the section's own track also lacks alignment metadata.
                throw new InvalidOperationException("design track required for mini track creation");
            }

            var position = _scanSection.TrackInfo.TrackCenter;
            // If projecting the track centre fails, the section's own track info is used, so the
            // stations then come from it instead of from the metadata track.
            var trackInfo = bSplineTrack.TryProject(true, position, true, out var projection) ? projection : _scanSection.TrackInfo;

            Axis = trackInfo.GetTrackAxis3D();
            Bearing = Angle.FromRad(trackInfo.BearingAngle).Normalize();
            MiniTrackInfo? worstRadiusElement = null;
            MiniTrackInfo? worstCantElement = null;

            var sb = new StringBuilder();

            // compute mini track entries
            var minitrack = CreateTrackInfos(bSplineTrack, trackInfo).ToList();

            // keep only relevant ones
            minitrack = FindRelevantElements(minitrack, trackInfo.InternalStation, StationOffset).ToList();

            // round initial value to preserve the integer semantics of WinLUE mini tracks
            var initialValue = (int)Math.Round(minitrack[0].InternalStation - trackInfo.InternalStation);
            // The offset of the first element's start from the centre station, rounded. Example:
            // an element starting at 1215.4 with the centre at 1250.0 gives −34.6, rounded to −35,
            // so the text begins with -35. FindRelevantElements throws rather than returning
            // nothing, so minitrack[0] exists here.
            sb.Append(initialValue);
            
            foreach (var miniTrackInfo in minitrack)
            {
                sb.Append(Separator).Append(miniTrackInfo);
                worstRadiusElement = MiniTrackInfo.GetElementWithSmallerRadius(miniTrackInfo, worstRadiusElement);
                worstCantElement = MiniTrackInfo.GetElementWithLargerCant(miniTrackInfo, worstCantElement);
            }

            // When no element has a non-zero radius, the fold stays null and r=0 is written. Both
            // values keep the sign of the chosen radius or cant.
            var smallestRadius = worstRadiusElement?.SmallestRadius ?? 0;
            var largestCant = worstCantElement?.LargestCant ?? 0;

            // The result ends with a trailing separator, for example
            // -35/2*80*0,800*0,60/3*120*800*60/r=800/u=60/.
            sb.Append(Separator);
            sb.AppendFormat("r={0}", smallestRadius);
            sb.Append(Separator);
            sb.AppendFormat("u={0}", largestCant);
            sb.Append(Separator);

            return sb.ToString();
        }

        private static List<MiniTrackInfo> CreateTrackInfos(BSplineTrack track, ITrackInfo ti)
        {
            // Example: local station 500 gives the window 460 to 540. An element is kept if it
            // overlaps the window or contains the centre itself.
            var localMin = ti.LocalStation - StationOffset;
            var localMax = ti.LocalStation + StationOffset;

            // find relevant track intervals, compare with localMin and localMax but take horz. alignment element if Track center is between
            var horzElements = track.Metadata.HorizontalElements.Where(
                    w => (w.LocalEndChainage >= localMin && w.LocalStartChainage <= localMax) ||
                         w.Contains(ti.LocalStation)
                )
                .ToList();

            var trackInfos = new List<MiniTrackInfo>();
            // create mini track entries for relevant intervals
            foreach (var horzElement in horzElements)
            {
                var miniTrackInfo = CreateTrackInfo(horzElement, track);
                // An element whose start or end cannot be evaluated is skipped, which leaves a gap
                // in the list.
                if (miniTrackInfo is null)
                    continue;

                trackInfos.Add(miniTrackInfo);
            }

            return trackInfos;
        }

        private static MiniTrackInfo? CreateTrackInfo(HorizontalTrackElement el, BSplineTrack track)
        {
            var type = el.Type;
            var length = (int)Math.Round(el.Length);
            var radiusStart = (int)Math.Round(el.RadiusStart);
            var radiusEnd = (int)Math.Round(el.RadiusEnd);

            if (!track.TryEvaluateAtLocalStation(el.LocalStartChainage, out var ti1) ||
                !track.TryEvaluateAtLocalStation(el.LocalEndChainage, out var ti2)) return null;

            const int PromilleFactor = 1000;
            // Cant is negated, scaled by 1000 and rounded, so a GetCant() of −0.085 becomes 85.
            var cant1 = (int)Math.Round(PromilleFactor * -ti1.GetCant());
            var cant2 = (int)Math.Round(PromilleFactor * -ti2.GetCant());
            Logger.Info($"Create track info with cant1 ({cant1}) and cant2 ({cant2})");
            // The entry is keyed by the internal station at the element start, which
            // ContainsInternalStation later compares against.
            return new MiniTrackInfo(ti1.InternalStation, (int)type, length, radiusStart, radiusEnd, cant1, cant2);
        }

        private static IEnumerable<MiniTrackInfo> FindRelevantElements(List<MiniTrackInfo> miniTrack,
            double internalStation, double offset)
        {
            // find fist relevant element and its index
            var first = FindFirstRelevantElement(miniTrack, internalStation - offset);

            // fall back to internal station of rail head for sections started with reduced chainage
            if (first < 0)
            {
                // If no element contains centre − 40, for example because the chainage starts less
                // than 40 before the centre, the first element containing the centre itself is
                // used instead.
                first = FindFirstRelevantElement(miniTrack, internalStation);
            }

            if (first < 0)
            {
                throw new ArgumentException($"Requested start station ({internalStation} - 40) [m] not found in given track.\n" +
                                            "Alignment element not completely on chainage line?", nameof(internalStation));
            }

            // find last relevant element and its index
            var last = FindLastRelevantElement(miniTrack, internalStation + offset);
            
            // fall back to internal station of rail head for sections ended with reduced chainage
            if (last < 0)
            {
                // The same fallback applies at the far end, for chainage that ends less than 40
                // after the centre.
                last = FindLastRelevantElement(miniTrack, internalStation);
            }

            if (last < 0)
            {
                throw new ArgumentException($"requested end station ({internalStation} + 40) [m] not found in given track.\n" +
                                            "Alignment element not completely on chainage line?", nameof(internalStation));
            }

            // Being an iterator, this method runs these searches and throws its exceptions only
            // when the caller enumerates it with ToList. Every element between the two indices is
            // returned.
            for (var i = first; i <= last; ++i)
            {
                yield return miniTrack[i];
            }
        }

        private static int FindFirstRelevantElement(List<MiniTrackInfo> miniTrack, double internalStation)
        {
            for (var i = 0; i < miniTrack.Count; ++i)
            {
                // Containment is inclusive at both ends, so at a station shared by two adjacent
                // elements this finds the earlier one and FindLastRelevantElement finds the later
                // one.
                if (miniTrack[i].ContainsInternalStation(internalStation)) return i;
            }
            return -1;
        }
        
        private static int FindLastRelevantElement(List<MiniTrackInfo> miniTrack, double internalStation)
        {
            for (var i = miniTrack.Count - 1; i >= 0; --i)
            {
                if (miniTrack[i].ContainsInternalStation(internalStation)) return i;
            }
            return -1;
        }
    }
}
