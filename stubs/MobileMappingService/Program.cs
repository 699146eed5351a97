// Stand-in for the MobileMapping REST service: runs the server by hand, e.g.
//   dotnet run --project stubs/MobileMappingService -- --urls http://127.0.0.1:7231
// and pass the printed address as the base address of the MobileMapping client.
using MobileMappingService;

var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:7231";
var server = await MobileMappingServer.StartAsync(url, args);
Console.WriteLine($"MobileMapping service stand-in on {server.BaseUri}");
await server.App.WaitForShutdownAsync();
