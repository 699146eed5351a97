/*
 * Converts LevelingData to and from a 232-byte big-endian block with no size after the tag, so
 * GetBytes returns 236 bytes. The block starts with four 32-bit integers at offsets 0 to 12:
 * odometer raw value, first timestamp, last timestamp and data count. From offset 16 come 27
 * doubles of eight bytes each: acceleration X, Y, Z, roll, pitch, yaw and gyro X, Y, Z, then the
 * same nine as deltas, then the same nine as standard deviations. The reading and writing
 * constructors must keep the same offsets, and ImuBinaryCalibrationHpHeader embeds this block for
 * each calibration side.
 */
using System;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.IMU.BinaryHeaders
{
    /// <summary>
    /// Binary leveling header.
    /// </summary>
    public class ImuBinaryLevelingHeader : ImuBinaryHeaderBase
    {
        /// <summary>
        /// Size of the header.
        /// </summary>
        public const int Size = 4 * 4 + 27 * 8;

        /// <summary>
        /// Leveling data.
        /// </summary>
        public LevelingData LevelingData { get; }

        /// <summary>
        /// CTOR for deserialization.
        /// </summary>
        /// <param name="buf">bytes provided</param>
        public ImuBinaryLevelingHeader(byte[] buf) : base(Size, ImuBinaryHeaderPartId.LevelingData, buf, false)
        {
            if (buf == null)
            {
                throw new ArgumentNullException();
            }

            if (buf.Length != Size)
            {
                throw new ArgumentException("bad buffer size " + buf.Length);
            }

            // read the data from the buffer with big endian
            int odo = BigEndian.Int32(buf, 0);
            int start = BigEndian.Int32(buf, 4);
            int end = BigEndian.Int32(buf, 8);
            // The four integers are passed to LevelingData in the order odometer, start, end,
            // count, matching the write order.
            int count = BigEndian.Int32(buf, 12);
            // Double number i sits at 16 + 8 * i, so gyro Z at index 8 is at 80, and the last
            // value at index 26 is at 224, ending exactly at 232. The array keeps this same order,
            // so inserting a field means shifting every later offset in both constructors.
            double[] acs = {
                BigEndian.Double64(buf, 16),
                BigEndian.Double64(buf, 24),
                BigEndian.Double64(buf, 32),
                BigEndian.Double64(buf, 40),
                BigEndian.Double64(buf, 48),
                BigEndian.Double64(buf, 56),
                BigEndian.Double64(buf, 64),
                BigEndian.Double64(buf, 72),
                BigEndian.Double64(buf, 80),
                BigEndian.Double64(buf, 88),
                BigEndian.Double64(buf, 96),
                BigEndian.Double64(buf, 104),
                BigEndian.Double64(buf, 112),
                BigEndian.Double64(buf, 120),
                BigEndian.Double64(buf, 128),
                BigEndian.Double64(buf, 136),
                BigEndian.Double64(buf, 144),
                BigEndian.Double64(buf, 152),
                BigEndian.Double64(buf, 160),
                BigEndian.Double64(buf, 168),
                BigEndian.Double64(buf, 176),
                BigEndian.Double64(buf, 184),
                BigEndian.Double64(buf, 192),
                BigEndian.Double64(buf, 200),
                BigEndian.Double64(buf, 208),
                BigEndian.Double64(buf, 216),
                BigEndian.Double64(buf, 224),
            };

            // LevelingData is always created here, so it is never null after reading.
            LevelingData = new LevelingData(odo, start, end, count, acs);
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="data">the data to be captured</param>
        /// <exception cref="ArgumentNullException"><c>null</c> is provided as calibration data.</exception>
        public ImuBinaryLevelingHeader(LevelingData data) : base(Size, ImuBinaryHeaderPartId.LevelingData, new byte[Size], false)
        {
            // The base constructor has already allocated a zeroed 232-byte buffer, and this null
            // check comes before any write.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            byte[] buffer = Buffer;

            BigEndian.WriteInt32(buffer, 0, data.OdometerRaw);
            BigEndian.WriteInt32(buffer, 4, data.FirstTimestampMs);
            BigEndian.WriteInt32(buffer, 8, data.LastTimestampMs);
            BigEndian.WriteInt32(buffer, 12, data.DataCount);
            // The write order mirrors the read order: DeltaAccelX, the tenth double at index 9,
            // lands at 16 + 72 = 88.
            BigEndian.WriteDouble64(buffer, 16, data.AccelX);
            BigEndian.WriteDouble64(buffer, 24, data.AccelY);
            BigEndian.WriteDouble64(buffer, 32, data.AccelZ);
            BigEndian.WriteDouble64(buffer, 40, data.Roll);
            BigEndian.WriteDouble64(buffer, 48, data.Pitch);
            BigEndian.WriteDouble64(buffer, 56, data.Yaw);
            BigEndian.WriteDouble64(buffer, 64, data.GyroX);
            BigEndian.WriteDouble64(buffer, 72, data.GyroY);
            BigEndian.WriteDouble64(buffer, 80, data.GyroZ);
            BigEndian.WriteDouble64(buffer, 88, data.DeltaAccelX);
            BigEndian.WriteDouble64(buffer, 96, data.DeltaAccelY);
            BigEndian.WriteDouble64(buffer, 104, data.DeltaAccelZ);
            BigEndian.WriteDouble64(buffer, 112, data.DeltaRoll);
            BigEndian.WriteDouble64(buffer, 120, data.DeltaPitch);
            BigEndian.WriteDouble64(buffer, 128, data.DeltaYaw);
            BigEndian.WriteDouble64(buffer, 136, data.DeltaGyroX);
            BigEndian.WriteDouble64(buffer, 144, data.DeltaGyroY);
            BigEndian.WriteDouble64(buffer, 152, data.DeltaGyroZ);
            // The standard deviations occupy the last nine doubles, at offsets 160 to 224.
            BigEndian.WriteDouble64(buffer, 160, data.StdAccelX);
            BigEndian.WriteDouble64(buffer, 168, data.StdAccelY);
            BigEndian.WriteDouble64(buffer, 176, data.StdAccelZ);
            BigEndian.WriteDouble64(buffer, 184, data.StdRoll);
            BigEndian.WriteDouble64(buffer, 192, data.StdPitch);
            BigEndian.WriteDouble64(buffer, 200, data.StdYaw);
            BigEndian.WriteDouble64(buffer, 208, data.StdGyroX);
            BigEndian.WriteDouble64(buffer, 216, data.StdGyroY);
            BigEndian.WriteDouble64(buffer, 224, data.StdGyroZ);

            // store this data again within the instance
            LevelingData = data;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Both constructors set LevelingData, so ToString normally returns the data's own
            // text.
            if (LevelingData == null)
            {
                return "leveling is null";
            }

            return LevelingData.ToString();
        }
    }
}
