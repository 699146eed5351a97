/*
 * Follows an overhead contact wire through point clouds from a start point, collecting wire
 * positions as nodes and marking poles along the way. Each pass cuts a box 60 m long and 1.6 m
 * square ahead of the current node, sorts its points into 0.125 m slices along the way forward,
 * and walks the slices to estimate the wire center in each. A pass ends when the wire drifts
 * sideways or vertically, jumps too far or when pole detections repeat. The next pass starts from
 * the last node. Nodes are turned into OverheadLine at intervals of UpdateRange and once more at
 * the end, raising SectionCompleted after each successful build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Core.OverheadLineFinder
{
	public sealed class OverheadLineFinder : IDisposable
	{
		/// <summary>
		/// Box length in meters; with BinsPerMeter this gives 480 slices of 0.125 m.
		/// </summary>
		private const int SectionSize = 60;
		private const double BoxWidth = 1.6;
		private const int BinsPerMeter = 8;
		/// <summary>
		/// Largest step in meters between consecutive wire centers before a pass stops.
		/// </summary>
		private const double MaximumDetectionGap = 20.0;

		private readonly BSplineTrack _track;
		private readonly string _trackHeader;
		private readonly Point3D _start;
		private readonly Cloud _sourceCloud;
		private readonly List<Point3D> _nodes;
		private readonly List<Point3D> _poles;

		public event EventHandler? SectionCompleted;

		public OverheadLineFinder(BSplineTrack track, string trackHeader, IMergeablePointSet[] pointClouds, Point3D start, double updateRange)
		{
			_track = track;
			_trackHeader = trackHeader;
			_start = start;
			_sourceCloud = new Cloud(pointClouds);
			_nodes = new List<Point3D>();
			_poles = new List<Point3D>();
			OverheadLine = null;
			UpdateRange = updateRange;
		}

		public OverheadLine? OverheadLine { get; private set; }
		/// <summary>
		/// Tells the continuous update mechanism the maximum range of the detection in m
		/// </summary>
		public double UpdateRange { get; set; }

		public void DetectOverheadLine(Direction trackingDirection, double maxLength, CancellationToken ct)
		{
			_nodes.Clear();
			// Without a line the walk starts at _start; otherwise it continues from the line end
			// that faces the tracking direction (parameter 1 for Up, 0 for Down).
			Point3D cnode = OverheadLine == null ? _start : OverheadLine.Line.EvaluateAtParametric(trackingDirection == Direction.Up ? 1 : 0);
			if (!_track.TryProject(true, cnode, true, out var projection))
				return;
			Vector3D direction = (trackingDirection == Direction.Up ? 1 : -1) * projection.DirectionForward;
			Point3D previousNode = Point3D.Undefined;
			// Length starts at the existing line length, so maxLength limits the whole line and
			// not only this call.
			double length = OverheadLine?.Length ?? 0;
			_poles.Clear();
			// The loop also stops when a pass adds no node, because cnode then equals
			// previousNode.
			while (!cnode.IsUndefined && previousNode != cnode && length < maxLength)
			{
				previousNode = cnode;
				Vector3D dirForward = GetForwardDirectionFromLastPole(direction, cnode);
				Vector3D dirRight = dirForward.CrossProduct(Vector3D.ZAxis).Normalize();
				var system = new CoordinateSystem3D(dirForward, dirRight, Vector3D.ZAxis);
				var pointList = SortPointsIntoBins(ExtractBox(cnode, system, _sourceCloud), dirForward, cnode);
				var previousCenter = cnode;
				direction = dirForward;
				var noPoleCounter = 0;
				foreach (var item in pointList)
				{
					// Empty slices are null, and slices with fewer than 5 points are skipped
					// without stopping the walk.
					if (item == null || item.Count < 5)
						continue;
					// The counter rises on slices where a pole was found or rejected as too close
					// to the last one, and resets on slices with no pole. More than 5 such slices
					// return at once, skipping the final TryExtendLine.
					if (noPoleCounter > 5)
						return;
					var center = GetWeightedMean(item, previousCenter, direction, dirForward, dirRight);
					if (center.IsUndefined)
						continue;
					Vector3D cdir = new Vector3D(previousCenter, center);
					double lengthdiff = cdir.Length();
					if (lengthdiff > MaximumDetectionGap)
						break;
					// Steps under 1 cm or bending more than π/10 (18°) from the current direction
					// are skipped, which keeps the walk from turning onto nearby points.
					if (lengthdiff < 0.01 || cdir.Angle(direction) > +Math.PI / 10)
						continue;
					// find poles
					var foundPole = FindPole(item, center, dirRight);
					if (foundPole == null)
					{
						noPoleCounter++;
						continue;
					}
					if (foundPole == true)
						noPoleCounter++;
					else
						noPoleCounter = 0;
					_nodes.Add(center);
					length += previousCenter.Distance(center);
					if (length >= maxLength)
						break;
					previousCenter = center;
					direction = cdir;
					// Sideways or vertical drift of 0.48 m from the pass start ends the pass, so
					// the next box is recentered while the wire is still inside the 0.8 m
					// half-width.
					if (Math.Abs(new Vector3D(cnode, center).DotProduct(dirRight)) >= 0.48)
						break;
					if (Math.Abs(new Vector3D(cnode, center).DotProduct(Vector3D.ZAxis)) >= 0.48)
						break;
					if (ct.IsCancellationRequested)
						return;
				}
				cnode = _nodes.LastOrDefault();
				// Only the length added beyond the existing line counts, and clearing nodes after
				// a successful extension keeps each extension limited to new nodes.
				if (length - (OverheadLine?.Length ?? 0) > UpdateRange)
					if (TryExtendLine())
						_nodes.Clear();
			}
			TryExtendLine();
		}

		private bool TryExtendLine()
		{
			// At least two nodes spanning 1 m or more are needed; otherwise the line is left
			// unchanged and false is returned.
			if (_nodes.Count < 2 || Point3D.Distance(_nodes[0], _nodes[_nodes.Count - 1]) < 1.00)
				return false;
			try
			{
				if (OverheadLine == null)
					OverheadLine = new OverheadLine(_nodes, _poles.Where(p => _nodes.Contains(p)).ToList(), _trackHeader);
				else
					OverheadLine.ExtendLine(OverheadLine, _nodes, _poles.Where(p => _nodes.Contains(p)).ToList());
				SectionCompleted?.Invoke(this, EventArgs.Empty);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true for a new pole, null for a pole within 3 m of the last recorded one, and
		/// false when no pole is found. The test counts how many of 100 sideways bands, each 0.016
		/// m wide and covering 0 to 1.6 m from the candidate, hold points. A wire fills only a few
		/// bands, whereas more than 30 filled bands, a spread of roughly half a meter, counts as a
		/// pole.
		/// </summary>
		private bool? FindPole(List<Point3D> pointList, Point3D candidate, Vector3D dirRight)
		{
			int[] hist = new int[100];
			foreach (Point3D p in pointList)
			{
				Vector3D dist = new Vector3D(candidate, p);
				int index = (int)(Math.Floor(Math.Abs(dist.DotProduct(dirRight)) / 0.016));
				if (index >= 0 && index < hist.Length)
					hist[index]++;
			}
			// With 2000 points the threshold is 0.2, so a band holding one point already counts.
			double threshold = 0.0001 * pointList.Count;
			bool res = hist.Count(p => p > threshold) > 30;
			if (res && _poles.Any())
				if (new Vector3D(_poles[_poles.Count - 1], candidate).Length() < 3.0)
					return null;
			if (res)
			{
				_poles.Add(candidate);
				return true;
			}
			return false;
		}

		private Vector3D GetForwardDirectionFromLastPole(Vector3D previousDirection, Point3D center)
		{
			Vector3D dirForward = previousDirection;
			if (_nodes.Count > 0)
			{
				// The direction is measured from the last pole, or from the first node when no
				// pole is known, and is ignored when that distance is 0.1 m or less.
				Point3D lastCenter = _poles.Count == 0 ? _nodes[0] : _poles[_poles.Count - 1];
				Vector3D v = new Vector3D(lastCenter, center);
				if (v.Length() > 0.1)
					dirForward = v.Normalize();
			}
			// The vertical component is removed, so the box and the sideways direction stay
			// horizontal.
			return (dirForward - dirForward.DotProduct(Vector3D.ZAxis) * Vector3D.ZAxis).Normalize();
		}

		/// <summary>
		/// Estimates the wire center in one slice from points inside a window around the line
		/// through lastCenter along previousDirection. The window grows with distance ahead: 0.02 +
		/// 0.039·d, so 1 m ahead gives 0.059 m, widened by the previous direction's sideways or
		/// vertical share. Each point is weighted by exp(-100·q²), where q is its distance from
		/// that line, so q = 0.1 m gives about 0.37.
		/// </summary>
		private static Point3D GetWeightedMean(List<Point3D> pointList, Point3D lastCenter, Vector3D previousDirection, Vector3D directionForward, Vector3D directionRight)
		{
			var numerator = new Point3D(0, 0, 0);
			var powers = new Point3D(0, 0, 0);
			double sum = 0;
			double sumPowers = 0;
			double sumdZ = 0;
			int count = 0;
			foreach (var p in pointList)
			{
				var offset = new Vector3D(lastCenter, p);
				double windowHeight = 0.02 + 0.039 * offset.DotProduct(directionForward);
				if (Math.Abs(offset.DotProduct(directionRight)) > windowHeight + Math.Abs(previousDirection.DotProduct(directionRight)))
					continue;
				if (Math.Abs(offset.DotProduct(Vector3D.ZAxis)) > windowHeight + Math.Abs(previousDirection.DotProduct(Vector3D.ZAxis)))
					continue;
				double q = (offset - offset.DotProduct(previousDirection) * previousDirection).Length();
				double dZ = lastCenter.Z - p.Z;
				double weight = Math.Exp(-q * q * 100);
				// dZ is positive for points below lastCenter, so this extra weight strongly
				// favours the lowest points.
				double zweight = Math.Exp(dZ * 1000);
				numerator += weight * p;
				powers += weight * zweight * p;
				sumPowers += weight * zweight;
				sum += weight;
				// Only points above lastCenter add to sumdZ, so it measures how far the window's
				// points rise.
				if (dZ < 0)
					sumdZ += dZ;
				count++;
			}
			if (count == 0 || sum / count < 1e-6)
				return Point3D.Undefined;
			sumdZ /= count;
			// When the points sit on average more than 1 cm above lastCenter, the height-weighted
			// mean is used to pull the center down to the lowest points; otherwise the plain
			// weighted mean is used.
			return sumdZ < -0.01 ? powers * (1.0 / sumPowers) : numerator * (1.0 / sum);
		}

		private static IEnumerable<List<Point3D>> SortPointsIntoBins(List<Point3D> points, Vector3D directionForward, Point3D center)
		{
			List<Point3D>[] bins = new List<Point3D>[SectionSize * BinsPerMeter];
			foreach (var p in points)
			{
				Vector3D d = new Vector3D(center, p);
				// The index is the distance ahead times 8, clamped so points behind the start fall
				// into slice 0 and points beyond 60 m into the last slice.
				int i = (int)Math.Floor(BinsPerMeter * d.DotProduct(directionForward));
				i = Math.Clamp(i, 0, bins.Length - 1);
				bins[i] ??= new List<Point3D>();
				bins[i].Add(p);
			}
			// Slices are returned in forward order, and slices that received no points stay null.
			return bins;
		}

		private static List<Point3D> ExtractBox(Point3D connection, CoordinateSystem3D system, Cloud source)
		{
			var points = new List<Point3D>();
			using var box = GetBoxFilter(connection, system);
			foreach (var subset in Brimeto.Sde.SdeExtensions.EnumeratePoints3D(box, source))
				points.AddRange(subset);
			return points;
		}

		private static FilterByBox GetBoxFilter(Point3D connection, CoordinateSystem3D system)
		{
			// The box corner lies half the box width back along Axis2 and Axis3, so the box spans
			// 0–60 m ahead and ±0.8 m sideways and vertically around the node.
			return Brimeto.Sde.SdeFactory.CreateFilterByBox((connection - system.Axis2 * BoxWidth / 2 - system.Axis3 * BoxWidth / 2).ToArray(),
				(system.Axis1 * SectionSize).ToArray(),
				(system.Axis2 * BoxWidth).ToArray(),
				(system.Axis3 * BoxWidth).ToArray());
		}

		public void Dispose()
		{
			_sourceCloud?.Dispose();
		}
	}
}
