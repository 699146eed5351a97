/*
 * Applies the older reference-rail rule to the alignment's combined curvature-and-cant segments.
 * The height rail is the side opposite the canted side, and the position rail is the side opposite
 * the curve direction. Where a segment has no cant or no curve, the nearest curved segment
 * decides, searching forward first and then backward. When the whole alignment is straight, fixed
 * defaults are used. Only changes of the rail pair are emitted, and a segment that straddles the
 * project start is moved to LocalMin.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using SurvComCE.Berechnung;
using System.Linq;
using JalneLin.Alignments.ReferenceRails;

namespace Brimeto.Rw.JalneLin.Alignments.ReferenceRails
{
    internal sealed class ReferenceRailCalculatorDbOld : ReferenceRailCalculator
    {
        public const double StationTolerance = 0.001;

        public ReferenceRailCalculatorDbOld(Brimeto.Rw.JalneLin.Interfaces.IAlignment alignment) : base(TrackType.DBNorm, alignment)
        {
        }

        public override IEnumerable<AlignmentRefRailInfo> EnumerateRefRailInfos()
        {
            // Stored as an array because both reference helpers look at neighbouring segments in
            // both directions.
            var segments = CurvatureAndCantSegment.EnumerateAll(Alignment).ToArray();
            Brimeto.Rw.Core.Side pPrev = Brimeto.Rw.Core.Side.None, hPrev = Brimeto.Rw.Core.Side.None;
            for (int i = 0; i < segments.Length; ++i)
            {
                Brimeto.Rw.Core.Side pRef = PositionReference(segments, i), hRef = HeightReference(segments, i);
                //skip trivial entries
                if (pRef == pPrev && hRef == hPrev)
                {
                    continue;
                }
                CurvatureAndCantSegment seg = segments[i];
                double localStation = seg.LocalStationStart;
                // Only a segment that spans LocalMin is moved. A segment that lies wholly before
                // the start keeps its own start station.
                if (localStation < LocalMin && seg.LocalStationEnd > LocalMin)
                {
                    localStation = LocalMin; 
                }
                AlignmentRefRailInfo result;
                if (TryCreateLocal(localStation, hRef, pRef, out result))
                {
                    pPrev = pRef;
                    hPrev = hRef;
                    yield return result;
                }
            }
        }

        private static Brimeto.Rw.Core.Side PositionReference(CurvatureAndCantSegment[] segments, int index)
        {
            CurvatureAndCantSegment seg = segments[index];
            // Position is opposite the curve. A straight takes the nearest curve's opposite side,
            // so a straight followed by a right curve gives Left.
            switch (seg.CurveDirection)
            {
                case CurvatureAndCantSegmentSide.Left: return Brimeto.Rw.Core.Side.Right;
                case CurvatureAndCantSegmentSide.Right: return Brimeto.Rw.Core.Side.Left;
                case CurvatureAndCantSegmentSide.None: //either left or right more below
                    seg = FindNextOrPrevCurve(segments, index);
                    if (seg == null)
                    {
                        return Brimeto.Rw.Core.Side.Left; //nothing but straights: a plausible guess
                    }
                    return seg.CurveDirection == CurvatureAndCantSegmentSide.Left
                        ? Brimeto.Rw.Core.Side.Right
                        : Brimeto.Rw.Core.Side.Left; //a curve after, and if not, a curve before
                default:
                    throw new System.IO.InvalidDataException(seg.ToString());
            }
        }

        private static Brimeto.Rw.Core.Side HeightReference(CurvatureAndCantSegment[] segments, int index)
        {
            CurvatureAndCantSegment seg = segments[index];
            // Height is opposite the canted side. An uncanted but curved segment uses its own
            // curve side, and only an uncanted straight searches. For example, an uncanted
            // straight before a left curve gets height Left, while its position rail is Right.
            switch (seg.CantedSide)
            {
                case CurvatureAndCantSegmentSide.Left: return Brimeto.Rw.Core.Side.Right;
                case CurvatureAndCantSegmentSide.Right: return Brimeto.Rw.Core.Side.Left;
                case CurvatureAndCantSegmentSide.None: 
                    //check the curvature first, then run the curve search if curvature is None (i.e., straight)
                    if (!seg.CurveDirection.IsEitherLeftXorRight())
                    {
                        seg = FindNextOrPrevCurve(segments, index);
                    }
                    if (seg == null)
                    {
                        return Brimeto.Rw.Core.Side.Right; //nothing but straights: a plausible guess
                    }
                    return seg.CurveDirection == CurvatureAndCantSegmentSide.Left
                        ? Brimeto.Rw.Core.Side.Left
                        : Brimeto.Rw.Core.Side.Right; //this curve, else a curve after, and if not, a curve before
                default:
                    throw new System.IO.InvalidDataException(seg.ToString());
            }
        }

        private static CurvatureAndCantSegment FindNextOrPrevCurve(CurvatureAndCantSegment[] segments, int index)
        {
            // The search skips the segment at index itself and prefers the next curve over the
            // previous one. It returns null if no segment is curved.
            for (int i = index + 1; i < segments.Length; ++i)
            {
                if (segments[i].CurveDirection.IsEitherLeftXorRight())
                {
                    return segments[i];
                }
            }
            for (int i = index - 1; i >= 0; --i)
            {
                if (segments[i].CurveDirection.IsEitherLeftXorRight())
                {
                    return segments[i];
                }
            }
            return null;
        }
    }
}
