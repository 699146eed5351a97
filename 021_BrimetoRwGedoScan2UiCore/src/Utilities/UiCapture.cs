/*
 * Renders a WPF element to a RenderTargetBitmap, encodes it as PNG in memory and decodes that into
 * a System.Drawing Bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Utilities;

public static class UiCapture
{
    public static Bitmap GetBitmap(UIElement uiElement)
    {
        if (uiElement == null)
        {
            throw new ArgumentNullException(nameof(uiElement));
        }

        var pixelFormat = PixelFormats.Pbgra32;
        // The size is truncated to whole pixels. At 96 DPI, one device-independent unit maps to
        // one pixel.
        var width = (int)uiElement.RenderSize.Width;
        var height = (int)uiElement.RenderSize.Height;

        var bmp = new RenderTargetBitmap(width, height, 96, 96, pixelFormat);
        bmp.Render(uiElement);

        var e = new PngBitmapEncoder();
        e.Frames.Add(BitmapFrame.Create(bmp));
        using var stream = new MemoryStream();
        e.Save(stream);
        // The stream must be rewound after Save, otherwise the Bitmap would read from the end.
        stream.Seek(0, SeekOrigin.Begin);
        using var decoded = new Bitmap(stream);
        return new Bitmap(decoded);
    }
}
