/*
 * Draws text, possibly on several lines, as soon as it is built: it splits at CR LF, CR or LF,
 * places each line relative to an anchor by the alignments, and records the size it covered. A
 * given font is applied to the document first and stays active afterwards; with no font, the
 * document's current font is used.
 */
using System;
using OxyPlot;

namespace Brimeto.Rw.IO.Pdf.PdfObjects
{
  public class PdfTextBlock : PdfObjectBase
  {
    public PdfTextBlock(PortableDocument document, double x, double y, string text,
      HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left,
      VerticalAlignment verticalAlignment = VerticalAlignment.Top, PdfFont font = null)
    :base(document, x, y)
    {
      // Null, empty or whitespace-only text throws before any font is applied or anything is
      // drawn.
      if (string.IsNullOrWhiteSpace(text)) throw new ArgumentException(@"empty text");

      if (font != null)
      {
        font.Apply(document);
      }

      Text = text;
      HorizontalAlignment = horizontalAlignment;
      VerticalAlignment = verticalAlignment;

      var size = DrawTextMultiLine(x, y, text, horizontalAlignment, verticalAlignment);
        
      Width = size.Width;
      Height = size.Height;
    }

    public string Text { get; }

    public HorizontalAlignment HorizontalAlignment { get;}

    public VerticalAlignment VerticalAlignment { get; }

    public static readonly string[] NewlineStrings = {"\r\n", "\r", "\n"};

    public override double Width { get; }

    public override double Height { get; }

    /// <summary>
    /// Every line is spaced by the first line's height h, and the block's height is the line count
    /// times h. The first line sits h below the anchor; Middle raises it by half the block and
    /// Bottom by the whole block. For 3 lines with h = 12 and anchor 700, Top starts at 688, Middle
    /// at 706 and Bottom at 724. For Right each line moves left by its own width, for Center by
    /// half of it, and the widest line gives the width.
    /// </summary>
    private OxySize DrawTextMultiLine(double x, double y, string text, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
    {
      var parts = text.Split(NewlineStrings, StringSplitOptions.None);

      // Measure size
      double h;
      double w;
      double height;
      double width;
      Document.MeasureText(parts[0], out w, out h);
      width = 0;
      height = parts.Length * h;

      // Correct position
      y = y - h;
      switch (verticalAlignment)
      {
        case VerticalAlignment.Top:
          break;
        case VerticalAlignment.Middle:
          y = y + (parts.Length * h) / 2;
          break;
        case VerticalAlignment.Bottom:
          y = y + parts.Length * h;
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(verticalAlignment), verticalAlignment, null);
      }

      // Draw all parts
      foreach (var part in parts)
      {
        double pw;
        Document.MeasureText(part, out pw, out w);
        width = Math.Max(width, pw);
        switch (horizontalAlignment)
        {
          case HorizontalAlignment.Left:
            Document.DrawText(x, y, part);
            break;
          case HorizontalAlignment.Center:
            Document.DrawText(x - pw / 2, y, part);
            break;
          case HorizontalAlignment.Right:
            Document.DrawText(x - pw, y, part);
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(horizontalAlignment), horizontalAlignment, null);
        }
        y = y - h;
      }

      return new OxySize(width,height);
    }
  }
}
