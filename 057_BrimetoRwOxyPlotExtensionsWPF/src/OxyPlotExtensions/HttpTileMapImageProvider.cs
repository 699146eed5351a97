/*
 * Tile provider of the OxyPlot extensions library (absent from the repo; written from its
 * callers): fetches map tiles over HTTP from the tile server whose address the setting
 * BRIMETO_MAP_TILES_URL (environment variable, or ServerUrl) gives, as
 * {ServerUrl}/{map|satellite}/{z}/{x}/{y}.png, and caches them on disk as
 * {cache}/{map|satellite}/{z}/{x}/{y}.png with a sibling .txt whose first line is the expiry as a
 * Windows file time (from the server's max-age, else DefaultExpiry); the map tool purges expired
 * tiles. Missing tiles are loaded in the background; when one arrives, or fails, OnRePlot is
 * raised on the given synchronization context (with the error, or null).
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net.Http;
using OxyPlot;

namespace Brimeto.Rw.OxyPlotExtensions;

public sealed class HttpTileMapImageProvider
{
    public const string ServerUrlSetting = "BRIMETO_MAP_TILES_URL";

    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(30) };

    private readonly SynchronizationContext _synchronizationContext;

    private readonly ConcurrentDictionary<(int Zoom, int X, int Y), OxyImage?> _tiles = new();

    public HttpTileMapImageProvider(SynchronizationContext synchronizationContext, string cacheDirectory, MapTileType mapTileType)
    {
        _synchronizationContext = synchronizationContext ?? throw new ArgumentNullException(nameof(synchronizationContext));
        CacheDirectory = cacheDirectory ?? throw new ArgumentNullException(nameof(cacheDirectory));
        MapTileType = mapTileType;
    }

    /// <summary>Address of the tile server; read from the setting BRIMETO_MAP_TILES_URL.</summary>
    public static string? ServerUrl { get; set; } = Environment.GetEnvironmentVariable(ServerUrlSetting);

    /// <summary>How long a tile stays in the cache when the server sends no max-age.</summary>
    public static TimeSpan DefaultExpiry { get; set; } = TimeSpan.FromDays(30);

    public string CacheDirectory { get; }

    public MapTileType MapTileType { get; }

    /// <summary>Raised after a tile was loaded (null) or could not be loaded (the error).</summary>
    public event EventHandler<ErrorEventArgs?>? OnRePlot;

    private string LayerName => MapTileType == MapTileType.Satellite ? "satellite" : "map";

    /// <summary>
    /// The tile if it is loaded; otherwise null, and the tile is loaded in the background (once).
    /// </summary>
    public OxyImage? GetImage(int zoom, int x, int y)
    {
        var key = (zoom, x, y);
        if (_tiles.TryGetValue(key, out OxyImage? image))
        {
            return image;
        }
        if (_tiles.TryAdd(key, null))
        {
            _ = LoadAsync(key);
        }
        return null;
    }

    private async Task LoadAsync((int Zoom, int X, int Y) key)
    {
        ErrorEventArgs? error = null;
        try
        {
            byte[] bytes = await LoadBytesAsync(key.Zoom, key.X, key.Y).ConfigureAwait(false);
            _tiles[key] = new OxyImage(bytes);
        }
        catch (Exception ex)
        {
            error = new ErrorEventArgs(ex);
        }
        _synchronizationContext.Post(_ => OnRePlot?.Invoke(this, error), null);
    }

    private async Task<byte[]> LoadBytesAsync(int zoom, int x, int y)
    {
        string png = Path.Combine(CacheDirectory, LayerName, zoom.ToString(CultureInfo.InvariantCulture), x.ToString(CultureInfo.InvariantCulture), y.ToString(CultureInfo.InvariantCulture) + ".png");
        string txt = Path.ChangeExtension(png, "txt");
        if (File.Exists(png) && File.Exists(txt)
            && long.TryParse(File.ReadLines(txt).FirstOrDefault(), out long expiry)
            && DateTime.FromFileTimeUtc(expiry) >= DateTime.UtcNow)
        {
            byte[] cached = await File.ReadAllBytesAsync(png).ConfigureAwait(false);
            if (cached.Length > 0)
            {
                return cached;
            }
        }

        if (string.IsNullOrWhiteSpace(ServerUrl))
        {
            throw new InvalidOperationException("No map tile server is set (" + ServerUrlSetting + ").");
        }
        string url = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}/{4}.png", ServerUrl.TrimEnd('/'), LayerName, zoom, x, y);
        using HttpResponseMessage response = await Client.GetAsync(url).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        byte[] bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        DateTime expires = DateTime.UtcNow + (response.Headers.CacheControl?.MaxAge ?? DefaultExpiry);

        Directory.CreateDirectory(Path.GetDirectoryName(png)!);
        await File.WriteAllBytesAsync(png, bytes).ConfigureAwait(false);
        await File.WriteAllTextAsync(txt, expires.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture) + Environment.NewLine).ConfigureAwait(false);
        return bytes;
    }
}
