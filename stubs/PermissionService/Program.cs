// Stand-in for the licence (permission) service: start it by hand, e.g.
//   dotnet run --project stubs/PermissionService -- --urls http://127.0.0.1:5070
// and point the programs at it with the setting BRIMETO_PERMISSION_SERVICE_URL
// (http://127.0.0.1:5070/PermissionService). It refuses every start.
using PermissionService;

var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5070";
var server = await PermissionServer.StartAsync(url);
Console.WriteLine($"Permission service stand-in on {server.Address} (refuses every start)");
await server.App.WaitForShutdownAsync();
