/*
 * Wraps one OxyPlot PortableDocument that every call draws into. Derived exporters add a page,
 * then place text, images and tables, which draw themselves on the current page as soon as they
 * are built, and finally call Save. The metadata setters copy each value into the document and
 * keep their own copy for the getters. Colour and font settings stay on the document, so later
 * drawing inherits them until they are changed.
 */
using System.Drawing;
using OxyPlot;
using Brimeto.Rw.IO.Pdf.PdfObjects;

// ReSharper disable InconsistentNaming

namespace Brimeto.Rw.IO.Pdf
{
  public abstract class PdfExportBase
  {
    /// <summary>
    /// PDF user space has 72 units per inch, so 1 mm is 72 / 25.4 points; the A4 defaults below are
    /// in those points.
    /// </summary>
    protected const double DotsPerInch = 72;
    protected const double Mm2Pt = DotsPerInch / 25.4; // 2.834645669291339
    protected const double Pt2Mm = 25.4 / DotsPerInch; // 0.35277777777777775
    protected const double DinA4Width = 595;
    protected const double DinA4Height = 842;

    /// <summary>
    /// The single document shared by every object this instance creates; it is created once and
    /// never replaced.
    /// </summary>
    private readonly PortableDocument _document;

    private string _creator;
    private string _title;
    private string _author;

    protected PdfExportBase()
    {
      _document = new PortableDocument();
    }

    public string Creator
    {
      get { return _creator; }
      set
      {
        _document.Creator = value;
        _creator = value;
      }
    }

    public string Title
    {
      get { return _title; }
      set
      {
        _document.Title = value;
        _title = value;
      }
    }

    public string Author
    {
      get { return _author; }
      set
      {
        _document.Author = value;
        _author = value;
      }
    }

    /// <summary>
    /// Creates or overwrites the file and writes the whole document; the stream is disposed even if
    /// writing throws.
    /// </summary>
    public void Save(string filename)
    {
      using (var s = System.IO.File.Create(filename))
      {
        _document.Save(s);
      }
    }

    public double PageWidth => _document.PageWidth;
    public double PageHeight => _document.PageHeight;

    /// <summary>
    /// Content is placed on the page added last, so call this before placing anything; PageWidth
    /// and PageHeight then report that page's size.
    /// </summary>
    public void AddPage(double width = DinA4Width, double height = DinA4Height)
    {
      _document.AddPage(width, height);
    }

    public PdfTextBlock AddText(string text, double x, double y,
      HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left,
      VerticalAlignment verticalAlignment = VerticalAlignment.Top,
      PdfFont font = null)
    {
      return new PdfTextBlock(_document, x, y, text, horizontalAlignment, verticalAlignment, font);
    }

    public PdfImage AddImage(Bitmap image, double x, double y, double width, double height)
    {
      return new PdfImage(_document, image, x, y, width, height);
    }
        
    /// <summary>
    /// Reuses the image's already converted pixel data, skipping the per-pixel Bitmap conversion,
    /// and draws it again in the new rectangle.
    /// </summary>
    public PdfImage AddImage(PdfImage image, double x, double y, double width, double height)
    {
      return new PdfImage(_document, image.Image, x, y, width, height);
    }

    public PdfTable AddTable(PdfTableCell[,] content, double x, double y, double padding = 1,
      double[] minWidths = null, double[] minHeights = null)
    {
      return new PdfTable(_document, x, y, content, padding, minWidths, minHeights);
    }

    /// <summary>
    /// Channels are scaled from 0–255 to 0–1; for example, alpha 128 gives 128 / 255 ≈ 0.50. This
    /// sets the stroke colour and stroke alpha, which line drawing such as table separators uses.
    /// </summary>
    public void SetColor(Color c)
    {
      _document.SetColor(c.R / 255.0, c.G / 255.0, c.B / 255.0);
      _document.SetStrokeAlpha(c.A / 255.0);
    }

    /// <summary>
    /// Fill colour and alpha are scaled the same way and apply to text and filled shapes drawn
    /// afterwards.
    /// </summary>
    public void SetFillColor(Color c)
    {
      _document.SetFillColor(c.R / 255.0, c.G / 255.0, c.B / 255.0);
      _document.SetFillAlpha(c.A / 255.0);
    }
  }
}
