/*
 * Holds a fixed-size data block for one part of the device's binary protocol and serializes it
 * behind a big-endian 4-byte part tag, optionally followed by a 4-byte length. Derived classes
 * pass their size and part ID to this constructor, which checks and copies the input. They then
 * fill the protected Buffer in their own constructors.
 */
using System;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.IMU.BinaryHeaders
{
    /// <summary>
    /// Base class for binary headers.
    /// </summary>
    /// <remarks>
    /// All header have the form:
    /// 4-bytes tag
    /// 4-bytes length (only if the size is written)
    /// N bytes of data
    /// </remarks>
    public class ImuBinaryHeaderBase
    {
        /// <summary>
        /// The known ID for the block.
        /// </summary>
        public ImuBinaryHeaderPartId PartId { get; private set; }

        /// <summary>
        /// <c>true</c> if the size is written after the tag.
        /// </summary>
        public bool WritesSize { get; private set; }

        private readonly int _headerSize;

        /// <summary>
        /// The data packet, internal use only.
        /// </summary>
        protected readonly byte[] Buffer;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="size">size of the data</param>
        /// <param name="partId">ID of the block</param>
        /// <param name="bytes">the data</param>
        /// <param name="writesSize">whether the size is written after the tag</param>
        protected ImuBinaryHeaderBase(int size, ImuBinaryHeaderPartId partId, byte[] bytes, bool writesSize)
        {
            // Size and part ID are stored before the checks, and the order of the checks decides
            // which exception a bad call raises: size first, then null, then length.
            _headerSize = size;
            PartId = partId;

            if (size <= 0)
            {
                throw new InvalidOperationException("Invalid header part size: " + size);
            }

            if (bytes == null)
            {
                throw new ArgumentNullException();
            }

            if (bytes.Length != _headerSize)
            {
                throw new ArgumentException("bad buffer size " + bytes.Length);
            }

            // The input is copied, so later changes to the caller's array do not affect this
            // block.
            Buffer = new byte[size];
            Array.Copy(bytes, Buffer, size);

            WritesSize = writesSize;
        }

        /// <summary>
        /// Access to the raw data.
        /// </summary>
        /// <returns>tag, optional size and data</returns>
        public byte[] GetBytes() => WritesSize ? GetBytesWithSize() : GetBytesWithoutSize();

        private byte[] GetBytesWithSize()
        {
            // The layout is tag, length, then data: a 480-byte block gives 488 bytes, with 480
            // written at offset 4.
            byte[] buffer = new byte[8 + _headerSize];
            BigEndian.WriteInt32(buffer, 0, (int)PartId);
            BigEndian.WriteInt32(buffer, 4, _headerSize);
            Array.Copy(Buffer, 0, buffer, 8, _headerSize);

            return buffer;
        }

        private byte[] GetBytesWithoutSize()
        {
            // The layout is tag then data: the 232-byte leveling block gives 236 bytes, which is
            // why ImuBinaryCalibrationHpHeader skips 4 bytes when copying it.
            byte[] buffer = new byte[4 + _headerSize];
            BigEndian.WriteInt32(buffer, 0, (int)PartId);
            Array.Copy(Buffer, 0, buffer, 4, _headerSize);

            return buffer;
        }
    }
}
