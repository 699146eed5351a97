/*
 * Builds an IMU sample between two recorded ones by unmodified odometer: time, modified odometer,
 * gauge and position change linearly, and the orientation is the blended forward and up direction
 * made orthonormal again (right = forward x up). GetPairFromNegativeBinarySearchIndex turns the
 * negative result of a failed binary search into the samples on both sides of the insertion
 * point, using the first or last two samples at the ends.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU
{
    internal static class TrolleyIMUDataPointInterpolation
    {
        public static void GetPairFromNegativeBinarySearchIndex(IList<TrolleyIMUDataPoint> data, int index,
            out TrolleyIMUDataPoint before, out TrolleyIMUDataPoint after)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (data.Count < 2) throw new ArgumentException("at least two samples are needed", nameof(data));
            if (index >= 0) throw new ArgumentOutOfRangeException(nameof(index), index, "expected the negative result of a failed search");

            var insertion = ~index;
            if (insertion < 1) insertion = 1;
            if (insertion > data.Count - 1) insertion = data.Count - 1;
            before = data[insertion - 1];
            after = data[insertion];
        }

        public static TrolleyIMUDataPoint Interpolate(double unmodifiedOdometer, TrolleyIMUDataPoint before, TrolleyIMUDataPoint after)
        {
            if (before == null) throw new ArgumentNullException(nameof(before));
            if (after == null) throw new ArgumentNullException(nameof(after));

            var span = after.UnmodifiedOdometer - before.UnmodifiedOdometer;
            var t = span.Equals(0d) ? 0d : (unmodifiedOdometer - before.UnmodifiedOdometer) / span;

            var forward = (before.Forward + (after.Forward - before.Forward) * t).Normalize();
            var upBlend = before.Up + (after.Up - before.Up) * t;
            var right = Vector3D.CrossProduct(forward, upBlend).Normalize();
            var up = Vector3D.CrossProduct(right, forward).Normalize();

            return new TrolleyIMUDataPoint(
                before.TimeStamp + (after.TimeStamp - before.TimeStamp) * t,
                unmodifiedOdometer,
                before.ModifiedOdometer + (after.ModifiedOdometer - before.ModifiedOdometer) * t,
                before.Gauge + (after.Gauge - before.Gauge) * t,
                forward, right, up,
                Point3D.Lerp(before.Position, after.Position, t));
        }
    }
}
