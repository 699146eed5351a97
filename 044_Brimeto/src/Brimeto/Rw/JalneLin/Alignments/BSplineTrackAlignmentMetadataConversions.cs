/*
 * Turns an alignment's axis and chainage layers into track metadata: main points, horizontal
 * elements, gradient points and vertical curves, cant and gauge widening ramps, and precamber
 * spans. Stations stored on the axis layer are used directly as local chainages. Stations stored
 * on the chainage layer go through TryProjectChainage first, which retries with small offsets
 * before giving up. Vertical elements are built from the merged, sorted gradient points and then
 * linked in order. Most public methods are lazy iterators, so null checks and exceptions run only
 * when the result is enumerated, not when the method is called.
 */
using JalneLin.Mainpoints;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.JalneLin.Interfaces;
using Brimeto.Rw.JalneLin.Mainpoints;
using SurvComCE;
using SurvComCE.Berechnung;
using static SurvComCE.Berechnung.CTrasse;

namespace Brimeto.Rw.JalneLin.Alignments {
	/// <summary>
	/// Helpers for mapping legacy <see cref="BSplineTrackAlignment"/> data (SurvComGlobal / SurvComCE) into <see cref="Brimeto.Rw.Core.Track.Metadata"/> types.
	/// </summary>
	/// <remarks>
	/// Values of the axis layer are used with their stations as local chainages, while stations of the chainage
	/// layer are projected onto the axis first.
	/// </remarks>
	internal static class BSplineTrackAlignmentMetadataConversions {
		/// <summary>
		/// Converts all main points (MpGen output) of the mainpoint system into <see cref="TrackMainPoint"/>s.
		/// </summary>
		public static IEnumerable<TrackMainPoint> GetTrackMainPoints(this IAlignment alignment, VerticalCurveType verticalCurveType) {
			// Each main point's class and type are mapped through the private Convert overloads.
			// An unmapped class throws ArgumentOutOfRangeException partway through enumeration.
			foreach (MainpointElement mainPoint in MainPointGenerator2.GetAllMainPoints(alignment, verticalCurveType)) {
				TrackMainPointClass trackMainPointClass = Convert(mainPoint.MainpointClass);
				TrackMainPointType trackMainPointType = Convert(mainPoint.MainpointType);

				// The point is positioned at the generator's ChainageGeom value.
				yield return new TrackMainPoint(mainPoint.ChainageGeom, trackMainPointClass, trackMainPointType);
			}
		}

		/// <summary>
		/// Converts the horizontal alignment (axis <c>K</c>) into <see cref="HorizontalTrackElement"/>s.
		/// </summary>
		public static IEnumerable<HorizontalTrackElement> GetHorizontalTrackElements(this IAlignment alignment) {
			return alignment.GetHorizontalTrackElements(true);
		}

		/// <summary>
		/// The axis flag chooses which layer's K list is read. A null alignment or a null list
		/// yields an empty sequence rather than throwing.
		/// </summary>
		internal static IEnumerable<HorizontalTrackElement> GetHorizontalTrackElements(this IAlignment alignment, bool axis) {
			if (alignment == null) {
				yield break;
			}

			List<ELEMENT_KURVE> trasse = axis ? alignment.Axis.K : alignment.Chainage.K;

			if (trasse == null) {
				yield break;
			}

			foreach (ELEMENT_KURVE el in trasse) {
				double start = el.station;
				// The numeric code in art is cast straight to the enum, so both sides must use the
				// same numbering.
				HorizontalTrackElementType type = (HorizontalTrackElementType)el.art;
				switch (type) {
					case HorizontalTrackElementType.StationEquationDirectionChange:
						// A direction-change element is built from a start and a length rather
						// than from a start and an end. The stored length is divided by the metre
						// conversion factor before it is passed on.
						double length = el.laenge / UnitExtensions.ConversionFactor(Brimeto.Rw.Core.Units.Unit.METRE);
						yield return new HorizontalDirectionChangeElement(start, length);
						break;

					case HorizontalTrackElementType.StationEquation:
						// This throws for whichever layer is being read. Elements yielded before
						// it have already reached the consumer.
						throw new InvalidDataException("station equation is invalid on the _axis_");

					case HorizontalTrackElementType.Undefined:
						// Undefined entries are skipped and produce no element.
						break;

					default:
						// The end is the station plus the length. For example, station 100 with
						// length 50 gives an element from 100 to 150, carrying both radii
						// unchanged.
						double end = el.station + el.laenge;
						yield return new HorizontalTrackElement(start, end, type, el.radius1, el.radius2);
						break;
				}
			}
		}

		/// <summary>
		/// Converts track gradient intersection points from axis ELEMENT_HOEHE (station key = local chainage)
		/// and chainage ELEMENT_HOEHE (station key = chainage, projected onto the axis).
		/// </summary>
		public static IEnumerable<VerticalIntersectionPoint> GetTrackGradientPoints(this IAlignment alignment) {
			// Points from both layers are collected into one list and sorted only at the end.
			// Alignment itself is not null-checked here, and H is read without a null check
			// whenever its layer exists.
			List<VerticalIntersectionPoint> points = new List<VerticalIntersectionPoint>();

			if (alignment.Axis != null) {
				foreach (ELEMENT_HOEHE el in alignment.Axis.H) {
					points.Add(new VerticalIntersectionPoint(el.station, el.radius, el.hoehe));
				}
			}

			if (alignment.Chainage != null) {
				List<ELEMENT_HOEHE> trasse = alignment.Chainage.H;
				bool isFirst = true;
				// Starting at Count means that if no element ever projects, the trailing check
				// below is false and nothing is extrapolated.
				int lastProjected = trasse.Count;

				for (int i = 0; i < trasse.Count; i++) {
					ELEMENT_HOEHE el = trasse[i];
					if (TryProjectChainage(el.station, alignment, out double elLocal)) {
						// This handles the first element that projects after one or more that did
						// not. The element just before it is placed backwards by the chainage
						// span. For example, prev at 1000 and el at 1200 projected to local 50
						// puts prev at -150.
						if (isFirst && i > 0) {
							ELEMENT_HOEHE prev = trasse[i - 1];
							points.Add(ExtrapolateFirst(prev, el, elLocal));
						}

						isFirst = false;
						points.Add(new VerticalIntersectionPoint(elLocal, el.radius, el.hoehe));
						// This keeps the index of the last element that projected. Later failures
						// do not reset it.
						lastProjected = i;
					}
				}

				// If an element follows the last projected one, that following element is placed
				// forward by its span. For example, el at 2000 projected to 900 with next at 2300
				// adds a point at 1200. The projection is repeated here because elLocal from the
				// loop is out of scope.
				if (lastProjected + 1 < trasse.Count) {
					ELEMENT_HOEHE el = trasse[lastProjected];
					if (TryProjectChainage(el.station, alignment, out double elLocal)) {
						points.Add(ExtrapolateLast(el, elLocal, trasse[lastProjected + 1]));
					}
				}
			}

			// OrderBy is a stable sort. Points with equal chainage keep insertion order, with axis
			// points before chainage points.
			return points.OrderBy(o => o.LocalChainage);
		}

		/// <summary>
		/// Only the chainage is synthesised. Radius and elevation are copied from prev, assuming
		/// the global span carries over unchanged to local chainage.
		/// </summary>
		private static VerticalIntersectionPoint ExtrapolateFirst(ELEMENT_HOEHE prev, ELEMENT_HOEHE el, double elLocal) {
			double span = el.station - prev.station;
			return new VerticalIntersectionPoint(elLocal - span, prev.radius, prev.hoehe);
		}

		private static VerticalIntersectionPoint ExtrapolateLast(ELEMENT_HOEHE el, double elLocal, ELEMENT_HOEHE next) {
			double span = next.station - el.station;
			return new VerticalIntersectionPoint(elLocal + span, next.radius, next.hoehe);
		}

		/// <summary>
		/// Converts the vertical alignment (gradient points) into <see cref="VerticalTrackElement"/>s.
		/// </summary>
		/// <param name="verticalCurveType">Circular or parabolic vertical curves.</param>
		public static List<VerticalTrackElement> GetVerticalTrackElements(this IAlignment alignment, VerticalCurveType verticalCurveType) {
			// Consecutive sorted gradient points are paired, and each pair becomes one vertical
			// element.
			VerticalIntersectionPoint previous = null;
			List<VerticalTrackElement> list = new List<VerticalTrackElement>();

			foreach (VerticalIntersectionPoint point in alignment.GetTrackGradientPoints()) {
				if (previous != null) {
					double start = previous.LocalChainage;
					double end = point.LocalChainage;

					// Pairs with a zero or negative length are skipped. For example, an axis point
					// and a chainage point at the same chainage produce no element.
					if (end > start) {
						double h1 = previous.VirtualElevation;
						double h2 = point.VirtualElevation;

						double r1 = previous.Radius;
						double r2 = point.Radius;
						VerticalTrackElement vte = new VerticalTrackElement(start, h1, r1, end, h2, r2, verticalCurveType.Convert());
						list.Add(vte);
					}
				}

				// Previous advances even when a pair was skipped, so the next element starts at
				// the later of two coincident points.
				previous = point;
			}

			// Each element is connected to its successor only after the whole list is built, so
			// every element exists before any link is made.
			for (int i = 1; i < list.Count; i++) {
				list[i - 1].ConnectTo(list[i]);
			}

			return list;
		}

		/// <summary>
		/// Converts cant elements (<c>ELEMENT_UEBER</c>) into <see cref="CantTrackElement"/>s.
		/// </summary>
		public static IEnumerable<CantTrackElement> GetCantTrackElements(this IAlignment alignment) {
			// Axis elements are yielded before chainage elements, and the combined sequence is not
			// sorted.
			if (alignment.Axis != null) {
				foreach (CantTrackElement element in GetCantTrackElements(alignment.Axis.U, projectionToLocalChainage: false, alignment)) {
					yield return element;
				}
			}

			if (alignment.Chainage != null) {
				foreach (CantTrackElement element in GetCantTrackElements(alignment.Chainage.U, projectionToLocalChainage: true, alignment)) {
					yield return element;
				}
			}
		}

		/// <summary>
		/// Consecutive entries are paired. Each ramp runs from one entry's station to the next
		/// entry's station, takes its ramp type from the starting entry, and carries cant values
		/// from both ends. So n entries give at most n-1 elements, and a single entry yields
		/// nothing.
		/// </summary>
		private static IEnumerable<CantTrackElement> GetCantTrackElements(IList<ELEMENT_UEBER> elements, bool projectionToLocalChainage, IAlignment alignment) {
			if (elements == null) {
				yield break;
			}

			int count = elements.Count;
			if (count == 0) {
				yield break;
			}

			ELEMENT_UEBER el = elements[0];
			for (int i = 1; i < count; i++) {
				double ueber1 = el.ueber1, ueber2 = el.ueber2;
				ELEMENT_UEBER next = elements[i];
				double nextUeber1 = next.ueber1, nextUeber2 = next.ueber2;

				CantTrackElementRampType type = (CantTrackElementRampType)el.art;

				if (!projectionToLocalChainage) {
					double start = el.station;
					double end = next.station;
					yield return new CantTrackElement(start, end, ueber1, ueber2, type, nextUeber1, nextUeber2);
				} else if (TryProjectChainage(el.station, alignment, out double start) &&
					TryProjectChainage(next.station, alignment, out double end)) {
					yield return new CantTrackElement(start, end, ueber1, ueber2, type, nextUeber1, nextUeber2);
				}

				el = next;
			}
		}

		/// <summary>
		/// Converts gauge-extension elements (<c>ELEMENT_AW</c>) into <see cref="GaugeExtensionElement"/>s.
		/// </summary>
		public static IEnumerable<GaugeExtensionElement> GetGaugeExtensionElements(this IAlignment alignment) {
			if (alignment.Axis != null) {
				foreach (GaugeExtensionElement element in GetGaugeExtensionElements(alignment.Axis.A, projectionToLocalChainage: false, alignment)) {
					yield return element;
				}
			}

			if (alignment.Chainage != null) {
				foreach (GaugeExtensionElement element in GetGaugeExtensionElements(alignment.Chainage.A, projectionToLocalChainage: true, alignment)) {
					yield return element;
				}
			}
		}

		/// <summary>
		/// This uses the same pairing as the cant ramps: n entries give at most n-1 elements, each
		/// with left and right widening at both ends.
		/// </summary>
		private static IEnumerable<GaugeExtensionElement> GetGaugeExtensionElements(IList<ELEMENT_AW> elements, bool projectionToLocalChainage, IAlignment alignment) {
			if (elements == null) {
				yield break;
			}

			int count = elements.Count;
			if (count == 0) {
				yield break;
			}

			ELEMENT_AW el = elements[0];
			for (int i = 1; i < count; i++) {
				double aw1l = el.Awlinks, aw1r = el.Awrechts;
				ELEMENT_AW next = elements[i];
				double aw2l = next.Awlinks, aw2r = next.Awrechts;

				if (!projectionToLocalChainage) {
					double start = el.station;
					double end = next.station;
					yield return new GaugeExtensionElement(start, end, aw1l, aw1r, aw2l, aw2r);
				} else if (TryProjectChainage(el.station, alignment, out double start) &&
					TryProjectChainage(next.station, alignment, out double end)) {
					yield return new GaugeExtensionElement(start, end, aw1l, aw1r, aw2l, aw2r);
				}

				// Each entry ends one element and starts the next, so adjacent elements share a
				// station.
				el = next;
			}
		}

		/// <summary>
		/// Converts precamber elements into <see cref="PrecamberElement"/>s.
		/// </summary>
		public static IEnumerable<PrecamberElement> GetPrecamberElements(this IAlignment alignment) {
			// Each record becomes a span centred on its chainage, with half the length on either
			// side. For example, chainage 500 and length 40 give 480 to 520 with the midspan
			// value. Precamber is enumerated without a null check.
			foreach (IPrecamberRecord record in alignment.Precamber) {
				double eval = record.Chainage;
				double hl = record.Length / 2;
				double bcstart = eval - hl;
				double bcend = eval + hl;
				double pc = record.Midspan;

				yield return new PrecamberElement(bcstart, bcend, pc);
			}
		}

		/// <remarks>
		/// Tries the exact station first, then neighbours at ±0.5 mm, then at ±1 cm (where the offset is taken
		/// back out of the result).
		/// </remarks>
		private static bool TryProjectChainage(double global, IAlignment alignment, out double localChainage) {
			// Tries run in a fixed order, and the first success wins: the exact station, then +0.5
			// mm, -0.5 mm, +1 cm and -1 cm.
			if (TryProjectChainageExact(global, alignment, out localChainage)) {
				return true;
			}

			// Results from the ±0.5 mm tries are returned without removing the offset.
			if (TryProjectChainageExact(global + 0.0005, alignment, out localChainage)) {
				return true;
			}

			if (TryProjectChainageExact(global - 0.0005, alignment, out localChainage)) {
				return true;
			}

			if (TryProjectChainageExact(global + 0.01, alignment, out localChainage)) {
				// The offset is taken back out, assuming local chainage changes one-to-one with
				// global near this point. For example, if 1000.01 projects to 250.01, the result
				// is 250.00.
				localChainage -= 0.01;
				return true;
			}

			// The mirror case adds the offset back for a station tried 1 cm low.
			if (TryProjectChainageExact(global - 0.01, alignment, out localChainage)) {
				localChainage += 0.01;
				return true;
			}

			// Callers treat false as "skip this station", so nothing is thrown for stations that
			// cannot be projected.
			return false;
		}

		/// <summary>
		/// Projection needs both layers. If either is missing, the result is NaN and false.
		/// </summary>
		private static bool TryProjectChainageExact(double global, IAlignment alignment, out double localChainage) {
			CTrasse axis = alignment.Axis;
			CTrasse chainage = alignment.Chainage;

			if (axis == null || chainage == null) {
				localChainage = double.NaN;
				return false;
			}

			try {
				// NEAREST mode is used with a zero second argument. Any exception, NaN or infinite
				// result counts as a failed projection.
				localChainage = CTrasse.ChanaigeStationToGeomStation(axis, chainage, global, 0.0, CALC_STATION_MODE.NEAREST);
				return !double.IsNaN(localChainage) && !double.IsInfinity(localChainage);
			} catch (Exception) {
				localChainage = double.NaN;
				return false;
			}
		}

		/// <summary>
		/// Listed values are mapped by meaning. Any other value is cast numerically, so it relies
		/// on both enums sharing that number.
		/// </summary>
		private static TrackMainPointType Convert(MainpointType mpMainpointType) {
			switch (mpMainpointType) {
				case MainpointType.UNBEKANNT:   return TrackMainPointType.UNKNOWN;
				case MainpointType.UEENDE:      return TrackMainPointType.TRANSITION_END;
				case MainpointType.UEBEGINN:    return TrackMainPointType.TRANSITION_START;
				case MainpointType.GRADENDE:    return TrackMainPointType.TRACK_GRADIENT_END;
				case MainpointType.GRADBEGINN:  return TrackMainPointType.TRACK_GRADIENT_START;
				case MainpointType.ACHSENDE:    return TrackMainPointType.ALIGNMENT_END;
				case MainpointType.ACHSBEGINN:  return TrackMainPointType.ALIGNMENT_START;
				case MainpointType.NONE:        return TrackMainPointType.NONE;
				case MainpointType.BA:          return TrackMainPointType.CIRCULAR_CURVE_INITIAL_TRANSITION_CURVE_START;
				case MainpointType.BE:          return TrackMainPointType.CIRCULAR_CURVE_INITIAL_TRANSITION_CURVE_END;
				case MainpointType.UA:          return TrackMainPointType.TRANSITION_CURVE_START;
				case MainpointType.UE:          return TrackMainPointType.TRANSITION_CURVE_END;
				case MainpointType.UAB:         return TrackMainPointType.TRANSITION_CURVE_START_BACK_TANGENT;
				case MainpointType.UEB:         return TrackMainPointType.TRANSITION_CURVE_END_FORWARD_TANGENT;
				case MainpointType.RP:          return TrackMainPointType.CIRCULAR_CURVE_CENTRE;
				case MainpointType.KS:          return TrackMainPointType.COMPOUND_CURVES_BACK_TO_BACK;
				case MainpointType.UAS:         return TrackMainPointType.COMPOUND_CURVES_REVERSE_CURVE_START;
				case MainpointType.UES:         return TrackMainPointType.COMPOUND_CURVES_REVERSE_CURVE_END;
				case MainpointType.UAC:         return TrackMainPointType.COMPOUND_TRANSITIONS1_OR_CIRCULAR_1_START;
				case MainpointType.UEC:         return TrackMainPointType.COMPOUND_TRANSITIONS1_OR_CIRCULAR_2_END;
				case MainpointType.BW:          return TrackMainPointType.STRAIGHT_CURVE_TRANSITION_START;
				case MainpointType.AA:          return TrackMainPointType.CIRCULAR_START;
				case MainpointType.AE:          return TrackMainPointType.CIRCULAR_END;
				case MainpointType.NW:          return TrackMainPointType.CURVE_TRANSITION_START_END;
				case MainpointType.RA:          return TrackMainPointType.CURVE_TRANSITION_CIRCULAR_START;
				case MainpointType.RE:          return TrackMainPointType.CURVE_TRANSITION_CIRCULAR_END;
				case MainpointType.RAB:         return TrackMainPointType.CURVE_TRANSITION_CIRCULAR_BACK_TANGENT;
				case MainpointType.REB:         return TrackMainPointType.CURVE_TRANSITION_CIRCULAR_FORWARD_TANGENT;
				case MainpointType.UAss:        return TrackMainPointType.COMPOUND_TRANSITIONS_1_2;
				case MainpointType.UEss:        return TrackMainPointType.COMPOUND_TRANSITIONS_2_1;
				case MainpointType.RAss:        return TrackMainPointType.COMPOUND_CIRCULAR_1_2;
				case MainpointType.REss:        return TrackMainPointType.COMPOUND_CIRCULAR_2_1;
				case MainpointType.UAs:         return TrackMainPointType.COMPOUND_TRANSITION_BEFORE_CIRCULAR;
				case MainpointType.UEs:         return TrackMainPointType.COMPOUND_CIRCULAR_BEFORE_TRANSITION;
				case MainpointType.RAs:         return TrackMainPointType.COMPOUND_CIRCULAR_1;
				case MainpointType.REs:         return TrackMainPointType.COMPOUND_CIRCULAR_2;
				case MainpointType.UAwb:        return TrackMainPointType.CIRCULAR_CURVE_FINAL_TRANSITION_CURVE_START;
				case MainpointType.UEwb:        return TrackMainPointType.CIRCULAR_CURVE_FINAL_TRANSITION_CURVE_END;
				case MainpointType.RAwb:        return TrackMainPointType.CIRCULAR_CURVE_FINAL_CIRCULAR_CURVE_START;
				case MainpointType.REwb:        return TrackMainPointType.CIRCULAR_CURVE_FINAL_CIRCULAR_CURVE_END;
				case MainpointType.UAbs:        return TrackMainPointType.BACK_TO_BACK_TRANSITION_TRANSITION;
				case MainpointType.UEbs:        return TrackMainPointType.BACK_TO_BACK_TRANSITION_TRANSITION_2;
				case MainpointType.RAbs:        return TrackMainPointType.BACK_TO_BACK_CIRCULAR_CIRCULAR;
				case MainpointType.REbs:        return TrackMainPointType.BACK_TO_BACK_CIRCULAR_CIRCULAR_2;
				case MainpointType.RAsins:      return TrackMainPointType.REVERSE_CIRCULAR_CIRCULAR_SHORT2;
				case MainpointType.REsins:      return TrackMainPointType.REVERSE_CIRCULAR_CIRCULAR_SHORT2_2;
				case MainpointType.RAcoss:      return TrackMainPointType.REVERSE_CIRCULAR2_2;
				case MainpointType.REcoss:      return TrackMainPointType.REVERSE_CIRCULAR2_2_2;
				case MainpointType.NWoA:        return TrackMainPointType.CIRCULAR_CURVE_TRANSITION_START_END;
				case MainpointType.BasisW:      return TrackMainPointType.CIRCULAR_CURVE_ORIGINAL_TRANSITION_START;
				case MainpointType.Schere:      return TrackMainPointType.CORE;
				case MainpointType.UAcp:        return TrackMainPointType.COMPOUND_TRANSITION_1_START;
				case MainpointType.UEcp:        return TrackMainPointType.COMPOUND_TRANSITION_1_END;
				case MainpointType.UAwc:        return TrackMainPointType.COMPOUND_TRANSITION_2_START;
				case MainpointType.UEwc:        return TrackMainPointType.COMPOUND_TRANSITION_2_END;

				default:
					return (TrackMainPointType)mpMainpointType;
			}
		}

		/// <summary>
		/// Only the horizontal, vertical and cant classes are accepted. Any other value throws,
		/// which stops enumeration in GetTrackMainPoints.
		/// </summary>
		private static TrackMainPointClass Convert(MainpointClass mpMainpointClass) {
			switch (mpMainpointClass) {
				case MainpointClass.Horizontal:  return TrackMainPointClass.HORIZONTAL;
				case MainpointClass.Vertical:    return TrackMainPointClass.VERTICAL;
				case MainpointClass.Cant:        return TrackMainPointClass.CANT;

				default:
					throw new ArgumentOutOfRangeException(nameof(mpMainpointClass), mpMainpointClass.ToString());
			}
		}
	}
}
