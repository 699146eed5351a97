/*
 * Provides read and write helpers that chain offsets through a byte buffer: each Read or Write
 * takes the current offset and returns the offset just past what it handled, so a serializer
 * threads one offset through a sequence of calls. Scalars go through BitConverter and so use the
 * machine's own byte order, unlike the BigEndian and LittleEndian classes. Arrays and strings
 * carry an Int32 count prefix, and a serialized block can begin with a tag followed by a single
 * version byte.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Brimeto.Rw.Core.Serialization
{
    public static class ByteConverter
    {
        /// <summary>
        /// These are the byte widths of the encodings below; each matches how far the corresponding
        /// Read or Write moves the offset.
        /// </summary>
        public const int BoolSize = 1;
        public const int Int16Size = 2;
        public const int Int32Size = 4;
        public const int FloatSize = 4;
        public const int DoubleSize = 8;
        public const int LongSize = 8;

        public static byte[] ConvertSerializerTag(string tag)
        {
            // Tags are encoded as UTF-8, so the string and byte forms of a tag convert back and
            // forth through the same encoding.
            return Encoding.UTF8.GetBytes(tag);
        }

        public static string ConvertSerializerTag(byte[] tag)
        {
            return Encoding.UTF8.GetString(tag, 0, tag.Length);
        }

        /// <summary>
        /// Check if the serialized track starts with the expected tag and reads the version number.
        /// </summary>
        /// <param name="buffer">the serialize track data</param>
        /// <param name="offset">should be zero</param>
        /// <param name="expectedTag">the expected serializer tag, end depened on type</param>
        /// <param name="version">the track version</param>
        /// <returns>offset buffer after the tag and version</returns>
        /// <exception cref="ArgumentNullException">
        /// expectedTag
        /// or
        /// buffer
        /// </exception>
        /// <exception cref="ArgumentException">
        /// type missmatch, expected byte[] buffer to start with '{' tag '}' but found '" + {found tag} ..
        /// </exception>
        public static int ReadSerializerTag(this byte[] buffer, int offset, byte[] expectedTag, out byte version)
        {
            // An empty tag is rejected with the same exception as a null one.
            if (expectedTag == null || expectedTag.Length == 0) {
                throw new ArgumentNullException(nameof(expectedTag));
            }

            if (buffer == null) {
                throw new ArgumentNullException(nameof(buffer));
            }

            int length = expectedTag.Length;
            // The tag is compared byte by byte from offset onward; the exception message decodes
            // both the expected bytes and the same number of found bytes.
            for (int i = 0; i < length; i++) {
                if (buffer[i + offset] != expectedTag[i]) {
                    throw new ArgumentException(
                        $"type missmatch, expected byte[] buffer to start with '{Encoding.UTF8.GetString(expectedTag, 0, length)}' but found '{Encoding.UTF8.GetString(buffer, offset, length)}'",
                        nameof(buffer));
                }
            }

            // The version is the single byte right after the tag. Example: a 4-byte tag at offset
            // 0 puts the version at index 4, and the method returns 5.
            version = (buffer[offset + length]);
            return offset + length + 1;
        }

        /// <summary>
        /// Similar to <see cref="ReadSerializerTag(byte[], int, byte[], out byte)"/> but instead of working on a buffer this method works on a stream.
        /// </summary>
        /// <param name="stream">stream with serialized track data.</param>
        /// <param name="expectedTag">the expected serializer tag, end depened on type</param>
        /// <returns>track version</returns>
        /// <exception cref="ArgumentNullException">
        /// expectedTag
        /// or
        /// stream
        /// </exception>
        /// <exception cref="ArgumentException">
        /// type missmatch, expected stream to start with '{' tag '}' but found '" + {found tag} ..
        /// </exception>
        public static byte ReadSerializerTag(Stream stream, byte[] expectedTag)
        {
            if (expectedTag == null || expectedTag.Length == 0) {
                throw new ArgumentNullException(nameof(expectedTag));
            }

            if (stream == null) {
                throw new ArgumentNullException(nameof(stream));
            }

            int length = expectedTag.Length;
            byte[] tag = new byte[length];
            // Exactly the tag's length is read from the stream before any comparison.
            stream.ReadFully(tag, 0, length);
            for (int i = 0; i < length; i++) {
                if (tag[i] != expectedTag[i]) {
                    throw new ArgumentException(
                        $"type missmatch, expected stream to start with '{Encoding.UTF8.GetString(expectedTag, 0, length)}' but found '{Encoding.UTF8.GetString(tag, 0, length)}'",
                        nameof(stream));
                }
            }

            // The byte after the tag is returned as the version, so the next read starts just past
            // it.
            int version = stream.ReadByte();
            if (version < 0) {
                throw new EndOfStreamException();
            }

            return (byte)version;
        }

        /// <summary>
        /// Write the serialize tag and version to the buffer.
        /// </summary>
        /// <param name="buffer">the serialize track buffer</param>
        /// <param name="offset">should be zero</param>
        /// <param name="tag">the serializer tag</param>
        /// <param name="version">the track version</param>
        /// <returns>offset buffer after the tag and version</returns>
        /// <exception cref="ArgumentNullException">
        /// tag
        /// or
        /// buffer
        /// </exception>
        public static int WriteSerializerTag(this byte[] buffer, int offset, byte[] tag, byte version)
        {
            if (tag == null || tag.Length == 0) {
                throw new ArgumentNullException(nameof(tag));
            }

            if (buffer == null) {
                throw new ArgumentNullException(nameof(buffer));
            }

            // The buffer needs room for the tag plus one version byte from offset onward,
            // mirroring what ReadSerializerTag expects.
            int length = tag.Length;
            Array.Copy(tag, 0, buffer, offset, length);
            buffer[offset + length] = version;
            return offset + length + 1;
        }

        public static int Read(this byte[] buffer, int offset, out bool value)
        {
            // Booleans take one byte, matching BoolSize.
            value = BitConverter.ToBoolean(buffer, offset);
            return offset + BoolSize;
        }

        public static int Write(this byte[] buffer, int offset, bool value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, buffer, offset, BoolSize);
            return offset + BoolSize;
        }

        public static int Read(this byte[] buffer, int offset, out short value)
        {
            value = BitConverter.ToInt16(buffer, offset);
            return offset + Int16Size;
        }

        public static int Write(this byte[] buffer, int offset, short value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, buffer, offset, Int16Size);
            return offset + Int16Size;
        }

        public static int Read(this byte[] buffer, int offset, out ushort value)
        {
            value = BitConverter.ToUInt16(buffer, offset);
            return offset + Int16Size;
        }

        public static int Write(this byte[] buffer, int offset, ushort value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, buffer, offset, Int16Size);
            return offset + Int16Size;
        }

        public static int Read(this byte[] buffer, int offset, out int value)
        {
            value = BitConverter.ToInt32(buffer, offset);
            return offset + Int32Size;
        }

        public static int Write(this byte[] buffer, int offset, int value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, buffer, offset, Int32Size);
            return offset + Int32Size;
        }

        public static int Read(this byte[] buffer, int offset, out uint value)
        {
            value = BitConverter.ToUInt32(buffer, offset);
            return offset + Int32Size;
        }

        public static int Write(this byte[] buffer, int offset, uint value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, buffer, offset, Int32Size);
            return offset + Int32Size;
        }

        public static int Read(this byte[] buffer, int offset, out float value)
        {
            value = BitConverter.ToSingle(buffer, offset);
            return offset + FloatSize;
        }

        public static int Write(this byte[] buffer, int offset, float value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, buffer, offset, FloatSize);
            return offset + FloatSize;
        }

        /// <summary>
        /// Reads the float at the offset, for callers that do not chain offsets.
        /// </summary>
        public static float ToFloat(byte[] buffer, int offset) => BitConverter.ToSingle(buffer, offset);

        /// <summary>
        /// Reads the ushort at the offset, for callers that do not chain offsets.
        /// </summary>
        public static ushort ToUshort(byte[] buffer, int offset) => BitConverter.ToUInt16(buffer, offset);

        /// <summary>
        /// The size is a 4-byte count plus 8 bytes per element, which matches what Write(double[])
        /// emits. Example: three elements need 4 + 24 = 28 bytes.
        /// </summary>
        public static int SizeOf(double[] array)
        {
            return (array.Length * DoubleSize) + Int32Size;
        }

        public static int Read(this byte[] buffer, int offset, out double value)
        {
            value = BitConverter.ToDouble(buffer, offset);
            return offset + DoubleSize;
        }

        public static int Write(this byte[] buffer, int offset, double value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, buffer, offset, DoubleSize);
            return offset + DoubleSize;
        }

        public static int Read(this byte[] buffer, int offset, out double[] values)
        {
            // The count comes from the data itself; a negative count makes the array allocation
            // throw OverflowException.
            offset = Read(buffer, offset, out int length);
            values = new double[length];
            for (int i = 0; i < length; i++) {
                offset = Read(buffer, offset, out values[i]);
            }

            return offset;
        }

        public static int Write(this byte[] buffer, int offset, double[] values)
        {
            int length = values.Length;
            // The element count is written first, so Read(double[]) knows how many values follow.
            offset = Write(buffer, offset, length);
            for (int i = 0; i < length; i++) {
                offset = Write(buffer, offset, values[i]);
            }

            return offset;
        }

        public static int Read(this byte[] buffer, int offset, out long value)
        {
            value = BitConverter.ToInt64(buffer, offset);
            return offset + LongSize;
        }

        public static int Write(this byte[] buffer, int offset, long value)
        {
            Array.Copy(BitConverter.GetBytes(value), 0, buffer, offset, LongSize);
            return offset + LongSize;
        }

        public static int SizeOf(string value)
        {
            Encoding encoding = Encoding.UTF8;
            // BitConverter.GetBytes(0).Length is 4, the size of the Int32 prefix. Example: a
            // single "ä" takes 2 UTF-8 bytes, so the size is 6.
            return BitConverter.GetBytes(0).Length + encoding.GetByteCount(value);
        }

        public static int Write(this byte[] buffer, int offset, string value)
        {
            Encoding encoding = Encoding.UTF8;
            // The prefix is the UTF-8 byte count, not the character count, because one character
            // can take several bytes.
            int length = encoding.GetByteCount(value);
            offset = Write(buffer, offset, length);
            // GetBytes returns how many bytes it wrote, and that number moves the offset past the
            // text.
            offset += encoding.GetBytes(value, 0, value.Length, buffer, offset);
            return offset;
        }

        public static int Read(this byte[] buffer, int offset, out string value)
        {
            Encoding encoding = Encoding.UTF8;
            offset = Read(buffer, offset, out int length);
            // Exactly length bytes are decoded, so the string ends where the writer's byte count
            // placed its end.
            value = encoding.GetString(buffer, offset, length);
            return offset + length;
        }

        public static int Write(this byte[] buffer, int offset, byte[] anotherBuffer)
        {
            // The bytes are copied raw with no length prefix, so the reader must know the length
            // by other means, as with tags.
            int length = anotherBuffer.Length;
            Array.Copy(anotherBuffer, 0, buffer, offset, length);
            return offset + length;
        }

        public static string ToHexString(params byte[] bytes)
        {
            // Each byte becomes two uppercase hex digits, joined by single spaces: 0x0A, 0xFF
            // gives "0A FF", and an empty array gives an empty string.
            int nbBytes = bytes.Length;
            string[] hexBytes = new string[nbBytes];
            for (int i = 0; i < nbBytes; i++) {
                hexBytes[i] = bytes[i].ToString("X2");
            }

            return string.Join(" ", hexBytes);
        }

        /// <summary>
        /// These overloads show bytes in the machine's own order; on a little-endian machine the
        /// int 1 gives "01 00 00 00".
        /// </summary>
        public static string ToHexString(int value) => ToHexString(BitConverter.GetBytes(value));

        public static string ToHexString(long value) => ToHexString(BitConverter.GetBytes(value));

        public static string ToHexString(float value) => ToHexString(BitConverter.GetBytes(value));

        public static string ToHexString(double value) => ToHexString(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// Both fields sit at offset 0 and share the same four bytes, so writing one and reading the
    /// other reinterprets the bit pattern without numeric conversion.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct Int32SingleUnion
    {
        [FieldOffset(0)]
        internal readonly int Int32Value;

        [FieldOffset(0)]
        internal readonly float Single32Value;

        internal Int32SingleUnion(int int32Value)
        {
            // The other field is zeroed first because a struct constructor must assign every
            // field; the next assignment then overwrites those shared bytes.
            this.Single32Value = 0;
            this.Int32Value = int32Value;
        }

        internal Int32SingleUnion(float single32Value)
        {
            this.Int32Value = 0;
            this.Single32Value = single32Value;
        }
    }

    /// <summary>
    /// Uses the same overlay as Int32SingleUnion, for the eight bytes of a long and a double.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct Int64DoubleUnion
    {
        [FieldOffset(0)]
        internal readonly long Int64Value;

        [FieldOffset(0)]
        internal readonly double Double64Value;

        internal Int64DoubleUnion(long int64Value)
        {
            this.Double64Value = 0;
            this.Int64Value = int64Value;
        }

        internal Int64DoubleUnion(double double64Value)
        {
            this.Int64Value = 0;
            this.Double64Value = double64Value;
        }
    }
}
