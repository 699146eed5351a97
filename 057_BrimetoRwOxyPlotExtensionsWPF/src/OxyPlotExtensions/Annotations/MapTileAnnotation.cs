/*
 * Annotation of the OxyPlot extensions library (absent from the repo; written from its callers):
 * draws web map tiles (z/x/y, spherical Mercator, 256 pixels) under a plot whose X axis is the
 * longitude and Y axis the latitude in degrees. The zoom level is the one at which a tile pixel is
 * about a screen pixel; tiles come from the provider, which loads missing ones in the background
 * and asks for a redraw when they arrive.
 */
using OxyPlot;
using OxyPlot.Annotations;

namespace Brimeto.Rw.OxyPlotExtensions.Annotations;

public class MapTileAnnotation : Annotation
{
    public const int TileSize = 256;

    public const int MinimumZoomLevel = 1;

    public const int MaximumZoomLevel = 19;

    public MapTileAnnotation(HttpTileMapImageProvider provider)
    {
        Provider = provider ?? throw new ArgumentNullException(nameof(provider));
        Layer = AnnotationLayer.BelowSeries;
    }

    public HttpTileMapImageProvider Provider { get; }

    /// <summary>Zoom level of the tiles drawn last.</summary>
    public int CurrentZoomLevel { get; private set; }

    /// <summary>
    /// Set when the view shows more than the tiles of the minimum zoom level cover at their size;
    /// the owner clears it after zooming in.
    /// </summary>
    public bool PreventZoom { get; set; }

    public override void Render(IRenderContext rc)
    {
        base.Render(rc);
        double west = XAxis.ActualMinimum;
        double east = XAxis.ActualMaximum;
        double south = YAxis.ActualMinimum;
        double north = YAxis.ActualMaximum;
        double widthPixels = Math.Abs(Transform(new DataPoint(east, north)).X - Transform(new DataPoint(west, north)).X);
        if (!(east > west) || !(north > south) || widthPixels <= 0)
        {
            return;
        }

        int zoom = ZoomLevel(east - west, widthPixels);
        if (zoom < MinimumZoomLevel)
        {
            PreventZoom = true;
            zoom = MinimumZoomLevel;
        }
        zoom = Math.Min(zoom, MaximumZoomLevel);
        CurrentZoomLevel = zoom;

        int last = (1 << zoom) - 1;
        int x0 = Math.Clamp(LongitudeToTileX(west, zoom), 0, last);
        int x1 = Math.Clamp(LongitudeToTileX(east, zoom), 0, last);
        int y0 = Math.Clamp(LatitudeToTileY(north, zoom), 0, last);
        int y1 = Math.Clamp(LatitudeToTileY(south, zoom), 0, last);
        for (int x = x0; x <= x1; x++)
        {
            for (int y = y0; y <= y1; y++)
            {
                OxyImage? image = Provider.GetImage(zoom, x, y);
                if (image == null)
                {
                    continue;
                }
                ScreenPoint topLeft = Transform(new DataPoint(TileXToLongitude(x, zoom), TileYToLatitude(y, zoom)));
                ScreenPoint bottomRight = Transform(new DataPoint(TileXToLongitude(x + 1, zoom), TileYToLatitude(y + 1, zoom)));
                rc.DrawImage(image, Math.Min(topLeft.X, bottomRight.X), Math.Min(topLeft.Y, bottomRight.Y),
                    Math.Abs(bottomRight.X - topLeft.X), Math.Abs(bottomRight.Y - topLeft.Y), 1.0, true);
            }
        }
    }

    /// <summary>Level at which <paramref name="longitudeSpan"/> degrees take about <paramref name="pixels"/> tile pixels.</summary>
    public static int ZoomLevel(double longitudeSpan, double pixels)
    {
        return (int)Math.Round(Math.Log2(360.0 * pixels / (TileSize * longitudeSpan)));
    }

    public static int LongitudeToTileX(double longitude, int zoom)
    {
        return (int)Math.Floor((longitude + 180.0) / 360.0 * (1 << zoom));
    }

    public static int LatitudeToTileY(double latitude, int zoom)
    {
        double rad = latitude * Math.PI / 180.0;
        return (int)Math.Floor((1.0 - Math.Log(Math.Tan(rad) + 1.0 / Math.Cos(rad)) / Math.PI) / 2.0 * (1 << zoom));
    }

    public static double TileXToLongitude(int x, int zoom)
    {
        return x * 360.0 / (1 << zoom) - 180.0;
    }

    public static double TileYToLatitude(int y, int zoom)
    {
        return Math.Atan(Math.Sinh(Math.PI * (1.0 - 2.0 * y / (1 << zoom)))) * 180.0 / Math.PI;
    }
}
