/*
 * Finds how far a platform edge lies beside and above the section's main track at its current
 * position. TryGetSteppingPoint looks in an objects folder next to the section file and keeps each
 * platform shape line that the current track centre projects onto. It then builds one calculator
 * whose station window is the current station plus and minus the range, clipped to the track. For
 * each shape line, the calculator samples the window and reduces the samples to one offset. Of the
 * per-line results, the one with the smallest absolute lateral value is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.IO.Track.Lines;

namespace ValraVan.Forms.Analysis.ClearRoute
{
	/// <summary>
	/// calculates a point on the given track with a predefined horizontal
	/// and vertical distance from a <see cref="ShapeTracingLine">ShapeTraceLine</see>
	/// with given featureCode
	/// </summary>
	/// <remarks>
	/// the value used for vertical distance is always a minimum of all calculated heights.
	/// </remarks>
	internal sealed class
		ClearRouteSteppingPointCalculation
	{
		/// <summary>
		/// the feature code which identifies a shape trace line as special clearroute 'disturbing object'
		/// </summary>
		public const string FeatureCode = "Platform";

		/// <summary>
		/// 2.5m before and behind the current track position
		/// </summary>
		public const double DefaultRange = 2.5;

		/// <summary>
		/// offset calculated to a resolution (distance) of 0.1m 
		/// </summary>
		public const double DefaultResolution = 0.1;

		/// <summary>
		/// gets the stepping point for the current track position from the shape lines in the corresponding GSO2 Objects folder
		/// if there is no stepping point, the method returns <c>false</c>.
		/// </summary>
		/// <param name="section">the section holding the main track</param>
		/// <param name="steppingPoint">the calculated stepping point offset</param>
		/// <returns><c>true</c> if a stepping point was found</returns>
		public static bool TryGetSteppingPoint(
			ClassSection section,
			out CoordinateOffset steppingPoint)
		{
			if (section == null)
			{
				throw new ArgumentNullException(nameof(section));
			}

			// The out value must be set before any early false return, so it starts as the default
			// offset.
			steppingPoint = default(CoordinateOffset);

			var track = section.MainTrack;
			var trackInfo = section.MainTrackInfo;

			if (track == null || trackInfo == null)
			{
				return false;
			}

			// The folder is a sibling of the section file's folder: go up one level, then into
			// 9_Objects and the scan base name. When GetDirectoryName yields null, the current
			// working directory is used as the base.
			var objectsDir = new DirectoryInfo(Path.Combine((Path.GetDirectoryName(section.FileName) ?? Directory.GetCurrentDirectory()), "..", "9_Objects", section.ScanBaseName));
			if (!objectsDir.Exists)
			{
				return false;
			}

			// The lines are put into an array so each file is read once and the empty case can be
			// checked before any calculation.
			var shapeLinesToBeCalculated = EnumerateValidShapeTracingLines(objectsDir, trackInfo).ToArray();
			if (shapeLinesToBeCalculated.Length == 0)
			{
				return false;
			}

			// One calculator serves every line, because its station window depends only on the
			// track and the current position.
			var calc = new ClearRouteSteppingPointCalculation(track, trackInfo);

			// If none of a line's samples project validly, GetSteppingPointOffset throws an
			// ArgumentException, and that exception leaves this method.
			var calculated = shapeLinesToBeCalculated
				.Select(line => calc.GetSteppingPointOffset(line))
				.OrderBy(o => Math.Abs(o.Lateral)).ToArray();

			// The nearest platform wins. For example, if the per-line laterals are -1.8 and 2.1,
			// the result is -1.8.
			steppingPoint = calculated[0];
			return true;
		}

		/// <summary>
		/// Reads lazily, so each .sl file is opened, read and closed only as the caller asks for
		/// the next item. The feature code is compared ordinally and case-sensitively. A line is
		/// yielded only when the current track centre has a valid projection onto it.
		/// </summary>
		public static IEnumerable<ShapeTracingLine> EnumerateValidShapeTracingLines(DirectoryInfo gso2ObjectsDir, ITrackInfo trackInfo)
		{
			if (!gso2ObjectsDir.Exists)
			{
				yield break;
			}

			var filePredicate = gso2ObjectsDir.EnumerateFiles("*.sl");
			foreach (var shapeDataFile in filePredicate)
			{
				using (var fs = shapeDataFile.OpenRead())
				{
					var shapeLine = ShapeTracingLineIo.Read(fs);

					if (String.Equals(shapeLine.FreatureCode, ClearRouteSteppingPointCalculation.FeatureCode))
					{
						var projResult = shapeLine.Projection.Project(trackInfo.TrackCenter);
						if (projResult.IsValid())
						{
							// found a valid ShapeLine -> return it
							yield return shapeLine;
						}
					}
				}
			}
		}

		/// <summary>
		/// calculates the offset of a valid <see cref="ShapeTracingLine"/> in a range befor and after current track position 
		/// </summary>
		/// <param name="track"></param>
		/// <param name="trackInfo"></param>
		/// <param name="range"></param>
		/// <param name="calculationResolution"></param>
		public ClearRouteSteppingPointCalculation(BSplineTrack track, ITrackInfo trackInfo, double range = DefaultRange, double calculationResolution = DefaultResolution)
		{
			Track = track ?? throw new ArgumentNullException(nameof(track));

			if (trackInfo == null)
			{
				throw new ArgumentNullException(nameof(trackInfo));
			}

			if (calculationResolution <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(calculationResolution));
			}

			if (range <= calculationResolution)
			{
				throw new ArgumentOutOfRangeException(nameof(range));
			}

			// Example: at station 100 with range 2.5, the window is 97.5 to 102.5. If the track
			// begins at 99, the window becomes 99 to 102.5.
			LocalStationFrom = Math.Max(trackInfo.LocalStation - range, track.LocalBeginStation);
			LocalStationTo = Math.Min(trackInfo.LocalStation + range, track.LocalEndStation);

			CalculationResolution = calculationResolution;
		}

		public BSplineTrack Track { get; }

		public double LocalStationFrom { get; }
		public double LocalStationTo { get; }

		public double CalculationResolution { get; }

		/// <summary>
		/// calculates the minumum distance of a <see cref="ShapeTracingLine"/> to a track
		/// </summary>
		/// <param name="line"></param>
		/// <returns>the point with the minimum distance</returns>
		public CoordinateOffset GetSteppingPointOffset(ShapeTracingLine line)
		{
			// Samples are sorted by absolute lateral value, so the first one is the sample closest
			// to the track and shows which side the platform is on.
			var offsetsToCalulate = EnumerateSteppingPointOffsets(line);
			var calulatedOffsets = offsetsToCalulate.OrderBy(o => Math.Abs(o.Lateral)).ToList();

			if (calulatedOffsets.Count == 0)
			{
				throw new ArgumentException($"no stepping points calculated [{LocalStationFrom} : {LocalStationTo}] res={CalculationResolution}");
			}

			double lateral, height;

			// A positive nearest sample means the platform is on the positive side, so the largest
			// lateral value is taken. Otherwise the most negative value is taken. Height is always
			// the lowest sample. Example: laterals 1.60, 1.70, 1.65 with heights 0.76, 0.74, 0.75
			// give (1.70, 0.74).
			if (calulatedOffsets[0].Lateral > 0)
			{
				lateral = calulatedOffsets.Max(p => p.Lateral);
				height = calulatedOffsets.Min(p => p.Height);
			}
			else
			{
				lateral = calulatedOffsets.Min(p => p.Lateral);
				height = calulatedOffsets.Min(p => p.Height);

			}
			return new CoordinateOffset(lateral, height);
		}

		/// <summary>
		/// enumerates all coordinate offsets to a track for all defined track position in a range around
		/// current track position
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		IEnumerable<CoordinateOffset> EnumerateSteppingPointOffsets(ShapeTracingLine line)
		{
			// The station advances by adding the resolution each time. A 5 m window at 0.1 gives
			// about 51 samples.
			double ls = LocalStationFrom;
			while (ls <= LocalStationTo)
			{
				var localTrackInfoAtRoutePoint = Track.LocalTrack.EvaluateAtLocalStation(ls);
				// The track centre at this station is projected onto the shape line to find the
				// nearest platform point.
				var steppingPointProjectionOnShapeDataLine = line.Projection.Project(localTrackInfoAtRoutePoint.TrackCenter);
				if (steppingPointProjectionOnShapeDataLine.IsValid())
				{
					// That platform point is projected back onto the track, so the offset is
					// measured from the track position at the platform's foot point.
					var trackProj =
						Track.LocalTrackProjection.Project(steppingPointProjectionOnShapeDataLine.PointOnSpline,
							true);
					if (trackProj.IsValid())
					{
						var distanceToCenterOfSteppingPointProjectionOnShapeDataLine =
							trackProj.MeasureOffsetToCenter(true, false);
						yield return distanceToCenterOfSteppingPointProjectionOnShapeDataLine;
					}
				}

				ls += CalculationResolution;
			}
		}
	}
}
