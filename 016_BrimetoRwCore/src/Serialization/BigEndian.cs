/*
 * Reads and writes integers and IEEE floating-point values with the most significant byte first,
 * whatever the machine's own byte order. Each reader has a form that takes separate bytes and a
 * form that takes an array and an index. Each writer is the exact inverse of the matching reader.
 * Floating-point values pass through Int32SingleUnion or Int64DoubleUnion, so their bit pattern
 * moves unchanged.
 */
namespace Brimeto.Rw.Core.Serialization
{
    public static class BigEndian
    {
        /// <summary>
        /// The low half is cast to uint before widening, so a set top bit in b4 does not
        /// sign-extend into the upper 32 bits; only b0 carries the sign.
        /// </summary>
        public static long Int64(byte b0, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7) => (uint)(b7 | (b6 << 8) | (b5 << 16) | (b4 << 24)) |
                ((long)(b3 | (b2 << 8) | (b1 << 16) | (b0 << 24)) << 32);

        /// <summary>
        /// C# evaluates arguments left to right, so the i++ chain passes arr[i] through arr[i+7]; i
        /// is a parameter copy, so the caller's index does not move.
        /// </summary>
        public static long Int64(this byte[] arr, int i) => Int64(arr[i++], arr[i++], arr[i++], arr[i++], arr[i++], arr[i++], arr[i++], arr[i]);

        public static double Double64(byte b0, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7) => new Int64DoubleUnion(Int64(b0, b1, b2, b3, b4,
            b5, b6, b7)).Double64Value;

        public static double Double64(this byte[] arr, int i) => new Int64DoubleUnion(Int64(arr, i)).Double64Value;

        /// <summary>
        /// b0 lands in the sign bit, so a b0 of 0x80 or more gives a negative result.
        /// </summary>
        public static int Int32(byte b0, byte b1, byte b2, byte b3) => b0 << 24 | b1 << 16 | b2 << 8 | b3;

        public static int Int32(this byte[] arr, int i) => Int32(arr[i++], arr[i++], arr[i++], arr[i]);

        public static float Single32(byte b0, byte b1, byte b2, byte b3) => new Int32SingleUnion(Int32(b0, b1, b2, b3)).Single32Value;

        public static float Single32(this byte[] arr, int i) => new Int32SingleUnion(Int32(arr, i)).Single32Value;

        /// <summary>
        /// The cast keeps the low 16 bits as a signed value: bytes 0xFF, 0xFE give -2, whereas
        /// UInt16 gives 65534 for the same bytes.
        /// </summary>
        public static short Int16(byte b0, byte b1) => (short)((b0 << 8) | b1);

        public static short Int16(this byte[] arr, int i) => Int16(arr[i], arr[i + 1]);

        public static ushort UInt16(byte b0, byte b1) => (ushort)((b0 << 8) | b1);

        public static ushort UInt16(this byte[] arr, int i) => UInt16(arr[i], arr[i + 1]);

        public static uint UInt32(byte b0, byte b1, byte b2, byte b3) => ((uint)b0 << 24) | ((uint)b1 << 16) | ((uint)b2 << 8) | b3;

        public static uint UInt32(this byte[] arr, int i) => UInt32(arr[i], arr[i + 1], arr[i + 2], arr[i + 3]);

        public static void WriteInt64(this byte[] buffer, int offset, long value)
        {
            // Shifting a negative long right fills with sign bits, but the mask keeps only the
            // target byte, so negative values are written correctly.
            buffer[offset] = (byte)((value >> 56) & 0xFF);
            buffer[offset + 1] = (byte)((value >> 48) & 0xFF);
            buffer[offset + 2] = (byte)((value >> 40) & 0xFF);
            buffer[offset + 3] = (byte)((value >> 32) & 0xFF);
            buffer[offset + 4] = (byte)((value >> 24) & 0xFF);
            buffer[offset + 5] = (byte)((value >> 16) & 0xFF);
            buffer[offset + 6] = (byte)((value >> 8) & 0xFF);
            buffer[offset + 7] = (byte)(value & 0xFF);
        }

        public static void WriteDouble64(this byte[] buffer, int offset, double value)
        {
            // The double's bit pattern is written unchanged, so Double64 reading the same eight
            // bytes restores the value.
            long int64 = new Int64DoubleUnion(value).Int64Value;
            WriteInt64(buffer, offset, int64);
        }

        public static void WriteInt32(this byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)((value >> 24) & 0xFF);
            buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
            buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
            buffer[offset + 3] = (byte)(value & 0xFF);
        }

        public static void WriteSingle32(this byte[] buffer, int offset, float value)
        {
            int int32 = new Int32SingleUnion(value).Int32Value;
            WriteInt32(buffer, offset, int32);
        }

        public static void WriteInt16(this byte[] buffer, int offset, short value)
        {
            buffer[offset] = (byte)((value >> 8) & 0xFF);
            buffer[offset + 1] = (byte)(value & 0xFF);
        }

        public static void WriteUInt16(this byte[] buffer, int offset, ushort value)
        {
            buffer[offset] = (byte)((value >> 8) & 0xFF);
            buffer[offset + 1] = (byte)(value & 0xFF);
        }
    }
}
