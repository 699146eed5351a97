// Stand-in for the local Activities API on 127.0.0.1: serves activities.ExecutionsApi over
// gRPC-Web and, like the API side does, writes its address to
// %ProgramData%/Brimeto/Brimeto.Callarel.Activities.API/config.json ({"url": ...}), the file the
// client of part 017 reads. Any bearer token is accepted.
using System.Text.Json;

namespace ActivitiesService;

public sealed class ActivitiesServer : IAsyncDisposable
{
    private readonly string _configFile = ConfigFilePath;

    private ActivitiesServer(WebApplication app, ExecutionStore store)
    {
        App = app;
        Store = store;
    }

    public WebApplication App { get; }

    public ExecutionStore Store { get; }

    /// <summary>The address the server listens on, with a trailing "/".</summary>
    public Uri BaseUri => new Uri(App.Urls.First().TrimEnd('/') + "/");

    /// <summary>The config.json that names this server to its clients.</summary>
    public static string ConfigFilePath => Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramData%"),
        "Brimeto", "Brimeto.Callarel.Activities.API", "config.json");

    /// <summary>Starts the server on <paramref name="url"/> (port 0 picks a free port) and writes config.json.</summary>
    public static async Task<ActivitiesServer> StartAsync(string url = "http://127.0.0.1:0", string[]? args = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        builder.Services.AddGrpc();
        var store = new ExecutionStore();
        builder.Services.AddSingleton(store);

        var app = builder.Build();
        app.UseGrpcWeb(new GrpcWebOptions { DefaultEnabled = true });
        app.MapGrpcService<ExecutionsService>();
        await app.StartAsync();

        var server = new ActivitiesServer(app, store);
        store.BaseUri = server.BaseUri;
        Directory.CreateDirectory(Path.GetDirectoryName(server._configFile)!);
        File.WriteAllText(server._configFile, JsonSerializer.Serialize(new Dictionary<string, string> { ["url"] = server.BaseUri.ToString() }));
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        File.Delete(_configFile);
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
