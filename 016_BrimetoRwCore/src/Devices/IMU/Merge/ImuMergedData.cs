/*
 * Checks a set of IMU processing results, chains them greedily into one ordered and oriented
 * sequence, and keeps whatever could not be chained as left-overs. Create turns each result into a
 * segment, requires one shared base cant and reference gauge, then grows a chain from the first
 * segment by attaching pool segments at either end. Each joined segment stores its link to its
 * successor in Connection. The result is valid only when the pool empties; for left-overs, the
 * same ConnectTo tests are rerun against chained and other left-over segments to name the closest
 * attempt and why it could not be used. GetMergedTrack hands the chain to the strategy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.IMU.Merge.Connection;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Projections;
using System.IO;

namespace Brimeto.Rw.Core.Devices.IMU.Merge
{
    public class ImuMergedData
    {
        /// <summary>
        /// Chain order: index 0 is the first piece in travel direction, and each piece's IsReversed
        /// is fixed by the greedy pass.
        /// </summary>
        private readonly ImuDataSegment[] _connected;
        /// <summary>
        /// Segments the greedy pass could not attach; the last failed attempt leaves their
        /// IsReversed false, and the left-over queries toggle it again.
        /// </summary>
        private readonly ImuDataSegment[] _leftOver;

        public static ImuMergedData Create(IEnumerable<IImuProcessingResult> results)
        {
            var settings = ImuMergeSettings.Default;
            var strategy = ImuMergeStrategy.Default;
            return Create(results, settings, strategy, false);
        }

        public static ImuMergedData Create(IEnumerable<IImuProcessingResult> results, ImuMergeSettings settings, IImuMergeStrategy strategy)
        {
            return Create(results, settings, strategy, false);
        }

        public static ImuMergedData Create(IEnumerable<IImuProcessingResult> results, ImuMergeSettings settings, IImuMergeStrategy strategy, bool reverseFirstTrack)
        {
            if (results == null) { throw new ArgumentNullException(); }
            var pool = new List<ImuDataSegment>();
            foreach(var data in results)
            {
                if(data.ReferencePoints == null) { throw new ArgumentException("preview trajectory cannot be merged; absolute coordinates are required"); }
                // Start and end point numbers read the first and last measured point, so each
                // piece needs at least two.
                if(data.MeasuredPoints.Length < 2) { throw new InvalidDataException("processor has less than 2 measured points"); }
                var track = data.IMUTrack;
                if(track.FixedSide != Side.Left) { throw new ArgumentException("FixedSide " + track.FixedSide + " in movement direction"); }
                pool.Add(new ImuDataSegment(data));
            }

            // Rejects fewer than two results, including an empty sequence.
            if (pool.Count < 2) { throw new ArgumentException("nothing to merge"); }

            // Distinct counts over all pieces: any second value of base cant or reference gauge
            // rejects the whole set, since the joined track can carry only one of each.
            var cantBaseDiff = pool.Select(s => s.Data.IMUTrack.BaseCant).Distinct().Count();
            var gaugeDiff = pool.Select(s => s.Data.IMUTrack.ReferenceGauge).Distinct().Count();
            if (cantBaseDiff > 1 || gaugeDiff > 1) { throw new ArgumentException("CantBase or ReferenceGauge missmatch"); }

            // The first piece anchors the chain and the greedy pass never flips it, so this flag
            // decides the travel direction of the merged track.
            if (reverseFirstTrack) { pool[0].IsReversed = true; }
            var connected = CreateConnectionsGreedy(pool, settings);
            return new ImuMergedData(connected, pool, settings, strategy);
        }





        /// <summary>
        /// Takes pool[0] as the seed and removes it. The pool is changed in place, and whatever
        /// remains when nothing more attaches becomes the left-over list.
        /// </summary>
        private static List<ImuDataSegment> CreateConnectionsGreedy(List<ImuDataSegment> pool, ImuMergeSettings settings)
        {
            var connected = new List<ImuDataSegment> { pool[0] };
            pool.RemoveAt(0);
            while (pool.Count > 0)
            {
                if (!AddConnectionGreedy(connected, pool, settings))
                {
                    return connected;
                }
            }
            return connected;
        }

        /// <summary>
        /// Accepts the first pool segment, in pool order, that gives a valid connection, not the
        /// best one. Four cases are tried per segment: its end to the chain start as recorded, then
        /// reversed; then the chain end to its start reversed, then as recorded. A front join
        /// stores the link on the new segment and an end join on the old last segment, so every
        /// link hangs on the earlier piece.
        /// </summary>
        private static bool AddConnectionGreedy(List<ImuDataSegment> connected, List<ImuDataSegment> pool, ImuMergeSettings settings)
        {

            var eFrontStart = connected[0];
            var eFrontEnd = connected.Last();

            foreach (var toProcess in pool)
            {
                // Reset before each candidate, since an earlier failed test may have left this
                // segment reversed.
                toProcess.IsReversed = false;
                var startCandidate = toProcess.ConnectTo(eFrontStart, settings);
                if (startCandidate.IsValid)
                {
                    toProcess.Connection = startCandidate;
                    AppendFront(connected, pool, toProcess);
                    return true;
                }
                else
                {
                    toProcess.IsReversed = true;
                    startCandidate = toProcess.ConnectTo(eFrontStart, settings);
                    if (startCandidate.IsValid)
                    {
                        toProcess.Connection = startCandidate;
                        AppendFront(connected, pool, toProcess);
                        return true;
                    }

                    toProcess.IsReversed = true;
                    var endCandidate = eFrontEnd.ConnectTo(toProcess, settings);
                    if (endCandidate.IsValid)
                    {
                        eFrontEnd.Connection = endCandidate;
                        AppendEnd(connected, pool, toProcess);
                        return true;
                    }

                    toProcess.IsReversed = false;
                    endCandidate = eFrontEnd.ConnectTo(toProcess, settings);
                    if (endCandidate.IsValid)
                    {
                        eFrontEnd.Connection = endCandidate;
                        AppendEnd(connected, pool, toProcess);
                        return true;
                    }
                }

            }

            // No segment attaches at either end, so the caller stops and keeps the rest as
            // left-overs.
            return false;
        }

        private static void AppendFront(List<ImuDataSegment> connected, List<ImuDataSegment> pool, ImuDataSegment item)
        {
            // This removes from the pool that AddConnectionGreedy is iterating; that works only
            // because the caller returns right after, before the enumerator moves on.
            if (!pool.Remove(item))
            {
                throw new InvalidOperationException("Failed to remove " + item);
            }

            connected.Insert(0, item);
        }

        private static void AppendEnd(List<ImuDataSegment> connected, List<ImuDataSegment> pool, ImuDataSegment item)
        {
            if (!pool.Remove(item))
            {
                throw new InvalidOperationException("Failed to remove " + item);
            }
            connected.Add(item);
        }


        private ImuMergedData(List<ImuDataSegment> connected, List<ImuDataSegment> leftOver, ImuMergeSettings settings, IImuMergeStrategy strategy)
        {
            this._connected = connected.ToArray();
            this._leftOver = leftOver.ToArray();
            this.Settings = settings;
            this.Strategy = strategy;
            // Valid exactly when every result joined the chain.
            this.IsValid = leftOver.Count == 0;
        }

        public ImuMergeSettings Settings { get; }

        public IImuMergeStrategy Strategy { get; }

        public bool IsValid { get; }

        public IEnumerable<IImuProcessingResult> ConnectedResults => this._connected.Select(s => s.Data);
        public string StartPointNumber => this._connected[0].StartPtNo;
        public string EndPointNumber => this._connected.Last().EndPtNo;
        /// <summary>
        /// One link per join, so n chained pieces give n-1 connections; the last piece's null is
        /// skipped.
        /// </summary>
        public IEnumerable<ImuDataConnection> Connections => this._connected.Select(s => s.Connection).Where(w => w != null);

        public IEnumerable<IImuProcessingResult> LeftOverResults => this._leftOver.Select(s => s.Data);

        /// <summary>
        /// Closest attempt between any left-over and any chained piece, in both orientations and
        /// both join directions. It is recomputed on every read and toggles left-over IsReversed
        /// while doing so.
        /// </summary>
        public ImuDataConnection BestLeftOverConnection
        {
            get
            {
                if (this._leftOver.Length == 0) { return null; }
                return GetBestLeftOverConnection(this._leftOver, this._connected, false, this.Settings);
            }
        }

        public BSplineTrack GetMergedTrack()
        {
            return this.Strategy.Merge(this._connected, this.Settings);
        }




        public ImuDataConnectionQuality GetLeftOverConnectionErrorFor(IImuProcessingResult leftOver)
        {
            return GetLeftOverConnectionErrorFor(leftOver, out _, out _);
        }

        /// <summary>
        /// Throws when the result is not a left-over. It compares the best attempt against chained
        /// pieces with the best against other left-overs. If the chosen attempt graded valid, the
        /// answer is ConnectionAlreadyUsed, because the geometry fits but the matching end is
        /// already taken.
        /// </summary>
        public ImuDataConnectionQuality GetLeftOverConnectionErrorFor(IImuProcessingResult leftOver, out CoordinateOffset3D offset, out double directionAngle)
        {
            if (leftOver == null) { throw new ArgumentNullException(nameof(leftOver)); }

            var segment = this._leftOver.FirstOrDefault(f => f.Data == leftOver);
            if (segment == null) { throw new ArgumentException("given segment not found (not left over?)"); }

            var conection = GetBestLeftOverConnectionFor(segment, this._leftOver, this._connected, this.Settings);
            offset = conection.Offset;
            directionAngle = conection.DirectionAngle;
            return conection.IsValid ? ImuDataConnectionQuality.ConnectionAlreadyUsed : conection.Quality;
        }

        public override string ToString()
        {
            if (this.IsValid)
            {
                var line = string.Join(", ", this._connected.Select(s => s.ToString()).ToArray());
                return "valid [" + line + "]";
            }
            else
            {
                var connection = this.BestLeftOverConnection;
                // A valid-graded best attempt means the geometry would fit, so the failure is
                // reported as a doubly used point. Otherwise its quality, offset and angle explain
                // the rejection.
                return connection.IsValid
                    ? $"INVALID: cannot connect twice '{connection.PointNumber1}' <-> '{connection.PointNumber2}' (multiple segments connect to the same point)"
                    : $"INVALID: cannot connect '{connection.PointNumber1}' <-> '{connection.PointNumber2}' because {connection.Quality} (offset {connection.Offset}, angle {connection.DirectionAngle:F1}°)";
            }
        }


        private static ImuDataConnection GetBestLeftOverConnectionFor(ImuDataSegment leftOver, ImuDataSegment[] leftOvers, ImuDataSegment[] connected, ImuMergeSettings settings)
        {
            var unconnected = new[] { leftOver };
            var others = leftOvers.Where(w => !object.ReferenceEquals(leftOver, w)).ToArray();

            // Not null in practice because the chain always holds its seed; c2 is null when this
            // is the only left-over.
            var c1 = GetBestLeftOverConnection(unconnected, connected, false, settings) ?? throw new InvalidProgramException("connection is null although results are left over?");
            var c2 = GetBestLeftOverConnection(unconnected, others, true, settings);

            // Another left-over wins only when strictly closer, so ties go to the chained piece.
            if (c2 != null && ConnectionDistance(c2) < ConnectionDistance(c1))
            {
                return c2;
            }
            else
            {
                return c1;
            }
        }
        
        private static ImuDataConnection GetBestLeftOverConnection(ImuDataSegment[] leftOvers, ImuDataSegment[] others, bool othersAreLeftOvers, ImuMergeSettings settings)
        {
            var allConnections = EnumerateAllLeftOverConnections(leftOvers, others, othersAreLeftOvers, settings);
            // Sorted by the rounded distance first, then by the best direction agreement among
            // equally close attempts.
            var bestConnection = allConnections
                .OrderBy(o => ConnectionDistance(o))
                .ThenByDescending(o => o.DirectionDotProduct)
                .FirstOrDefault();
            return bestConnection;
        }
        
        /// <summary>
        /// Lazy iterator. Each ConnectTo runs with leftOver in the orientation just set and passes
        /// those reversal flags into the connection it builds, so results stay meaningful after the
        /// segment is reset to false. The ordering in GetBestLeftOverConnection drains it fully.
        /// </summary>
        private static IEnumerable<ImuDataConnection> EnumerateAllLeftOverConnections(ImuDataSegment[] leftOvers, ImuDataSegment[] others, bool othersAreLeftOvers, ImuMergeSettings settings)
        {
            foreach (var leftOver in leftOvers)
            {
                // Pairs with chained pieces are labelled as a second connection to one segment;
                // pairs with other left-overs as joining a piece that is itself left over.
                var reason = othersAreLeftOvers
                    ? ImuDataConnectionQuality.ConnectedSegmentAlsoLeftOver
                    : ImuDataConnectionQuality.MultiConnectionForOneSegment;

                foreach (var segment in others)
                {
                    leftOver.IsReversed = false;
                    yield return Invalidate(leftOver.ConnectTo(segment, settings), reason);
                    yield return Invalidate(segment.ConnectTo(leftOver, settings), reason);

                    leftOver.IsReversed = true;
                    yield return Invalidate(leftOver.ConnectTo(segment, settings), reason);
                    yield return Invalidate(segment.ConnectTo(leftOver, settings), reason);

                    leftOver.IsReversed = false;
                }
            }
        }

        /// <summary>
        /// Only connections that graded valid are relabelled; rejected ones keep the quality that
        /// explains the geometric failure.
        /// </summary>
        private static ImuDataConnection Invalidate(ImuDataConnection connection, ImuDataConnectionQuality reason)
        {
            if (connection.IsValid) { connection.Quality = reason; }
            return connection;
        }

        /// <summary>
        /// Euclidean length of the offset times 1000, truncated to int; e.g. lateral 0.003, station
        /// 0.004 and height 0 give 0.005, so 5. Offsets closer than a thousandth tie and fall
        /// through to the direction ordering.
        /// </summary>
        private static int ConnectionDistance(ImuDataConnection connection)
        {
            var offset = connection.Offset;
            return (int)(1000 * Math.Sqrt(
                offset.Lateral * offset.Lateral +
                offset.Station * offset.Station +
                offset.Height * offset.Height));
        }
    }
}
