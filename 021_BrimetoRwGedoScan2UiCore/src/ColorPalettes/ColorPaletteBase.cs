/*
 * Base for palettes backed by a fixed colour array. Subclasses build that array, usually with
 * Interpolate, and ColorFor maps a fraction from 0 to 1 onto an entry.
 */
using System;
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ColorPalettes
{
    internal abstract class ColorPaletteBase : IColorPalette
    {
        protected ColorPaletteBase(Color[] palette)
        {
            Palette = palette;
        }

        public Color[] Palette { get; }

        /// <summary>
        /// The fraction times the palette length is rounded to an index and clamped, and the
        /// palette must not be empty. With 256 colours, 0.5 gives 128, while 1.0 gives 256, which
        /// is clamped to 255.
        /// </summary>
        public Color ColorFor(double fraction)
        {
            int n = Palette.Length;
            int index = (int)Math.Round(fraction * n);
            if (index < 0)
            {
                return Palette[0];
            }
            if (index >= n)
            {
                return Palette[n - 1];
            }
            return Palette[index];
        }

        /// <summary>
        /// Blends each RGB channel linearly, with fraction1 as the weight of color1, and truncates
        /// toward zero. Halfway between 0 and 255 gives 127. The result is always opaque.
        /// </summary>
        protected static Color Interpolate(Color color0, float fraction1, Color color1)
        {
            float fraction0 = 1f - fraction1;

            int red   = (int)(color0.R * fraction0 + color1.R * fraction1);
            int green = (int)(color0.G * fraction0 + color1.G * fraction1);
            int blue  = (int)(color0.B * fraction0 + color1.B * fraction1);
            return Color.FromRgb(Truncate(red), Truncate(green), Truncate(blue));
        }

        private static byte Truncate(int value)
        {
            if (value <= 0)
            {
                return 0;
            }
            if (value >= 255)
            {
                return 255;
            }
            return (byte)value;
        }
    }
}
