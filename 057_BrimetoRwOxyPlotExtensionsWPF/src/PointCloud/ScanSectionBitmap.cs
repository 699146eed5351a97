/*
 * Paints point sets into a Bgr32 WriteableBitmap by writing 32-bit colours straight into its back
 * buffer. The constructor builds one frame of background pixels. Each Render locks the bitmap and
 * copies that frame over it to clear it. It then paints active points, collision points in red and
 * each filtered set in turn, so later sets cover earlier ones where they overlap, and marks the
 * whole area dirty. Data coordinates map to pixels through the viewport, with height flipped so
 * that larger values sit higher.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot.Wpf;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Color = System.Drawing.Color;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.PointCloud;

/// <summary>
/// Pixelbased bitmap, used to draw a point cloud.
/// </summary>
internal sealed class ScanSectionBitmap
{
    #region properties

    private readonly WriteableBitmap _bitmap;
    private readonly Int32Rect _rect;
    /// <summary>
    /// One full frame in the background colour, width times height times four bytes, copied over
    /// the bitmap to clear it.
    /// </summary>
    private readonly byte[] _emptyPixels;
    private readonly int _bytesPerPixel;
    private readonly Color _activatedPointsColor;
    private readonly Color _deactivatedPointsColor;
    private readonly Color _collisionPointsColor = Color.Red;

    #endregion

    #region Constructor

    public ScanSectionBitmap(int bitmapWidth, int bitmapHeight, Color backGroundColor, Color activatedPointsColor, Color deactivatedPointsColor, int dpi = 96)
    {
        _bitmap = new WriteableBitmap(bitmapWidth, bitmapHeight, dpi, dpi, PixelFormats.Bgr32, null);
        _rect = new Int32Rect(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight);
        _bytesPerPixel = _bitmap.Format.BitsPerPixel / 8;
        _emptyPixels = new byte[_bytesPerPixel * _rect.Width * _rect.Height];

        // ToArgb packs alpha, red, green and blue into an int; on a little-endian machine its
        // bytes come out blue, green, red, alpha, which matches the Bgr32 layout, whose fourth
        // byte is ignored.
        byte[] backgroundPixel = BitConverter.GetBytes(backGroundColor.ToArgb());
        for (int i = 0; i < _emptyPixels.Length; i += _bytesPerPixel)
            Array.Copy(backgroundPixel, 0, _emptyPixels, i, _bytesPerPixel);

        _activatedPointsColor = activatedPointsColor;
        _deactivatedPointsColor = deactivatedPointsColor;
    }

    #endregion

    public ImageSource ImageSource => _bitmap;

    public BitmapSource BitmapSource => _bitmap;

    public int Width => _rect.Width;

    public int Height => _rect.Height;

    public void Render(IEnumerable<ScanSectionPoint> points, IEnumerable<ScanSectionPoint> collisions, Bounds2D viewPort, int pixelSize, List<ScanSectionPoint[]> filterPointsList = null)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            _bitmap.Lock();

            //clear bitmap
            int stride = _bytesPerPixel * _rect.Width;
            _bitmap.WritePixels(_rect, _emptyPixels, stride, 0);

            //write new data
            int num = WritePixels(_bitmap, pixelSize, points, viewPort, _activatedPointsColor.ToArgb());
            num += WritePixels(_bitmap, pixelSize, collisions, viewPort, _collisionPointsColor.ToArgb());

            if (filterPointsList != null)
            {
                foreach (var filterPoints in filterPointsList)
                {
                    num += WritePixels(_bitmap, pixelSize, filterPoints, viewPort, _deactivatedPointsColor.ToArgb());
                }
            }

            _bitmap.AddDirtyRect(_rect);
        }
        finally
        {
            _bitmap.Unlock();
        }
        sw.Stop();
    }

    private static unsafe int WritePixels(WriteableBitmap bitmap, int pixelSize, IEnumerable<ScanSectionPoint> points, Bounds2D viewPort, int bgr32Color)
    {
        double viewMinX = viewPort.MinX;
        double viewMaxY = viewPort.MaxY;
        double viewWidth = viewPort.Width;
        double viewHeight = viewPort.Height;
        int bitmapWidth = bitmap.PixelWidth;
        int bitmapHeight = bitmap.PixelHeight;
        int rowSize = bitmap.BackBufferStride;

        if (viewWidth <= 0 || viewHeight <= 0 || bitmapWidth <= 0 || bitmapHeight <= 0)
        {
            return -1;
        }

        const int bytesPerPixel = 4;

        var num = 0;
        var pBackBuffer = bitmap.BackBuffer;
        var widthRatio = bitmapWidth / viewWidth;
        var heightRatio = bitmapHeight / viewHeight;

        // Points are painted in parallel; threads that hit the same pixel all store the same
        // colour within one call.
        Parallel.ForEach(points, p =>
        {
            // Example: a viewport x range from -2 to 2 on a 400-pixel bitmap gives 100 px per
            // unit, so lateral 0.5 maps to column 250; with MaxY 3 and the same ratio, height 1
            // maps to row 200, counted down from the top.
            var kx = (int)((p.Lateral - viewMinX) * widthRatio);
            var ky = (int)((viewMaxY - p.Height) * heightRatio);
            //cull points outside of bitmap
            if (kx < pixelSize || kx >= bitmapWidth - pixelSize ||
                ky < pixelSize || ky >= bitmapHeight - pixelSize)
                return;
            // The cull keeps the whole square of side 2*pixelSize+1 inside the bitmap, so with
            // pixelSize 1 a point in column 0 or the last column is dropped. The byte offset uses
            // the back-buffer stride, which can be larger than width times four.
            int index = ky * rowSize + kx * bytesPerPixel;

            // fill interpolation window
            for (int dy = -pixelSize; dy <= pixelSize; dy++)
            {
                var dyIndex = dy * rowSize;

                for (int dx = -pixelSize; dx <= pixelSize; dx++)
                {
                    // color pixels
                    *(int*)(pBackBuffer + index + dyIndex + dx * bytesPerPixel) = bgr32Color;
                }
            }
        });
        return num;
    }
}
