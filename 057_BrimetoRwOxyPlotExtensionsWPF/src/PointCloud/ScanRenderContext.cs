/*
 * Shows the point-cloud bitmap on the plot canvas through one WPF Image that is kept across
 * frames. DrawImageSource creates it on first use, swaps its source only when a different one
 * arrives, and sets its left and top to the given screen point.
 */
using System.Windows.Media;
using System.Windows.Controls;
using OxyPlot.Wpf;
using System;
using OxyPlot;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.PointCloud;

#nullable disable warnings

internal class ScanRenderContext : CanvasRenderContext
{
    private readonly Canvas _canvas;
    private Image _pointCloudImage;

    public ScanRenderContext(Canvas canvas) : base(canvas)
    {
        _canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
    }

    public void DrawImageSource(ImageSource imageSource, ScreenPoint topLeft)
    {
        if (imageSource == null)
            return;
        if (_pointCloudImage == null)
        {
            _pointCloudImage = new Image { Source = imageSource };
            _canvas.Children.Add(_pointCloudImage);
        }
        else
        {
            if (_pointCloudImage.Source != imageSource)
                _pointCloudImage.Source = imageSource;
        }

        // Puts the cached image back if it is no longer a child of the canvas.
        if (_canvas.Children.IndexOf(_pointCloudImage) < 0)
            _canvas.Children.Add(_pointCloudImage);

        Canvas.SetLeft(_pointCloudImage, topLeft.X);
        Canvas.SetTop(_pointCloudImage, topLeft.Y);
    }
}
