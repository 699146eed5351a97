/*
 * Rewrites an IMU recording with gauge values from the trolley log, matched by odometer distance.
 * The constructor copies the source headers to the destination at once. MergeDataIntoDestination
 * builds a linear interpolation of gauge over relative trolley odometer, writes the raw-data
 * marker, then writes each source message with its gauge replaced by the value interpolated at the
 * message's relative IMU odometer. Both odometers are made relative to their own start so they
 * share a zero point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.IMU;
using Brimeto.Rw.Core.IMU.BinaryHeaders;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.IO.IMUData.Merge {
    public sealed class ImuBinaryGaugeMerge : IDisposable {
        /// <summary>
        /// The interpolator's first and last x are pushed outward by this many ticks, so IMU
        /// messages slightly outside the trolley's recorded odometer span still get a gauge value.
        /// </summary>
        public const double OdometerSafteyMargin = 149.20775;

        private readonly IMUBinaryReader2 _source;
        private readonly Stream _destination;

        public ImuBinaryGaugeMerge(IMUBinaryReader2 source, Stream destination) {
            if (source == null || destination == null) {
                throw new ArgumentNullException();
            }
            if (!destination.CanWrite) {
                throw new ArgumentException("cannot write to destination stream");
            }
            this._source = source;
            this._destination = destination;
            // Headers go out at construction, so the destination already holds them before any
            // merge call.
            source.CopyHeadersTo(destination);
        }

        /// <param name="values">odometer / gauge value pairs (not necessarily sorted), time: unused</param>
        public void MergeDataIntoDestination(int startOdometerTrolley, IEnumerable<TrolleyGaugeOdometer> values) {
            var interpolator = CreateInterpolator(startOdometerTrolley, values);

            // First consumes one message, and the second ReadRaw continues at the next one, so the
            // first message is written explicitly before the loop.
            var first = this._source.ReadRaw().First();
            var startOdometerImu = first.OdometerRaw;

            // write start-marker
            var buffer = new byte[4];
            BigEndian.WriteInt32(buffer, 0, (int)ImuBinaryHeaderPartId.IMU_RAWDATA);
            this._destination.Write(buffer, 0, 4);

            this.MergeDataAndWrite(first, startOdometerImu, interpolator);
            foreach (var raw in this._source.ReadRaw()) {
                this.MergeDataAndWrite(raw, startOdometerImu, interpolator);
            }
        }

        internal void MergeDataAndWrite(ImuRawDataMessage msg, int startOdometerImu, IInterpolation interpolator) {
            // Example: startOdometerImu 5000 and OdometerRaw 5600 give 600. With trolley data
            // spanning 0 to 1000 after the offset, the interpolator was built with x values from
            // -149.20775 to 1149.20775.
            var interpOdo = msg.OdometerRaw - startOdometerImu;
            if ((interpOdo < interpolator.MinX) || (interpOdo > interpolator.MaxX)) {
                throw new ArgumentOutOfRangeException(string.Format(
                    NumberFormatInfo.InvariantInfo,
                    "IMU.Odometer {0} ticks out of interpolator's range [{1}:{2}] which includes a saftey margin of {3}",
                    interpOdo, interpolator.MinX, interpolator.MaxX, OdometerSafteyMargin));
            }
            // Math.Round sends midpoints to the even neighbour, so 1404.5 becomes 1404.
            var gauge = (int)Math.Round(interpolator.Evaluate(interpOdo)[0]);

            msg.GaugeRaw = gauge;
            msg.WriteTo(this._destination);
        }

        internal static IInterpolation CreateInterpolator(int startOdometerTrolley,
            IEnumerable<TrolleyGaugeOdometer> values) {
            // Trolley odometers are first made relative to startOdometerTrolley, then sorted and
            // merged per odometer value, so the x values are strictly increasing.
            values = RemoveOdometerOffset(values, startOdometerTrolley);
            var vals = HandleDuplicateOdometerValues(values).ToArray();

            var n = vals.Length;
            if (n == 0) {
                throw new ArgumentException("no values given");
            }
            // A single point becomes two equal points; after the margin shift their x values
            // differ, giving a constant gauge. Example: (100, 1450) yields x -49.20775 and
            // 249.20775, both with gauge 1450.
            if (n == 1) {
                // add artificial second point
                var p = vals[0];
                vals = new[] {
                    new[] {p[0], p[1]},
                    new[] {p[0], p[1]}
                };
                n = vals.Length;
            }

            var first = vals[0];
            var last = vals[n - 1];
            // extrapolation for non-linear interpolators
            first[0] = first[0] - OdometerSafteyMargin;
            last[0] = last[0] + OdometerSafteyMargin;


            var xx = new double[n];
            var yy = new double[n, 1];

            for (var i = 0; i < n; i++) {
                var x = vals[i];
                xx[i] = x[0];
                yy[i, 0] = x[1];
            }

            return new LinearInterpolation(xx, yy);
        }

        internal static IEnumerable<TrolleyGaugeOdometer> RemoveOdometerOffset(IEnumerable<TrolleyGaugeOdometer> values,
            int offset) {
            foreach (var v in values) {
                yield return new TrolleyGaugeOdometer(v.OdometerRaw - offset, v.GaugeRaw, v.TimeStampMs);
            }
        }

        /// <summary>
        /// Sorts by odometer, groups equal odometers and yields one [odometer, mean gauge] pair per
        /// group. Example: (10,1400), (10,1410), (20,1420) give [10,1405] and [20,1420].
        /// </summary>
        internal static IEnumerable<double[]> HandleDuplicateOdometerValues(IEnumerable<TrolleyGaugeOdometer> values) {
            var currOdo = int.MinValue;
            var sameOdometer = new List<TrolleyGaugeOdometer>();

            foreach (var val in values.OrderBy(o => o.OdometerRaw)) {
                if (sameOdometer.Count == 0) {
                    sameOdometer.Add(val);
                    currOdo = val.OdometerRaw;
                    continue;
                }
                if (val.OdometerRaw == currOdo) {
                    sameOdometer.Add(val);
                    continue;
                }

                yield return Average(currOdo, sameOdometer);
                sameOdometer.Clear();
                currOdo = val.OdometerRaw;
                sameOdometer.Add(val);
            }

            // Emits the last group; empty input yields nothing.
            if (sameOdometer.Count > 0) {
                yield return Average(currOdo, sameOdometer);
            }
        }

        /// <summary>
        /// With one item its gauge is returned unchanged; with several, the arithmetic mean is
        /// returned as a double.
        /// </summary>
        internal static double[] Average(int odometerRaw, List<TrolleyGaugeOdometer> items) {
            var n = items.Count;
            switch (n) {
                case 0:
                    throw new InvalidDataException("no values given");
                case 1:
                    var item = items[0];
                    return new double[] {odometerRaw, item.GaugeRaw};
                default:
                    // take average
                    var gauge = items.Average(a => a.GaugeRaw);
                    return new[] { odometerRaw, gauge };
            }
        }

        /// <summary>
        /// Disposes the source reader with its stream and also the destination stream.
        /// </summary>
        public void Dispose() {
            this._source.Dispose();
            this._destination.Dispose();
        }
    }
}
