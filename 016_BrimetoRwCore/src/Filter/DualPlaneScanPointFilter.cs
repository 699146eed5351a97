/*
 * Keeps a 3D point only if it lies on or in front of one plane and on or behind a second plane
 * further along, that is, in the slab between them. The constructor checks that each plane's point
 * is on the correct side of the other and stores the centers with unit normals. The static
 * factories build the planes by placing a relative scan plane at track positions, or by shifting
 * one plane along the track direction.
 */
using System;

using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Projections;

namespace Brimeto.Rw.Core.Filter
{
	/// <summary>
	/// Class for filtering scan points with two planes.
	/// </summary>
	public sealed class DualPlaneScanPointFilter
	{
		public DualPlaneScanPointFilter(Plane3D notBehind, Plane3D notInFrontOf)
		{
			if (notBehind == null || notBehind.IsUndefined)
				throw new ArgumentException($"plane {nameof(notBehind)} is undefined/null");

			if (notInFrontOf == null || notInFrontOf.IsUndefined)
				throw new ArgumentException($"plane {nameof(notInFrontOf)} is undefined/null");

			// Both checks are strict, so coincident planes or planes oriented against each other
			// throw ArgumentException.
			if (notBehind.SignedDistance(notInFrontOf.Point) <= 0)
				throw new ArgumentException("Second plane is behind first plane?!");

			if (notInFrontOf.SignedDistance(notBehind.Point) >= 0)
				throw new ArgumentException("First plane is behind second plane?!");

			_planeCenterA = notBehind.Point;
			_planeNormalA = notBehind.NormalVector.Normalize();

			_planeCenterB = notInFrontOf.Point;
			_planeNormalB = notInFrontOf.NormalVector.Normalize();
		}

		public bool Accept(Point3D point)
		{
			// Only the sign of each dot product matters; points exactly on either plane pass both
			// tests.
			var centerToPoint = new Vector3D(_planeCenterA, point);
			if (Vector3D.DotProduct(_planeNormalA, centerToPoint) < 0)
				return false;

			centerToPoint = new Vector3D(_planeCenterB, point);
			if (Vector3D.DotProduct(_planeNormalB, centerToPoint) > 0)
				return false;

			return true;
		}

		public override string ToString()
		{
			return $"Filter points behind {_planeCenterA} N{_planeNormalA} but before {_planeCenterB} N{_planeNormalB}";
		}

		public static DualPlaneScanPointFilter FromScanTrack(LocalBSplineTrack track, double tStart, double tEnd, Plane3D relativeScanPlane, bool isTrackReversed)
		{
			if (track == null)
				throw new ArgumentNullException();

			// A reversed track places the relative plane on the right side instead of the left.
			var side = isTrackReversed ? Side.Right : Side.Left;
			var absStart = LocalTrackPlaneProjection.ComputeAbsolutePlane(track.EvaluateAtParametric(tStart), relativeScanPlane, side);
			var absEnd = LocalTrackPlaneProjection.ComputeAbsolutePlane(track.EvaluateAtParametric(tEnd), relativeScanPlane, side);
			return new DualPlaneScanPointFilter(absStart, absEnd);
		}

		public static DualPlaneScanPointFilter FromScanTrackWithVirtualEnd(LocalBSplineTrack track, double tStart, Plane3D relativeScanPlane, bool isTrackReversed, double offset)
		{
			if (track == null)
				throw new ArgumentNullException();

			var side = isTrackReversed ? Side.Right : Side.Left;
			var trackInfoStart = track.EvaluateAtParametric(tStart);
			var absStart = LocalTrackPlaneProjection.ComputeAbsolutePlane(trackInfoStart, relativeScanPlane, side);
			// The end plane keeps the start normal and moves its point by offset along the forward
			// direction at tStart. The offset must put that point on the positive side of the
			// start plane, or the constructor throws.
			var absEnd = new Plane3D(absStart.Point + (offset * trackInfoStart.DirectionForward), absStart.NormalVector);
			return new DualPlaneScanPointFilter(absStart, absEnd);
		}

		public static DualPlaneScanPointFilter FromScanTrackSymmetricVirtual(LocalBSplineTrack track, Plane3D relativeScanPlane, double tStart, double tMid, double tEnd, bool isTrackReversed, double offset)
		{
			if (track == null)
				throw new ArgumentNullException();

			// Requires tStart < tMid < tEnd and 0 ≤ tMid ≤ 1; tStart and tEnd may lie outside [0,
			// 1].
			if (tStart >= tMid || tMid >= tEnd)
				throw new ArgumentException();

			if (tMid < 0 || tMid > 1)
				throw new ArgumentOutOfRangeException();

			var side = isTrackReversed ? Side.Right : Side.Left;
			var trackInfoMid = track.EvaluateAtParametric(tMid);
			var absMid = LocalTrackPlaneProjection.ComputeAbsolutePlane(trackInfoMid, relativeScanPlane, side);
			// Ends outside [0, 1] are replaced by planes offset from the mid plane. For example,
			// tStart = −0.1 gives a start plane shifted back from tMid by offset, while tEnd = 0.8
			// is still evaluated on the track.
			var absStart = tStart >= 0 ? LocalTrackPlaneProjection.ComputeAbsolutePlane(track.EvaluateAtParametric(tStart), relativeScanPlane, side) : new Plane3D(absMid.Point - (offset * trackInfoMid.DirectionForward), absMid.NormalVector);
			var absEnd = tEnd <= 1 ? LocalTrackPlaneProjection.ComputeAbsolutePlane(track.EvaluateAtParametric(tEnd), relativeScanPlane, side) : new Plane3D(absMid.Point + (offset * trackInfoMid.DirectionForward), absMid.NormalVector);
			return new DualPlaneScanPointFilter(absStart, absEnd);
		}

		/// <summary>
		/// Unit normals with the plane points they pass through; Accept measures each point against
		/// these pairs.
		/// </summary>
		private readonly Point3D _planeCenterA, _planeCenterB;
		private readonly Vector3D _planeNormalA, _planeNormalB;
	}
}
