/*
 * Immutable font description that, when applied, sets name, size, bold and italic on the document;
 * all text drawn afterwards uses it until another font is applied.
 */
using System.Drawing;
using OxyPlot;

namespace Brimeto.Rw.IO.Pdf.PdfObjects
{
  public class PdfFont
  {
    public PdfFont(string fontName = "Arial", double fontSize = 10, bool bold = false, bool italic = false,
      Color fontColor = default(Color))
    {
      FontName = fontName;
      FontSize = fontSize;
      Bold = bold;
      Italic = italic;
      FontColor = fontColor;
    }

    public string FontName { get; }

    public double FontSize { get; }

    public bool Bold { get; }

    public bool Italic { get; }

    public Color FontColor { get; }

    public void Apply(PortableDocument document)
    {
      document.SetFont(FontName, FontSize, Bold, Italic);
      // default(Color) is empty, so a font built without a colour leaves the current fill colour
      // unchanged; PDF text is painted with the fill colour, and the font's alpha is never
      // applied.
      if (!FontColor.IsEmpty)
      {
        document.SetFillColor(FontColor.R / 255.0, FontColor.G / 255.0, FontColor.B / 255.0);
      }
    }
  }
}
