/*
 * Builds the triangulation incrementally. It picks a seed triangle near the bounding-box center,
 * sorts all points by distance from that triangle's circumcenter, and adds them in that order
 * outside a growing convex hull. The hull is a ring held in hullNext and hullPrev, indexed by
 * point. hullTri gives the triangle half-edge of each hull edge, and hullHash buckets hull points
 * by pseudo-angle around the center so a visible edge is found quickly. Every new triangle goes
 * through Legalize, which flips edges until the Delaunay condition holds and keeps triangles and
 * halfEdges consistent. On cancellation the method returns default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Hull.DelaunayInternal
{
	/// <summary>
	/// Utility functions used for building the <see cref="DelaunayTriangulation"/>.
	/// </summary>
	internal static class DelaunayUtils
	{
		/// <summary>
		/// Epsilon used for detecting duplicated coordinates.
		/// </summary>
		private const double Epsilon = 2.220446049250313e-16;

		/// <summary>
		/// Builds the Delaunay triangulation. Rudimentary Quickhull + Delaunay in one go.
		/// </summary>
		/// <param name="points">Input points to generate the Delaunay vertices from</param>
		/// <param name="progressCallback"></param>
		/// <param name="ct"></param>
		/// <returns>Returns Delaunay vertices, triangle half edges and triangle net, or nulls if cancelled</returns>
		internal static (Bounds2D bounds, int[] Triangles, int[] HalfEdges, int[] ConvexHull) BuildDelaunayTriangulation(IReadOnlyList<Point2D> points, IProgress<int> progressCallback, CancellationToken ct)
		{
			int n = points.Count;
			int progValue = 0;

			// Boundaries

			var bounds = new Bounds2D(points);
			// Setup reports small step counts 1 to 3. The loop then switches to a percentage and
			// reports only when it exceeds the last value sent.
			progressCallback.Report(++progValue);
			if (ct.IsCancellationRequested)
			{
				// A default tuple means bounds is default and all three arrays are null.
				return default;
			}

			// Pick a seed point close to the center of the bounding box with two closest

			(int i0, int i1, int i2) = GetSeedTriangle(points, bounds);

			Point2D p0 = points[i0];
			Point2D p1 = points[i1];
			Point2D p2 = points[i2];

			// Reverse triangle if clockwise to guarantee counter-clockwise orientation
			if (Triangle2D.IsCcw(p0, p1, p2))
			{
				int temp = i2;
				i2 = i1;
				i1 = temp;

				p1 = points[i1];
				p2 = points[i2];
			}
			progressCallback.Report(++progValue);
			if (ct.IsCancellationRequested)
			{
				return default;
			}

			// Calculate circumcenter
			Point2D center = Triangle2D.Circumcenter(p0, p1, p2);

			// Sort the points by distance from the seed triangle circumcenter
			int[] distIndices = IndicesSortedByDistance(points, center);
			progressCallback.Report(++progValue);
			if (ct.IsCancellationRequested)
			{
				return default;
			}

			// initialize a hash table for storing edges of the advancing convex hull
			int hullSize = 2 * n - 5;
			// The triangle arrays are sized for at most 2n − 5 triangles, and the hash has
			// ceil(sqrt(n)) buckets. Example: n = 100 gives room for 195 triangles (585 entries)
			// and 10 buckets.
			var hashSize = (int)Math.Ceiling(Math.Sqrt(n));

			var triangles = new int[hullSize * 3]; // triangle vertex indices:  o = 3*t; p0 = tri[o  ], p1 = tri[o+1], p2 = tri[o+2]
			var halfEdges = new int[hullSize * 3]; // triangle neighbors:  o = 3*t;  n0 = he[o], n1 = he[o+1], n2 = he[o+2]
			// These arrays are indexed by point index, not by edge; a point dropped from the hull
			// is marked by hullNext[p] = p.
			var hullPrev = new int[n]; // edge to prev edge
			var hullNext = new int[n]; // edge to next edge
			var hullTri = new int[n]; // edge to adjacent halfedge
			var hullHash = new int[hashSize]; // angular edge hash

			// initialize arrays for tracking the edges of the advancing convex hull
			int hullStart = i0;
			int hullSizeCurrent = 3;

			hullNext[i0] = hullPrev[i2] = i1;
			hullNext[i1] = hullPrev[i0] = i2;
			hullNext[i2] = hullPrev[i1] = i0;

			// hullTri[v] is the half-edge of the hull edge starting at v; the seed triangle sits
			// at offset 0, so its edges are half-edges 0, 1 and 2.
			hullTri[i0] = 0;
			hullTri[i1] = 1;
			hullTri[i2] = 2;

			hullHash[HashKey(p0.X - center.X, p0.Y - center.Y, hashSize)] = i0;
			hullHash[HashKey(p1.X - center.X, p1.Y - center.Y, hashSize)] = i1;
			hullHash[HashKey(p2.X - center.X, p2.Y - center.Y, hashSize)] = i2;

			int trianglesLen = 0;
			// A neighbour of -1 marks a half-edge on the hull; Legalize stops when it reaches one.
			AddTriangle(i0, i1, i2, -1, -1, -1, triangles, halfEdges, ref trianglesLen);

			double xp = 0;
			double yp = 0;

			// Adding other points

			var edgeStack = new int[512];

			for (int k = 0; k < n; k++)
			{
				if (ct.IsCancellationRequested)
				{
					return default;
				}

				int progress = 100 * k / n;
				if (progress > progValue)
				{
					progValue = progress;
					progressCallback.Report(progValue);
				}

				int i = distIndices[k];

				Point2D p = points[i];
				double x = p.X;
				double y = p.Y;

				// skip near-duplicate points
				if (k > 0 && Math.Abs(x - xp) <= Epsilon) if (Math.Abs(y - yp) <= Epsilon) continue;
				// xp and yp hold the previous point in sorted order, so only consecutive
				// near-duplicates are skipped; other duplicates reach the visible-edge search and
				// are skipped there when no edge qualifies.
				xp = x;
				yp = y;

				// skip seed triangle points
				if (i == i0 || i == i1 || i == i2) continue;

				// find a visible edge on the convex hull using edge hash
				int hkey = HashKey(x - center.X, y - center.Y, hashSize);

				// Scans buckets from the point's own angle onward and takes the first hull point
				// still linked into the ring (hullNext[start] != start).
				int start = 0;
				for (int j = 0; j < hashSize; j++)
				{
					start = hullHash[(hkey + j) % hashSize];
					if (start != -1 && start != hullNext[start]) break;
				}

				// Stepping back one point lets the walk also test the hull edge that ends at the
				// bucket's point.
				start = hullPrev[start];
				int e = start;
				int q = hullNext[e];

				// Advances along the ring until p lies on the outer side of edge (e, q), where
				// IsCcw holds; a full turn without such an edge means p sees no hull edge.
				while (!Triangle2D.IsCcw(p, points[e], points[q]))
				{
					e = q;
					if (e == start)
					{
						e = int.MaxValue;
						break;
					}

					q = hullNext[e];
				}

				if (e == int.MaxValue) continue; // likely a near-duplicate point; skip it

				// add the first triangle from the point
				int t = AddTriangle(e, i, hullNext[e], -1, -1, hullTri[e], triangles, halfEdges, ref trianglesLen);

				// recursively flip triangles from the point until they satisfy the Delaunay condition
				hullTri[i] = Legalize(points, triangles, halfEdges, edgeStack, t + 2, hullPrev, hullTri, hullStart);
				// Edge next→e of the new triangle (at t + 2) is glued to the old hull triangle
				// through hullTri[e], and Legalize starts there. The half-edge Legalize returns
				// becomes the hull edge leaving i, and half-edge t (e→i) becomes e's hull edge.
				hullTri[e] = t;
				hullSizeCurrent++;

				// walk forward through the hull, adding more triangles and flipping recursively
				int next = hullNext[e];
				// While p also sees the next hull edge (next, q), it fans another triangle (next,
				// i, q). That triangle is linked to the previous one through hullTri[i], and next
				// is dropped from the ring.
				q = hullNext[next];

				while (Triangle2D.IsCcw(p, points[next], points[q]))
				{
					t = AddTriangle(next, i, q, hullTri[i], -1, hullTri[next], triangles, halfEdges, ref trianglesLen);
					hullTri[i] = Legalize(points, triangles, halfEdges, edgeStack, t + 2, hullPrev, hullTri, hullStart);
					hullNext[next] = next; // mark as removed
					hullSizeCurrent--;
					next = q;

					q = hullNext[next];
				}

				// walk backward from the other side, adding more triangles and flipping
				if (e == start)
				{
					// The backward walk runs only when the first edge tested was visible;
					// otherwise the edges before e were already found not visible.
					q = hullPrev[e];

					while (Triangle2D.IsCcw(p, points[q], points[e]))
					{
						// Edge i→e pairs with e's current hull half-edge and edge e→q pairs with
						// q's, leaving q→i as q's new hull edge.
						t = AddTriangle(q, i, e, -1, hullTri[e], hullTri[q], triangles, halfEdges, ref trianglesLen);
						Legalize(points, triangles, halfEdges, edgeStack, t + 2, hullPrev, hullTri, hullStart);
						hullTri[q] = t;
						hullNext[e] = e; // mark as removed
						hullSizeCurrent--;
						e = q;
						q = hullPrev[e];
					}
				}

				// update the hull indices
				hullStart = hullPrev[i] = e;
				hullNext[e] = hullPrev[next] = i;
				hullNext[i] = next;

				// save the two new edges in the hash table
				hullHash[HashKey(x - center.X, y - center.Y, hashSize)] = i;
				hullHash[HashKey(points[e].X - center.X, points[e].Y - center.Y, hashSize)] = e;
			}

			// expose hull as a vector of point indices
			var hull = new int[hullSizeCurrent];
			// Walks hullNext from hullStart exactly hullSizeCurrent times; that count rises by one
			// per inserted point and falls by one per removed point.
			int q2 = hullStart;
			for (int i = 0; i < hullSizeCurrent; i++)
			{
				hull[i] = q2;
				q2 = hullNext[q2];
			}

			// trim typed triangle mesh arrays
			Array.Resize(ref triangles, trianglesLen);
			Array.Resize(ref halfEdges, trianglesLen);

			progressCallback.Report(100);

			// Now ready to build result

			return (bounds, triangles, halfEdges, hull);
		}

		/// <summary>
		/// Returns points which have shortest distance to given bounding box.
		/// </summary>
		internal static (int i0, int i1, int i2) GetSeedTriangle(IReadOnlyList<Point2D> points, Bounds2D bb)
		{
			// i0 is the point nearest the box center and i1 the point nearest i0. i2 is the point
			// whose triangle with them has the smallest circumradius.
			var center = new Point2D((bb.MinX + bb.MaxX) / 2, (bb.MinY + bb.MaxY) / 2);
			int i0 = IndexOfMinPoint(points, p => Point2D.SquaredDistance(center, p), _ => false);
			Point2D p0 = points[i0];
			int i1 = IndexOfMinPoint(points, p => Point2D.SquaredDistance(p0, p), i => i == i0);
			Point2D p1 = points[i1];
			int i2 = IndexOfMinPoint(points, p => Triangle2D.Circumradius(p0, p1, p), i => i == i0 || i == i1);

			return (i0, i1, i2);
		}

		private static int IndexOfMinPoint(IReadOnlyList<Point2D> points, Func<Point2D, double> metric, Func<int, bool> indexFilter)
		{
			// Returns the first index with the strictly smallest metric among indices the filter
			// does not exclude. Ties keep the earlier index, and -1 is returned if no value falls
			// below double.MaxValue.
			double minDist = double.MaxValue;
			int index = -1;
			int pointCt = points.Count;
			for (int i = 0; i < pointCt; ++i)
			{
				if (!indexFilter(i))
				{
					double dist = metric(points[i]);
					if (dist < minDist)
					{
						minDist = dist;
						index = i;
					}
				}
			}

			return index;
		}

		/// <summary>
		/// Returns indices of the given vertice list, sorted by their distance from the given center.
		/// </summary>
		internal static int[] IndicesSortedByDistance(IReadOnlyList<Point2D> points, Point2D center)
		{
			// Result: indices which would become sorted by distance to the centerPoint
			int n = points.Count;
			// Array.Sort(keys, items) reorders ids together with dists, so ids ends in ascending
			// distance order; equal distances have no guaranteed order.
			var ids = new int[n];
			var dists = new double[n];
			for (int i = 0; i < n; ++i)
			{
				ids[i] = i;
				dists[i] = Point2D.SquaredDistance(center, points[i]);
			}

			// Sort them by distance
			Array.Sort(dists, ids);

			return ids;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static int AddTriangle(int i0, int i1, int i2, int a, int b, int c, int[] triangles, int[] halfEdges, ref int trianglesLen)
		{

			// Writes the three vertices at the next free slot and links each new half-edge to its
			// given twin (-1 for none). It returns the first half-edge index, which is 3 × the
			// triangle number.
			int t = trianglesLen;
			triangles![t] = i0;
			triangles![t + 1] = i1;
			triangles![t + 2] = i2;
			Link(t, a, halfEdges);
			Link(t + 1, b, halfEdges);
			Link(t + 2, c, halfEdges);
			trianglesLen += 3;
			return t;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static void Link(int a, int b, int[] halfEdges)
		{
			// Twins are stored in both directions; b = -1 records a hull edge without touching any
			// other slot.
			halfEdges[a] = b;
			if (b != -1) halfEdges[b] = a;
		}

		/// <summary>
		/// Recursively restores the Delaunay condition on neighbouring triangles
		/// </summary>
		/// <returns>Winged edge</returns>
		internal static int Legalize(IReadOnlyList<Point2D> points, int[] triangles, int[] halfEdges, int[] edgeStack, int a, int[] hullPrev, int[] hullTri, int hullStart)
		{
			// if the pair of triangles doesn't satisfy the Delaunay condition
			// (p1 is inside the circumcircle of [p0, pl, pr]), flip them,
			// then do the same check/flip recursively for the new pair of triangles
			//
			//           pl                    pl
			//          /||\                  /  \
			//       al/ || \bl            al/    \a
			//        /  ||  \              /      \
			//       /  a||b  \    flip    /___ar___\
			//     p0\   ||   /p1   =>   p0\---bl---/p1
			//        \  ||  /              \      /
			//       ar\ || /br             b\    /br
			//          \||/                  \  /
			//           pr                    pr
			int ar;
			// edgeStack holds half-edges still to be checked after flips, and sp is its depth.
			int sp = 0;

			while (true)
			{
				int b = halfEdges[a];

				// a0 is the first half-edge of a's triangle, and ar and al are the previous and
				// next half-edges. Example: a = 7 gives a0 = 6, ar = 6, al = 8.
				int a0 = a - a % 3;
				ar = a0 + (a + 2) % 3;

				if (b == -1)
				{ // reached hull

					if (sp == 0)
					{
						break;
					}

					a = edgeStack[--sp];
					continue;
				}

				int b0 = b - b % 3;
				int al = a0 + (a + 1) % 3;
				int bl = b0 + (b + 2) % 3;

				int p0 = triangles[ar];
				int pr = triangles[a];
				int pl = triangles[al];
				int p1 = triangles[bl];

				// Flips when p1, the vertex of the neighbouring triangle opposite the shared edge,
				// lies inside the circumcircle of p0, pr and pl.
				bool illegal = InCircle(points[p0], points[pr], points[pl], points[p1]);

				if (illegal)
				{
					// Rewriting one vertex in each triangle turns the shared edge pl–pr into
					// p0–p1; the three Link calls then rewire the twins to match the diagram.
					triangles[a] = p1;
					triangles[b] = p0;

					int hbl = halfEdges[bl];

					// Edge swapped on the other side of the hull (rare) -> fix the halfedge reference
					if (hbl == -1)
					{
						// After the flip, half-edge a takes over the hull edge bl had, so the
						// hullTri entry holding bl must now hold a.
						FixHalfEdgeReference(a, bl, hullStart, hullPrev, hullTri);
					}

					Link(a, hbl, halfEdges);
					Link(b, halfEdges[ar], halfEdges);
					Link(ar, bl, halfEdges);

					int br = b0 + (b + 1) % 3;

					// Don't worry about hitting the cap: it can only happen on extremely degenerate input
					if (sp < edgeStack.Length)
					{
						// br is queued for its own check; when the stack is full, the edge is not
						// queued and that check does not happen.
						edgeStack[sp++] = br;
					}
				}
				else
				{
					if (sp == 0) break;
					a = edgeStack[--sp];
				}
			}

			// ar is recomputed on every pass, so the result belongs to the last half-edge
			// examined; callers store it as the hull half-edge leaving the new point.
			return ar;
		}

		private static void FixHalfEdgeReference(int a, int bl, int hullStart, IReadOnlyList<int> hullPrev, IList<int> hullTri)
		{
			// Walks the ring backward from hullStart and rewrites the first hullTri entry equal to
			// bl; if nothing matches after one full turn, nothing changes.
			int e = hullStart;
			do
			{
				if (hullTri[e] == bl)
				{
					hullTri[e] = a;
					return;
				}

				e = hullPrev[e];
			} while (e != hullStart);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool InCircle(Point2D a, Point2D b, Point2D c, Point2D p)
		{
			// In-circle determinant with p moved to the origin; a negative value counts p as
			// inside the circumcircle of a, b and c.
			double dx = a.X - p.X;
			double dy = a.Y - p.Y;
			double ex = b.X - p.X;
			double ey = b.Y - p.Y;
			double fx = c.X - p.X;
			double fy = c.Y - p.Y;

			double ap = dx * dx + dy * dy;
			double bp = ex * ex + ey * ey;
			double cp = fx * fx + fy * fy;

			return dx * (ey * cp - bp * fy) - dy * (ex * cp - bp * fx) + ap * (ex * fy - ey * fx) < 0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static int HashKey(double dx, double dy, int hashSize)
		{
			// Maps the direction of (dx, dy) to a pseudo-angle in [0, 1] that grows with the
			// angle, then to a bucket. Example with hashSize 10: (1, 0) gives 0.5 and bucket 5,
			// (0, 1) gives 0.75 and bucket 7, and (-1, 0) gives 0 and bucket 0; the modulo folds a
			// ratio of exactly 1 into bucket 0.
			double xRatio = dx / (Math.Abs(dx) + Math.Abs(dy));
			xRatio = (dy > 0 ? 3 - xRatio : 1 + xRatio) / 4; // [0..1]
			return (int)(Math.Floor(xRatio * hashSize) % hashSize);
		}
	}
}
