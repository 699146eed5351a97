/*
 * Sorts reference points by IMU timestamp, links each neighbouring pair into a
 * DistantReferencePointConnection, and then either applies those segments to trajectory data or
 * reports one line statistic per segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing.Internal
{
    internal sealed class DistantReferencePointSynchronization
    {
        public DistantReferencePointSynchronization(IEnumerable<DistantReferencePoint> distantReferencePoints)
        {
            if (distantReferencePoints == null)
            {
                throw new ArgumentNullException(nameof(distantReferencePoints));
            }

            DistantReferencePoints = distantReferencePoints.OrderBy(o => o.IMUData.TimeStamp).ToArray();
            var length = DistantReferencePoints.Length;
            // At least one point is required, and n points give n - 1 connections. Two points with
            // equal timestamps make a connection's constructor throw.
            if (length == 0)
            {
                throw new ArgumentException(length.ToString(), nameof(distantReferencePoints));
            }

            var count = length - 1;
            Connections = new DistantReferencePointConnection[count];
            for (var limit = 0; limit < count; limit++)
            {
                Connections[limit] = new DistantReferencePointConnection(DistantReferencePoints[limit], DistantReferencePoints[limit + 1]);
            }
        }

        public DistantReferencePoint[] DistantReferencePoints { get; }
        public DistantReferencePointConnection[] Connections { get; }

        internal void TransformData(List<TrolleyIMUDataPoint> data)
        {
            // A single point yields no connections, so the trajectory is only shifted by that
            // point's target offset, with no rotation or scaling.
            if (DistantReferencePoints.Length == 1)
            {
                var offset = DistantReferencePoints[0].GetTargetOffset();
                foreach (var p in data)
                {
                    p.Position += offset;
                }
            }
            else
            {
                DistantReferencePointConnection.ApplyTransforms(data, Connections);
            }
        }

        /// <summary>
        /// Entries are produced lazily, one per connection, so a single reference point gives none.
        /// </summary>
        internal IEnumerable<IMULineStatistics> EnumerateLineStatistics()
        {
            foreach (var connection in Connections)
            {
                var segment = new[] { connection.P1, connection.P2 };
                yield return new IMULineStatistics(connection.Rotation, connection.OdometerScale, segment);
            }
        }
    }
}
