/*
 * Packs and unpacks a fixed 32-byte big-endian header part that holds a measurement's timestamp
 * and up to two sets of calibration angles. Bytes 0–7 hold UTC ticks, bytes 8–19 hold side one's
 * roll, pitch and yaw, and bytes 20–31 hold side two's in the same order. Each angle is a raw
 * integer converted through Lci100N. One constructor parses a received buffer and the other fills
 * a fresh buffer from values, so both directions share this layout.
 */
using System;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.IMU.BinaryHeaders
{
    public class ImuBinaryMetadataHeader : ImuBinaryHeaderBase
    {
        /// <summary>
        /// Sentinel written into all three angle slots of a side that has no calibration. Reading
        /// treats a side as absent only when all three of its slots hold it.
        /// </summary>
        private const int UndefinedAngle = int.MinValue;

        public const int Size = 32;


        public ImuBinaryMetadataHeader(byte[] buf) : base(Size, ImuBinaryHeaderPartId.Metadata, buf, false)
        {
            if (buf == null)
            {
                throw new ArgumentNullException();
            }
            if (buf.Length != Size)
            {
                throw new ArgumentException("bad buffer size " + buf.Length);
            }
            long utc = BigEndian.Int64(buf, 0);
            // Pitch comes from offset 12 and roll from offset 8, so each side is stored as roll,
            // pitch, yaw.
            int pitch1 = BigEndian.Int32(buf, 12);
            int roll1 = BigEndian.Int32(buf, 8);
            int yaw1 = BigEndian.Int32(buf, 16);
            int pitch2 = BigEndian.Int32(buf, 24);
            int roll2 = BigEndian.Int32(buf, 20);
            int yaw2 = BigEndian.Int32(buf, 28);

            // Ticks are read as UTC and shown in local time, so only the instant survives a round
            // trip, not the writer's offset.
            var dateTime = new DateTimeOffset(utc, TimeSpan.Zero).ToLocalTime();

            CalibrationDataOneSide c1;
            if (pitch1 == UndefinedAngle && roll1 == UndefinedAngle && yaw1 == UndefinedAngle)
            {
                c1 = null;
            }
            else
            {
                // Both sides get the header's single timestamp and -1 as the first argument,
                // because the header stores no per-side value for either.
                c1 = new CalibrationDataOneSide(-1, dateTime, Lci100N.FromRaw.GyroAngleRad(roll1), Lci100N.FromRaw.GyroAngleRad(pitch1), Lci100N.FromRaw.GyroAngleRad(yaw1));
            }
            CalibrationDataOneSide c2;
            if (pitch2 == UndefinedAngle && roll2 == UndefinedAngle && yaw2 == UndefinedAngle)
            {
                c2 = null;
            }
            else
            {
                c2 = new CalibrationDataOneSide(-1, dateTime, Lci100N.FromRaw.GyroAngleRad(roll2), Lci100N.FromRaw.GyroAngleRad(pitch2), Lci100N.FromRaw.GyroAngleRad(yaw2));
            }

            MeasurementLineDateTime = dateTime;
            CalibrationData = new CalibrationData(c1, c2);
            CalibrationData.UpdateStatus(dateTime);
        }

        public ImuBinaryMetadataHeader(DateTimeOffset dateTime, CalibrationData calib) : base(Size, ImuBinaryHeaderPartId.Metadata, new byte[Size], false)
        {
            // A null calib writes sentinels for both sides and yields an empty CalibrationData,
            // which the reading constructor reproduces as two null sides.
            var side1 = calib?.Side1;
            var side2 = calib?.Side2;
            BigEndian.WriteInt64(Buffer, 0, (dateTime).UtcTicks);

            if (side1 != null)
            {
                BigEndian.WriteInt32(Buffer, 8, Lci100N.ToRaw.GyroAngleRad(side1.Roll));
                BigEndian.WriteInt32(Buffer, 12, Lci100N.ToRaw.GyroAngleRad(side1.Pitch));
                BigEndian.WriteInt32(Buffer, 16, Lci100N.ToRaw.GyroAngleRad(side1.Yaw));
            }
            else
            {
                BigEndian.WriteInt32(Buffer, 8, UndefinedAngle);
                BigEndian.WriteInt32(Buffer, 12, UndefinedAngle);
                BigEndian.WriteInt32(Buffer, 16, UndefinedAngle);
            }

            if (side2 != null)
            {
                BigEndian.WriteInt32(Buffer, 20, Lci100N.ToRaw.GyroAngleRad(side2.Roll));
                BigEndian.WriteInt32(Buffer, 24, Lci100N.ToRaw.GyroAngleRad(side2.Pitch));
                BigEndian.WriteInt32(Buffer, 28, Lci100N.ToRaw.GyroAngleRad(side2.Yaw));
            }
            else
            {
                BigEndian.WriteInt32(Buffer, 20, UndefinedAngle);
                BigEndian.WriteInt32(Buffer, 24, UndefinedAngle);
                BigEndian.WriteInt32(Buffer, 28, UndefinedAngle);
            }

            this.MeasurementLineDateTime = dateTime;
            this.CalibrationData = calib ?? new CalibrationData(null, null);
        }

        public DateTimeOffset MeasurementLineDateTime { get; }

        public CalibrationData CalibrationData { get; }
    }
}
