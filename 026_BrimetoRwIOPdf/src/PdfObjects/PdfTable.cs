/*
 * Lays out a grid of optional cells and draws their text during construction. Each row and column
 * grows to fit its largest cell plus padding on both sides, and optional minimums widen them
 * further. Cells are then drawn left to right and top to bottom from the top-left corner (x, y).
 * Separator lines are not drawn automatically; call a separator method afterwards, which uses the
 * stored row heights and column widths.
 */
using System;
using System.Linq;
using OxyPlot;

namespace Brimeto.Rw.IO.Pdf.PdfObjects
{
  public class PdfTable : PdfObjectBase
  {
    public PdfTable(PortableDocument document, double x, double y, PdfTableCell[,] content, double padding = 1,
      double[] minWidths = null, double[] minHeights = null)
      : base(document, x, y)
    {
      Padding = padding;

      Rows = content.GetLength(0);
      Columns = content.GetLength(1);

      RowHeights = new double[Rows];
      ColumnWidths = new double[Columns];

      Content = new PdfTextBlock[Rows, Columns];

      // Calc Row heights and column widths
      double paddings = padding + padding;

      // Null cells are skipped, so a row or column holding only nulls stays at 0 unless a minimum
      // is given. For example, padding 1 and cells 40 and 55 wide in one column give a width of
      // 57.
      for (int r = 0; r < Rows; r++)
      {
        for (int c = 0; c < Columns; c++)
        {
          if (content[r, c] != null)
          {
            var size = content[r, c].GetMinimumSize(document);
            RowHeights[r] = Math.Max(RowHeights[r], size.Height + paddings);
            ColumnWidths[c] = Math.Max(ColumnWidths[c], size.Width + paddings);
          }
        }
      }

      // Apply minimum sizes
      if (minWidths != null)
      {
        // Minimums only widen, never shrink; each array needs an entry for every column or row.
        for (int c = 0; c < Columns; c++)
        {
          ColumnWidths[c] = Math.Max(ColumnWidths[c], minWidths[c]);
        }
      }
      if (minHeights != null)
      {
        for (int r = 0; r < Rows; r++)
        {
          RowHeights[r] = Math.Max(RowHeights[r], minHeights[r]);
        }
      }

      // Sum up total
      Width = ColumnWidths.Sum();
      Height = RowHeights.Sum();

      // Create text blocks
      double cellY = y;
      for (int r = 0; r < Rows; r++)
      {
        double cellX = x;
        double rowHeight = RowHeights[r];
        for (int c = 0; c < Columns; c++)
        {
          double columnWidth = ColumnWidths[c];
          var cell = content[r, c];
          if (cell != null && !string.IsNullOrWhiteSpace(cell.Text))
          {
            // Text gets an inner box inset by the padding; rows move down by lowering y, because
            // PDF coordinates grow upward.
            Content[r, c] = cell.CreateTextBlock(document, cellX + padding, cellY - padding, columnWidth - paddings, rowHeight - paddings);
          }
          cellX += columnWidth;
        }
        cellY -= rowHeight;
      }
    }

    public int Rows { get; }
    public int Columns { get; }
    public double[] RowHeights { get; }
    public double[] ColumnWidths { get; }
    public PdfTextBlock[,] Content { get; }
    public double Padding { get; }

    public override double Width { get; }

    public override double Height { get; }

    /// <summary>
    /// Draws all Rows + 1 horizontal and Columns + 1 vertical lines, outer border included, in the
    /// document's current stroke settings.
    /// </summary>
    public void DrawSeparators()
    {
      for (int r = 0; r <= Rows; r++)
      {
        DrawHorizontalSeparator(r);
      }

      for (int c = 0; c <= Columns; c++)
      {
        DrawVerticalSeparator(c);
      }
    }

    public void DrawInnerSeparators()
    {
      for (int r = 1; r < Rows; r++)
      {
        DrawHorizontalSeparator(r);
      }

      for (int c = 1; c < Columns; c++)
      {
        DrawVerticalSeparator(c);
      }
    }

    /// <summary>
    /// Sums the first col widths, so col 0 is the left edge and col Columns the right edge; with
    /// widths 57 and 30, col 2 lies at X + 87.
    /// </summary>
    public void DrawVerticalSeparator(int col)
    {
      double x = X;
      for (int c = 0; c < col; c++)
      {
        x += ColumnWidths[c];
      }
      Document.DrawLine(x, Y, x, Y - Height);
    }

    public void DrawHorizontalSeparator(int row)
    {
      double y = Y;
      for (int r = 0; r < row;r++)
      {
        y -= RowHeights[r];
      }
      Document.DrawLine(X, y, X + Width, y);
    }

    public override string ToString()
    {
      return $"{Rows} x {Columns} Table";
    }
  }
}
