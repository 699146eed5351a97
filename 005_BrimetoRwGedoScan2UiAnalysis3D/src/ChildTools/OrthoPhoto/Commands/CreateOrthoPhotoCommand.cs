/*
 * Builds the orthophoto for the current image and track position, optionally annotated, and hands
 * the result to the tool. CanExecute requires the licensed module, an existing image that supports
 * projection, and an aperture that sees all four corners of the configured dimension rectangle.
 * ExecuteAsync projects into TempFile on a worker thread, with the user's offsets applied. If axes
 * or clearance are enabled, it then draws them with GDI+ into TempFile2. The tool's IsBusy flag
 * brackets the work and is cleared even on failure or cancellation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.OrthoPhoto;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Commands;

internal sealed class CreateOrthoPhotoCommand : AsyncCommandBase
{
    private readonly OrthoPhotoTool _tool;

    public CreateOrthoPhotoCommand(OrthoPhotoTool tool)
    {
        this._tool = tool ?? throw new ArgumentNullException(nameof(tool));
    }

    public OrthoPhotoSettingsViewModel Settings => _tool.Settings;

    public string TempFile => _tool.TempImageFile;

    public string TempFile2 => _tool.TempImageFile2;

    public override bool CanExecute(object parameter)
    {
        if (!AppArmor.Check((uint)ApplicationModule.OrthophotoReportingModule))
            return false;

        var img = this._tool.SortedImageCollection?.GetImage(this._tool.CurrentImageIndex);
        var ti = this._tool.CurrentTrackInfo;

        var settings = this._tool.Settings.OrthoPhotoDimensions;

        if (img is null ||
            ti is null ||
            !System.IO.File.Exists(img.ImageFile) ||
            !img.CanCreateOrthoPhoto())
            return false;

        // The corners are taken for the current track position, so the check fails when any part
        // of the target rectangle is outside the camera's view.
        var bottomLeft = settings.GetCoordinateBottomLeft(ti);
        var bottomRight = settings.GetCoordinateBottomRight(ti);
        var topLeft = settings.GetCoordinateTopLeft(ti);
        var topRight = settings.GetCoordinateTopRight(ti);

        return img.GetAperture().CanSeeAll(bottomLeft, bottomRight, topLeft, topRight);
    }

    protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
    {
        var data = _tool.CurrentImage.ImageData;
        var ti = _tool.CurrentTrackInfo;
        if (data is null || ti is null || !File.Exists(data.ImageFile))
            return;

        _tool.IsBusy = true;

        try
        {
            // Any existing result is cleared, and a cancellable 150 ms pause passes before
            // TempFile is written again.
            if (_tool.OrthoPhoto is not null)
            {
                _tool.OrthoPhoto = null;
                await Task.Delay(150, ct);
            }

            var trackName = _tool.ActiveAnalysis?.PrimaryTrack?.Name ?? "???";
            Stopwatch stopwatch = Stopwatch.StartNew();

            var target = new OrthoPhotoTargetPlane(ti.TrackCenter, ti.DirectionForward, ti.DirectionUpwards);
            var dim = Settings.OrthoPhotoDimensions;
            // Only the projection uses the shifted dimensions. The stored result and the
            // annotations use the unshifted dim, so axes and clearance keep their place while the
            // image content moves.
            OrthoPhotoDimensions dimWithOffset = dim.WithOffset(Settings.OffsetX, Settings.OffsetY);

            await Task.Run(() =>
            {
                EyeWayTool.Project(data, target, dimWithOffset, TempFile);
            }, ct);

            stopwatch.Stop();
            Logger.InfoFormat("Orthophoto created in {0:F3}s as '{1}'", stopwatch.Elapsed.TotalSeconds, TempFile);

            if (Settings.DrawClearance || Settings.DrawCoordinateSystem)
            {
                stopwatch.Restart();
                // The annotation runs on the calling thread, outside Task.Run.
                DrawOntoOrthoPhoto(TempFile, this._tool, TempFile2);
                stopwatch.Stop();
                Logger.InfoFormat("Orthophoto annotated in {0:F3}s as '{1}'", stopwatch.Elapsed.TotalSeconds, TempFile2);
                {
                    // DisplayExtraFile decides whether the annotated file is shown; without
                    // annotation no second file is passed.
                    _tool.OrthoPhoto = new(data, dim, trackName, ti, TempFile, TempFile2, Settings.DisplayExtraFile);
                    return;
                }
            }

            _tool.OrthoPhoto = new(data, dim, trackName, ti, TempFile, null, false);
        }
        finally
        {
            _tool.IsBusy = false;
        }
    }

    /// <summary>
    /// Draws coordinate system (if enabled) and clearance outline (if enabled) onto image and saves it as <paramref name="outImageFile"/>.
    /// </summary>
    internal static void DrawOntoOrthoPhoto(string srcImgFile, OrthoPhotoTool tool, string outImageFile)
    {
        if (!File.Exists(srcImgFile))
            throw new FileNotFoundException(srcImgFile);

        if (tool?.Settings is null)
            throw new ArgumentNullException(nameof(tool));

        // Callers must first check that at least one annotation is enabled, as ExecuteAsync does.
        if (!tool.Settings.DrawClearance && !tool.Settings.DrawCoordinateSystem)
            throw new InvalidOperationException();

        // The bytes are copied into memory so the source file is not locked. GDI+ needs the stream
        // to stay open while the image lives, and the reverse disposal order of the using
        // declarations keeps it open.
        using var mstr = new MemoryStream(File.ReadAllBytes(srcImgFile));
        using var image = System.Drawing.Image.FromStream(mstr);
        using var g = System.Drawing.Graphics.FromImage(image);

        using System.Drawing.Pen p = new(System.Drawing.Brushes.Yellow, 4) { LineJoin = System.Drawing.Drawing2D.LineJoin.Round };

        if (tool.Settings.DrawCoordinateSystem)
        {
            var dim = tool.Settings.OrthoPhotoDimensions;
            var yAxisTop = dim.ConvertMetricToPixel(0, dim.Bottom);
            var yAxisBottom = dim.ConvertMetricToPixel(0, dim.Top);
            var xAxisLeft = dim.ConvertMetricToPixel(dim.Left, 0);
            var xAxisRight = dim.ConvertMetricToPixel(dim.Right, 0);

            g.DrawLine(p, xAxisLeft, xAxisRight);
            g.DrawLine(p, yAxisTop, yAxisBottom);
        }

        if (tool.Settings.DrawClearance)
        {
            DrawClearance(g, 4, tool);
        }

        image.Save(outImageFile);
    }

    private static void DrawClearance(System.Drawing.Graphics g, float penWidth, OrthoPhotoTool tool)
    {
        var dim = tool.Settings.OrthoPhotoDimensions;
        // Prefer dynamic clearance; fall back to static.
        var (linearized, col) = GetClearanceOrDefault(tool.Settings.DynamicClearanceProfile, tool.CurrentTrackInfo, tool.Settings.ClearanceProfile);
        if (linearized is null) return;

        using System.Drawing.Pen p = new(col, penWidth) { LineJoin = System.Drawing.Drawing2D.LineJoin.Round };

        // DrawLines draws an open polyline, so the first point is appended to close the outline.
        // For example, three profile points become four and give three segments.
        var pts = linearized.Select(s => dim.ConvertMetricToPixel(s[0], s[1])).ToArray();
        Array.Resize(ref pts, pts.Length + 1);
        pts[^1] = pts[0];

        g.DrawLines(p, pts);
    }

    /// <summary>
    /// Dynamic profile plus track info takes precedence, and a null result from it draws nothing
    /// rather than falling back to the static profile as the editor does. The two sources use
    /// different orange tones.
    /// </summary>
    private static (double[][]? linearized, System.Drawing.Color color) GetClearanceOrDefault(Brimeto.Rw.Core.ClearanceProfiles.Dynamic.IDynamicClearanceProfile? dyn, Brimeto.Rw.Core.Track.ILocalTrackInfo? ti, Brimeto.Rw.Core.ClearanceProfiles.IClearanceProfile? cl)
    {
        if (dyn is not null && ti is not null)
        {
            var color = System.Drawing.Color.FromArgb(255, 150, 0);
            return (dyn.GetLinearizedProfileForRendering(ti.LocalStation), color);
        }
        {
            var color = System.Drawing.Color.FromArgb(255, 100, 0);
            return (cl?.Linearized, color);
        }
    }
}
