/*
 * Binds the native Snappy compression functions from a 32-bit library through P/Invoke and exposes
 * them through ISnappyBinding with int lengths instead of uint. Each wrapper converts int lengths
 * to uint for the native call and back again. The conversions are checked, so a negative input
 * length or a native result above int.MaxValue throws OverflowException instead of wrapping.
 * Output lengths travel by reference: the caller passes the capacity of the output buffer, and the
 * native call replaces it with the number of bytes it actually produced.
 */
#region

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

#endregion

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Snappy.Internal
{
    /// <summary>
    /// The Win32 flavor of the P/Invoke signatures
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class SnappyWin32Binding : ISnappyBinding
    {
        /// <summary>
        /// The library path points into an x86 subfolder, which is why this binding only fits a
        /// 32-bit process. The native loader resolves the path against its usual search locations.
        /// </summary>
        private const string DllName = "x86/snappy.dll";

        /// <summary>
        /// Cdecl matches the C exports of the Snappy library. On x86 a mismatched convention would
        /// leave the stack unbalanced after each call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe SnappyStatus snappy_compress(
            byte* input,
            uint inputLength,
            byte* output,
            ref uint outputLength);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe SnappyStatus snappy_uncompress(
            byte* input,
            uint inputLength,
            byte* output,
            ref uint outputLength);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint snappy_max_compressed_length(uint inputLength);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe SnappyStatus snappy_uncompressed_length(
            byte* input,
            uint inputLength,
            out uint outputLength);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe SnappyStatus snappy_validate_compressed_buffer(
            byte* input,
            uint inputLength);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe SnappyStatus Compress(byte* input, int inLength, byte* output, ref int outLength)
        {
            // The caller's capacity is checked before the call, so a negative outLength throws
            // OverflowException and the native code never runs.
            var len = checked((uint)outLength);
            var status = snappy_compress(input, checked((uint)inLength), output, ref len);
            // After the call, len holds the number of compressed bytes written, and that count is
            // copied back to the caller.
            outLength = checked((int)len);
            return status;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe SnappyStatus Uncompress(byte* input, int inLength, byte* output, ref int outLength)
        {
            // Same in/out pattern as Compress: the capacity goes in and the decompressed byte
            // count comes out.
            var len = checked((uint)outLength);
            var status = snappy_uncompress(input, checked((uint)inLength), output, ref len);
            outLength = checked((int)len);
            return status;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetMaxCompressedLength(int inLength)
        {
            // The native maximum is converted back checked, so a bound that exceeds int.MaxValue
            // throws instead of turning negative.
            return checked((int)snappy_max_compressed_length((uint)inLength));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe SnappyStatus GetUncompressedLength(byte* input, int inLength, out int outLength)
        {
            // The length is read from the Snappy preamble of the input, which lets a caller size
            // the output before calling Uncompress.
            var status = snappy_uncompressed_length(input, checked((uint)inLength), out uint len);
            outLength = checked((int)len);
            return status;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe SnappyStatus ValidateCompressedBuffer(byte* input, int inLength)
        {
            return snappy_validate_compressed_buffer(input, checked((uint)inLength));
        }
    }
}
