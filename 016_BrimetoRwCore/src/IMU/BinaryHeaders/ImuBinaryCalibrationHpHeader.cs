/*
 * Packs high-precision calibration data for two sides into a 480-byte block and reads it back.
 * Each side takes 236 bytes: the 232-byte leveling block followed by a 4-byte status. Side one
 * sits at offset 0, side two at 236, and the tick count of the creation time at 472. Because the
 * size is written after the tag, GetBytes returns 488 bytes.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.IMU.BinaryHeaders
{
    /// <summary>
    /// Header with HP calibration data.
    /// </summary>
    public class ImuBinaryCalibrationHpHeader : ImuBinaryHeaderBase
    {
        /// <summary>
        /// The size of one site from the <see cref="CalibrationDataHp"/> object.
        /// </summary>
        public const int SizeOneSite = ImuBinaryLevelingHeader.Size + sizeof(int);

        /// <summary>
        /// The size of the <see cref="CalibrationDataHp"/> object.
        /// </summary>
        public const int Size = 2 * SizeOneSite + sizeof(long);

        /// <summary>
        /// Full and valid calibration data.
        /// </summary>
        public CalibrationDataHp Calibration { get; }

        /// <summary>
        /// CTOR.
        /// </summary>
        /// <param name="calibration">calibration data</param>
        public ImuBinaryCalibrationHpHeader(CalibrationDataHp calibration) : base(Size, ImuBinaryHeaderPartId.CalibrationHighPrecision, new byte[Size], true)
        {
            // A null calibration leaves the buffer zeroed and the Calibration property null.
            if (calibration == null)
            {
                return;
            }

            Calibration = calibration;
            // Both sides are written into the shared Buffer before the timestamp, each at its own
            // offset, so the three regions never overlap.
            WriteCalibrationOneSide(calibration.Side1, 0);
            WriteCalibrationOneSide(calibration.Side2, SizeOneSite);
            // Only the ticks are stored, so the DateTime kind is not kept, and reading yields a
            // DateTime of unspecified kind.
            BigEndian.WriteInt64(Buffer, 2 * SizeOneSite, calibration.TimeOfCreation.Ticks);
        }

        /// <summary>
        /// Creates a new instance of this class from a <see cref="byte"/> array buffer.
        /// </summary>
        /// <param name="bytes">the buffer</param>
        public ImuBinaryCalibrationHpHeader(byte[] bytes) : base(Size, ImuBinaryHeaderPartId.CalibrationHighPrecision, bytes, true)
        {
            CalibrationDataOneSideHp side1 = ReadSide(bytes, 0);
            CalibrationDataOneSideHp side2 = ReadSide(bytes, SizeOneSite);
            DateTime dateTime = new DateTime(BigEndian.Int64(bytes, 2 * SizeOneSite));

            Calibration = new CalibrationDataHp(side1, side2, dateTime);
        }

        private void WriteCalibrationOneSide(CalibrationDataOneSideHp side, int offset)
        {
            // Without leveling data the whole side is skipped, so its status bytes also stay zero.
            if (side.Leveling == null)
            {
                return; // nothing to be done...the Leveling block is zeros
            }

            ImuBinaryLevelingHeader levelingHeader = new ImuBinaryLevelingHeader(side.Leveling);

            // copy the leveling data without its 4-byte tag into the underlying buffer
            Array.Copy(levelingHeader.GetBytes(), 4, Buffer, offset, ImuBinaryLevelingHeader.Size);

            // The status follows directly after this side's 232 leveling bytes, at offset 232 for
            // side one or 468 for side two.
            BigEndian.WriteInt32(Buffer, ImuBinaryLevelingHeader.Size + offset, (int)side.Status);
        }

        private CalibrationDataOneSideHp ReadSide(byte[] buffer, int offset)
        {
            // Skip and Take cut this side's 232 leveling bytes into a new array for
            // ImuBinaryLevelingHeader, which reads it without a tag.
            ImuBinaryLevelingHeader levelingHeader = new ImuBinaryLevelingHeader(buffer.Skip(offset).Take(ImuBinaryLevelingHeader.Size).ToArray());
            CalibrationHpOneSideStatus status = (CalibrationHpOneSideStatus)BigEndian.Int32(buffer, offset + ImuBinaryLevelingHeader.Size);

            return new CalibrationDataOneSideHp(levelingHeader.LevelingData, status);
        }
    }
}
