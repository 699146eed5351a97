// Stand-in for the local Activities API: runs the server by hand, e.g.
//   dotnet run --project stubs/ActivitiesService -- --urls http://127.0.0.1:5090
// It writes its address to %ProgramData%/Brimeto/Brimeto.Callarel.Activities.API/config.json
// (set ProgramData to a folder of your choice where the variable does not exist).
using ActivitiesService;

var url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:0";
await using var server = await ActivitiesServer.StartAsync(url, args);
Console.WriteLine($"Activities API stand-in on {server.BaseUri}, address in {ActivitiesServer.ConfigFilePath}");
await server.App.WaitForShutdownAsync();
