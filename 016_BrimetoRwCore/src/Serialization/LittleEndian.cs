/*
 * Reads integers with the least significant byte first, whatever the machine's own byte order; it
 * offers only integer readers, with no floating-point or write methods.
 */
namespace Brimeto.Rw.Core.Serialization
{
    public static class LittleEndian
    {
        /// <summary>
        /// The low half is cast to uint before widening, so a high bit in b3 does not sign-extend
        /// over the upper 32 bits.
        /// </summary>
        public static long Int64(byte b0, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7) => (uint)(b0 | (b1 << 8) | (b2 << 16) | (b3 << 24))
                | ((long)(b4 | (b5 << 8) | (b6 << 16) | (b7 << 24)) << 32);

        public static long Int64(byte[] arr, int i) => Int64(arr[i++], arr[i++], arr[i++], arr[i++], arr[i++], arr[i++], arr[i++], arr[i]);

        public static int Int32(byte b0, byte b1, byte b2, byte b3) => b0 | b1 << 8 | b2 << 16 | b3 << 24;

        public static int Int32(byte[] arr, int i) => Int32(arr[i++], arr[i++], arr[i++], arr[i]);

        public static short Int16(byte b0, byte b1) => (short)(b0 | (b1 << 8));

        public static short Int16(byte[] arr, int i) => Int16(arr[i], arr[i + 1]);

        public static ushort UInt16(byte b0, byte b1) => (ushort)(b0 | (b1 << 8));

        public static ushort UInt16(byte[] arr, int i) => UInt16(arr[i], arr[i + 1]);
    }
}
