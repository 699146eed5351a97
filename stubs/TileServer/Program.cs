// Stand-in for the map tile server: runs the server by hand, e.g.
//   dotnet run --project stubs/TileServer -- --urls http://127.0.0.1:5095
// and point the program at it with BRIMETO_MAP_TILES_URL=http://127.0.0.1:5095/tiles
using TileServer;

var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5095";
var server = await MapTileServer.StartAsync(url, args);
Console.WriteLine($"Map tile server stand-in on {server.TilesUri}");
await server.App.WaitForShutdownAsync();
