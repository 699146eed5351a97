/*
 * Fixed, fully opaque RGB brand colours, meant to be passed to SetColor, SetFillColor or a PdfFont
 * colour.
 */
using System.Drawing;

namespace Brimeto.Rw.IO.Pdf
{
  public static class BrimetoColors
  {
    public static readonly Color Blue = Color.FromArgb(0x00, 0x43, 0x7b);
    public static readonly Color BlueLight = Color.FromArgb(0x00, 0x9a, 0xd9);
    public static readonly Color BlueMid = Color.FromArgb(0x00, 0x5f, 0x9e);
    public static readonly Color Gray = Color.FromArgb(0x36, 0x35, 0x45);
    public static readonly Color OrangeDark = Color.FromArgb(0xff, 0x6e, 0x00);
    public static readonly Color RedDark = Color.FromArgb(0xbc, 0x09, 0x11);
  }
}
