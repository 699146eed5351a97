/*
 * Builds a 256-entry palette that runs blue, cyan, green, yellow, red in four segments of 64
 * entries each.
 */
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ColorPalettes
{
    internal class HeatMapPalette : ColorPaletteBase
    {
        public HeatMapPalette() : base(CreateHeatMap())
        {
        }

        private static Color[] CreateHeatMap()
        {
            Color blue = Color.FromRgb(0, 0, 255);
            Color cyan = Color.FromRgb(0, 255, 255);
            Color green = Color.FromRgb(0, 255, 0);
            Color yellow = Color.FromRgb(255, 255, 0);
            Color red = Color.FromRgb(255, 0, 0);

            var colors = new Color[256];
            for (int i = 0; i < 64; ++i)
            {
                // fraction1 runs from 1/64 to 1, so each segment ends exactly on its target colour
                // and never repeats its start colour. Entry 0 is (0,3,255) rather than pure blue,
                // and entry 63 is pure cyan.
                var fraction1 = (i + 1) / 64f;
                colors[i] = Interpolate(blue, fraction1, cyan);
                colors[64 + i] = Interpolate(cyan, fraction1, green);
                colors[128 + i] = Interpolate(green, fraction1, yellow);
                colors[192 + i] = Interpolate(yellow, fraction1, red);
            }

            return colors;
        }
    }
}
