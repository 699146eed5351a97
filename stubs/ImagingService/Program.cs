// Stand-in for the Imaging REST service: runs the server by hand, e.g.
//   dotnet run --project stubs/ImagingService -- --urls http://127.0.0.1:7230
// and set the client's ImagingClientConfig:BaseUrl to the printed address.
using ImagingService;

var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:7230";
var server = await ImagingServer.StartAsync(url, args);
Console.WriteLine($"Imaging service stand-in on {server.BaseUri}");
await server.App.WaitForShutdownAsync();
