// Stand-in for the web map tile server on 127.0.0.1: GET tiles/{map|satellite}/{z}/{x}/{y}.png
// answers a generated 256x256 PNG (a light street-map or a dark satellite ground colour in a
// checkerboard of the tile numbers, with a grey tile border) and a max-age of one day; tiles
// outside the zoom levels 0-19 or outside the level's grid are not found. Requests is the number
// of tiles served.
namespace TileServer;

public sealed class MapTileServer : IAsyncDisposable
{
    public const int MaxZoom = 19;

    private int _requests;

    private MapTileServer(WebApplication app)
    {
        App = app;
    }

    public WebApplication App { get; }

    /// <summary>The address the tiles are served under (the program's tile server setting).</summary>
    public Uri TilesUri => new(App.Urls.First().TrimEnd('/') + "/tiles");

    public int Requests => _requests;

    /// <summary>Starts the server on <paramref name="url"/> (port 0 picks a free port).</summary>
    public static async Task<MapTileServer> StartAsync(string url = "http://127.0.0.1:0", string[]? args = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? [], ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var server = new MapTileServer(builder.Build());
        server.App.MapGet("/tiles/{layer}/{z:int}/{x:int}/{y}", server.GetTile);
        await server.App.StartAsync();
        return server;
    }

    private IResult GetTile(HttpContext context, string layer, int z, int x, string y)
    {
        if (!y.EndsWith(".png", StringComparison.Ordinal) || !int.TryParse(y[..^4], out int tileY)
            || (layer != "map" && layer != "satellite")
            || z < 0 || z > MaxZoom || x < 0 || tileY < 0 || x >= 1 << z || tileY >= 1 << z)
        {
            return Results.NotFound();
        }
        Interlocked.Increment(ref _requests);
        bool dark = ((x + tileY) & 1) == 1;
        (byte R, byte G, byte B) fill = layer == "map"
            ? (dark ? ((byte)232, (byte)228, (byte)218) : ((byte)242, (byte)239, (byte)233))
            : (dark ? ((byte)52, (byte)74, (byte)44) : ((byte)66, (byte)88, (byte)52));
        context.Response.Headers.CacheControl = "public, max-age=86400";
        return Results.Bytes(Png.Tile(256, fill, (160, 160, 160)), "image/png");
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
