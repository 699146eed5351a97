/*
 * Collects the main points of an alignment in three independent passes (horizontal, cant and
 * vertical), each reading element records from the alignment's Axis or Chainage data and pairing
 * every station with both its local and its internal chainage. Conversions go through
 * TryGetLocalStation and TryGetInternalStation, which retry nearby values so that a station
 * sitting on a boundary or a short gap still maps. Each pass builds a list and then examines each
 * element together with its neighbours to decide which point types it yields. The passes are lazy
 * iterators, so their data reads and argument checks run only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalneLin.Mainpoints.Internal;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.JalneLin.Alignments;
using Brimeto.Rw.JalneLin.Common;
using Brimeto.Rw.JalneLin.Interfaces;
using Brimeto.Rw.JalneLin;
using Brimeto.Rw.JalneLin.Mainpoints;
using VerticalCurveType = Brimeto.Rw.JalneLin.VerticalCurveType;


namespace JalneLin.Mainpoints
{
    internal static class MainPointGenerator2
    {

        /// <summary>
        /// First retry offset for chainage conversion: a conversion at the station plus or minus
        /// this value is accepted unchanged, without correcting for the offset.
        /// </summary>
        private const double StationTolerance = 0.0005;
        /// <summary>
        /// Second retry offset: a conversion at the station plus or minus this value is shifted
        /// back by the same amount, which extrapolates linearly across a short unmappable stretch.
        /// </summary>
        private const double StationExtrapolationDelta = 0.01;

        /// <summary>
        /// Checks its argument eagerly, unlike the three iterators it combines. OrderBy is stable,
        /// so points with equal ChainageGeom stay in horizontal, cant, vertical order, and within a
        /// pass they keep the order that pass yields them in.
        /// </summary>
        internal static IEnumerable<MainpointElement> GetAllMainPoints(IAlignment alignment, VerticalCurveType curveType)
        {
            if (alignment == null || alignment is BSplineTrackAlignment)
            {
                throw new ArgumentException();
            }

            return GetHorizontalMainPoints(alignment)
                .Concat(GetCantMainPoints(alignment))
                .Concat(GetVerticalMainPoints(alignment, curveType))
                .OrderBy(o => o.ChainageGeom);
        }



        /// <summary>
        /// Yields station-equation points and element-change points for each pair of consecutive
        /// horizontal elements. Because this is an iterator, the null and B-spline check only
        /// throws once enumeration starts.
        /// </summary>
        internal static IEnumerable<MainpointElement> GetHorizontalMainPoints(IAlignment alignment)
        {
            if (alignment == null || alignment is BSplineTrackAlignment)
            {
                throw new ArgumentException();
            }

            // Maps each station equation of an AstCalcAlignment to its local station. Jumps whose
            // internal chainage cannot be converted are dropped, and other alignment types
            // contribute no jumps. Add throws if the same jump key is enumerated twice.
            var stationEqs = new Dictionary<StationEquationElem, double>();

            if (alignment is AstCalcAlignment alg)
            {
                foreach (StationEquationElem jump in alg.EnumerateChainageJumps())
                {
                    if (TryGetLocalStation(jump.InternalChainage, alignment, out double pos))
                    {
                        stationEqs.Add(jump, pos);
                    }
                }
            }

            var elements = GetHorizontalItems(alignment).ToList();

            // Starts at 1 because each step looks at the element before it. A jump at or before
            // the first element's local station, or beyond the last one, is never yielded.
            for (int i = 1; i < elements.Count; i++)
            {
                CTrasseHorizontalItem prev = elements[i - 1];
                CTrasseHorizontalItem next = elements[i];

                // for stations which are referring to global chainage <and> jumps
                foreach (var jump in stationEqs.Where(f => prev.StationLocal < f.Value && f.Value <= next.StationLocal))
                {
                    // Reached for every jump with prev.StationLocal < position <=
                    // next.StationLocal, so a jump exactly on an element boundary belongs to the
                    // interval ending there. Example: elements at local 1000 and 1500 take a jump
                    // at 1500 but not one at 1000.
                    StationEquationElem stationEquation = jump.Key;
                    double position = jump.Value;
                    yield return new MainpointElement(stationEquation.InternalChainage, position, MainpointType.KS, MainpointClass.HorizontalAlignment);
                }

                // calculate main points
                foreach (var t in prev.GenerateMainPoints(next))
                {
                    // Every type that prev.GenerateMainPoints reports for the transition is placed
                    // at the start of the next element, using both of that element's stations.
                    yield return new MainpointElement(next.StationInternal, next.StationLocal, t, MainpointClass.HorizontalAlignment);
                }
            }
        }

        /// <summary>
        /// Converts each Axis.K record to an item carrying its local and internal start. The
        /// exception for a missing or empty list is raised on first enumeration, which happens in
        /// the ToList call of GetHorizontalMainPoints.
        /// </summary>
        private static IEnumerable<CTrasseHorizontalItem> GetHorizontalItems(IAlignment alignment)
        {

            if (alignment.Axis == null || alignment.Axis.K == null || alignment.Axis.K.Count == 0)
            {
                throw new ArgumentException();
            }

            foreach (var item in alignment.Axis.K)
            {
                double stGl = item.station;
                if (TryGetInternalStation(stGl, alignment, out double stCh))
                {
                    yield return new CTrasseHorizontalItem(stGl, stCh, (HorizontalTrackElementType)item.art, item.laenge, item.radius1, item.radius2);
                }
                else if (TryGetInternalStation(stGl + item.laenge, alignment, out stCh))
                {
                    // Reached when the start station does not map: the end station is converted
                    // instead and the element length is subtracted. Example: station 500, length
                    // 120; if 620 maps to internal 700, the item gets internal start 580. Records
                    // where neither end maps are left out.
                    stCh -= item.laenge;
                    yield return new CTrasseHorizontalItem(item.station, stCh, (HorizontalTrackElementType)item.art, item.laenge, item.radius1, item.radius2);
                }
            }

        }



        /// <summary>
        /// Yields a cant point for each valid interior item whose neighbours make it a ramp point.
        /// The first and last items in sorted order never yield, since each lacks a neighbour on
        /// one side.
        /// </summary>
        internal static IEnumerable<MainpointElement> GetCantMainPoints(IAlignment alignment)
        {
            if (alignment == null || alignment is BSplineTrackAlignment)
            {
                throw new ArgumentException();
            }

            // Sorting by StationLocal with the default double comparison puts items whose local
            // station is NaN before all others. Unmapped items therefore collect at the front,
            // where they only serve as neighbours.
            var elements = GetCantItems(alignment).OrderBy(o => o.StationLocal).ToList();

            int length = elements.Count;
            for (int i = 1; i < length - 1; i++)
            {
                CTrasseCantItem current = elements[i];
                // Invalid items are skipped here because GetCantMainPointType throws on them.
                // Invalid neighbours are still passed in and compared by their cant values.
                if (!current.IsValid)
                    continue;

                MainpointType type = current.GetCantMainPointType(elements[i - 1], elements[i + 1]);
                if (type == MainpointType.NONE)
                    continue;

                yield return new MainpointElement(current.StationGlobal, current.StationLocal, type, MainpointClass.Cant);
            }
        }

        /// <summary>
        /// Reads cant records from exactly one source, chosen by CantRef2Chainage: Axis.U holds
        /// local stations and Chainage.U holds internal ones. The other station is converted, and
        /// NaN marks a failed conversion so that the item reads as invalid.
        /// </summary>
        private static IEnumerable<CTrasseCantItem> GetCantItems(IAlignment alignment)
        {
            if (!alignment.CantRef2Chainage && alignment.Axis != null && alignment.Axis.U != null)
            {

                foreach (var item in alignment.Axis.U)
                {
                    if (!TryGetInternalStation(item.station, alignment, out double stCh))
                    {
                        stCh = double.NaN;
                    }
                    yield return new CTrasseCantItem(item.station, stCh, item.ueber1, item.ueber2, (CantTrackElementRampType)item.art);
                }
            }

            if (alignment.CantRef2Chainage && alignment.Chainage != null && alignment.Chainage.U != null)
            {

                foreach (var item in alignment.Chainage.U)
                {
                    if (!TryGetLocalStation(item.station, alignment, out double stGl))
                    {
                        stGl = double.NaN;
                    }
                    yield return new CTrasseCantItem(stGl, item.station, item.ueber1, item.ueber2, (CantTrackElementRampType)item.art);

                }
            }

        }



        /// <summary>
        /// Yields vertical points from the Axis.H and Chainage.H items after the stations around
        /// the valid run have been filled in. An item with Radius exactly zero yields one NWoA
        /// point if valid. Any other radius yields AA, NW and AE points, but only for interior
        /// items, because the offsets need both neighbours.
        /// </summary>
        internal static IEnumerable<MainpointElement> GetVerticalMainPoints(IAlignment alignment, VerticalCurveType curveType)
        {
            if (alignment == null || alignment is BSplineTrackAlignment)
            {
                throw new ArgumentException();
            }

            if (alignment == null || alignment is BSplineTrackAlignment)
            {
                throw new ArgumentException();
            }

            // The list keeps the order its two sources are yielded in, Axis records first and then
            // Chainage records, and neighbours below are taken in that order. Both extrapolation
            // calls modify the list in place before it is scanned.
            var elements = GetVerticalItems(alignment).ToList();
            ExtrapolateFirst(elements);
            ExtrapolateLast(elements);

            int length = elements.Count;
            for (int i = 0; i < length; i++)
            {
                CTrasseVerticalItem current = elements[i];

                // Equals compares exactly, so a radius of 1e-9 or a negative radius takes the
                // curve branch.
                if (current.Radius.Equals(0.0))
                {
                    if (!current.IsValid)
                        continue;

                    yield return new MainpointElement(current.StationInternal, current.StationLocal, MainpointType.NWoA, MainpointClass.HeightOfAlignment);
                }
                else if (0 < i && i < length - 1)
                {
                    foreach (MainpointElement element in GenerateVerticalAaNwAe(alignment, curveType, elements, i))
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the missing station of the single item just before the first valid one, copying
        /// the spacing known on the other scale; items further back are left unchanged. Nothing
        /// happens if no item is valid or if the first item already is.
        /// </summary>
        private static void ExtrapolateFirst(IList<CTrasseVerticalItem> elements)
        {
            int firstIndex = -1;
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i].IsValid)
                {
                    firstIndex = i;
                    break;
                }
            }

            if (firstIndex <= 0)
                return;

            CTrasseVerticalItem prev = elements[firstIndex - 1];
            CTrasseVerticalItem first = elements[firstIndex];

            if (double.IsNaN(prev.StationLocal))
            {
                // Example: first valid item at local 1200, internal 1000; prev at internal 950
                // with no local station gets local 1150.
                double deltaCh = first.StationInternal - prev.StationInternal;
                double stationGlobal = first.StationLocal - deltaCh;
                elements[firstIndex - 1] = new CTrasseVerticalItem(stationGlobal, prev.StationInternal, prev.RefersToChainage, prev.VirtualElevation, prev.Radius);
                return;
            }

            // Here prev has a local station, so its internal station is derived instead. Example:
            // prev at local 1100 against the same first item gets internal 900.
            double deltaGl = first.StationLocal - prev.StationLocal;
            double stationCh = first.StationInternal - deltaGl;
            elements[firstIndex - 1] = new CTrasseVerticalItem(prev.StationLocal, stationCh, prev.RefersToChainage, prev.VirtualElevation, prev.Radius);
        }

        /// <summary>
        /// Mirrors ExtrapolateFirst for the single item right after the last valid one, measuring
        /// forward from that valid item.
        /// </summary>
        private static void ExtrapolateLast(IList<CTrasseVerticalItem> elements)
        {
            int lastIndex = -1;
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                if (elements[i].IsValid)
                {
                    lastIndex = i;
                    break;
                }
            }

            if (lastIndex < 0 || lastIndex >= elements.Count - 1)
                return;

            CTrasseVerticalItem previous = elements[lastIndex];
            CTrasseVerticalItem last = elements[lastIndex + 1];

            if (double.IsNaN(last.StationLocal))
            {
                // Example: last valid item at local 5200, internal 5000; the next item at internal
                // 5300 gets local 5500.
                double deltaCh = last.StationInternal - previous.StationInternal;
                double stationGlobal = previous.StationLocal + deltaCh;
                elements[lastIndex + 1] = new CTrasseVerticalItem(stationGlobal, last.StationInternal, last.RefersToChainage, last.VirtualElevation, last.Radius);
                return;
            }

            double deltaGl = last.StationLocal - previous.StationLocal;
            double stationCh = previous.StationInternal + deltaGl;
            elements[lastIndex + 1] = new CTrasseVerticalItem(last.StationLocal, stationCh, last.RefersToChainage, last.VirtualElevation, last.Radius);
        }

        /// <summary>
        /// Yields AA, NW and AE for the curve at index i, in that order, using the left and right
        /// offsets from TryGetVerticalRoundingStationOffsets; if that call fails, nothing is
        /// yielded. AA and AE are placed on the scale the record refers to and then converted to
        /// the other scale. If the conversion fails and mid is valid, the other scale is shifted by
        /// the same offset instead; if both fail, the point is dropped.
        /// </summary>
        private static IEnumerable<MainpointElement> GenerateVerticalAaNwAe(IAlignment alignment, VerticalCurveType curveType, List<CTrasseVerticalItem> elements, int i)
        {
            CTrasseVerticalItem mid = elements[i];

            if (!mid.TryGetVerticalRoundingStationOffsets(elements[i - 1], elements[i + 1], curveType, out double stationOffsetL, out double stationOffsetR))
                yield break;

            if (mid.RefersToChainage)
            {
                // Example: mid at internal 2000, local 2100, left offset 40. AA is at internal
                // 1960, and if that cannot be converted, its local station is taken as 2060.
                double stCh = mid.StationInternal - stationOffsetL;

                if (TryGetLocalStation(stCh, alignment, out double stGl))
                {
                    yield return new MainpointElement(stCh, stGl, MainpointType.AA, MainpointClass.HeightOfAlignment);
                }
                else if (mid.IsValid)
                {
                    stGl = mid.StationLocal - stationOffsetL;
                    yield return new MainpointElement(stCh, stGl, MainpointType.AA, MainpointClass.HeightOfAlignment);
                }
            }
            else
            {
                double stGl = mid.StationLocal - stationOffsetL;
                if (TryGetInternalStation(stGl, alignment, out double stCh))
                {
                    yield return new MainpointElement(stCh, stGl, MainpointType.AA, MainpointClass.HeightOfAlignment);
                }
                else if (mid.IsValid)
                {
                    stCh = mid.StationInternal - stationOffsetL;
                    yield return new MainpointElement(stCh, stGl, MainpointType.AA, MainpointClass.HeightOfAlignment);
                }
            }

            if (mid.IsValid)
            {
                // NW sits at the record's own stations, so it is yielded only when both are known.
                yield return new MainpointElement(mid.StationInternal, mid.StationLocal, MainpointType.NW, MainpointClass.HeightOfAlignment);
            }

            if (mid.RefersToChainage)
            {
                double stCh = mid.StationInternal + stationOffsetR;
                if (TryGetLocalStation(stCh, alignment, out double stGl))
                {
                    yield return new MainpointElement(stCh, stGl, MainpointType.AE, MainpointClass.HeightOfAlignment);
                }
                else if (mid.IsValid)
                {
                    stGl = mid.StationLocal + stationOffsetR;
                    yield return new MainpointElement(stCh, stGl, MainpointType.AE, MainpointClass.HeightOfAlignment);
                }
            }
            else
            {
                double stGl = mid.StationLocal + stationOffsetR;
                if (TryGetInternalStation(stGl, alignment, out double stCh))
                {
                    yield return new MainpointElement(stCh, stGl, MainpointType.AE, MainpointClass.HeightOfAlignment);
                }
                else if (mid.IsValid)
                {
                    stCh = mid.StationInternal + stationOffsetR;
                    yield return new MainpointElement(stCh, stGl, MainpointType.AE, MainpointClass.HeightOfAlignment);
                }
            }
        }

        /// <summary>
        /// Yields Axis.H records, which are referenced to local stations, then Chainage.H records,
        /// which are referenced to internal ones; either list may be absent. A failed conversion
        /// leaves NaN on the other scale, which the extrapolation steps test for.
        /// </summary>
        private static IEnumerable<CTrasseVerticalItem> GetVerticalItems(IAlignment alignment)
        {
            if (alignment.Axis != null && alignment.Axis.H != null)
            {

                foreach (var item in alignment.Axis.H)
                {
                    if (!TryGetInternalStation(item.station, alignment, out double stCh))
                    {
                        stCh = double.NaN;
                    }
                    yield return new CTrasseVerticalItem(item.station, stCh, refersToChainage: false, item.hoehe, item.radius);
                }
            }

            if (alignment.Chainage != null && alignment.Chainage.H != null)
            {

                foreach (var item in alignment.Chainage.H)
                {
                    if (!TryGetLocalStation(item.station, alignment, out double stGl))
                    {
                        stGl = double.NaN;
                    }
                    yield return new CTrasseVerticalItem(stGl, item.station, refersToChainage: true, item.hoehe, item.radius);
                }
            }
        }

        /// <summary>
        /// Tries the exact station first, then plus and minus StationTolerance with the result
        /// taken unchanged, then plus and minus StationExtrapolationDelta with the result shifted
        /// back. Example: if 1000 fails but 1000.01 maps to 1200.01, the answer is 1200.00. The
        /// first success wins, so the plus side is preferred when both sides would work.
        /// </summary>
        private static bool TryGetLocalStation(double internalStation, IAlignment alignment, out double localStation)
        {
            if (TryGetLocalStationExact(internalStation, alignment, out localStation) ||
                TryGetLocalStationExact(internalStation + StationTolerance, alignment, out localStation) ||
                TryGetLocalStationExact(internalStation - StationTolerance, alignment, out localStation))
            {
                return true;
            }

            if (TryGetLocalStationExact(internalStation + StationExtrapolationDelta, alignment, out localStation))
            {
                localStation -= StationExtrapolationDelta;
                return true;
            }

            if (TryGetLocalStationExact(internalStation - StationExtrapolationDelta, alignment, out localStation))
            {
                localStation += StationExtrapolationDelta;
                return true;
            }

            return false;
        }

        /// <summary>
        /// NaN signals failure in both directions: a NaN input is never passed to the alignment,
        /// and a NaN from InternalToLocalChainage counts as no mapping.
        /// </summary>
        private static bool TryGetLocalStationExact(double internalStation, IAlignment alignment, out double localStation)
        {
            if (double.IsNaN(internalStation))
            {
                localStation = double.NaN;
                return false;
            }

            localStation = alignment.InternalToLocalChainage(internalStation);
            return !double.IsNaN(localStation);
        }

        /// <summary>
        /// Uses the same retry sequence as TryGetLocalStation, in the local-to-internal direction.
        /// </summary>
        private static bool TryGetInternalStation(double localStation, IAlignment alignment, out double internalStation)
        {
            if (TryGetInternalStationExact(localStation, alignment, out internalStation) ||
                TryGetInternalStationExact(localStation + StationTolerance, alignment, out internalStation) ||
                TryGetInternalStationExact(localStation - StationTolerance, alignment, out internalStation))
            {
                return true;
            }

            if (TryGetInternalStationExact(localStation + StationExtrapolationDelta, alignment, out internalStation))
            {
                internalStation -= StationExtrapolationDelta;
                return true;
            }

            if (TryGetInternalStationExact(localStation - StationExtrapolationDelta, alignment, out internalStation))
            {
                internalStation += StationExtrapolationDelta;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false without calling LocalToInternalChainage when the input is NaN, so unmapped
        /// stations pass through as NaN.
        /// </summary>
        private static bool TryGetInternalStationExact(double localStation, IAlignment alignment, out double internalStation)
        {
            if (double.IsNaN(localStation))
            {
                internalStation = double.NaN;
                return false;
            }

            internalStation = alignment.LocalToInternalChainage(localStation);
            return !double.IsNaN(internalStation);
        }
    }
}
