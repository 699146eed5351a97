/*
 * Peels long boundary edges off a Delaunay triangulation and groups the remaining edges into
 * connected edge chains. GetOuterConcaveEdges starts from the convex hull edges. It repeatedly
 * removes the longest edge at or above the limit and replaces it with the two inner edges of the
 * triangle behind it, which leaves a boundary list sorted by length. GetConcaveGroups hands that
 * list to TryExtractConcaveShape, which seeds a builder with the list's last edge, and
 * GreedyConsume then pulls in every edge that touches a known point. The list is shared and
 * shrinks, so each later group is built from the leftovers. Each builder keeps its edges as an
 * ordered linked chain, tracks whether they still form one poly line, and in ToPolyLine either
 * walks them directly or passes them to ConcaveHullPolyLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Hull.DelaunayInternal
{
    /// <summary>
    /// An edge builder for concave Delaunay Meshes.
    /// </summary>
    sealed class ConcaveHullBuilder : IConcaveHullShape
    {
        /// <summary>
        /// Supplies point coordinates for ToPolyLine; edges refer to points by index into its
        /// Points.
        /// </summary>
        private readonly DelaunayTriangulation _delaunay;
        /// <summary>
        /// Every point index that is an end of some stored edge; an incoming edge is attached only
        /// if it shares one of these.
        /// </summary>
        private readonly HashSet<int> _knownPoints;
        /// <summary>
        /// Edges in chain order: while IsPolyLine holds, each edge's B equals the next edge's A.
        /// </summary>
        private readonly LinkedList<DelaunayEdge> _edges;
        /// <summary>
        /// When false, an edge whose exact reverse is already stored is consumed without being
        /// added.
        /// </summary>
        private readonly bool _allowDuplicateEdges;

        #region Creating the concave edge builders ..................................... Public Static
        /// <summary>
        /// Lazily yields one builder per connected group; enumeration stops the first time a seed
        /// edge connects to no remaining edge.
        /// </summary>
        internal static IEnumerable<ConcaveHullBuilder> GetConcaveGroups(
            DelaunayTriangulation delaunay,
            double maxEdgeLength,
            bool allowDuplicateEdges)
        {
            IList<DelaunayEdge> edges = GetOuterConcaveEdges(delaunay, maxEdgeLength);
            while (TryExtractConcaveShape(delaunay, edges, allowDuplicateEdges, out ConcaveHullBuilder builder))
            {
                yield return builder;
            }
        }

        internal static IList<DelaunayEdge> GetOuterConcaveEdges(DelaunayTriangulation delaunay, double maxEdgeLength)
        {
            // Lengths are compared squared to avoid square roots; a limit of 2 gives 4, so an edge
            // of squared length 4 or more is peeled.
            double maxEdgeLengthSquared = maxEdgeLength * maxEdgeLength;
            IReadOnlyList<Point2D> points = delaunay.Points;
            IReadOnlyList<int> triangleIndices = delaunay.TriangleIndices;
            IReadOnlyList<int> halfEdges = delaunay.HalfEdgeIndices;
            List<DelaunayEdge> sortedEdges = GetSortedConvexHullEdges(delaunay);
            HashSet<int> processedEdges = new HashSet<int>(sortedEdges.Select(s => s.HalfEdge));

            while (sortedEdges.Count > 0)
            {
                // The list is kept in the DelaunayEdge ordering, ascending length, so the last
                // entry is the longest boundary edge.
                int last = sortedEdges.Count - 1;
                var item = sortedEdges[last];
                // Once the longest edge is shorter than the limit, every remaining edge is too,
                // and the list is the finished boundary.
                if (item.LengthSquared < maxEdgeLengthSquared)
                {
                    return sortedEdges; // no longer edges to shape concave hull
                }
                sortedEdges.RemoveAt(last); // remove the last edge from the list
                int h1pA = item.A;
                int h1pB = item.B;
                // search ccw triangle for more edges :
                int ha = TriMesh.NextHalfEdge(item.HalfEdge);
                int hb = TriMesh.NextHalfEdge(ha);
                int hbp = triangleIndices[hb];
                int haz = halfEdges[ha];
                int hbz = halfEdges[hb];
                Point2D hbpPoint = points[hbp];
                // A twin of -1 means that side already lies on the convex hull, so nothing is
                // added; processedEdges keeps an inner edge from being queued twice when it is
                // reached from both sides.
                if (hbz != -1 && processedEdges.Add(hbz))
                {
                    double distanceSquared = Point2D.SquaredDistance(points[h1pA], hbpPoint);
                    InsertIntoSortedList(sortedEdges, new DelaunayEdge(hbz, h1pA, hbp, distanceSquared));
                }
                if (haz != -1 && processedEdges.Add(haz))
                {
                    double distanceSquared = Point2D.SquaredDistance(hbpPoint, points[h1pB]);
                    InsertIntoSortedList(sortedEdges, new DelaunayEdge(haz, hbp, h1pB, distanceSquared));
                }
            }

            // Every edge was peeled, so no boundary is left.
            return Array.Empty<DelaunayEdge>();
        }

        /// <summary>
        /// BinarySearch returns the index of an equal item or the bitwise complement of the
        /// insertion point, and inserting at either keeps the order. Example: lengths [1, 4, 9] and
        /// a new 5 give ~2, so it lands at index 2 as [1, 4, 5, 9].
        /// </summary>
        private static void InsertIntoSortedList(List<DelaunayEdge> sorted, DelaunayEdge item)
        {
            int searchIndex = sorted.BinarySearch(item);
            if (searchIndex >= 0)
            {
                sorted.Insert(searchIndex, item);
            }
            else
            {
                sorted.Insert(~searchIndex, item);
            }
        }

        /// <summary>
        /// Collects every half-edge without a twin, which is exactly the convex hull, as an edge
        /// from its start point to the start of the next half-edge in the same triangle.
        /// </summary>
        private static List<DelaunayEdge> GetSortedConvexHullEdges(DelaunayTriangulation delaunay)
        {
            IReadOnlyList<int> triangleIndices = delaunay.TriangleIndices;
            IReadOnlyList<int> halfEdges = delaunay.HalfEdgeIndices;
            IReadOnlyList<Point2D> points = delaunay.Points;
            // TriangleIndices holds one entry per half-edge, three per triangle, so this bounds
            // the half-edge loop.
            int prunedCount = triangleIndices.Count;
            List<DelaunayEdge> hullEdges = new List<DelaunayEdge>(delaunay.HullCount);

            for (int h = 0; h < prunedCount; h++)
            {
                if (halfEdges[h] == -1)
                {// convex hull
                    int p1 = triangleIndices[h];
                    int p2 = triangleIndices[TriMesh.NextHalfEdge(h)];
                    double distSquared = Point2D.SquaredDistance(points[p1], points[p2]);
                    hullEdges.Add(new DelaunayEdge(h, p1, p2, distSquared));
                }
            }
            hullEdges.Sort(); // sorted increasing construction length
            return hullEdges;
        }

        /// <summary>
        /// Grows a region outward from triangle t. Each edge longer than the limit is crossed into
        /// the neighbouring triangle and replaced by that triangle's two other edges, until only
        /// short edges bound the region. Returns false as soon as a long edge lies on the convex
        /// hull; on true, edges holds the bounding edges.
        /// </summary>
        internal static bool TryExpandFromTriangle(DelaunayTriangulation delaunay, int t, double maxEdgeLengthSquared, out List<DelaunayEdge> edges)
        {
            IReadOnlyList<Point2D> points = delaunay.Points;
            IReadOnlyList<int> p = delaunay.TriangleIndices;
            IReadOnlyList<int> h = delaunay.HalfEdgeIndices;
            (int e0, int e1, int e2) = TriMesh.EdgesOfTriangle(t);
            (int p0, int p1, int p2) = delaunay.GetTriangleIndices(t);
            Point2D p0Point = points[p0];
            Point2D p1Point = points[p1];
            Point2D p2Point = points[p2];
            edges = new List<DelaunayEdge>
            {
                new DelaunayEdge(e0, p0, p1, Point2D.SquaredDistance(p0Point, p1Point)),
                new DelaunayEdge(e1, p1, p2, Point2D.SquaredDistance(p1Point, p2Point)),
                new DelaunayEdge(e2, p2, p0, Point2D.SquaredDistance(p2Point, p0Point)),
            };
            int i = 0;
            HashSet<int> set = new HashSet<int> { e0, e1, e2 };
            while (i < edges.Count)
            {
                var item = edges[i];
                // Short edges stay and the index moves on; a replaced edge keeps i unchanged so
                // its replacements are tested next.
                if (item.LengthSquared <= maxEdgeLengthSquared)
                {
                    ++i; // consider only long edges
                    continue;
                }
                int hbz = h[item.HalfEdge]; // longest edge, shape the convex hull
                // No twin means the long edge is on the convex hull, so the region cannot be
                // bounded by short edges.
                if (hbz < 0)
                {
                    return false;
                }
                int ha = TriMesh.NextHalfEdge(hbz);
                int hb = TriMesh.NextHalfEdge(ha);
                // If the neighbouring triangle already belongs to the region, the crossed edge is
                // interior and is dropped. The || short-circuits, so the later half-edges are
                // added only after the earlier ones succeed.
                if (!set.Add(hbz) || !set.Add(ha) || !set.Add(hb))
                {
                    edges.RemoveAt(i);
                    continue;
                }

                // hbz runs p0→p1 in the neighbour, so ha runs p1→p2 and hb runs p2→p0; writing
                // them in that order keeps the chain running from p1 to p0, like the edge it
                // replaces.
                p0 = p[hbz];
                p1 = p[ha];
                p2 = p[hb];
                p0Point = points[p0];
                p1Point = points[p1];
                p2Point = points[p2];

                DelaunayEdge e0Item = new DelaunayEdge(ha, p1, p2, Point2D.SquaredDistance(p1Point, p2Point));
                DelaunayEdge e1Item = new DelaunayEdge(hb, p2, p0, Point2D.SquaredDistance(p2Point, p0Point));
                edges[i] = e0Item;
                edges.Insert(i + 1, e1Item);
                continue;
            }
            return true;
        }

        /// <summary>
        /// Seeds a builder with the last, longest edge and removes it from the shared list, then
        /// consumes every edge reachable from it. Returns false on null or empty input, and also
        /// when nothing joined the seed; in that case builder is still assigned.
        /// </summary>
        internal static bool TryExtractConcaveShape(DelaunayTriangulation delaunay, IList<DelaunayEdge> edges, bool allowDuplicateEdges, out ConcaveHullBuilder builder)
        {
            if (edges == null || delaunay == null)
            {
                builder = null;
                return false;
            }
            int lastIndex = edges.Count - 1;
            if (lastIndex < 0)
            {
                builder = null;
                return false;
            }
            DelaunayEdge first = edges[lastIndex];
            builder = new ConcaveHullBuilder(delaunay, first, allowDuplicateEdges);

            edges.RemoveAt(lastIndex); // remove the element that initialized the list
            if (builder.GreedyConsume(edges) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a one-edge chain, which is trivially a poly line and is open because one edge
        /// cannot start where it ends.
        /// </summary>
        private ConcaveHullBuilder(DelaunayTriangulation delaunay, DelaunayEdge start, bool allowDuplicateEdges)
        {
            _delaunay = delaunay;
            _knownPoints = new HashSet<int> { start.A, start.B };
            _edges = new LinkedList<DelaunayEdge>();
            _edges.AddFirst(start);
            _allowDuplicateEdges = allowDuplicateEdges;
            IsPolyLine = true;
            IsClosedPolyLine = false;
        }

        // Note that from parts of the hullInner, edges might allow for multiple ways to visit the points.
        // Because edges are iteratively extracted, this may reduce the amount of data to visit.
        private int GreedyConsume(IList<DelaunayEdge> edges)
        {
            // Each successful step removes one edge from the list, so the loop ends when the list
            // is empty or no remaining edge touches a known point.
            int count = 0;
            while (TryConsumeEdge(edges))
            {
                ++count;
            }

            // Closed only when the chain is a single poly line whose first start point equals its
            // last end point.
            IsClosedPolyLine = IsPolyLine && _edges.First.Value.A == _edges.Last.Value.B;
            return count;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryConsumeEdge(IList<DelaunayEdge> edges)
        {
            // Scans from the end and restarts after each success, so the most recently queued
            // edges are tried first; only one edge is consumed per call.
            int count = edges.Count;
            if (count == 0)
            {
                return false;
            }
            // start with the last edge and connect all
            for (int i = count - 1; i >= 0; i--)
            {
                DelaunayEdge edge = edges[i];
                if (TryConnect(edge))
                {
                    edges.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryConnect(DelaunayEdge edge)
        {
            int a = edge.A;
            int b = edge.B;
            bool knowA = _knownPoints.Contains(a);
            bool knowB = _knownPoints.Contains(b);
            // An edge touching no known point belongs to another group or is not reachable yet.
            if (!knowA && !knowB)
            {
                return false;
            }

            // If only A is known, the edge leaves the chain and goes after an edge ending at A. If
            // only B is known, it enters the chain and goes before an edge starting at B.
            if (!knowB)
            {
                InsertFromTail(edge);
            }
            else if (!knowA)
            {
                InsertFromHead(edge);
            }
            else
            {
                // Both ends are known; unless duplicates are allowed, a stored reverse edge
                // describes the same segment and the edge is consumed without being stored.
                if (!_allowDuplicateEdges && _edges.Any(e => e.A == b && e.B == a))
                {
                    return true; // no need to connect, already exists
                }
                InsertFromHead(edge);
            }

            // Marks the new end point as known so later edges can attach to it; adding an index
            // that is already known has no effect.
            _knownPoints.Add(a);
            _knownPoints.Add(b);

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InsertFromHead(DelaunayEdge edge)
        {
            // Because B is known, some stored edge has it as an end, so the walk from the head
            // finds a place. Example: with chain 3→5, 5→7, the edge 1→3 matches the first node and
            // becomes the new head, and the chain is still a poly line.
            int b = edge.B;
            LinkedListNode<DelaunayEdge> node = _edges.First;
            do
            {
                DelaunayEdge item = node.Value;
                if (item.A == b)
                {
                    node = _edges.AddBefore(node, edge);
                    IsPolyLine &= node.Previous == null ||
                                  node.Previous.Value.B == edge.A;
                    return;
                }
                // Two edges ending at the same point cannot lie on one directed chain, so the edge
                // is stored beside it and the chain becomes a graph.
                if (item.B == b)
                {
                    _edges.AddBefore(node, edge);
                    IsPolyLine = false;
                    return;
                }
                node = node.Next;
            } while (node != null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InsertFromTail(DelaunayEdge edge)
        {
            // Mirrors InsertFromHead, walking from the tail: the edge goes after a node ending at
            // its A, and a node starting at that A turns the chain into a graph.
            int a = edge.A;
            LinkedListNode<DelaunayEdge> node = _edges.Last;
            do
            {
                DelaunayEdge item = node.Value;
                if (item.B == a)
                {
                    // Inserting mid-chain keeps a poly line only if the following edge starts
                    // where this edge ends.
                    node = _edges.AddAfter(node, edge);
                    IsPolyLine &= node.Next == null ||
                                  node.Next.Value.A == edge.B;
                    return;
                }
                if (item.A == a)
                {
                    _edges.AddAfter(node, edge);
                    IsPolyLine = false;
                    return;
                }
                node = node.Previous;
            } while (node != null);
        }
        #endregion

        #region Delaunay Edge Collection ............................................... Public API
        public int NumberOfDistinctPoints => _knownPoints.Count;

        public int NumberOfEdges => _edges.Count;

        /// <summary>
        /// When true, the edges of the builder form a single poly line.
        /// </summary>
        public bool IsPolyLine { get; private set; }

        /// <summary>
        /// True only after GreedyConsume, and only when the poly line returns to its start point.
        /// </summary>
        public bool IsClosedPolyLine { get; private set; }

        public IEnumerable<DelaunayEdge> Edges => _edges;

        /// <summary>
        /// A poly line yields each edge's start and then the last end, so a closed chain repeats
        /// its first point at the end; a graph is reordered by ConcaveHullPolyLine instead.
        /// </summary>
        public IEnumerable<Point2D> ToPolyLine()
        {
            IReadOnlyList<Point2D> points = _delaunay.Points;
            if (IsPolyLine)
            {
                foreach (Point2D x in _edges.Select(s => points[s.A]))
                {
                    yield return x;
                }
                DelaunayEdge last = _edges.Last.Value;
                yield return points[last.B];
                yield break;
            }

            var polygon = ConcaveHullPolyLine.Create(_edges);
            foreach (Point2D item in polygon.Enumerate(_delaunay, reverse: false))
            {
                yield return item;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (IsPolyLine)
            {
                // Shows the first start point followed by the end points of at most 20 edges.
                sb.Append(IsClosedPolyLine ? "Closed Poly " : " Open  Poly ");
                sb.Append(_edges.First.Value.A);
                sb.Append('-');
                sb.Append(string.Join("-", _edges.Take(20).Select(s => s.B)));
            }
            else
            {
                sb.Append("GRAPH ");
                int node = _edges.First.Value.A;
                sb.Append(node);
                foreach (DelaunayEdge edge in _edges.Take(20))
                {
                    // A ? marks an edge that does not start where the previous one ended.
                    if (edge.A == node)
                    {
                        sb.Append('-');
                        sb.Append(edge.B);
                    }
                    else
                    {
                        sb.Append(" ? ");
                        sb.Append(edge.A);
                        sb.Append('-');
                        sb.Append(edge.B);
                    }
                    node = edge.B;
                }
            }

            if (NumberOfEdges > 20) sb.Append(" ...");
            sb.Append(" | n=");
            sb.Append(NumberOfDistinctPoints);

            return sb.ToString();
        }
        #endregion
    }
}
