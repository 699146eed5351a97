// Stand-in for the cloud scan data REST service: runs the server by hand, e.g.
//   dotnet run --project stubs/ScanDataService -- --urls http://127.0.0.1:7224
// with the Connect projects it knows from appsettings.json ("Projects"). Point the client's
// scan data base URI (ClientOptions.BaseUri) at the printed address.
using ScanDataService;

var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:7224";
var server = await ScanDataServer.StartAsync(url, args);
Console.WriteLine($"Scan data service stand-in on {server.BaseUri}");
await server.App.WaitForShutdownAsync();
