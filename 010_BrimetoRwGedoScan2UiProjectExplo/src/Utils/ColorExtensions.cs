/*
 * Converts colors between System.Drawing and WPF's System.Windows.Media in both directions by
 * copying the alpha, red, green and blue bytes unchanged.
 */
using SysMedia = System.Windows.Media;
using SysDrawing = System.Drawing;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Utils
{
    internal static class ColorExtensions
    {
        internal static SysMedia.Color ToMedia(this SysDrawing.Color color)
        {
            return SysMedia.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        internal static SysDrawing.Color ToDrawing(this SysMedia.Color color)
        {
            return SysDrawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
