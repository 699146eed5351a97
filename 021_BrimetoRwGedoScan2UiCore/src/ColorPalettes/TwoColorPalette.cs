/*
 * Builds a 256-entry palette that blends linearly from pure blue at index 0 to pure red at index
 * 255, with red rising by about 1 per step.
 */
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ColorPalettes
{
    internal class TwoColorPalette : ColorPaletteBase
    {
        public TwoColorPalette() : base(CreatePalette())
        {
        }

        private static Color[] CreatePalette()
        {
            Color blue = Color.FromRgb(0, 0, 255);
            Color red = Color.FromRgb(255, 0, 0);

            var palette = new Color[256];
            for (int i = 0; i < 256; ++i)
            {
                float fraction1 = i / 255f;
                palette[i] = Interpolate(blue, fraction1, red);
            }
            return palette;
        }
    }
}
