using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ColorPalettes
{
    /// <summary>
    /// provides a color palette
    /// </summary>
    public interface IColorPalette
    {
        /// <summary>
        /// the colors
        /// </summary>
        Color[] Palette { get; }

        /// <summary>
        /// returns a color from a value in unit range
        /// </summary>
        /// <param name="fraction">the fraction (0, 1)</param>
        /// <returns>the resulting color</returns>
        Color ColorFor(double fraction);
    }
}
