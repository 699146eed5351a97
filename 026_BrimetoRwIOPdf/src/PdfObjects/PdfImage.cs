/*
 * Converts a picture into OxyPlot's PDF image form and draws it into a rectangle of the document
 * when it is built. Afterwards the object only records position, size and the converted image,
 * which can be reused for another placement. Y is the top edge, because the image is drawn from y
 * - height upward.
 */
using System.Drawing;
using System.Drawing.Imaging;
using OxyPlot;

namespace Brimeto.Rw.IO.Pdf.PdfObjects
{
  public class PdfImage : PdfObjectBase
  {
    public PdfImage(PortableDocument document, string filename, double x, double y, double width, double height)
      :base(document, x, y)
    {
      Width = width;
      Height = height;

      // Load and convert image
      using (var bmp = (Bitmap)System.Drawing.Image.FromFile(filename))
      {
        Image = ConvertToOxyPdfImage(bmp);
      }
      
      InsertPdfImage(document, x, y, width, height, Image);
    }

    public PdfImage(PortableDocument document, Bitmap bitmap, double x, double y, double width, double height)
      : base(document, x, y)
    {
      Width = width;
      Height = height;

      Image = ConvertToOxyPdfImage(bitmap);

      InsertPdfImage(document, x, y, width, height, Image);
    }

    public PdfImage(PortableDocument document, PortableDocumentImage image, double x, double y, double width, double height)
      : base(document, x, y)
    {
      Width = width;
      Height = height;

      Image = image;

      InsertPdfImage(document, x, y, width, height, Image);
    }

    public PortableDocumentImage Image { get; }
    public override double Width { get; }
    public override double Height { get; }

    /// <summary>
    /// Reads every pixel with GetPixel, row by row, into interleaved 8-bit R, G, B bytes plus a
    /// separate alpha byte array; a 2×2 bitmap gives 12 colour bytes and 4 alpha bytes.
    /// </summary>
    private static PortableDocumentImage ConvertToOxyPdfImage(Bitmap bitmap)
    {
      int width = bitmap.Width;
      int height = bitmap.Height;
      var rgbValues = new byte[width * height * 3];
      var alphaValues = new byte[width * height];
      int col = 0;
      int lum = 0;
      for (int y = 0; y < height; y++)
      {
        for (int x = 0; x < width; x++)
        {
          var pixel = bitmap.GetPixel(x, y);
          rgbValues[col++] = pixel.R;
          rgbValues[col++] = pixel.G;
          rgbValues[col++] = pixel.B;
          alphaValues[lum++] = pixel.A;
        }
      }

      return new PortableDocumentImage(width, height, 8, rgbValues, alphaValues, true);
    }

    /// <summary>
    /// SaveState and RestoreState keep the translate and scale from affecting later drawing. The
    /// origin moves to the rectangle's bottom-left corner, so y = 700 with height = 50 puts it at
    /// 650.
    /// </summary>
    private static void InsertPdfImage(PortableDocument document, double x, double y, double width, double height, PortableDocumentImage img)
    {
      document.SaveState();

      // Draw image (1x1 is the default image size, resize accordingly)
      document.Translate(x, y - height);
      document.Scale(width, height);
      document.DrawImage(img);
      document.RestoreState();
    }
  }
}
