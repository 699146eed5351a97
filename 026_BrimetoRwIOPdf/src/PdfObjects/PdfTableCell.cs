/*
 * Describes one table cell before layout. It reports the size its text needs and, once the table
 * has fixed the cell box, creates a text block at the anchor that matches its alignments.
 */
using System;
using OxyPlot;

namespace Brimeto.Rw.IO.Pdf.PdfObjects
{
  public sealed class PdfTableCell
  {
    public PdfTableCell(string text, PdfFont font, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left,
      VerticalAlignment verticalAlignment = VerticalAlignment.Top)
    {
      // Null text is stored as empty, so measuring never meets null.
      Text = text ?? string.Empty;
      Font = font;
      HorizontalAlignment = horizontalAlignment;
      VerticalAlignment = verticalAlignment;
    }

    public string Text { get; }

    public PdfFont Font { get; }

    public HorizontalAlignment HorizontalAlignment { get; }

    public VerticalAlignment VerticalAlignment { get; }

    public override string ToString()
    {
      return Text;
    }

    public OxySize GetMinimumSize(PortableDocument document)
    {
      // Handle newlines
      double width = 0;
      double height = 0;
      int rows = 0;
      foreach (var row in Text.Split(PdfTextBlock.NewlineStrings, StringSplitOptions.None))
      {
        rows++;
        if (!string.IsNullOrWhiteSpace(row))
        {
          double w, h;
          document.MeasureText(row, out w, out h);
          width = Math.Max(width, w);
          height = Math.Max(height, h);
        }
      }

      // Multi-row height
      height = height * rows;

      return new OxySize(width, height);
    }

    public PdfTextBlock CreateTextBlock(PortableDocument document, double leftX, double topY,
      double width, double height)
    {
      double x = GetX(leftX, width);
      double y = GetY(topY, height);
      return new PdfTextBlock(document, x, y, Text, HorizontalAlignment, VerticalAlignment, Font);
    }

    /// <summary>
    /// Turns the box's left edge into the x anchor that PdfTextBlock expects for this alignment;
    /// for left 11 and width 38, Center returns 30 and Right returns 49.
    /// </summary>
    private double GetX(double leftX, double width)
    {
      switch (HorizontalAlignment)
      {
        case HorizontalAlignment.Left:
          return leftX;
        case HorizontalAlignment.Center:
          return leftX + width/2;
        case HorizontalAlignment.Right:
          return leftX + width;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Does the same for the top edge: Middle with top 700 and height 20 returns 690.
    /// </summary>
    private double GetY(double topY, double height)
    {
      switch (VerticalAlignment)
      {
        case VerticalAlignment.Top:
          return topY;
        case VerticalAlignment.Middle:
          return topY - height/2;
        case VerticalAlignment.Bottom:
          return topY - height;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
