/*
 * Turns a set of edges that may branch into one sequence of point indices. Create maps every point
 * to its edges and marks points with more than two edges as branch points. It then peels the graph
 * into simple chains, each stopping at a branch point or, at a dead end, walked back to its start.
 * The longest closed chain, or else the last chain, becomes the base, and the other chains are
 * joined to it at a shared end point. When no chain shares an end, the base is first extended back
 * along itself to a point where another chain touches it, and ConcaveHullSubsumptionPathLength
 * records which end that walk starts from and how many steps it takes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Hull.DelaunayInternal
{
    /// <summary>
    /// From a list of edges, extract the resulting poly line and 
    /// if needed combine the poly lines.
    /// </summary>
    sealed class ConcaveHullPolyLine
    {
        /// <summary>
        /// Point indices in walk order; a point may appear more than once when the walk goes back
        /// along itself.
        /// </summary>
        private readonly IList<int> _pointIndices;
        /// <summary>
        /// The same indices as a set, used for membership tests in CanSubsume, HasDistinctEndPoint
        /// and GetShortestPathLength.
        /// </summary>
        private readonly HashSet<int> _knownIndices;

        #region Static API ..................................................... Public Static
        /// <summary>
        /// From the list of combined edges representing a concave hull, convert to a simple
        /// hullInner object.
        /// </summary>
        public static ConcaveHullPolyLine Create(IEnumerable<DelaunayEdge> all)
        {
            Dictionary<int, IList<DelaunayEdge>> edgeMap = new Dictionary<int, IList<DelaunayEdge>>();
            HashSet<int> branchPoints = new HashSet<int>();
            // Fills edgeMap with each point's edges and collects every point that has more than
            // two.
            MapVerticesToEdges(all, edgeMap, branchPoints);

            List<ConcaveHullPolyLine> polyLines = new List<ConcaveHullPolyLine>();
            if (branchPoints.Count == 0)
            {
                // just a single poly line
                int startPoint = edgeMap.OrderBy(o => o.Value.Count).FirstOrDefault().Key;
                // Without branch points the walk starts at a point with the fewest edges, which is
                // an end of an open chain when there is one.
                if (!TryConsumeSimplePolyLine(edgeMap, branchPoints, startPoint, out var p))
                {
                    throw new ConstraintException(string.Format("failed to build simple polyline for [{0}]", edgeMap));
                }
                polyLines.Add(p);
            }
            // A branch point can start several chains, one per untaken edge; edges taken by
            // earlier chains are gone from edgeMap, so no edge is used by two chains.
            foreach (int keyBranch in branchPoints)
            {
                while (TryConsumeSimplePolyLine(edgeMap, branchPoints, keyBranch, out var poly))
                {
                    polyLines.Add(poly);
                }
            }

            if (polyLines.Count == 0)
            {
                throw new ConstraintException();
            }

            // Prefers the longest closed chain as the base; OrderBy is stable, so among equal
            // lengths the later chain is picked.
            ConcaveHullPolyLine finalPolyLine =
                polyLines.Where(w => w.IsClosed).OrderBy(o => o.Count).LastOrDefault() ??
                polyLines.Last(); // shoot any poly

            polyLines.Remove(finalPolyLine);

            while (polyLines.Count > 0)
            {
                // Chains sharing an end with the base can be joined directly; a closed one is
                // taken first, then one with an end point off the base, so the join reaches new
                // points.
                List<ConcaveHullPolyLine> mergeable = polyLines.Where(w => finalPolyLine.CanAppend(w)).ToList();
                // pick an outer ring if possible :
                ConcaveHullPolyLine mergeCandidates = mergeable.FirstOrDefault(f => f.IsClosed) ??
                                                      mergeable.FirstOrDefault(f => f.HasDistinctEndPoint(finalPolyLine)) ??
                                                      mergeable.FirstOrDefault();
                if (mergeCandidates != null)
                {
                    finalPolyLine = finalPolyLine.Append(mergeCandidates);
                    polyLines.Remove(mergeCandidates);
                    continue; // all good
                }

                // combine the shortest path :
                mergeCandidates = polyLines.FirstOrDefault(f => finalPolyLine.CanSubsume(f));
                // No chain shares an end, so this looks for one whose end lies somewhere inside
                // the base and extends the base back to it.
                if (mergeCandidates != null)
                {
                    var combined = finalPolyLine.Subsume(mergeCandidates, maxBacktrackingCount: 1000);
                    // If the walk back is too long or the result exceeds 100,000 indices, the base
                    // built so far is returned and the remaining chains are left out.
                    if (combined == null || combined.Count > 100_000)
                    {
                        return finalPolyLine;
                    }
                    finalPolyLine = combined;
                    polyLines.Remove(mergeCandidates);
                    continue;
                }

                // A remaining chain touches the base nowhere.
                throw new ConstraintException("failed to merge all poly lines");
            }

            return finalPolyLine;
        }

        // Edges form a chain with exactly two points with one edge.
        // Other point have connections with 2 set N points.
        // Starting on a node with 1 edge, find the chain of points,
        // Connecting each point with the only other edge available (pop from stack).
        // Stop when entering a branch point.
        private static bool TryConsumeSimplePolyLine(Dictionary<int, IList<DelaunayEdge>> edgeMap, HashSet<int> branchPoints, int startPoint, out ConcaveHullPolyLine poly)
        {
            // A start point with no untaken edges yields no chain.
            if (edgeMap[startPoint].Count == 0)
            {
                poly = null;
                return false; // noting to look for
            }

            List<int> polyLine = new List<int> { startPoint };
            while (TryConsumeNextEdge(edgeMap, polyLine))
            {
                int lastPoint = polyLine[polyLine.Count - 1];
                // Reaching a branch point ends the chain there, so that point is the end shared
                // with other chains; the start point itself is never checked.
                if (branchPoints.Contains(lastPoint))
                {
                    poly = new ConcaveHullPolyLine(polyLine);
                    return true;
                }
            }

            // At a dead end the chain is walked back to its start, so it returns where it began
            // and counts as closed. Example: [4, 7, 9] becomes [4, 7, 9, 7, 4].
            for (int i = polyLine.Count - 2; i >= 0; i--)
            {
                polyLine.Add(polyLine[i]);
            }
            poly = new ConcaveHullPolyLine(polyLine);
            return true;
        }

        /// <summary>
        /// Extends the walk by one edge from its last point, appending the edge's other end and
        /// removing the edge from the lists of both its end points. Returns false when the last
        /// point has no edges left.
        /// </summary>
        private static bool TryConsumeNextEdge(Dictionary<int, IList<DelaunayEdge>> edgeMap, List<int> poly)
        {
            int count = poly.Count;
            int lastPoint = poly[count - 1];
            IList<DelaunayEdge> edges = edgeMap[lastPoint];
            // iterate backwards, consuming last edge first :
            for (int i = edges.Count - 1; i >= 0; i--)
            {
                // Scanning from the back takes edges that start at the last point before edges
                // that end there, because of the order MapVerticesToEdges builds.
                DelaunayEdge item = edges[i];
                if (item.A == lastPoint)
                {
                    poly.Add(item.B);
                    RemoveEdge(edgeMap, item);
                    return true;
                }
                else if (item.B == lastPoint)
                {
                    poly.Add(item.A);
                    RemoveEdge(edgeMap, item);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists each edge under both of its end points; a point that reaches a third edge is a
        /// branch point.
        /// </summary>
        private static void MapVerticesToEdges(
            IEnumerable<DelaunayEdge> edges,
            Dictionary<int, IList<DelaunayEdge>> edgeMap,
            HashSet<int> branchPoints)
        {
            foreach (DelaunayEdge item in edges)
            {
                if (!edgeMap.TryGetValue(item.A, out IList<DelaunayEdge> list))
                {
                    list = new List<DelaunayEdge>();
                    edgeMap.Add(item.A, list);
                }
                list.Add(item);
                if (list.Count > 2)
                {
                    branchPoints.Add(item.A);
                }

                if (!edgeMap.TryGetValue(item.B, out list))
                {
                    list = new List<DelaunayEdge>();
                    edgeMap.Add(item.B, list);
                }
                // Edges ending at a point go to the front of its list and edges starting there go
                // to the back; TryConsumeNextEdge relies on this order.
                list.Insert(0, item);
                if (list.Count > 2)
                {
                    branchPoints.Add(item.B);
                }
            }
        }

        /// <summary>
        /// Removes the first equal entry from each end point's list, so the edge cannot be walked
        /// again from either side.
        /// </summary>
        private static void RemoveEdge(Dictionary<int, IList<DelaunayEdge>> edgeMap, DelaunayEdge edge)
        {
            edgeMap[edge.A].Remove(edge);
            edgeMap[edge.B].Remove(edge);
        }
        #endregion

        public ConcaveHullPolyLine(IList<int> pointIndices)
        {
            // An empty list would have no first or last index.
            if (pointIndices == null || pointIndices.Count == 0)
            {
                throw new ArgumentException();
            }

            _pointIndices = pointIndices;
            _knownIndices = new HashSet<int>(pointIndices);
            // A single-point list counts as closed, since its first and last index are the same.
            IsClosed = FirstIndex == LastIndex;
        }

        public bool IsClosed { get; }

        public int Count => _pointIndices.Count;

        public int FirstIndex => _pointIndices[0];

        public int LastIndex => _pointIndices[_pointIndices.Count - 1];

        /// <summary>
        /// Counts visits that repeat an earlier point; [1, 2, 3, 2, 1] gives 5 - 3 = 2.
        /// </summary>
        public int Duplicates => Count - _knownIndices.Count;

        public IEnumerable<Point2D> Enumerate(DelaunayTriangulation delaunay, bool reverse = false)
        {
            IReadOnlyList<Point2D> points = delaunay?.Points ?? throw new ArgumentNullException(nameof(delaunay));
            // Enumerable.Reverse returns a reversed sequence without changing the stored order.
            IEnumerable<int> item = reverse ? _pointIndices.Reverse() : _pointIndices;
            foreach (int i in item)
            {
                yield return points[i];
            }
        }

        public bool CanAppend(ConcaveHullPolyLine other)
        {
            if (other == null) return false;
            // True when any end of this chain equals any end of the other, which is exactly the
            // case Append handles.
            return FirstIndex == other.LastIndex ||
                   FirstIndex == other.FirstIndex ||
                   LastIndex == other.FirstIndex ||
                   LastIndex == other.LastIndex;
        }

        public bool HasDistinctEndPoint(ConcaveHullPolyLine other)
        {
            if (other == null) return false;
            bool containsFirst = other._knownIndices.Contains(FirstIndex);
            bool containsLast = other._knownIndices.Contains(LastIndex);
            // True when at least one end of this chain is not on the other; Create passes the base
            // as the other, so a join then reaches a point off the base.
            return !containsFirst || !containsLast;
        }

        public ConcaveHullPolyLine Append(ConcaveHullPolyLine other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            List<int> combined = new List<int>();
            // The checks run in this order, so when several end pairs match, the first one wins,
            // and the shared point is written once. Example: [1, 2, 3] with [3, 4] gives [1, 2, 3,
            // 4].
            if (LastIndex == other.FirstIndex)
            {
                combined.AddRange(_pointIndices);
                combined.AddRange(other._pointIndices.Skip(1));
            }
            else if (other.LastIndex == FirstIndex)
            {
                combined.AddRange(other._pointIndices);
                combined.AddRange(_pointIndices.Skip(1));
            }
            else if (LastIndex == other.LastIndex)
            {
                // Both chains end at the same point, so the other is added reversed: [1, 2, 3]
                // with [5, 4, 3] gives [1, 2, 3, 4, 5].
                combined.AddRange(_pointIndices);
                combined.AddRange(other._pointIndices.Reverse().Skip(1));
            }
            else if (FirstIndex == other.FirstIndex)
            {
                // Both chains start at the same point, so this chain is reversed first: [1, 2, 3]
                // with [1, 6] gives [3, 2, 1, 6].
                combined.AddRange(_pointIndices.Reverse());
                combined.AddRange(other._pointIndices.Skip(1));
            }
            else
            {
                throw new InvalidOperationException("cannot merge complex graphs");
            }
            return new ConcaveHullPolyLine(combined);
        }

        /// <summary>
        /// True when either end of the other chain lies anywhere on this one.
        /// </summary>
        public bool CanSubsume(ConcaveHullPolyLine other)
        {
            if (other == null) return false;
            return _knownIndices.Contains(other.FirstIndex) ||
                   _knownIndices.Contains(other.LastIndex);
        }

        /// <summary>
        /// Measures how far each end of the other chain is from the nearer end of this chain,
        /// extends this chain back along itself to the closer one and appends the other there.
        /// Returns null when the limit check fails and throws when neither end is found.
        /// </summary>
        public ConcaveHullPolyLine Subsume(ConcaveHullPolyLine other, int maxBacktrackingCount)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            var dFirst = GetShortestPathLength(other.FirstIndex);
            var dLast = GetShortestPathLength(other.LastIndex);
            if (dFirst.IsValid && dFirst.IsShorterThan(dLast))
            {
                // The limit is checked against the distance to the other end of the chain being
                // subsumed.
                if (dLast.Distance >= maxBacktrackingCount)
                {
                    return null;
                }
                return Backtrack(dFirst).Append(other);
            }

            if (dLast.IsValid && dLast.IsShorterThan(dFirst))
            {
                if (dFirst.Distance >= maxBacktrackingCount)
                {
                    return null;
                }
                return Backtrack(dLast).Append(other);
            }

            throw new ArgumentException(dFirst + " | " + dLast);
        }

        /// <summary>
        /// Finds the occurrence of targetIndex nearest to either end by stepping inward from both
        /// ends at once; the head is checked first, so a tie counts from the start. Example: in [1,
        /// 2, 3, 4, 5], 4 is found at j = 3, one step back from the end, and 2 at i = 1, one step
        /// from the head.
        /// </summary>
        private ConcaveHullSubsumptionPathLength GetShortestPathLength(int targetIndex)
        {
            if (!_knownIndices.Contains(targetIndex))
            {
                return ConcaveHullSubsumptionPathLength.Invalid;
            }

            var list = _pointIndices; // trick is to alternate between head and tail
            int n = list.Count;
            // A target at index 0 or at the last index gives a distance of 0, which reads as
            // Invalid; Create calls Subsume only after CanAppend has failed, so no end of the
            // other chain is an end of this one.
            for (int i = 0, j = n - 1; i <= j; i++, j--)
            {
                int left = list[i];
                int right = list[j];
                if (left == targetIndex)
                {
                    return ConcaveHullSubsumptionPathLength.FromStart(i, targetIndex);
                }
                if (right == targetIndex)
                {
                    return ConcaveHullSubsumptionPathLength.FromEnd(j, n, targetIndex);
                }
            }

            return ConcaveHullSubsumptionPathLength.Invalid;
        }

        /// <summary>
        /// Walks back from one end of the chain by path.Distance steps, so the new chain ends or
        /// starts at the target point, where Append can join the other chain.
        /// </summary>
        private ConcaveHullPolyLine Backtrack(ConcaveHullSubsumptionPathLength path)
        {
            var list = _pointIndices;
            int count = list.Count;
            var fwd = new List<int>(count + path.Distance);
            // Example: [1, 2, 3, 4, 5] walked one step back adds list[3] and becomes [1, 2, 3, 4,
            // 5, 4], which now ends at 4.
            if (path.StartsAtBack)
            {
                fwd.AddRange(_pointIndices);
                for (int i = 1; i <= path.Distance; i++)
                {
                    fwd.Add(list[count - i - 1]);
                }
            }
            else
            {
                // Example: [1, 2, 3, 4, 5] walked one step from the head puts list[1] in front and
                // becomes [2, 1, 2, 3, 4, 5], which now starts at 2.
                for (int i = path.Distance; i > 0; i--)
                {
                    fwd.Add(list[i]);
                }
                fwd.AddRange(list);
            }
            return new ConcaveHullPolyLine(fwd);
        }
        public override string ToString()
        {
            if (!IsClosed)
            {
                return string.Format("from {0,3} --({1})-> {2,3} (open)", FirstIndex, Count, LastIndex);
            }
            return string.Format("from {0,3} <-({1})-> {2,3} (closed loop)", FirstIndex, Count, LastIndex);
        }
    }

    /// <summary>
    /// Signed step count from an end of a chain to a target point: positive counts from the head,
    /// negative from the back, and 0, the default, means invalid.
    /// </summary>
    internal readonly struct ConcaveHullSubsumptionPathLength
    {
        private readonly int _distanceValue;

        internal static ConcaveHullSubsumptionPathLength FromStart(int i, int targetIndex)
        {
            return new ConcaveHullSubsumptionPathLength(i, targetIndex);
        }

        internal static ConcaveHullSubsumptionPathLength FromEnd(int j, int n, int targetIndex)
        {
            // j - n + 1 is zero at the last index and negative before it; j = 3 and n = 5 give -1.
            return new ConcaveHullSubsumptionPathLength(j - n + 1, targetIndex);
        }

        internal static ConcaveHullSubsumptionPathLength Invalid => default;

        private ConcaveHullSubsumptionPathLength(int distanceValue, int targetIndex)
        {
            _distanceValue = distanceValue;
            Target = targetIndex;
        }

        public int Target { get; }

        public bool IsValid => _distanceValue != 0;
        public bool IsInvalid => _distanceValue == 0;

        public int Distance => Math.Abs(_distanceValue);

        public bool StartsAtHead => _distanceValue > 0;
        public bool StartsAtBack => _distanceValue < 0;

        /// <summary>
        /// An invalid length is never shorter, and any valid one is shorter than an invalid one;
        /// equal distances count as shorter, so in Subsume the first end wins a tie.
        /// </summary>
        public bool IsShorterThan(ConcaveHullSubsumptionPathLength other)
        {
            if (IsInvalid) return false;
            if (other.IsInvalid) return true;
            return Distance <= other.Distance;
        }

        public override string ToString()
        {
            if (_distanceValue == 0)
            {
                return "invalid";
            }
            // Negative values already carry their sign, so only the head form adds a plus.
            if (_distanceValue <= 0)
            {
                return $"back {_distanceValue} => {Target}";
            }
            return $"head +{_distanceValue} => {Target}";
        }
    }
}
