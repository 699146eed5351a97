/*
 * Adds a correction offset to the trajectory positions between consecutive GNSS reference points.
 * Each reference point has a state vector at the same index, and its first three components are a
 * position offset. For each stretch, the offsets of the stretch's start and end states are blended
 * linearly along the modified odometer. Each blended offset is scaled by a running weight and
 * added to every data point's Position in the stretch. The weight carries over from one stretch to
 * the next, so states and reference points must be given in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss
{
    // Use the GNSS reference points to correct the positions... 
    internal class GnssDataCorrection
    {
        /// <summary>
        /// This weight, between 0 and 1, scales each added offset; it is kept across calls to
        /// ApplyCorrection.
        /// </summary>
        private double _weight;
        private int _lastIndex;

        private readonly List<Vector> _states;

        private readonly DistantReferencePoint[] _refPoints;

        private readonly Func<bool> _reportProgress;

        public GnssDataCorrection(
            IEnumerable<Vector> states,
            DistantReferencePoint[] usedReferencePoints, Func<bool> reportProgress)
        {
            _states = states.ToList();
            _refPoints = usedReferencePoints;
            _reportProgress = reportProgress;
        }

        public static void CorrectData(
            IEnumerable<Vector> states,
            DistantReferencePoint[] usedReferencePoints, IEnumerable<TrolleyIMUDataPoint> data, Func<bool> reportProgress)
        {
            var corrector = new GnssDataCorrection(states, usedReferencePoints, reportProgress);
            corrector.CorrectPositions(data.ToList());
        }

        public void CorrectPositions(IList<TrolleyIMUDataPoint> data)
        {
            _lastIndex = 0;
            _weight = 1;
            for(var i = 0;  i < _refPoints.Length; i++)
            {
                if (i > 0)
                {
                    // The first pass does nothing because a stretch needs the reference point
                    // before it. ApplyCorrection returns how many extra reference points it
                    // spanned, and i skips past them. A true result from the progress callback
                    // stops the remaining stretches.
                    i += ApplyCorrection(i, data);
                    if (_reportProgress())
                    {
                        break;
                    }
                }
            }
        }

        private int ApplyCorrection(int index, IList<TrolleyIMUDataPoint> data)
        {
            var p = _refPoints[index - 1];
            int next;
            // The stretch keeps growing while the end state's offset from the start state is at
            // least 1% of the odometer distance between the reference points, and stops at the
            // second-to-last state. For example, a change of 0.3 m over 50 m is below the 0.5 m
            // limit and ends the search.
            for (next = 0; index + next < _states.Count - 1; next++)
            {
                var s0 = _states[index + next][0] - _states[index - 1][0];
                var s1 = _states[index + next][1] - _states[index - 1][1];
                var s2 = _states[index + next][2] - _states[index - 1][2];
                var p1 = _refPoints[index + next].IMUData;
                var delta = p1.UnmodifiedOdometer - p.IMUData.UnmodifiedOdometer;
                if (Math.Sqrt(s0 * s0 + s1 * s1 + s2 * s2) < 0.01 * delta)
                {
                    break;
                }
            }
            var n = _refPoints[index + next];
            var state0 = _states[index - 1];
            var state1 = _states[index + next];
            var idx0 = 0;
            // Odo based start/end index may cause problems, as they do not always
            // match the start/end of the survey data
            if (index != 1 || Math.Abs(data.First().UnmodifiedOdometer - p.IMUData.UnmodifiedOdometer) > 10.0)
            {
                idx0 = data.IndexOf(p.IMUData) + 1; // exclusive
                if (idx0 < _lastIndex)
                {
                    idx0 = _lastIndex;
                }
            }
            var idx1 = data.Count - 1;
            // The last stretch likewise runs to the final sample when the data ends within 10 m of
            // the last reference point. Every other stretch ends at the sample of its end
            // reference point.
            if (Array.IndexOf(_refPoints, n) < _refPoints.Length - 1 || Math.Abs(data.Last().UnmodifiedOdometer - n.IMUData.UnmodifiedOdometer) > 10.0)
            {
                idx1 = data.IndexOf(n.IMUData);
            }

            var o0 = data[idx0].ModifiedOdometer;
            var o1 = data[idx1].ModifiedOdometer;
            var lastOdo = 0.0;
            for (var i = idx0; i <= idx1; i++)
            {
                var odo = data[i].ModifiedOdometer;
                double s;
                // A stretch of zero length applies the start state unchanged. Otherwise s is the
                // fraction of the way along the odometer, clamped to 0..1; odometers 100 and 200
                // give s = 0.25 at 125.
                if (Math.Abs(o0 - o1) < 1E-6)
                {
                    s = 0.0;
                }
                else
                {
                    s = (odo - o0) / (o1 - o0);
                    if (odo < o0)
                    {
                        s = 0.0;
                    }
                    if (odo > o1)
                    {
                        s = 1.0;
                    }
                }
                var delta = odo - lastOdo;
                // Across stretches longer than 10 m, the weight falls by 1 for every 200 m
                // travelled, down to 0. On shorter stretches it rises at the same rate, up to 1.
                // Because lastOdo is still 0 at each stretch's first sample, that sample leaves
                // the weight unchanged.
                if (Math.Abs(o1 - o0) > 10.0 && lastOdo > 1E-6)
                {
                    _weight -= delta / 200.0;
                    if (_weight < 0.0)
                    {
                        _weight = 0;
                    }
                }
                else if (_weight < 10 && lastOdo > 1E-6)
                {
                    _weight += delta / 200.0;
                    if (_weight > 1.0)
                    {
                        _weight = 1.0;
                    }
                }
                lastOdo = odo;
                // Only the first three components of the blended state are added to the position.
                var state = (1.0 - s) * state0 + s * state1;
                data[i].Position += _weight * new Point3D(state[0], state[1], state[2]);
            }
            return next;
        }
    }
}
