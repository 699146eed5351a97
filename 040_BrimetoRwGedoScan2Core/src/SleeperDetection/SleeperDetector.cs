/*
 * Finds track stations between sleepers from merged point clouds. A thin box below and right of
 * the left rail's inner edge is cut out in pieces 10 long. Each piece is split into 200 slices of
 * 0.05 along the track, and each slice is tested by a plane fit for a flat, level surface.
 * RunDetectionForChunk follows this on/off signal slice by slice, with a two-value history array
 * and the last onset station passed between calls. Close results are thinned afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Core.SleeperDetection
{
	public sealed class SleeperDetector : IDisposable
	{
		private readonly BSplineTrack _track;
		private readonly Cloud _sourceCloud;
		
		public SleeperDetector(BSplineTrack track, IEnumerable<IMergeablePointSet> pointClouds)
		{
			_track = track;
			_sourceCloud = new Cloud(pointClouds);

			StationsInBetween = new List<double>();
		}


		/// <summary>
		/// Local stations, appended in scan order; not cleared between runs.
		/// </summary>
		public List<double> StationsInBetween { get; }

		/// <summary>
		/// Clamps the range to the track's internal stations, then works in local stations; after
		/// cancellation the results so far are still filtered.
		/// </summary>
		public void RunDetection(double startStation, double endStation, CancellationToken token)
		{
			var ratios = new double[2];
			double sleeperOffSwitch = 0;

			if (_track.InternalBeginStation > startStation)
				startStation = _track.InternalBeginStation;

			if (_track.InternalEndStation < endStation)
				endStation = _track.InternalEndStation;

			if (endStation < startStation)
				return;

			var localStartStation = _track.EvaluateAtInternalStation(startStation).LocalStation;
			var localEndStation = _track.EvaluateAtInternalStation(endStation).LocalStation;

			foreach (var (station, points) in GetPointChunks(localStartStation, localEndStation))
			{
				if (token.IsCancellationRequested) break;

				if (station >= localEndStation) break;
				
				sleeperOffSwitch = RunDetectionForChunk(station, points, ratios, sleeperOffSwitch);
			}

			FilterStations();
		}

		/// <summary>
		/// Anchor lies 0.29 below and 0.05 right of the left rail's inner edge; slice i of a box
		/// sits at station + i·0.05, and 200·0.05 matches the step of 10.
		/// </summary>
		private IEnumerable<(double, List<Point3D>)> GetPointChunks(double localStartStation, double localEndStation)
		{
			var localStation = localStartStation;
			while (localStation < localEndStation)
			{
				var trackInfo = _track.EvaluateAtLocalStation(localStation);
				var point = trackInfo.LeftRailAtInnerEdge
				            - trackInfo.DirectionUpwards * 0.29
				            + trackInfo.DirectionRight * 0.05;
				var system = new CoordinateSystem3D(trackInfo.DirectionForward, trackInfo.DirectionRight, trackInfo.DirectionUpwards);

				var chunks = GetChunk(point, system);

				for (var i = 0; i < chunks.Length; i++)
				{
					if (localStation >= localEndStation) break;

					yield return (localStation + i * 0.05, chunks[i]);
				}

				localStation += 10;
			}
		}

		/// <summary>
		/// A ratio of 0 means "no surface". A nonzero ratio survives only if it is at least 10 and
		/// the plane normal is within about 18° of track-up (|cos| ≥ 0.95).
		/// </summary>
		private double RunDetectionForChunk(double station, IList<Point3D> points, double[] previousRatios, double sleeperOffSwitch)
		{
			var normal = Vector3D.Undefined;
			double ratio;
			Point3D _;
			Vector3D buf;
			if (points.Count <= 3 || !Plane3D.TryFitPlaneTo3DPoints(points, out _, out normal, out buf, out buf, out ratio))
				ratio = 0;

			if (!ratio.Equals(0))
			{
				var up = _track.EvaluateAtLocalStation(station).DirectionUpwards;
				if (ratio < 10 || normal.IsUndefined || System.Math.Abs(up.DotProduct(normal)) < 0.95)
					ratio = 0;
			}

			// Switches zur besseren Erkennung, falls fälschlicher Weise doch ein Schwellenschuh erkannt wird.
			if (previousRatios[0].Equals(0))
				if (!previousRatios[1].Equals(0))
					if (!ratio.Equals(0))
					{
						// An onset needs an empty slice followed by two surface slices; one within
						// 0.1 of the previous onset is suppressed, and the zeroed ratio enters the
						// history.
						if (station - sleeperOffSwitch < 0.1)
							ratio = 0;
						else
							sleeperOffSwitch = station;
					}

			// Surface, empty, empty closes a run: e.g. onset 12.30, current 12.60 gives 12.45. A
			// zero onset means none has been recorded yet.
			if (!previousRatios[0].Equals(0))
				if (previousRatios[1].Equals(0))
					if (ratio.Equals(0))
						if (!sleeperOffSwitch.Equals(0))
							StationsInBetween.Add((station + sleeperOffSwitch) / 2);

			previousRatios[0] = previousRatios[1];
			previousRatios[1] = ratio;

			return sleeperOffSwitch;
		}

		/// <summary>
		/// Compares each station with the last one kept: 10.0, 10.3, 10.6 drops 10.3 and keeps
		/// 10.6.
		/// </summary>
		private void FilterStations()
		{
			for (var i = 1; i < StationsInBetween.Count; i++)
				if (System.Math.Abs(StationsInBetween[i] - StationsInBetween[i - 1]) < 0.5)
				{
					StationsInBetween.RemoveAt(i);
					i--;
				}
		}

		/// <summary>
		/// Box spans 10 along the track, 0.05 across and 0.07 up from the anchor. A point 0.123
		/// ahead of the anchor falls into slice floor(0.123/0.05) = 2.
		/// </summary>
		private List<Point3D>[] GetChunk(Point3D point, CoordinateSystem3D system)
		{
			var offset = point.DotProduct(system.Axis1);
			var chunks = new List<Point3D>[200];
			chunks = chunks.Select(p => new List<Point3D>()).ToArray();

			using var pointCollector = SdeFactory.CreateFilterByBox(point.ToArray(), (system.Axis1 * 10).ToArray(), (system.Axis2 * 0.05).ToArray(), (system.Axis3 * 0.07).ToArray());
			foreach (var pointArr in pointCollector.EnumeratePoints3D(_sourceCloud))
			foreach (var p in pointArr)
			{
				var i = System.Math.Clamp((int) System.Math.Floor((p.DotProduct(system.Axis1) - offset) / 0.05), 0, chunks.Length - 1);
				chunks[i].Add(p);
			}

			return chunks;
		}

		public void Dispose()
		{
			_sourceCloud.Dispose();
		}
	}
}
