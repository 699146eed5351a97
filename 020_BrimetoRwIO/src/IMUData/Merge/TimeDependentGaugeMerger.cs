/*
 * Rewrites an IMU recording with gauge values from the trolley log, matched by time. A first
 * reader over the bytes helps build a linear interpolation of gauge over trolley timestamps
 * converted to IMU time. A second reader then copies the headers, writes the raw-data marker and
 * writes every message with its gauge replaced by the value at the message's timestamp, all into a
 * buffer the size of the source.
 */
using System;
using System.IO;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.IMU.BinaryHeaders;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.IO.IMUData.Merge {
    public static class TimeDependentGaugeMerger {
        public static byte[] Merge(byte[] source, TrolleyGaugeOdometer[] values, TrolleyIMUSyncPoint[] syncPoints,
            out IMUTriggerSignal[] triggerSignals) {
            if (source == null || values == null || syncPoints == null) {
                throw new ArgumentNullException();
            }

            var interpolator = CreateTimeBasedInterPolator(source, values, syncPoints);

            // A MemoryStream over a fixed array cannot grow, so the output must be exactly the
            // source's size: same headers and the same number of equal-size messages.
            var destination = new byte[source.Length];
            using (var srcStream = new MemoryStream(source)) {
                using (var dstStream = new MemoryStream(destination)) {
                    // A fresh reader is needed here because the one used for the interpolator was
                    // disposed together with its own stream.
                    using (var reader = new IMUBinaryReader2(srcStream)) {
                        reader.CopyHeadersTo(dstStream);

                        // write rawdata start marker
                        var buffer = new byte[4];
                        BigEndian.WriteInt32(buffer, 0, (int)ImuBinaryHeaderPartId.IMU_RAWDATA);
                        dstStream.Write(buffer, 0, 4);

                        // write rawdata
                        foreach (var raw in reader.ReadRaw()) {
                            var msg = raw;
                            // The message's own TimestampMs picks the gauge, rounded to nearest
                            // with midpoints to even.
                            msg.GaugeRaw = (int)Math.Round(interpolator.Evaluate(raw.TimestampMs)[0]);
                            msg.WriteTo(dstStream);
                        }

                        // Confirms that every byte of the buffer was written.
                        if (dstStream.Position != source.Length) {
                            throw new InvalidProgramException(string.Format(
                                "Gauge-Merge result stream has invalid size: {0} != {1} (expected)", dstStream.Position,
                                source.Length));
                        }

                        // whole stream got read, retrieve trigger signals
                        triggerSignals = reader.GetTriggerSignals();
                    }
                }
            }
            return destination;
        }

        internal static IInterpolation CreateTimeBasedInterPolator(byte[] imuRawData, TrolleyGaugeOdometer[] trolleyData,
            TrolleyIMUSyncPoint[] syncpoints) {
            using (var stream = new MemoryStream(imuRawData)) {
                using (var reader = new IMUBinaryReader2(stream)) {
                    // At least two trolley samples are needed to interpolate between.
                    var n = trolleyData.Length;
                    if (n < 2) {
                        throw new ArgumentException("Too few values given");
                    }


                    // The reader supplies the IMU side of the synchronization together with the
                    // sync points; each trolley timestamp is then mapped to IMU time.
                    var sync = new TrolleyIMUTimeSynchronization(trolleyData, reader, syncpoints);
                    var xx = new double[n];
                    var yy = new double[n];

                    for (var i = 0; i < n; i++) {
                        xx[i] = sync.TrolleyToIMUTime(trolleyData[i].TimeStampMs);
                        yy[i] = trolleyData[i].GaugeRaw;
                    }

                    return new LinearInterpolation(xx, yy);
                }
            }
        }
    }
}
