/*
 * Common base for drawn items: it holds the target document, which must not be null, and the
 * anchor point, while each subclass reports the size it took up.
 */
using System;
using OxyPlot;

namespace Brimeto.Rw.IO.Pdf.PdfObjects
{
  public abstract class PdfObjectBase
  {
    protected PdfObjectBase(PortableDocument document, double x, double y)
    {
      Document = document ?? throw new ArgumentNullException(nameof(document));
      X = x;
      Y = y;
    }

    protected PortableDocument Document { get; }
    public double X { get; }
    public double Y { get; }
    public abstract double Width { get; }
    public abstract double Height { get; }
  }
}
