/*
 * Tests that map tiles are downloaded from a local tile server, stored in a disk cache with an
 * expiry sidecar file, and drawn from that cache once the server is gone. The Map helper joins a
 * tile provider, a tile annotation and a plot model with longitude and latitude axes; rendering to
 * SVG asks for the visible tiles, and each answer raises OnRePlot, which releases a semaphore the
 * test waits on. The first error passed with a redraw request is kept for the asserts. Dispose
 * clears the static server address so the setting does not carry into other tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.OxyPlotExtensions.Axes;
using OxyPlot;
using OxyPlot.Axes;
using TileServer;
using Xunit;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Tests;

// The tile server address is one setting for the whole process, so these tests run one after another in one class.
public sealed class MapTileTests : IDisposable
{
    private readonly string _cache = Directory.CreateTempSubdirectory("map-tiles").FullName;

    public void Dispose()
    {
        HttpTileMapImageProvider.ServerUrl = null;
        Directory.Delete(_cache, true);
    }

    private sealed class Map
    {
        /// <summary>
        /// Starts at zero; each redraw request adds one permit, so waiting N times means N requests
        /// have arrived.
        /// </summary>
        private readonly SemaphoreSlim _rePlots = new(0);

        public Map(string cache)
        {
            Provider = new HttpTileMapImageProvider(new SynchronizationContext(), cache, MapTileType.Satellite);
            Provider.OnRePlot += (_, e) =>
            {
                // ??= keeps the first error, so later successful redraws cannot hide it.
                Error ??= e?.GetException();
                _rePlots.Release();
            };
            Tiles = new MapTileAnnotation(Provider);
            // The view spans 11.00 to 11.02 degrees longitude and 48.00 to 48.01 degrees latitude;
            // TileCount relies on these same bounds.
            Model.Axes.Add(new LongitudeAxis { Position = AxisPosition.Bottom, Minimum = 11.00, Maximum = 11.02 });
            Model.Axes.Add(new LatitudeAxis { Position = AxisPosition.Left, Minimum = 48.00, Maximum = 48.01 });
            Model.Annotations.Add(Tiles);
        }

        public PlotModel Model { get; } = new();
        public HttpTileMapImageProvider Provider { get; }
        public MapTileAnnotation Tiles { get; }
        public Exception? Error { get; private set; }

        /// <summary>
        /// Rendering is what makes the annotation ask for tiles and set its zoom level.
        /// </summary>
        public string Render() => SvgExporter.ExportToString(Model, 600, 400, false);

        /// <summary>Number of tiles the view needs at the zoom level drawn last.</summary>
        public int TileCount
        {
            get
            {
                // Reads the zoom of the last render, so it is only meaningful after Render.
                int z = Tiles.CurrentZoomLevel;
                int columns = MapTileAnnotation.LongitudeToTileX(11.02, z) - MapTileAnnotation.LongitudeToTileX(11.00, z) + 1;
                // Tile Y grows southward, so the lower latitude 48.00 has the larger row index;
                // both ranges add 1 because they include both ends.
                int rows = MapTileAnnotation.LatitudeToTileY(48.00, z) - MapTileAnnotation.LatitudeToTileY(48.01, z) + 1;
                return columns * rows;
            }
        }

        public async Task WaitForRePlotsAsync(int count)
        {
            for (int i = 0; i < count; i++)
                Assert.True(await _rePlots.WaitAsync(TimeSpan.FromSeconds(20)), "no redraw request");
        }
    }

    /// <summary>
    /// Splitting on "&lt;image" gives one more part than there are image elements.
    /// </summary>
    private static int Images(string svg) => svg.Split("<image").Length - 1;

    [Fact]
    public async Task TilesAreFetchedFromTheServerCachedOnDiskAndDrawnFromTheCacheWithoutIt()
    {
        int served;
        int tiles;
        await using (var server = await MapTileServer.StartAsync())
        {
            HttpTileMapImageProvider.ServerUrl = server.TilesUri.ToString();
            var map = new Map(_cache);

            // Tiles arrive asynchronously, so the first render draws none of them.
            Assert.Equal(0, Images(map.Render()));
            tiles = map.TileCount;
            Assert.InRange(map.Tiles.CurrentZoomLevel, 12, 16);
            // One redraw request is expected for each loaded tile.
            await map.WaitForRePlotsAsync(tiles);

            Assert.Null(map.Error);
            Assert.Equal(tiles, Images(map.Render()));
            served = server.Requests;
            // Each tile is fetched exactly once.
            Assert.Equal(tiles, served);
        }

        // The cache is kept per map type, here under "satellite"; the server is disposed by this
        // point.
        var cached = Directory.GetFiles(Path.Combine(_cache, "satellite"), "*.png", SearchOption.AllDirectories);
        Assert.Equal(tiles, cached.Length);
        foreach (string png in cached)
        {
            // the expiry follows the server's max-age of one day
            DateTime expiry = DateTime.FromFileTimeUtc(long.Parse(File.ReadLines(Path.ChangeExtension(png, "txt")).First()));
            Assert.InRange(expiry, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddHours(25));
        }

        // A second map on the same cache with the server gone still gets every tile, and only from
        // disk.
        var again = new Map(_cache);
        again.Render();
        await again.WaitForRePlotsAsync(tiles);
        Assert.Null(again.Error);
        Assert.Equal(tiles, Images(again.Render()));
    }

    [Fact]
    public async Task WithoutATileServerTheMapAsksForARedrawWithTheError()
    {
        HttpTileMapImageProvider.ServerUrl = null;
        var map = new Map(_cache);

        map.Render();
        await map.WaitForRePlotsAsync(1);

        // Without an address the provider reports an InvalidOperationException through the redraw
        // event instead of throwing from Render.
        Assert.IsType<InvalidOperationException>(map.Error);
        Assert.Equal(0, Images(map.Render()));
    }
}
