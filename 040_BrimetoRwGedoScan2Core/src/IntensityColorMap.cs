/*
 * Packs a 16-bit scan reflection into a 24-bit RGB colour and unpacks it again without loss. It
 * also converts between reflection, RGB and an intensity from 0 to 1. The abstract int-based pair
 * does all the bit work. The byte and float overloads only pass values through MergeBytes,
 * SplitBytes and the intensity scaling helpers before or after that pair. Default is the one
 * shared instance, backed by the lossless map.
 */
using System.Runtime.CompilerServices;

namespace Brimeto.Rw.GedoScan2.Core
{
    public abstract class IntensityColorMap
    {
        private sealed class Lossless16Bit : IntensityColorMap
        {
            /// <summary>
            /// The top 4 bits go into the high nibble of red, green and blue alike, so the colour
            /// reads roughly as a grey level. The low 12 bits are spread three per channel: bits 0,
            /// 3, 6 and 9 go to the red low nibble, bits 1, 4, 7 and 10 to green, and bits 2, 5, 8
            /// and 11 to blue. Example: 0xF000 gives 0xF0F0F0, and 0x0001 gives 0x010000.
            /// </summary>
            public override int ReflectionToRgb(ushort reflection)
            {
                int r = reflection & 0xF000;
                return r << 8 | r | r >> 8 |
                       (reflection >> 2 & 1) | (reflection >> 4 & 2) | (reflection >> 6 & 4) | (reflection >> 8 & 8) |
                       (reflection << 7 & 1 << 8) | (reflection << 5 & 1 << 9) | (reflection << 3 & 1 << 10) | (reflection << 1 & 1 << 11) |
                       (reflection << 16 & 1 << 16) | (reflection << 14 & 1 << 17) | (reflection << 12 & 1 << 18) | (reflection << 10 & 1 << 19);
            }

            /// <summary>
            /// This is the exact inverse of ReflectionToRgb. The top 4 bits are read only from
            /// green's high nibble, and the red and blue high nibbles are ignored. Each low-nibble
            /// bit is moved back to its reflection position, so 0x010000 returns 1.
            /// </summary>
            public override ushort RgbToReflection(int rgb)
            {
                return (ushort)(rgb & 0xF000 |
                               (rgb >> 16 & 1) | (rgb >> 7 & 2) | (rgb << 2 & 4) | (rgb >> 14 & 8) |
                               (rgb >> 5 & 16) | (rgb << 4 & 32) | (rgb >> 12 & 64) | (rgb >> 3 & 128) |
                               (rgb << 6 & 1 << 8) | (rgb >> 10 & 1 << 9) | (rgb >> 1 & 1 << 10) | (rgb << 8 & 1 << 11));
            }
        }

        public static readonly IntensityColorMap Default = new Lossless16Bit();
        
        public abstract int ReflectionToRgb(ushort reflection);
        public abstract ushort RgbToReflection(int rgb);

        public void ReflectionToRgb(ushort reflection, out byte r, out byte g, out byte b)
        {
            int rgb = ReflectionToRgb(reflection);
            SplitBytes(rgb, out r, out g, out b);
        }

        public ushort RgbToReflection(byte r, byte g, byte b)
        {
            int rgb = MergeBytes(r, g, b);
            return RgbToReflection(rgb);
        }

        public float RgbToIntensity(int rgb)
        {
            ushort reflection = RgbToReflection(rgb);
            return ReflectionToIntensity(reflection);
        }

        public float RgbToIntensity(byte r, byte g, byte b)
        {
            int rgb = MergeBytes(r, g, b);
            return RgbToIntensity(rgb);
        }

        public int IntensityToRgb(float intensity)
        {
            ushort reflection = IntensityToReflection(intensity);
            return ReflectionToRgb(reflection);
        }

        public void IntensityToRgb(float intensity, out byte r, out byte g, out byte b)
        {
            int rgb = IntensityToRgb(intensity);
            SplitBytes(rgb, out r, out g, out b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float ReflectionToIntensity(ushort reflection)
        {
            // Maps 0 to 0 and 65535 to 1.
            return (float)reflection/ushort.MaxValue;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static ushort IntensityToReflection(float intensity)
        {
            // Expects an intensity from 0 to 1. The cast truncates, so 0.5 gives 32767, and a
            // value read back through ReflectionToIntensity can come out slightly below the input.
            return (ushort)(intensity * ushort.MaxValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static int MergeBytes(byte r, byte g, byte b)
        {
            // Red lands in bits 16 to 23, green in bits 8 to 15 and blue in bits 0 to 7.
            return r << 16 | g << 8 | b;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void SplitBytes(int rgb, out byte r, out byte g, out byte b)
        {
            // The masks drop anything above bit 23.
            r = (byte)((rgb >> 16) & 0xFF);
            g = (byte)((rgb >> 8) & 0xFF);
            b = (byte)(rgb & 0xFF);
        }
    }
}
