/*
 * Gives a read-only view of one section inside a shared scan-line byte buffer. A section is a
 * 7-byte header (a nature byte, a compression byte, a strategy byte, then a 4-byte payload length)
 * followed by the payload. The constructor checks that both the header and the declared payload
 * fit in the buffer. After that, the properties and Get accessors read header bytes or payload
 * elements relative to Offset + SizeInBytes. WriteSectionHeader produces the same 7-byte layout
 * when encoding, so an encoder can write a payload at offset + 7 first and fill in the header once
 * it knows the length.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Internal
{
    /// <summary>
    /// Defines a scan line data section
    /// </summary>
    internal readonly struct PointStreamScanLineSection
    {
        /// <summary>
        /// Size of the section overhead
        /// </summary>
        public const int SizeInBytes = 7;

        /// <summary>
        /// Holding the array and an offset keeps the struct an ordinary value type. A Span field
        /// would make it a ref struct, which cannot be stored in arrays or used in LINQ queries
        /// such as Single().
        /// </summary>
        private readonly byte[] _data; // avoid storing Span<> as a member so it can be stored in containers and used with LINQ

        /// <summary>
        /// Start index of the section in the shared byte buffer
        /// </summary>
        internal readonly int Offset;

        /// <summary>
        /// Size of the section data in the shared byte buffer
        /// </summary>
        internal readonly int BufferSize;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="buffer">All-sections buffer</param>
        /// <param name="offset">Offset in the all-sections buffer</param>
        internal PointStreamScanLineSection(byte[] buffer, int offset)
        {
            _data = buffer ?? throw new ArgumentNullException(nameof(buffer));
            Offset = offset;

            // The comparison is >, so the header may end exactly at the buffer end. For
            // example, offset 3 in a 10-byte buffer gives 3 + 7 = 10, which is accepted.
            if (offset + SizeInBytes > buffer.Length)
            {
                throw new InvalidDataException(
                    $"invalid section offset+{SizeInBytes}" +
                    $"={offset}+{SizeInBytes} into byte[{buffer.Length}]");
            }

            // The payload length is the 4-byte value at header bytes 3 to 6, read in the machine's
            // byte order by BitConverter.
            var bufferSize = (int)BitConverter.ToUInt32(buffer, offset + 3);

            // The whole payload must lie inside the buffer. For example, offset 0 with length 100
            // is accepted for a 107-byte buffer but rejected for a 106-byte one.
            if (offset + SizeInBytes + bufferSize > buffer.Length)
            {
                throw new InvalidDataException(
                    $"invalid section offset+{SizeInBytes}+bufferSize" +
                    $"={offset}+{SizeInBytes}+{bufferSize} into byte[{buffer.Length}]");
            }

            BufferSize = bufferSize;
        }

        /// <summary>
        /// Gets the scan data nature (distance, reflection, x, y...)
        /// </summary>
        public PointStreamDataNature Nature => (PointStreamDataNature)_data[Offset];

        /// <summary>
        /// Gets the compression algorithm used for this section byte buffer
        /// </summary>
        public PointStreamDataCompression Compression => (PointStreamDataCompression)_data[Offset + 1];

        /// <summary>
        /// Gets the encoding strategy used by the raw data
        /// </summary>
        public PointStreamDataStrategy Strategy => (PointStreamDataStrategy)_data[Offset + 2];

        /// <summary>
        /// Process the value into a span of bytes
        /// </summary>
        internal Span<byte> Buffer => new Span<byte>(_data, Offset + SizeInBytes, BufferSize);

        /// <summary>
        /// Gets a specific byte in the data section
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal byte GetByte(int index)
        {
            // The index counts from the first payload byte, so index 0 is the byte right after the
            // 7-byte header.
            var i = Offset + SizeInBytes + index;
            return _data[i];
        }

        /// <summary>
        /// Gets a specific float in the data section
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal float GetFloat(int index)
        {
            // The index counts floats, not bytes. Index 2 reads the four bytes starting 8 bytes
            // into the payload.
            var i = Offset + SizeInBytes + 4 * index;
            return ByteConverter.ToFloat(_data, i);
        }

        /// <summary>
        /// Gets a specific ushort in the data section
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal ushort GetUshort(int index)
        {
            // The index counts ushorts. Index 3 reads the two bytes starting 6 bytes into the
            // payload.
            var i = Offset + SizeInBytes + 2 * index;
            return ByteConverter.ToUshort(_data, i);
        }

        /// <summary>
        /// Returns true if the specific compression+strategy options are found in the section data
        /// </summary>
        internal bool HasCompressionStrategy(
            PointStreamDataCompression c,
            PointStreamDataStrategy s)
        {
            // Both values must match. A section with the right compression but another strategy
            // returns false.
            return Compression == c && Strategy == s;
        }

        /// <summary>
        /// Returns a textual representation of the section
        /// </summary>
        public override string ToString()
        {
            return $"{Nature} size={BufferSize} (compress={Compression} strategy={Strategy})";
        }

        /// <summary>
        /// Serializes a section header to a byte buffer
        /// </summary>
        internal static int WriteSectionHeader(
            byte[] buffer,
            int offset,
            PointStreamDataNature nature,
            PointStreamDataCompression compression,
            PointStreamDataStrategy strategy,
            int dataSize)
        {
            // write individual bytes
            buffer[offset++] = (byte)nature;
            // The field order here must match what the accessors and the constructor read: nature
            // at +0, compression at +1, strategy at +2 and the length at +3. SizeInBytes assumes
            // these three bytes plus a 4-byte length.
            buffer[offset++] = (byte)compression;
            buffer[offset++] = (byte)strategy;

            // write 4-byte data size
            offset = ByteConverter.Write(buffer, offset, (uint)dataSize);

            // return the next write index
            return offset;
        }
    }
}
