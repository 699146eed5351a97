/*
 * An OxyPlot series that holds scanned points in three groups: outer points, collision points
 * inside a clearance profile, and separate filtered-out sets. Append methods scale incoming points
 * by the unit's conversion factor and split them by the clearance profile when one is given. They
 * report progress per point and leave the stored data unchanged if cancelled midway. UpdateMaxMin
 * then recomputes the axis bounds. Render sizes a ScanSectionBitmap to the plot area between the
 * axis extremes and paints every group into it. It hands the image to a ScanRenderContext, or
 * encodes it as PNG for any other render context.
 */
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media.Imaging;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Size = System.Windows.Size;
using System.Drawing;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.PointCloud;

/// <summary>
/// Oxyplotserie for high volume point data.
/// </summary>
public class ScanSectionSeries : XYAxisSeries
{
    ScanSectionBitmap _bitmap;
    /// <summary>
    /// Set by the colour and pixel-size setters so the next Render builds a new bitmap, which takes
    /// its colours only when it is constructed.
    /// </summary>
    bool _isDirty;
    Color _oxyPlotBackgroundColor;
    Color _activatedPointsColor;
    Color _deactivatedPointsColor;
    /// <summary>
    /// Points already scaled to the display unit; replaced by a new array on each append, never
    /// changed in place.
    /// </summary>
    ScanSectionPoint[] _outerPoints = Array.Empty<ScanSectionPoint>();
    ScanSectionPoint[] _collisionPoints = Array.Empty<ScanSectionPoint>();
    /// <summary>
    /// One array per AppendFilterScanSection call, each painted in DeactivatedPointsColor and never
    /// counted in the axis bounds.
    /// </summary>
    readonly List<ScanSectionPoint[]> _deactivatedPoints = new List<ScanSectionPoint[]>();

    public ScanSectionSeries()
    {
        Unit = Unit.Millimeter;
    }

    public Unit Unit { get; set; }

    public void Clear()
    {
        _outerPoints = Array.Empty<ScanSectionPoint>();
        _collisionPoints = Array.Empty<ScanSectionPoint>();
        _deactivatedPoints.Clear();
        UpdateMaxMin();
    }

    /// <summary>
    /// Bounds are not recomputed here because filtered sets never count toward them.
    /// </summary>
    public void ClearDeactivatedPoints()
    {
        _deactivatedPoints.Clear();
    }

   

    public Color OxyPlotBackgroundColor
    {
        get => _oxyPlotBackgroundColor;
        set
        {
            _oxyPlotBackgroundColor = value;
            _isDirty = true;
        }
    }

    public Color ActivatedPointsColor
    {
        get => _activatedPointsColor;
        set
        {
            _activatedPointsColor = value;
            _isDirty = true;
        }
    }

    public Color DeactivatedPointsColor
    {
        get => _deactivatedPointsColor;
        set
        {
            _deactivatedPointsColor = value;
            _isDirty = true;
        }
    }

    private int _pixelSize;

    /// <summary>
    /// Half-width of the square painted per point: 0 paints one pixel, 2 paints a 5x5 square.
    /// </summary>
    public int PixelSize
    {
        get => _pixelSize;
        set
        {
            _pixelSize = value;
            _isDirty = true;
        }
    }

    public void AppendScanSection(ScanSection section, ScanSectionPoint[] rotatedPoints, IClearanceProfile clearance, IProgress<int> progressCallback, CancellationToken ct)
    {
        if (ct.IsCancellationRequested || section?.Points == null)
            return;
        // A Progress<int> with no handler stands in, so the append loops need no null checks.
        if (progressCallback == null)
            progressCallback = new Progress<int>();

        progressCallback.Report(0);

        if (clearance == null)
        {
            AppendPointsSimple(rotatedPoints, progressCallback, ct);
        }
        else
        {
            AppendPointsWithClearance(rotatedPoints, clearance, section.LocalChainage, progressCallback, ct);
        }
        // After cancellation the bounds are left as they were and 100 is not reported.
        if (ct.IsCancellationRequested)
            return;

        UpdateMaxMin();
        progressCallback.Report(100);
    }


    public void AppendFilterScanSection(ScanSectionPoint[] rotatedPoints, IProgress<int> progressCallback, CancellationToken ct)
    {
        if (ct.IsCancellationRequested || rotatedPoints == null)
            return;
        if (progressCallback == null)
            progressCallback = new Progress<int>();

        progressCallback.Report(0);


        AppendFilterPointsSimple(rotatedPoints, progressCallback, ct);
        

        if (ct.IsCancellationRequested)
            return;

        UpdateMaxMin();
        progressCallback.Report(100);
    }


    void AppendFilterPointsSimple(IReadOnlyList<ScanSectionPoint> points, IProgress<int> progressCallback, CancellationToken ct)
    {
        float conversionFactor = (float)Unit.ConversionFactor();
        var count = points.Count;
        ScanSectionPoint[] pointsArray = new ScanSectionPoint[count];

        int i = 0;
        for (int j = 0; j < count; j++)
        {
            // Every coordinate, including DeltaChainage, is multiplied by the conversion factor.
            pointsArray[j] = Scale(points[j], conversionFactor);

            if (ct.IsCancellationRequested)
                return;

            // Example: with 200 points, the 50th point reports 25.
            progressCallback.Report((int)(100.0 * ++i / count));
        }

        _deactivatedPoints.Add(pointsArray);
    }


    void AppendPointsSimple(IReadOnlyList<ScanSectionPoint> points, IProgress<int> progressCallback, CancellationToken ct)
    {
        var count = points.Count;
        // Existing points are copied into a new list, so a cancel before the final assignment
        // leaves _outerPoints untouched.
        List<ScanSectionPoint> outerPoints = new List<ScanSectionPoint>(_outerPoints.Length + count);
        outerPoints.AddRange(_outerPoints);

        float conversionFactor = (float)Unit.ConversionFactor();

        int i = 0;
        foreach (var point in points)
        {
            outerPoints.Add(Scale(point, conversionFactor));

            if (ct.IsCancellationRequested)
                return;

            progressCallback.Report((int)(100.0 * ++i / count));
        }

        if (ct.IsCancellationRequested)
            return;
        _outerPoints = outerPoints.ToArray();
    }

    void AppendPointsWithClearance(IReadOnlyCollection<ScanSectionPoint> points, IClearanceProfile clearance, double localChainage, IProgress<int> progressCallback, CancellationToken ct)
    {
        var count = points.Count;
        List<ScanSectionPoint> outerPoints = new List<ScanSectionPoint>(_outerPoints.Length + count);
        List<ScanSectionPoint> collisionPoints = new List<ScanSectionPoint>(_collisionPoints.Length);
        outerPoints.AddRange(_outerPoints);
        collisionPoints.AddRange(_collisionPoints);

        float conversionFactor = (float)Unit.ConversionFactor();

        int i = 0;
        foreach (var point in points)
        {
            // The clearance test uses the raw coordinates and absolute chainage, e.g. local
            // chainage 120.0 plus delta 0.25 gives 120.25; scaling applies only to the stored
            // copy.
            var absoluteChaeinge = localChainage + point.DeltaChainage;
            if (clearance.IsPointInside(point.Lateral, point.Height, absoluteChaeinge))
            {
                collisionPoints.Add(Scale(point, conversionFactor));
            }
            else
            {
                outerPoints.Add(Scale(point, conversionFactor));
            }

            if (ct.IsCancellationRequested)
                return;

            progressCallback.Report((int)(100.0 * ++i / count));
        }

        if (ct.IsCancellationRequested)
            return;
        _outerPoints = outerPoints.ToArray();
        _collisionPoints = collisionPoints.ToArray();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ScanSectionPoint Scale(ScanSectionPoint p, float scale)
    {
        return new ScanSectionPoint(p.Lateral * scale, p.Height * scale, p.DeltaChainage * scale, p.Reflection16);
    }

    /// <summary>
    /// Bounds start from the box x -2 to 2 and y 0 to 3, so they never shrink below it and empty
    /// data yields exactly that box. Example: laterals from -3.5 to 1 and heights from 0.2 to 2
    /// give X -3.5 to 2 and Y 0 to 3.
    /// </summary>
    protected override void UpdateMaxMin()
    {
        var xMin = -2d;
        var xMax = 2d;
        var yMin = 0d;
        var yMax = 3d;
        foreach (var point in _outerPoints.Concat(_collisionPoints))
        {
            double x = point.Lateral;
            double y = point.Height;
            xMin = Math.Min(xMin, x);
            xMax = Math.Max(xMax, x);
            yMin = Math.Min(yMin, y);
            yMax = Math.Max(yMax, y);
        }

        MinX = xMin;
        MaxX = xMax;
        MinY = yMin;
        MaxY = yMax;
    }

    public override void Render(IRenderContext rc)
    {
        var minX = XAxis.ActualMinimum;
        var maxX = XAxis.ActualMaximum;
        var minY = YAxis.ActualMinimum;
        var maxY = YAxis.ActualMaximum;
        // Transform maps data to screen coordinates; the top-left corner uses minX with maxY
        // because screen y grows downward.
        var pointTopLeft = this.Transform(minX, maxY); //PicPoint for X and Z normale Pos because Y in Up Dir on PicPlot
        var pointBottomRight = this.Transform(maxX, minY);
        // Example: top-left (60, 10) and bottom-right (860, 410) give an 800 by 400 bitmap.
        int width = (int)Math.Round(pointBottomRight.X - pointTopLeft.X);
        int height = (int)Math.Round(pointBottomRight.Y - pointTopLeft.Y);

        // A collapsed or inverted plot area draws nothing.
        if (width <= 0 || height <= 0)
            return;
        
        Stopwatch sw = Stopwatch.StartNew();
        // Only a size change or a colour or pixel-size change builds a new bitmap; otherwise it is
        // reused and repainted.
        if (_bitmap == null || _bitmap.Width != width || _bitmap.Height != height || _isDirty)
        {
            _bitmap = new ScanSectionBitmap(width, height, OxyPlotBackgroundColor, ActivatedPointsColor, DeactivatedPointsColor, 96);
            _isDirty = false;
        }

        var viewport = new Bounds2D(minX, minY, maxX, maxY);
        // Repainted on every Render with the current axis range as viewport, so zooming and
        // panning show at once.
        _bitmap.Render(_outerPoints, _collisionPoints, viewport, PixelSize, _deactivatedPoints);

        if (rc is ScanRenderContext osrc)
            osrc.DrawImageSource(_bitmap?.ImageSource, pointTopLeft);
        else
            RenderImageSlow(rc, pointTopLeft, width, height);
    }

    /// <summary>
    /// Encodes the bitmap as PNG in memory and draws it as an OxyImage, with a source rectangle
    /// equal to the destination size so it is not scaled.
    /// </summary>
    private void RenderImageSlow(IRenderContext rc, ScreenPoint topLeft, double width, double height)
    {
        byte[] data;
        using (MemoryStream ms = new MemoryStream(4096))
        {
            BitmapSource bitmapImage = _bitmap.BitmapSource;
            PngBitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapImage));
            enc.Save(ms);
            data = ms.ToArray();
        }

        OxyImage oxyImage = new OxyImage(data);
        rc.DrawImage(oxyImage, 0, 0, width, height, topLeft.X, topLeft.Y, width, height, 1, true);
    }
}
