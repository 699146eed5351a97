/*
 * Holds one rail head profile as a point set and builds from it the left and right rails, their
 * halves, and both rails placed at a given gauge. The stored figure is the left rail. The right
 * rail is made by mirroring X, and every part is first rotated by the angle of the current
 * RailInclination about a fixed pivot. Each half is built the first time it is enumerated for a
 * given inclination and is kept in its own dictionary. Later requests only replay that cached
 * array, and the public getters join these halves and shift them by half the gauge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.PatternMatching.Objects
{
	public class RailGeometry
	{
		/// <summary>
		/// Copy of the constructor points in their original order. It is never rotated in place, so
		/// every inclination is derived from the same untilted figure.
		/// </summary>
		private readonly Point2D[] _rasterizedLeftRailFigure;
		/// <summary>
		/// One cache per half, keyed by inclination. The arrays stored here are shared by all later
		/// enumerations and are handed out only one element at a time.
		/// </summary>
		private readonly IDictionary<RailInclinationRatio, Point2D[]> _cacheLeftHalfOfLeftRail = new Dictionary<RailInclinationRatio, Point2D[]>();
		private readonly IDictionary<RailInclinationRatio, Point2D[]> _cacheLeftHalfOfRightRail = new Dictionary<RailInclinationRatio, Point2D[]>();
		private readonly IDictionary<RailInclinationRatio, Point2D[]> _cacheRightHalfOfLeftRail = new Dictionary<RailInclinationRatio, Point2D[]>();
		private readonly IDictionary<RailInclinationRatio, Point2D[]> _cacheRightHalfOfRightRail = new Dictionary<RailInclinationRatio, Point2D[]>();
		private readonly object _cacheLock = new object();

		public RailGeometry(string name, IList<Point2D> pointsLeft)
		{
			Name = name;

			var maxMinX = double.MaxValue;
			var maxMinY = double.MaxValue;
			var maxMaxX = double.MinValue;
			var maxMaxY = double.MinValue;
			var railPointCount = pointsLeft.Count;
			// An empty figure would leave the bounds at MaxValue and MinValue, so it is rejected.
			if (railPointCount == 0)
			{
				throw new ArgumentException("No points found for rail geometry");
			}

			_rasterizedLeftRailFigure = new Point2D[railPointCount];
			for (var i = 0; i < railPointCount; i++)
			{
				var point = pointsLeft[i];
				_rasterizedLeftRailFigure[i] = point;
				maxMinX = Math.Min(maxMinX, point.X);
				maxMinY = Math.Min(maxMinY, point.Y);
				maxMaxX = Math.Max(maxMaxX, point.X);
				maxMaxY = Math.Max(maxMaxY, point.Y);
			}
			// Both bounds describe the untilted figure. The right rail is the mirror in X, so its
			// X range is the left range negated and swapped: left X from 1 to 3 gives right X from
			// -3 to -1.
			BoundsLeft = new Bounds2D(maxMinX, maxMinY, maxMaxX, maxMaxY);
			BoundsRight = new Bounds2D(-maxMaxX, maxMinY, -maxMinX, maxMaxY);
		}

		public string Name { get; }
		public Bounds2D BoundsLeft { get; }
		public Bounds2D BoundsRight { get; }
		public RailInclinationRatio RailInclination { get; set; }

		#region Get Rail Geometry

		public IEnumerable<Point2D> GetBothRails(double gauge)
		{
			// The left rail moves by minus half the gauge and the right rail by plus half, so a
			// gauge of 2 shifts them by -1 and +1.
			var offset = new Vector2D(gauge / 2.0, 0);
			foreach (var point in GetLeftRail())
			{
				yield return point - offset;
			}

			foreach (var point in GetRightRail())
			{
				yield return point + offset;
			}
		}

		public IEnumerable<Point2D> GetBothRailsHalf(double gauge, VisibleRailPart visibleHalfSide)
		{
			var offset = new Vector2D(gauge / 2.0, 0);
			foreach (var point in GetHalfOfLeftRail(visibleHalfSide))
			{
				yield return point - offset;
			}

			foreach (var point in GetHalfOfRightRail(visibleHalfSide))
			{
				yield return point + offset;
			}
		}

		/// <summary>
		/// Lazy getter: RailInclination is read only when enumeration reaches each half, not when
		/// this method is called.
		/// </summary>
		public IEnumerable<Point2D> GetLeftRail()
		{
			foreach (var point in GetLeftHalfOfLeftRail())
			{
				yield return point;
			}

			foreach (var point in GetRightHalfOfLeftRail())
			{
				yield return point;
			}
		}

		public IEnumerable<Point2D> GetRightRail()
		{
			// Yields the mirrored halves in the same order as the left rail; the right half of the
			// right rail comes from the left rail's X < mid points.
			foreach (var point in GetRightHalfOfRightRail())
			{
				yield return point;
			}

			foreach (var point in GetLeftHalfOfRightRail())
			{
				yield return point;
			}
		}

		public IEnumerable<Point2D> GetHalfOfLeftRail(VisibleRailPart visibleHalfSide)
		{
			switch (visibleHalfSide)
			{
				case VisibleRailPart.Left:
					return GetLeftHalfOfLeftRail();
				case VisibleRailPart.Right:
				// Inside selects the halves that face each other across the track: here the right
				// half of the left rail, and in the right-rail switch the left half of the right
				// rail.
				case VisibleRailPart.Inside:
					return GetRightHalfOfLeftRail();
				case VisibleRailPart.Complete:
					return GetLeftRail();
				default:
					throw new ArgumentOutOfRangeException(nameof(visibleHalfSide), visibleHalfSide, visibleHalfSide.ToString());
			}
		}

		public IEnumerable<Point2D> GetHalfOfRightRail(VisibleRailPart visibleHalfSide)
		{
			switch (visibleHalfSide)
			{
				case VisibleRailPart.Left:
				case VisibleRailPart.Inside:
					return GetLeftHalfOfRightRail();
				case VisibleRailPart.Right:
					return GetRightHalfOfRightRail();
				case VisibleRailPart.Complete:
					return GetRightRail();
				default:
					throw new ArgumentOutOfRangeException(nameof(visibleHalfSide), visibleHalfSide, visibleHalfSide.ToString());
			}
		}

		public IEnumerable<Point2D> GetLeftHalfOfLeftRail()
		{
			return GetCachedOrCreate(RailInclination, _cacheLeftHalfOfLeftRail, LeftHalfOfLeftRailFactory);
		}

		public IEnumerable<Point2D> GetLeftHalfOfRightRail()
		{
			return GetCachedOrCreate(RailInclination, _cacheLeftHalfOfRightRail, LeftHalfOfRightRailFactory);
		}

		public IEnumerable<Point2D> GetRightHalfOfLeftRail()
		{
			return GetCachedOrCreate(RailInclination, _cacheRightHalfOfLeftRail, RightHalfOfLeftRailFactory);
		}

		public IEnumerable<Point2D> GetRightHalfOfRightRail()
		{
			return GetCachedOrCreate(RailInclination, _cacheRightHalfOfRightRail, RightHalfOfRightRailFactory);
		}

		#endregion

		#region Factories

		/// <summary>
		/// Iterator method, so the cache lookup and any factory call run on the first MoveNext,
		/// using the ratio captured at call time.
		/// </summary>
		private IEnumerable<Point2D> GetCachedOrCreate(RailInclinationRatio ratio, IDictionary<RailInclinationRatio, Point2D[]> cache, Func<RailInclinationRatio, Point2D[]> factory)
		{
			Point2D[] listPoint2Ds;
			// A single lock shared by all four caches guards every read and lets a factory add its
			// result at most once per inclination and cache.
			lock (_cacheLock)
			{
				if (!cache.TryGetValue(ratio, out listPoint2Ds))
				{
					// First time call: Fill cache for rail parts 
					listPoint2Ds = factory(ratio);
					cache.Add(ratio, listPoint2Ds);
				}
			}

			foreach (var point2D in listPoint2Ds)
			{
				yield return point2D;
			}
		}

		private Point2D[] LeftHalfOfLeftRailFactory(RailInclinationRatio ratio)
		{
			// The split uses the middle of the untilted bounds while testing already rotated
			// points. Because both tests are strict, a point lying exactly on mid goes into
			// neither half.
			var mid = (BoundsLeft.MinX + BoundsLeft.MaxX) / 2.0;
			Func<Point2D, bool> predicate = p => p.X < mid;
			return GetInclinedLeftRaster(ratio).Where(predicate).ToArray();
		}

		private Point2D[] LeftHalfOfRightRailFactory(RailInclinationRatio ratio)
		{
			var mid = (BoundsLeft.MinX + BoundsLeft.MaxX) / 2.0;
			Func<Point2D, bool> predicate = p => p.X > mid;
			// Takes the X > mid half of the tilted left rail and mirrors it in X, so it becomes
			// the left half of the right rail.
			Func<Point2D, Point2D> selector = s => new Point2D(-s.X, s.Y);
			return GetInclinedLeftRaster(ratio).Where(predicate).Select(selector).ToArray();
		}

		private Point2D[] RightHalfOfLeftRailFactory(RailInclinationRatio ratio)
		{
			var mid = (BoundsLeft.MinX + BoundsLeft.MaxX) / 2.0;
			Func<Point2D, bool> predicate = p => p.X > mid;
			return GetInclinedLeftRaster(ratio).Where(predicate).ToArray();
		}

		private Point2D[] RightHalfOfRightRailFactory(RailInclinationRatio ratio)
		{
			var mid = (BoundsLeft.MinX + BoundsLeft.MaxX) / 2.0;
			Func<Point2D, bool> predicate = p => p.X < mid;
			Func<Point2D, Point2D> selector = s => new Point2D(-s.X, s.Y);
			return GetInclinedLeftRaster(ratio).Where(predicate).Select(selector).ToArray();
		}

		#endregion

		private Point2D[] GetInclinedLeftRaster(RailInclinationRatio ratio)
		{
			// Fixed pivot of the rotation. Each point is shifted so the pivot is the origin,
			// rotated by the negative inclination angle, and shifted back. With None the angle is
			// 0, so the copy equals the stored figure.
			var railFigureCenter = new Vector2D(-0.0325, -0.014);
			var rotationMatrix = Matrix2D.Rotate(-ratio.GetAngle());
			var railPointCount = _rasterizedLeftRailFigure.Length;
			var inclined = new Point2D[railPointCount];
			for (var i = 0; i < railPointCount; i++)
			{
				var point = _rasterizedLeftRailFigure[i];
				inclined[i] = rotationMatrix * (point - railFigureCenter) + railFigureCenter;
			}
			return inclined;
		}
	}
}
