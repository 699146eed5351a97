/*
 * Cuts a track alignment into stretches that each have a single curve direction and a single cant
 * side, so reference rails can be chosen per stretch. EnumerateCurvesOnly groups the horizontal
 * elements by curve direction, and EnumerateCantedSidesOnly groups the cant records by canted
 * side. EnumerateAll then merges both lists into their intersections. Stretches that still mix
 * sides, S-curves or cant cross-over ramps, are split in place at a station from
 * ReferenceRailCalculator before they are merged. Instances are immutable and hold only the two
 * sides and a local station range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.JalneLin.Alignments.ReferenceRails;
using Brimeto.Rw.JalneLin.Interfaces;
using SurvComCE.Berechnung;

namespace JalneLin.Alignments.ReferenceRails {
	public sealed class CurvatureAndCantSegment {
		/// <summary>
		/// Set once by the constructor; splitting always builds new instances instead of changing
		/// these.
		/// </summary>
		private readonly CurvatureAndCantSegmentSide _curveDirection;
		private readonly CurvatureAndCantSegmentSide _cantedSide;
		private readonly double _localStationStart;
		private readonly double _localStationEnd;

		/// <summary>
		/// Iterates through all combinations of pure curvature segments and pure cant segments.
		/// </summary>
		/// <param name="alignment"></param>
		/// <returns></returns>
		public static IEnumerable<CurvatureAndCantSegment> EnumerateAll(IAlignment alignment) {
			// Being an iterator, none of this body runs until the first MoveNext, so the null
			// check and the NotSupportedException take effect during enumeration, not at the call.
			if (alignment == null)
				yield break;
			// Both lists are materialised because SplitSpecialSegment inserts into them while the
			// merge below indexes them.
			var curves = EnumerateCurvesOnly(alignment).ToList();
			var cantSides = EnumerateCantedSidesOnly(alignment).ToList();
			if (alignment.CantRef2Chainage)
				throw new NotSupportedException("cant refers to chainage; not supported!");
			int k = 0, u = 0;
			while (k < curves.Count && u < cantSides.Count && curves[k].LocalStationEnd <= cantSides[u].LocalStationStart)
				k++;// hop over curve elements that are entirely before the first cant segment
			while (u < cantSides.Count && k < curves.Count && cantSides[u].LocalStationEnd <= curves[k].LocalStationStart)
				u++;// hop over cant segments that are entirely before the first curve element
			// Each output runs from the later of the two current starts to the earlier of the two
			// ends, and whichever side ended advances. Example: curves [0,100 Right], [100,300
			// Left] and cants [0,150 Right], [150,300 None] give [0,100 Right/Right], [100,150
			// Left/Right] and [150,300 Left/None].
			while (k < curves.Count && u < cantSides.Count)// loop through the two collections in parallel
			{
				CurvatureAndCantSegment thisCurve = curves[k], thisCant = cantSides[u];
				CurvatureAndCantSegmentSide curveDirection = thisCurve.CurveDirection, cantedSide = thisCant.CantedSide;
				if (curveDirection.IsSpecialCase() || cantedSide.IsSpecialCase()) {
					// catch the condition that may arise from s-curves and/or x-ramps
					// we need to hand off to the reference rail calculator, so that it
					// tells us where the curve inflection and/or the cant turning point
					// is; then we split the segment up there, adjust the variables
					// as needed, and move along
					// since we may split a segment more than once, we must recompute the neighbouring segment types
					SplitSpecialSegment(curves, cantSides, k, u, alignment);
					// After a split the first half sits at the same index, so the current entries
					// are read again.
					thisCurve = curves[k];
					thisCant = cantSides[u];
					curveDirection = thisCurve.CurveDirection;
					cantedSide = thisCant.CantedSide;
				}

				// Starts and ends count as equal within 0.001; on a tie the curve's start is used.
				var hasSameStart = Math.Abs(thisCurve.LocalStationStart - thisCant.LocalStationStart) < 0.001;
				var hasSameEnd = Math.Abs(thisCurve.LocalStationEnd - thisCant.LocalStationEnd) < 0.001;
				var startStation = hasSameStart || thisCurve.LocalStationStart > thisCant.LocalStationStart
					? thisCurve.LocalStationStart
					: thisCant.LocalStationStart;
				if (hasSameEnd) {
					// both segments end at the same location - advance both at the same time
					yield return new CurvatureAndCantSegment(startStation, thisCurve.LocalStationEnd, curveDirection,
						cantedSide);
					k++;
					u++;
				}
				else if (thisCurve.LocalStationEnd < thisCant.LocalStationEnd) {
					// the curve segment stops first - the cant segment has to extend into following curve segment(s)
					yield return new CurvatureAndCantSegment(startStation, thisCurve.LocalStationEnd, curveDirection,
						cantedSide);
					k++;
				}
				else {
					// the cant segment stops first - the curve segment has to extend into following cant segment(s)
					yield return new CurvatureAndCantSegment(startStation, thisCant.LocalStationEnd, curveDirection,
						cantedSide);
					u++;
				}
			}
		}

		/// <summary>
		/// Enumerates all curvatures in the alignment.
		/// </summary>
		/// <param name="alignment"></param>
		/// <returns></returns>
		private static IEnumerable<CurvatureAndCantSegment> EnumerateCurvesOnly(IAlignment alignment) {
			// The element list must hold at least one element, since list[0] is read directly.
			// Later elements with non-positive length or of type Reverse are passed over and never
			// become prev.
			var list = alignment.Axis.K;
			CurvatureAndCantSegmentSide curDirection;
			double start;
			var prev = list[0];
			start = prev.station;
			curDirection = GetCurveDirection(prev);
			for (var i = 1; i < list.Count; i++) {
				var next = list[i];
				var artInvalid = ((Brimeto.Rw.Core.Track.Metadata.IntervalData.HorizontalTrackElementType)next.art) == HorizontalTrackElementType.Reverse;
				if (next.laenge <= 0.0 || artInvalid)
					continue;
				var nextDirection = GetCurveDirection(next);
				// A new segment starts at the station of the first element whose direction
				// differs, so a run of elements with equal direction yields one segment.
				if (nextDirection != curDirection)
        {
					yield return new CurvatureAndCantSegment(start, next.station, curDirection,
						CurvatureAndCantSegmentSide.None // this part of the tuple is useless
					);
					start = next.station;
					curDirection = nextDirection;
				}

				prev = next;
			}

			// output the last segment
			var end = prev.station + prev.laenge;
			// The last segment ends at the end of the last kept element, its station plus laenge.
			if (start < end)
				yield return new CurvatureAndCantSegment(start, end, curDirection, CurvatureAndCantSegmentSide.None);
		}

		/// <summary>
		/// Non-negative radii map to Right and non-positive radii to Left, so a zero at one end
		/// keeps the other end's side: 0 and 500 give Right. Mixed signs give a special case: r1 =
		/// 800, r2 = -600 yields RightToLeft.
		/// </summary>
		private static CurvatureAndCantSegmentSide GetCurveDirection(CTrasse.ELEMENT_KURVE k) {
			var r1 = k.radius1;
			var r2 = k.radius2;
			if (r1.Equals(0.0) && r2.Equals(0.0))
				return CurvatureAndCantSegmentSide.None;
			if (r1 >= 0.0 && r2 >= 0.0)
				return CurvatureAndCantSegmentSide.Right;
			if (r1 <= 0.0 && r2 <= 0.0)
				return CurvatureAndCantSegmentSide.Left;
			return r1 > r2 ? CurvatureAndCantSegmentSide.RightToLeft : CurvatureAndCantSegmentSide.LeftToRight;
		}

		/// <summary>
		/// Enumerates all cants in the alignment.
		/// </summary>
		/// <param name="alignment"></param>
		/// <returns></returns>
		private static IEnumerable<CurvatureAndCantSegment> EnumerateCantedSidesOnly(IAlignment alignment) {
			// Segment boundaries are record stations, and the last segment ends at the last
			// record's station. Records come from Chainage.U when CantRef2Chainage is set,
			// otherwise from Axis.U.
			var bCantRef2Chainage = alignment.CantRef2Chainage;
			var list = bCantRef2Chainage ? alignment.Chainage.U : alignment.Axis.U;
			var prev = list[0];
			var start = prev.station;
			var prevSide = GetCantedSide(prev);
			for (var i = 1; i < list.Count; i++) {
				var next = list[i];
				var nextSide = GetCantedSide(next);
				// A direct Left/Right swap between neighbouring records is a cross-over ramp. The
				// stretch up to the earlier record is flushed first, then the span between the two
				// records is yielded as LeftToRight or RightToLeft for later splitting.
				if (prevSide == CurvatureAndCantSegmentSide.Left && nextSide == CurvatureAndCantSegmentSide.Right ||
					(prevSide == CurvatureAndCantSegmentSide.Right && nextSide == CurvatureAndCantSegmentSide.Left)) {
					// It's an x-ramp, which we're taught to treat as a little segment each in the opposite direction

					// Firstly flush the existing segment out
					if (start < prev.station) {
						yield return new CurvatureAndCantSegment(start, prev.station, CurvatureAndCantSegmentSide.None, prevSide);
						start = prev.station;
					}

					// Secondly identify the segment that's neutral
					var neutralSegmentCantSide = prevSide == CurvatureAndCantSegmentSide.Left
						? CurvatureAndCantSegmentSide.LeftToRight
						: CurvatureAndCantSegmentSide.RightToLeft;
					// and yield it
					yield return new CurvatureAndCantSegment(start, next.station, CurvatureAndCantSegmentSide.None,
						neutralSegmentCantSide);

					prevSide = nextSide;
					start = next.station;
				}
				else if (prevSide != nextSide) {
					// A ramp into or out of cant counts toward the canted side: when leaving None
					// the boundary is the earlier record, otherwise it is the later one. Example:
					// records at 0 and 50 with no cant and at 100 canted Left give [0,50 None] and
					// a Left segment from 50.
					var station = prevSide == CurvatureAndCantSegmentSide.None ? prev.station : next.station;
					// The comparison is exact; a zero-length piece is not yielded.
					if (!start.Equals(station)) {
						yield return new CurvatureAndCantSegment(start, station, CurvatureAndCantSegmentSide.None,
							prevSide);
						start = station;
					}

					prevSide = nextSide;
				}

				prev = next;
			}

			// output the last segment
			if (!start.Equals(prev.station))
				yield return new CurvatureAndCantSegment(start, prev.station, CurvatureAndCantSegmentSide.None, prevSide);
		}

		/// <summary>
		/// Gets
		/// <see cref="CurvatureAndCantSegmentSide.Left" />,
		/// <see cref="CurvatureAndCantSegmentSide.Right" />, or
		/// <see cref="CurvatureAndCantSegmentSide.None" />
		/// depending on side and magnitude of the cant.
		/// </summary>
		/// <param name="el"></param>
		/// <returns></returns>
		private static CurvatureAndCantSegmentSide GetCantedSide(CTrasse.ELEMENT_UEBER el) {
			// ueber1 greater gives Left and ueber2 greater gives Right; equal values, including
			// both zero, give None.
			var c1 = el.ueber1;
			var c2 = el.ueber2;
			if (c1 > c2)
				return CurvatureAndCantSegmentSide.Left;
			if (c2 > c1)
				return CurvatureAndCantSegmentSide.Right;
			else return CurvatureAndCantSegmentSide.None;
		}

		/// <summary>
		/// Splits a non-uniform segment into smaller segments as necessary.
		/// </summary>
		/// <param name="ks"></param>
		/// <param name="us"></param>
		/// <param name="indexK"></param>
		/// <param name="indexU"></param>
		/// <param name="alignment"></param>
		private static void SplitSpecialSegment(List<CurvatureAndCantSegment> ks, List<CurvatureAndCantSegment> us,
			int indexK, int indexU, IAlignment alignment) {
			// The S-curve split is tried first when the curve is special. Otherwise, or when it
			// fails, the cross-over split is tried; if neither yields a station, the merge stops
			// with NotSupportedException.
			double stationBreakpoint;
			var curve = ks[indexK];
			var cant = us[indexU];
			if (curve.CurveDirection.IsSpecialCase() && TrySplitSCurve(curve, alignment, out stationBreakpoint))
				SplitSpecialSegment(ks, us, indexK, indexU, stationBreakpoint);
			else if (cant.CantedSide.IsSpecialCase() && TrySplitXRamp(cant, alignment, out stationBreakpoint))
				SplitSpecialSegment(ks, us, indexK, indexU, stationBreakpoint);
			else
				throw new NotSupportedException("failed to split s-curve / x-ramp");
		}

		/// <summary>
		/// Splits a special segment at the specified location
		/// </summary>
		/// <param name="ks"></param>
		/// <param name="us"></param>
		/// <param name="indexK"></param>
		/// <param name="indexU"></param>
		/// <param name="localStation"></param>
		private static void SplitSpecialSegment(List<CurvatureAndCantSegment> ks, List<CurvatureAndCantSegment> us,
			int indexK, int indexU, double localStation) {
			// Every special side among the two current entries is split at the same station, so
			// when both are special both are cut there. LeftToRight becomes Left then Right, and
			// RightToLeft becomes Right then Left.
			var curve = ks[indexK];
			var cant = us[indexU];
			if (curve.CurveDirection.IsSpecialCase()) {
				var s = curve.LocalStationStart;
				var e = curve.LocalStationEnd;
				var side1 = curve.CurveDirection == CurvatureAndCantSegmentSide.RightToLeft
					? CurvatureAndCantSegmentSide.Right
					: CurvatureAndCantSegmentSide.Left;
				var side2 = curve.CurveDirection == CurvatureAndCantSegmentSide.RightToLeft
					? CurvatureAndCantSegmentSide.Left
					: CurvatureAndCantSegmentSide.Right;

				var cs1 = new CurvatureAndCantSegment(s, localStation, side1, curve.CantedSide);
				var cs2 = new CurvatureAndCantSegment(localStation, e, side2, curve.CantedSide);

				// The second half replaces the entry and the first half is inserted before it; the
				// index is left on the first half and the list grows by one.
				ks[indexK] = cs2;
				ks.Insert(indexK, cs1);
			}

			if (cant.CantedSide.IsSpecialCase()) {
				var s = cant.LocalStationStart;
				var e = cant.LocalStationEnd;
				var side1 = cant.CantedSide == CurvatureAndCantSegmentSide.RightToLeft
					? CurvatureAndCantSegmentSide.Right
					: CurvatureAndCantSegmentSide.Left;
				var side2 = cant.CantedSide == CurvatureAndCantSegmentSide.RightToLeft
					? CurvatureAndCantSegmentSide.Left
					: CurvatureAndCantSegmentSide.Right;

				var cs1 = new CurvatureAndCantSegment(s, localStation, cant.CurveDirection, side1);
				var cs2 = new CurvatureAndCantSegment(localStation, e, cant.CurveDirection, side2);

				us[indexU] = cs2;
				us.Insert(indexU, cs1);
			}
		}

		/// <summary>
		/// Uses <see cref="ReferenceRailCalculator" /> to calculate the inflection point for an S-curve.
		/// </summary>
		/// <param name="curve"></param>
		/// <param name="alignment"></param>
		/// <param name="localStation"></param>
		/// <returns></returns>
		private static bool TrySplitSCurve(CurvatureAndCantSegment curve, IAlignment alignment, out double localStation) {
			// Curve segments begin at an element's station, so the exact match finds the element
			// where the direction changes. Any exception from the calculator, like a NaN result,
			// reports failure with NaN.
			var elemKurve = alignment.Axis.K.Find(f => f.station.Equals(curve.LocalStationStart));
			try {
				localStation = ReferenceRailCalculator.GetXRampLocalStation(elemKurve, alignment);
				return !double.IsNaN(localStation);
			}
			catch (Exception) {
				localStation = double.NaN;
				return false;
			}
		}

		/// <summary>
		/// Uses <see cref="ReferenceRailCalculator" /> to calculate where the cant of an X-ramp changes direction.
		/// </summary>
		/// <param name="cant"></param>
		/// <param name="alignment"></param>
		/// <param name="localStation"></param>
		/// <returns></returns>
		private static bool TrySplitXRamp(CurvatureAndCantSegment cant, IAlignment alignment, out double localStation) {
			if (alignment.CantRef2Chainage) {
				var ueber = alignment.Chainage.U;
				// The local station is converted to internal chainage and matched within 0.001,
				// while the axis branch compares local stations exactly. Exceptions are not caught
				// in this method.
				var station = alignment.LocalToInternalChainage(cant.LocalStationStart);
        var index = ueber.FindIndex(f => Math.Abs(f.station - station) < 0.001);
				localStation = ReferenceRailCalculator.GetXRampLocalStation(ueber, index, alignment, alignment.Axis.K);
			}
			else {
				var ueber = alignment.Axis.U;
				var index = ueber.FindIndex(f => f.station.Equals(cant.LocalStationStart));
				localStation = ReferenceRailCalculator.GetXRampLocalStation(ueber, index, alignment, alignment.Axis.K);
			}

			return !double.IsNaN(localStation);
		}

		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="localStationStart"></param>
		/// <param name="localStationEnd"></param>
		/// <param name="curveDirection"></param>
		/// <param name="cantedSide"></param>
		public CurvatureAndCantSegment(double localStationStart, double localStationEnd,
			CurvatureAndCantSegmentSide curveDirection, CurvatureAndCantSegmentSide cantedSide) {
			_curveDirection = curveDirection;
			_cantedSide = cantedSide;
			_localStationStart = localStationStart;
			_localStationEnd = localStationEnd;
		}

		public CurvatureAndCantSegmentSide CurveDirection => _curveDirection;

		public CurvatureAndCantSegmentSide CantedSide => _cantedSide;

		public double LocalStationStart => _localStationStart;

		public double LocalStationEnd => _localStationEnd;

		/// <summary>
		/// Overlap needs positive length: [0,100] and [100,200] share only station 100, so start
		/// equals end and the result is false. A null other also gives false.
		/// </summary>
		public bool Overlaps(CurvatureAndCantSegment other) {
			if (other == null)
				return false;
			var start = Math.Max(LocalStationStart, other.LocalStationStart);
			var end = Math.Min(LocalStationEnd, other.LocalStationEnd);
			return end > start;
		}

		/// <summary>
		/// Builds curve glyph, cant glyph, then start and end with three decimals in width 11,
		/// using the invariant culture. A Right curve with Right cant from 100 to 250.5 prints as
		/// "╭─&gt; ▁▂▃  [    100.000 :     250.500]". Values outside the cases print their enum
		/// name.
		/// </summary>
		public override string ToString() {
			var sb = new StringBuilder();
			switch (CurveDirection) {
				case CurvatureAndCantSegmentSide.Left:
					sb.Append("<─╮ ");
					break;
				case CurvatureAndCantSegmentSide.Right:
					sb.Append("╭─> ");
					break;
				case CurvatureAndCantSegmentSide.LeftToRight:
					sb.Append("╰─╮ ");
					break;
				case CurvatureAndCantSegmentSide.RightToLeft:
					sb.Append("╭─╯ ");
					break;
				case CurvatureAndCantSegmentSide.None:
					sb.Append(" │  ");
					break;
				default:
					sb.Append(CurveDirection);
					break;
			}

			switch (CantedSide) {
				case CurvatureAndCantSegmentSide.Left:
					sb.Append("▃▂▁  ");
					break;
				case CurvatureAndCantSegmentSide.Right:
					sb.Append("▁▂▃  ");
					break;
				case CurvatureAndCantSegmentSide.RightToLeft:
					sb.Append("▲ ▼  ");
					break;
				case CurvatureAndCantSegmentSide.LeftToRight:
					sb.Append("▼ ▲  ");
					break;
				case CurvatureAndCantSegmentSide.None:
					sb.Append("▁▁▁  ");
					break;
				default:
					sb.Append(CantedSide);
					break;
			}

			sb.AppendFormat(CultureInfo.InvariantCulture, "[{0,11:F3} : {1,11:F3}]", LocalStationStart, LocalStationEnd);
			return sb.ToString();
		}
	}
}
