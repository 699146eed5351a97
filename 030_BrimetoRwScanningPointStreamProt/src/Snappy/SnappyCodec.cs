/*
 * Snappy compression over the native snappy library (the C API of the real Snappy package),
 * through the bindings in Snappy/Internal: the x86 snappy.dll on Windows, libsnappy elsewhere. On
 * Linux the runtime package ships only the versioned libsnappy.so.1, so the import name
 * libsnappy.so falls back to it. A status other than Ok throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Brimeto.Rw.Scanning.PointStreamProtocol.Snappy.Internal;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Snappy
{
    internal sealed class SnappyCodec
    {
        private static readonly ISnappyBinding Binding;

        static SnappyCodec()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Binding = new SnappyWin32Binding();
                return;
            }

            NativeLibrary.SetDllImportResolver(typeof(SnappyCodec).Assembly, ResolveVersionedLibrary);
            Binding = new SnappyLinuxBinding();
        }

        private static IntPtr ResolveVersionedLibrary(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (NativeLibrary.TryLoad(libraryName, assembly, searchPath, out var handle))
            {
                return handle;
            }

            return NativeLibrary.TryLoad(libraryName + ".1", assembly, searchPath, out handle) ? handle : IntPtr.Zero;
        }

        /// <summary>
        /// Compresses <paramref name="length"/> bytes of <paramref name="input"/> from
        /// <paramref name="offset"/> into <paramref name="output"/> from <paramref name="outputOffset"/>.
        /// </summary>
        /// <returns>The number of compressed bytes written.</returns>
        public unsafe int Compress(byte[] input, int offset, int length, byte[] output, int outputOffset)
        {
            var source = new ReadOnlySpan<byte>(input, offset, length);
            var target = new Span<byte>(output, outputOffset, output.Length - outputOffset);
            var outLength = target.Length;
            fixed (byte* pIn = source)
            fixed (byte* pOut = target)
            {
                Check(Binding.Compress(pIn, source.Length, pOut, ref outLength));
            }

            return outLength;
        }

        /// <summary>
        /// Decompresses <paramref name="input"/> into the start of <paramref name="output"/>.
        /// </summary>
        /// <returns>The number of decompressed bytes.</returns>
        public unsafe int Uncompress(Span<byte> input, byte[] output)
        {
            var outLength = output.Length;
            fixed (byte* pIn = input)
            fixed (byte* pOut = output)
            {
                Check(Binding.Uncompress(pIn, input.Length, pOut, ref outLength));
            }

            return outLength;
        }

        public int GetMaxCompressedLength(int length)
        {
            return Binding.GetMaxCompressedLength(length);
        }

        public unsafe int GetUncompressedLength(Span<byte> input)
        {
            int length;
            fixed (byte* pIn = input)
            {
                Check(Binding.GetUncompressedLength(pIn, input.Length, out length));
            }

            return length;
        }

        private static void Check(SnappyStatus status)
        {
            if (status != SnappyStatus.Ok)
            {
                throw new InvalidDataException("snappy: " + status);
            }
        }
    }
}
