/*
 * Calls the C API of the native Snappy library, loaded as libsnappy.so, and adapts its uint
 * lengths to the int lengths of ISnappyBinding. Length conversions are checked, so a negative
 * length or a result above Int32.MaxValue throws OverflowException instead of being passed on.
 * Status codes from the library are returned unchanged.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Snappy.Internal
{
    internal sealed class SnappyLinuxBinding : ISnappyBinding
    {
        /// <summary>
        /// Resolved by the platform loader on the first call, which throws DllNotFoundException if
        /// the library is absent.
        /// </summary>
        private const string DllName = "libsnappy.so";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe SnappyStatus snappy_compress(byte* input, uint inputLength, byte* output, ref uint outputLength);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe SnappyStatus snappy_uncompress(byte* input, uint inputLength, byte* output, ref uint outputLength);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint snappy_max_compressed_length(uint inputLength);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe SnappyStatus snappy_uncompressed_length(byte* input, uint inputLength, out uint outputLength);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe SnappyStatus snappy_validate_compressed_buffer(byte* input, uint inputLength);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe SnappyStatus Compress(byte* input, int inLength, byte* output, ref int outLength)
        {
            // outLength goes both ways: on entry it is the capacity of output, and on return it is
            // the byte count the native call wrote back.
            var uintOutLength = checked((uint)outLength);
            var result = snappy_compress(input, checked((uint)inLength), output, ref uintOutLength);
            outLength = checked((int)uintOutLength);
            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe SnappyStatus Uncompress(byte* input, int inLength, byte* output, ref int outLength)
        {
            var uintOutLength = checked((uint)outLength);
            var result = snappy_uncompress(input, checked((uint)inLength), output, ref uintOutLength);
            outLength = checked((int)uintOutLength);
            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetMaxCompressedLength(int inLength)
        {
            // The input goes through an unchecked cast, but the result is checked, so a bound
            // above Int32.MaxValue throws.
            return checked((int)snappy_max_compressed_length((uint)inLength));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe SnappyStatus GetUncompressedLength(byte* input, int inLength, out int outLength)
        {
            // Reads the decompressed size from the compressed data, so a caller can size the
            // output before calling Uncompress.
            var result = snappy_uncompressed_length(input, checked((uint)inLength), out var uintOutLength);
            outLength = checked((int)uintOutLength);
            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe SnappyStatus ValidateCompressedBuffer(byte* input, int inLength)
        {
            return snappy_validate_compressed_buffer(input, checked((uint)inLength));
        }
    }
}
