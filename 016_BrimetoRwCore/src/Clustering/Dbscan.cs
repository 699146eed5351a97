/*
 * Groups items into density-based clusters using a caller-supplied distance function, keeping each
 * item's cluster as a byte id on a shared DbscanPoint wrapper. EnumerateClusters labels every
 * point in one pass and then yields the clusters in id order. EnumerateClusterAt instead clears
 * the ids and grows only the cluster reachable from a target, marking returned points with the
 * visited id. _status records which mode last wrote the ids, so each mode knows whether to reuse
 * or clear them. Every neighbor search scans all points, one metric call per point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Rw.Core.Clustering
{
    public class Dbscan<T>
    {
        /// <summary>
        /// Counts every item within epsilon inclusive, so the target itself counts when it is in
        /// the sequence; no DbscanPoint state is read or changed.
        /// </summary>
        public static int CountNeighborsAt(T target, double epsilon, Func<T, T, double> distanceMetric, IEnumerable<T> points)
        {
            return points.Count(c => distanceMetric(target, c) <= epsilon);
        }

        /// <summary>
        /// Records what last wrote the ids: nothing yet, a single-target expansion, an all-points
        /// pass that stopped at the id limit, or a finished all-points pass.
        /// </summary>
        private enum ClusterStatus
        {
            None,
            SingleTarget,
            Partial,
            Full
        }

        private ClusterStatus _status;
        /// <summary>
        /// Ids fit in a byte: 0 is unlabelled, 1 to 254 are cluster ids, 255 is noise, and 222 is
        /// used only by EnumerateClusterAt to mark points it has already returned.
        /// </summary>
        private const byte UndefinedClusterId = 0;
        private const byte NoiseClusterId = 255;
        private const byte VisitedClusterId = 222;

        /// <summary>
        /// Each item is wrapped once here, so cluster ids live with this instance and the caller's
        /// list is not read again.
        /// </summary>
        public Dbscan(double epsilon, Func<T, T, double> distanceMetric, int minPoints, IList<T> points)
        {
            if (double.IsNaN(epsilon) || double.IsInfinity(epsilon) ||
                epsilon < 1e-10 ||
                minPoints < 3)
            {
                throw new ArgumentOutOfRangeException();
            }

            _distanceMetric = distanceMetric;
            Epsilon = epsilon;
            MinPoints = minPoints;
            var len = points.Count;
            _points = new DbscanPoint<T>[len];

            for (var i = 0; i < len; i++)
            {
                _points[i] = new DbscanPoint<T>(points[i]);
            }
        }

        public double Epsilon { get; }

        public int MinPoints { get; }

        /// <summary>
        /// Runs the full labelling at most once, then gathers points for each id from 1 upward and
        /// stops at the first id with no points; ids are handed out consecutively, so no later
        /// cluster is skipped. Noise points never appear in a result.
        /// </summary>
        public IEnumerable<T[]> EnumerateClusters()
        {
            if (!TryComputeAllClusters())
            {
                throw new InvalidOperationException("255 or more clusters found");
            }

            for (byte clusterId = 1; clusterId < NoiseClusterId; clusterId++)
            {
                var cluster = _points
                .Where(w => w.ClusterId == clusterId)
                .Select(s => s.Point)
                .ToArray();

                if (cluster.Length == 0)
                {
                    yield break;
                }

                yield return cluster;
            }
        }

        /// <summary>
        /// Being an iterator, nothing is reset until enumeration starts. The start needs at least
        /// MinPoints neighbors, counting itself if it is in the list; otherwise nothing is yielded
        /// and _status ends as None.
        /// </summary>
        public IEnumerable<T> EnumerateClusterAt(T target)
        {
            if (_status != ClusterStatus.None)
            {
                ResetClusterIds();
                _status = ClusterStatus.None;
            }

            var cluster = GetNeighbors(target);

            if (cluster.Count < MinPoints)
            {
                yield break;
            }

            _status = ClusterStatus.SingleTarget;

            // The queue may hold a point more than once, and the visited mark yields each point
            // only once. A point adds its unvisited neighbors only when it has at least MinPoints
            // of them, as the start does.
            while (cluster.Count > 0)
            {
                var q = cluster.Dequeue();

                if (q.ClusterId == VisitedClusterId)
                {
                    // Already returned the point
                    // from neighbor search, no need
                    // to save duplicate evaluations.

                    continue;
                }

                yield return q.Point;
                q.ClusterId = VisitedClusterId;

                var neighbors = GetNeighbors(q.Point);

                if (neighbors.Count >= MinPoints)
                {
                    EnqueueAll(cluster, neighbors.Where(w => w.ClusterId != VisitedClusterId));
                }
            }
        }

        private readonly Func<T, T, double> _distanceMetric;

        private readonly DbscanPoint<T>[] _points;

        /// <summary>
        /// Returns true once every point holds a cluster or noise id. A Partial status keeps
        /// returning false, since a new pass would again run past id 254.
        /// </summary>
        private bool TryComputeAllClusters()
        {
            if (_status == ClusterStatus.Full)
            {
                return true;
            }

            if (_status == ClusterStatus.Partial)
            {
                return false;
            }

            if (_status == ClusterStatus.SingleTarget)
            {
                ResetClusterIds();
            }

            byte clusterId = UndefinedClusterId;

            foreach (var p in _points)
            {
                if (p.ClusterId != UndefinedClusterId)
                {
                    continue;
                }

                // A point with fewer than MinPoints neighbors, itself included, is marked noise.
                // Expand skips points that already hold a cluster id, but a point marked noise
                // joins the first later cluster that reaches it.
                var neighborQueue = GetNeighbors(p.Point);

                if (neighborQueue.Count < MinPoints)
                {
                    p.ClusterId = NoiseClusterId;
                    continue;
                }

                // Incrementing before use makes the first id 1; reaching 255 would clash with the
                // noise id, so labelling stops and reports failure.
                if (++clusterId == NoiseClusterId)
                {
                    _status = ClusterStatus.Partial;
                    return false;
                }

                p.ClusterId = clusterId;
                Expand(neighborQueue, clusterId);
            }

            _status = ClusterStatus.Full;
            return true;
        }

        private Queue<DbscanPoint<T>> GetNeighbors(T q)
        {
            var result = new Queue<DbscanPoint<T>>();

            foreach (var p in _points)
            {
                if (_distanceMetric(q, p.Point) <= Epsilon)
                {
                    result.Enqueue(p);
                }
            }

            return result;
        }

        /// <summary>
        /// Breadth-first growth: each unlabelled or noise point taken from the queue joins the
        /// cluster. Only points with at least MinPoints neighbors enqueue their unlabelled or noise
        /// neighbors, and the id check drops duplicates.
        /// </summary>
        private void Expand(Queue<DbscanPoint<T>> cluster, byte clusterId)
        {
            while (cluster.Count > 0)
            {
                var c = cluster.Dequeue();

                if (c.ClusterId > UndefinedClusterId && c.ClusterId != NoiseClusterId)
                {
                    continue;
                }

                c.ClusterId = clusterId;

                var neighbors = GetNeighbors(c.Point);

                if (neighbors.Count < MinPoints)
                {
                    continue;
                }

                EnqueueAll(cluster, neighbors.Where(w => w.ClusterId == UndefinedClusterId || w.ClusterId == NoiseClusterId));
            }
        }

        private void ResetClusterIds()
        {
            foreach (var p in _points)
            {
                p.ClusterId = UndefinedClusterId;
            }
        }

        private static void EnqueueAll(Queue<DbscanPoint<T>> cluster, IEnumerable<DbscanPoint<T>> neighbors)
        {
            foreach (var neighbor in neighbors)
            {
                cluster.Enqueue(neighbor);
            }
        }
    }

    /// <summary>
    /// Mutable pairing of an item with its current cluster id, shared by every search of one Dbscan
    /// instance.
    /// </summary>
    internal sealed class DbscanPoint<T>
    {
        public DbscanPoint(T point)
        {
            Point = point;
        }

        public T Point { get; }

        public byte ClusterId { get; internal set; }
    }
}
