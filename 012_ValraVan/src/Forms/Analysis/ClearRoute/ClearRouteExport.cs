/*
 * Prepares and writes a clearance-route survey file for one ClassSection. The constructor
 * completes the AnalysisParameterClearRoute in place. It derives DIST and the output file name,
 * fills an empty DATE from the scan name, and fills per-track radius, R and C values, VRA and rail
 * positions. EnumerateLines then emits header lines, per-track lines signed by track position, and
 * coordinate lines for rails, visible section objects and an optional stepping point. The lines
 * only read the parameter object, so they reflect what the constructor filled in.
 */
namespace ValraVan.Forms.Analysis.ClearRoute
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using ZalvaVia;
	using SiReferences;
	using Brimeto.Rw.Core.Track;

	internal class ClearRouteExport
	{
		/// <summary>
		/// ExportID entries index into this array to pick the letter written for each track.
		/// </summary>
		private readonly TrackId[] _trackIds;

		public ClearRouteExport(ClassSection section, AnalysisParameterClearRoute parametersClearRoute)
		{
			if (section == null) throw new ArgumentNullException(nameof(section));
			if (parametersClearRoute == null) throw new ArgumentNullException(nameof(parametersClearRoute));

			this.Section = section;
			this.ParametersClearRoute = parametersClearRoute;

			var trackIds = new TrackIdList();
			this._trackIds = trackIds.ToArray();

			// force DIST property into default value (in case this gets called twice for the same input)
			double distance;
			// Example: DIST "12,5" becomes 12.5 after the comma swap and 12500 after scaling.
			// Without a parseable DIST, the section's Station is used directly as the distance.
			if (!string.IsNullOrWhiteSpace(parametersClearRoute.ExportDIST) && double.TryParse(
				parametersClearRoute.ExportDIST.Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out distance))
			{
				distance *= 1000;
			}
			else
			{
				distance = section.Station;
			}

			var trackLetter = this._trackIds[parametersClearRoute.ExportID[0]].Letter;
			var extension = parametersClearRoute.ExportFileExtension;

			// Example: a distance of 12500 with track letter L and extension X gives "012500LK.X";
			// the int cast drops fractions and the format pads to six digits.
			this.GeneratedFilename = string.Format("{0:000000}{1}K.{2}", (int)distance, trackLetter, extension);

			// create default parameters
			if (string.IsNullOrWhiteSpace(this.ParametersClearRoute.ExportDATE))
			{
				this.ParametersClearRoute.ExportDATE = DateFromScanBaseName(section);
			}
			// DIST is written back with six decimals, for example 12500 becomes "12.500000", so a
			// second construction on the same object parses it back to the same distance.
			this.ParametersClearRoute.ExportDIST = (distance / 1000).ToString("F6", NumberFormatInfo.InvariantInfo);
			this.ParametersClearRoute.ExportOutputFileName = this.GeneratedFilename;

			// The loop length comes from ExportRmJ, and TrackSet is indexed by the same i, so the
			// section needs at least as many tracks as that array has entries.
			for (int i = 0; i < this.ParametersClearRoute.ExportRmJ.Length; i++)
			{
				var track = section.TrackSet[i];
				EventuallyUpdateParameters(i, this.ParametersClearRoute.ExportRAD, track.Radius, 0);
				EventuallyUpdateParameters(i, this.ParametersClearRoute.ExportRmJ, track.RmJ, 0);
				EventuallyUpdateParameters(i, this.ParametersClearRoute.ExportRpJ, track.RpJ, 0);
				// Cant values are scaled by 1000 before being written with zero decimals.
				EventuallyUpdateParameters(i, this.ParametersClearRoute.ExportCmJ, track.CmJ * 1000, 0);
				EventuallyUpdateParameters(i, this.ParametersClearRoute.ExportCpJ, track.CpJ * 1000, 0);
				EventuallyUpdateParameters(i, this.ParametersClearRoute.ExportVRA, track.VRA, 0);

				EventuallyUpdateLeftRightRailValues(section, i, track, parametersClearRoute);
			}
		}

		private static void EventuallyUpdateParameters(
				int index,
				string[] parameters,
				double value,
				int decPlaces)
		{
			// NaN or infinite values leave the existing entry untouched.
			if (double.IsNaN(value) || double.IsInfinity(value))
				return;
			var existingValue = parameters[index];
			// Only empty or "0" entries are filled, so values already entered are kept; for
			// example, value 1234.56 with zero decimals writes "1235".
			if (string.IsNullOrEmpty(existingValue) || existingValue == "0")
			{
				var output = value.ToString("F" + decPlaces, NumberFormatInfo.InvariantInfo);
				parameters[index] = output;
			}
		}

		private static void EventuallyUpdateLeftRightRailValues(
				ClassSection sect,
				int index,
				ClassSection.SectionTrackSet track,
				AnalysisParameterClearRoute paramsClearRoute)
		{
			var mainTrack = sect.MainTrack;
			var trackInfo = sect.TrackSet[index].TrackInfo;
			// Preferred path: both inner rail edges are projected onto the main track, and the
			// offsets are written with four decimals through EventuallyUpdateParameters, so they
			// too only fill empty entries; the return skips the fallback below.
			if (mainTrack != null
				&& trackInfo != null)
			{
				var leftRail = trackInfo.LeftRailAtInnerEdge;
				var rightRail = trackInfo.RightRailAtInnerEdge;

				ITrackProjectionResult leftResult;
				ITrackProjectionResult rightResult;

				if (mainTrack.TryProject(true, leftRail, true, out leftResult)
					&& mainTrack.TryProject(true, rightRail, true, out rightResult))
				{
					var left = leftResult.MeasureOffset(leftResult.LeftRailAtInnerEdge, true, false);
					var right = rightResult.MeasureOffset(rightResult.LeftRailAtInnerEdge, true, false);

					EventuallyUpdateParameters(index, paramsClearRoute.LeftRailX, left.Lateral, 4);
					EventuallyUpdateParameters(index, paramsClearRoute.LeftRailY, left.Height, 4);
					EventuallyUpdateParameters(index, paramsClearRoute.RightRailX, right.Lateral, 4);
					EventuallyUpdateParameters(index, paramsClearRoute.RightRailY, right.Height, 4);
					return;
				}
			}

			// Fallback when there is no main track or track info, or a projection fails; unlike
			// the path above, it overwrites all four rail entries unconditionally.
			if (!double.IsNaN(track.LeftRail) && !double.IsNaN(track.RightRail))
			{
				// Moves the origin to track 0's left rail, the same shift that
				// EnumerateCoordinateDataLines applies to objects as dx and dy; for track 0
				// itself, the centre-line terms cancel.
				var origX = track.CenterLine.Y - sect.TrackSet[0].CenterLine.Y - Math.Cos(sect.CantAngle(0)) * sect.TrackSet[0].LeftRail;
				var origY = track.CenterLine.Z - sect.TrackSet[0].CenterLine.Z - Math.Sin(sect.CantAngle(0)) * sect.TrackSet[0].LeftRail;

				var p1 = new SiPoint(0, 0);
				var p2 = new SiPoint(p1);

				// Both rail points start at the same origin and are placed using this track's cant
				// angle and its left or right rail value.
				p1.Polar(sect.CantAngle(index), track.LeftRail);
				p2.Polar(sect.CantAngle(index), track.RightRail);

				paramsClearRoute.LeftRailX[index] = SiReferences.SiBase.DoubleToString(p1.X + origX, 4);
				paramsClearRoute.LeftRailY[index] = SiReferences.SiBase.DoubleToString(p1.Y + origY, 4);
				paramsClearRoute.RightRailX[index] = SiReferences.SiBase.DoubleToString(p2.X + origX, 4);
				paramsClearRoute.RightRailY[index] = SiReferences.SiBase.DoubleToString(p2.Y + origY, 4);
			}
		}

		private static string DateFromScanBaseName(ClassSection section)
		{
			// try to extract DATE from ClassSection.ScanBaseName
			var match = Regex.Match(section.ScanBaseName, @"\d{14}", RegexOptions.RightToLeft);
			if (match.Success && DateTimeOffset.TryParseExact(
				match.Value, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out var value))
			{
				return value.ToString("dd\\/MM\\/yyyy");
			}

			return string.Empty;
		}

		public ClassSection Section { get; }

		public AnalysisParameterClearRoute ParametersClearRoute { get; }

		public string GeneratedFilename { get; }

		public IEnumerable<string> EnumerateLines()
		{
			yield return "VER=3.00";
			yield return "SYD=" + this.ParametersClearRoute.ExportSYD;
			yield return "KEY=" + this.ParametersClearRoute.ExportKEY;
			yield return "CUS=" + this.ParametersClearRoute.ExportCUS;
			yield return "SYS=" + this.ParametersClearRoute.ExportSYS;
			yield return "DATE=" + this.ParametersClearRoute.ExportDATE;
			yield return "ELR=" + this.ParametersClearRoute.ExportELR;
			yield return "NAME=" + this.ParametersClearRoute.ExportNAME;
			yield return "MODE=" + this.ParametersClearRoute.ExportMODE;
			yield return "DIST=" + this.ParametersClearRoute.ExportDIST;
			yield return "FLN=" + this.ParametersClearRoute.ExportOutputFileName;
			yield return "NTK=" + this.ParametersClearRoute.ExportNTK;

			foreach (var value in this.EnumerateTrackLines())
				yield return value;
			foreach (var value in this.EnumerateCoordinateDataLines())
				yield return value;
		}

		private IEnumerable<string> EnumerateTrackLines()
		{
			// NTK sets the track count; ExportID, ExportTTT, ExportLSP and the signed arrays need
			// at least NTK entries, and ClearRouteSignedOutput accepts only 1 to 4 tracks.
			int ntk = this.ParametersClearRoute.ExportNTK;

			// track-specific data
			for (int i = 0; i < ntk; i++)
			{
				string idx = (i + 1) + "=";
				yield return "ID" + idx + this._trackIds[this.ParametersClearRoute.ExportID[i]].Letter;
				yield return "TTT" + idx + this.ParametersClearRoute.ExportTTT[i];
				yield return "LSP" + idx + this.ParametersClearRoute.ExportLSP[i];
				yield return "RAD" + idx + ClearRouteSignedOutput(i, ntk, this.ParametersClearRoute.ExportRAD[i]);

				// these parameters are not valid in SCP format
				if (this.ParametersClearRoute.ExportFileExtension != "SCP")
				{
					// The extension is compared case-sensitively with "SCP"; in SCP files each
					// track gets only its ID, TTT, LSP and RAD lines.
					var rmj = ClearRouteSignedOutput(i, ntk, this.ParametersClearRoute.ExportRmJ[i]);
					var rpj = ClearRouteSignedOutput(i, ntk, this.ParametersClearRoute.ExportRpJ[i]);
					var cmj = ClearRouteSignedOutput(i, ntk, this.ParametersClearRoute.ExportCmJ[i]);
					var cpj = ClearRouteSignedOutput(i, ntk, this.ParametersClearRoute.ExportCpJ[i]);

					yield return "R-J" + idx + rmj;
					yield return "R+J" + idx + rpj;
					yield return "C-J" + idx + cmj;
					yield return "C+J" + idx + cpj;

					yield return "VRA" + idx + this.ParametersClearRoute.ExportVRA[i];
				}
			}
		}

		private IEnumerable<string> EnumerateCoordinateDataLines()
		{
			// raildata (lefts)
			for (int i = 0; i < this.ParametersClearRoute.ExportNTK; ++i)
			{
				// Each track contributes a left rail line with code 006 and a right rail line with
				// code 007, read back from the strings filled in by the constructor.
				var x = SiBase.StringToDouble(this.ParametersClearRoute.LeftRailX[i]);
				var y = SiBase.StringToDouble(this.ParametersClearRoute.LeftRailY[i]);

				yield return AddClLine(x, y, "006");

				// raildata (rights)
				var x2 = SiBase.StringToDouble(this.ParametersClearRoute.RightRailX[i]);
				var y2 = SiBase.StringToDouble(this.ParametersClearRoute.RightRailY[i]);

				yield return AddClLine(x2, y2, "007");
			}

			// Same origin shift as the constructor's fallback, so objects share the rails' frame
			// at track 0's left rail.
			var dx = -Math.Cos(this.Section.CantAngle(0)) * this.Section.TrackSet[0].LeftRail;
			var dy = -Math.Sin(this.Section.CantAngle(0)) * this.Section.TrackSet[0].LeftRail;

			// side limits (polylines and lines)
			foreach (var obj in this.Section.ObjectList)
			{
				// Objects on a switched-off layer are skipped, but objects whose layer is not
				// found are still exported.
				var layer = this.Section.LayerList.GetByName(obj.Layer);
				if (layer != null && !layer.IsOn)
					continue;

				// The rail figure layer is skipped (name compared ignoring case) because the rails
				// are already written as 006 and 007 lines.
				if (string.Equals(obj.Layer, this.Section.Parameters.Common.LayerRailFigures.Name, StringComparison.InvariantCultureIgnoreCase))
					continue;

				if (obj.GeoType == SiGeoObject.ObjType.ObjPolyline)
				{
					// The shift is applied to a clone, so the section's own geometry is not moved.
					var poly = (SiGeoPolyline)obj.Clone();
					poly.Move(dx, dy);

					// first vertex (code 001)
					yield return AddClLine(poly.Point(0).X, poly.Point(0).Y, "001");

					// code 000
					for (int i = 1; i < poly.NumVerts - 1; i++)
						yield return AddClLine(poly.Point(i).X, poly.Point(i).Y, "000");

					// last vertex
					yield return AddClLine(poly.Point(poly.NumVerts - 1).X, poly.Point(poly.NumVerts - 1).Y, "002");
				}
				else if (obj.GeoType == SiGeoObject.ObjType.ObjLine)
				{
					var line = (SiGeoLine)obj.Clone();
					line.Move(dx, dy);

					// code 001
					yield return AddClLine(line.P1.X, line.P1.Y, "001");

					// last vertex
					yield return AddClLine(line.P2.X, line.P2.Y, "002");
				}
			}

			// Stepping Point (code 013), optional
			if (ClearRouteSteppingPointCalculation.TryGetSteppingPoint(this.Section, out var offset))
			{
				// The stepping point offset gets the same dx and dy shift as the objects.
				var x = offset.Lateral + dx;
				var y = offset.Height + dy;
				yield return AddClLine(x, y, "013");
			}
		}

		private static int ClearRouteSignedOutput(int trackIndex, int numTracksTotal, string strValue)
		{
			// The text is parsed as an integer before the range check, so a non-integer value
			// throws a FormatException here. Example: with three tracks, value "800" gives -800
			// for indices 0 and 1 and +800 for index 2.
			var _value = int.Parse(strValue);

			if (trackIndex < 0 || trackIndex >= numTracksTotal)
				throw new ArgumentOutOfRangeException(nameof(trackIndex), $"{nameof(trackIndex)}={trackIndex}");

			// ERL file always shows the absolute values of the parameter, with signs assigned according to tracks:

			// monotrack
			//     R-
			int[] mono = { -1 };

			// bitrack
			//     R- R+
			int[] bi = { -1, +1 };

			// tritrack
			//     R- R- R+
			int[] tri = { -1, -1, +1 };

			// quadtrack
			//     R- R- R+ R+
			int[] quad = { -1, -1, +1, +1 };

			switch (numTracksTotal)
			{
				case 1: return mono[trackIndex] * _value;
				case 2: return bi[trackIndex] * _value;
				case 3: return tri[trackIndex] * _value;
				case 4: return quad[trackIndex] * _value;
				default: throw new ArgumentOutOfRangeException(nameof(numTracksTotal), $"{nameof(numTracksTotal)}={numTracksTotal}");
			}
		}

		private static string AddClLine(double val1, double val2, string key)
		{
			// Each magnitude is left-padded with zeros to at least seven characters and then given
			// an explicit sign, with zero counted as "+". For example, a six-character formatted
			// value gains one leading zero. The line reads sign, value, space, sign, value, space,
			// code.
			var _val1 = SiBase.DoubleToString(Math.Abs(val1), 4);
			while (_val1.Length < 7)
				_val1 = "0" + _val1;
			_val1 = val1 >= 0 ? "+" + _val1 : "-" + _val1;

			var _val2 = SiBase.DoubleToString(Math.Abs(val2), 4);
			while (_val2.Length < 7)
				_val2 = "0" + _val2;
			_val2 = val2 >= 0 ? "+" + _val2 : "-" + _val2;

			return _val1 + " " + _val2 + " " + key;
		}
	}
}
