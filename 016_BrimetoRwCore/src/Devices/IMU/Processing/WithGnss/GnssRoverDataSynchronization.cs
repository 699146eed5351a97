/*
 * Pulls a fitted IMU trajectory onto the GNSS fixes recorded while the trolley moved (rover data).
 * Each fix is matched to the trajectory sample whose antenna position lies closest to it in plan
 * (the antenna sits at the given lateral/forward/height offset from the sample's left rail inner
 * edge). The difference fix minus antenna position is the correction at that sample; between
 * two matched samples the correction changes linearly with the odometer, and it is added to the
 * positions of all samples from the first to the last match. Samples outside the section keep
 * their positions. The progress callback gets 0 to 100 and cancels by returning true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Trees;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss
{
    internal sealed class GnssRoverDataSynchronization
    {
        private readonly IMUDataProcessor _processor;
        private readonly GpsPoint[] _points;
        private readonly CoordinateOffset3D _antennaOffset;
        private readonly Func<int, bool> _progressCallback;

        public GnssRoverDataSynchronization(IMUDataProcessor processor, GpsPoint[] points, CoordinateOffset3D antennaOffset,
            Func<int, bool> progressCallback)
        {
            _processor = processor ?? throw new ArgumentNullException(nameof(processor));
            _points = points ?? throw new ArgumentNullException(nameof(points));
            _antennaOffset = antennaOffset;
            _progressCallback = progressCallback ?? (p => false);
        }

        /// <summary>
        /// Moves the trajectory samples onto the fixes; returns false if cancelled or if fewer
        /// than two fixes could be matched.
        /// </summary>
        public bool FitGnssPoints()
        {
            var data = _processor.Data;
            var fixes = _points.Where(p => !p.IsUndefined()).ToArray();
            if (data.Count < 2 || fixes.Length < 2)
                return false;

            var nodes = new NodeData<int>[data.Count];
            for (var i = 0; i < data.Count; i++)
            {
                var antenna = GetAntennaPosition(data[i]);
                nodes[i] = new NodeData<int>(new[] { antenna.X, antenna.Y }, i);
            }
            var tree = new BalancedKdTree<int>(nodes, 2);

            // sample index -> correction; a later fix matched to the same sample replaces the earlier one
            var corrections = new SortedDictionary<int, Vector3D>();
            for (var k = 0; k < fixes.Length; k++)
            {
                var position = fixes[k].Position;
                var index = tree.NearestNeighbor(new[] { position.X, position.Y });
                corrections[index] = new Vector3D(GetAntennaPosition(data[index]), position);
                if (_progressCallback(50 * (k + 1) / fixes.Length))
                    return false;
            }
            if (corrections.Count < 2)
                return false;

            var matched = corrections.Keys.ToArray();
            for (var m = 0; m + 1 < matched.Length; m++)
            {
                int i0 = matched[m], i1 = matched[m + 1];
                var c0 = corrections[i0];
                var c1 = corrections[i1];
                var odo0 = data[i0].ModifiedOdometer;
                var span = data[i1].ModifiedOdometer - odo0;
                // the end sample of this stretch is corrected as the start of the next one, the
                // last end sample after the loop
                for (var i = i0; i < i1; i++)
                {
                    var t = span.Equals(0d) ? 0d : (data[i].ModifiedOdometer - odo0) / span;
                    data[i].Position = data[i].Position + (c0 + (c1 - c0) * t);
                }
                if (_progressCallback(50 + 50 * (m + 1) / matched.Length))
                    return false;
            }
            var last = matched[matched.Length - 1];
            data[last].Position = data[last].Position + corrections[last];
            _progressCallback(100);
            return true;
        }

        private Point3D GetAntennaPosition(TrolleyIMUDataPoint sample)
        {
            return sample.Position + sample.Right * _antennaOffset.Lateral + sample.Forward * _antennaOffset.Station + sample.Up * _antennaOffset.Height;
        }
    }
}
