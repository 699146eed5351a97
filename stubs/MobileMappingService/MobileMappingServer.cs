// Stand-in for the MobileMapping REST service on 127.0.0.1: missions of a tenant, their runs and
// the runs' cameras under tenants/{tenant}/missions, and user settings (settings, and per tenant
// tenants/{tenant}/settings), kept in memory as they were posted (property names in camelCase)
// with the fields the service adds. Every API call needs a bearer token (any is taken); the user
// is the On-Behalf-Of-User header, or "me" without it. A new mission gets a presigned alignment
// upload URL on this server, storage/{key}?signature=..., which takes the file by PUT and hands it
// back by GET; the mission then refers to the alignment by TRN.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace MobileMappingService;

public sealed class MobileMappingServer : IAsyncDisposable
{
    private readonly List<Entry> _missions = [];
    private readonly Dictionary<string, Entry> _settings = [];
    private readonly Dictionary<string, Alignment> _alignments = [];

    private MobileMappingServer(WebApplication app)
    {
        App = app;
    }

    public WebApplication App { get; }

    /// <summary>The address the server listens on, with a trailing "/".</summary>
    public Uri BaseUri => new(App.Urls.First().TrimEnd('/') + "/");

    /// <summary>Starts the server on <paramref name="url"/> (port 0 picks a free port).</summary>
    public static async Task<MobileMappingServer> StartAsync(string url = "http://127.0.0.1:0", string[]? args = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? [], ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var server = new MobileMappingServer(builder.Build());
        server.Map();
        await server.App.StartAsync();
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }

    private static IResult Problem(int status, string detail) => Results.Problem(detail: detail, statusCode: status);

    private static IResult NotFound(string what) => Problem(404, $"{what} not found.");

    private void Map()
    {
        var app = App;

        app.Use(async (context, next) =>
        {
            if (!context.Request.Path.StartsWithSegments("/storage") &&
                !context.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                await Problem(StatusCodes.Status401Unauthorized, "Bearer token required").ExecuteAsync(context);
                return;
            }
            await next();
        });

        MapStorage(app);
        MapMissions(app.MapGroup("/tenants/{tenant}/missions"));
        MapSettings(app.MapGroup("/settings"));
        MapSettings(app.MapGroup("/tenants/{tenant}/settings"));
    }

    private void MapMissions(RouteGroupBuilder missions)
    {
        missions.MapGet("", (string tenant, int? pageIndex, int? pageSize, HttpRequest request) =>
            Locked(() => Page(request, _missions.Where(m => m.Owner == tenant), pageIndex, pageSize)));

        missions.MapPost("", (string tenant, JsonObject body, HttpRequest request) => Locked(() =>
        {
            var mission = NewEntry(tenant, body, request);
            mission.Data["missionTrn"] = $"trn:mobilemapping:{tenant}:mission:{mission.Id}";
            var key = Guid.NewGuid().ToString("N");
            _alignments[key] = new Alignment(mission, Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)));
            _missions.Add(mission);
            var created = (JsonObject)mission.Data.DeepClone();
            created["alignmentUploadUrl"] = new Uri(BaseUri, $"storage/{key}?signature={_alignments[key].Signature}").ToString();
            return Results.Json(created);
        }));

        missions.MapGet("/{missionTrn}", (string tenant, string missionTrn) =>
            WithMission(tenant, missionTrn, mission => Results.Json(mission.Data)));

        missions.MapPatch("/{missionTrn}", (string tenant, string missionTrn, JsonObject body, HttpRequest request) =>
            WithMission(tenant, missionTrn, mission => Results.Json(Patch(mission, body, request))));

        missions.MapDelete("/{missionTrn}", (string tenant, string missionTrn) =>
            WithMission(tenant, missionTrn, mission =>
            {
                _missions.Remove(mission);
                return Results.NoContent();
            }));

        // Completing a mission completes every run of it.
        missions.MapPost("/{missionTrn}/complete", (string tenant, string missionTrn, HttpRequest request) =>
            WithMission(tenant, missionTrn, mission =>
            {
                foreach (var run in mission.Children)
                {
                    Patch(run, new JsonObject { ["status"] = "Complete" }, request);
                }
                return Results.NoContent();
            }));

        var runs = missions.MapGroup("/{missionTrn}/runs");

        runs.MapGet("", (string tenant, string missionTrn, int? pageIndex, int? pageSize, HttpRequest request) =>
            WithMission(tenant, missionTrn, mission => Page(request, mission.Children, pageIndex, pageSize)));

        runs.MapPost("", (string tenant, string missionTrn, JsonObject body, HttpRequest request) =>
            WithMission(tenant, missionTrn, mission => Results.Json(NewRun(mission, body, request).Data)));

        runs.MapPost("/bulk", (string tenant, string missionTrn, JsonArray body, HttpRequest request) =>
            WithMission(tenant, missionTrn, mission =>
                Results.Json(new JsonArray(body.Select(b => (JsonNode)NewRun(mission, b!.AsObject(), request).Data).ToArray()))));

        runs.MapGet("/{runId}", (string tenant, string missionTrn, string runId) =>
            WithRun(tenant, missionTrn, runId, (_, run) => Results.Json(run.Data)));

        runs.MapPatch("/{runId}", (string tenant, string missionTrn, string runId, JsonObject body, HttpRequest request) =>
            WithRun(tenant, missionTrn, runId, (_, run) => Results.Json(Patch(run, body, request))));

        runs.MapDelete("/{runId}", (string tenant, string missionTrn, string runId) =>
            WithRun(tenant, missionTrn, runId, (mission, run) =>
            {
                mission.Children.Remove(run);
                return Results.NoContent();
            }));

        var cameras = runs.MapGroup("/{runId}/cameras");

        cameras.MapGet("", (string tenant, string missionTrn, string runId, int? pageIndex, int? pageSize, HttpRequest request) =>
            WithRun(tenant, missionTrn, runId, (_, run) => Page(request, run.Children, pageIndex, pageSize)));

        cameras.MapPost("", (string tenant, string missionTrn, string runId, JsonObject body, HttpRequest request) =>
            WithRun(tenant, missionTrn, runId, (_, run) => Results.Json(NewChild(run, body, request).Data)));

        cameras.MapPost("/bulk", (string tenant, string missionTrn, string runId, JsonArray body, HttpRequest request) =>
            WithRun(tenant, missionTrn, runId, (_, run) =>
                Results.Json(new JsonArray(body.Select(b => (JsonNode)NewChild(run, b!.AsObject(), request).Data).ToArray()))));

        cameras.MapGet("/{cameraId}", (string tenant, string missionTrn, string runId, string cameraId) =>
            WithCamera(tenant, missionTrn, runId, cameraId, (_, camera) => Results.Json(camera.Data)));

        cameras.MapDelete("/{cameraId}", (string tenant, string missionTrn, string runId, string cameraId) =>
            WithCamera(tenant, missionTrn, runId, cameraId, (run, camera) =>
            {
                run.Children.Remove(camera);
                return Results.NoContent();
            }));
    }

    // User settings; the tenant variant keeps a separate set per tenant.
    private void MapSettings(RouteGroupBuilder settings)
    {
        static string Scope(HttpRequest request, string? tenant) => $"{User(request)}|{tenant}|";

        settings.MapGet("", (string? tenant, HttpRequest request) => Locked(() =>
            Results.Json(new JsonArray(_settings.Where(s => s.Key.StartsWith(Scope(request, tenant), StringComparison.Ordinal))
                .Select(s => s.Value.Data.DeepClone()).ToArray()))));

        settings.MapGet("/{key}", (string? tenant, string key, HttpRequest request) => Locked(() =>
            _settings.TryGetValue(Scope(request, tenant) + key, out var setting) ? Results.Json(setting.Data) : NotFound($"Setting {key}")));

        settings.MapPost("", (string? tenant, string key, JsonObject body, HttpRequest request) => Locked(() =>
        {
            if (_settings.ContainsKey(Scope(request, tenant) + key))
            {
                return Problem(409, $"Setting {key} already exists.");
            }
            var setting = NewEntry(tenant ?? "", body, request);
            setting.Data["key"] = key;
            setting.Data["tenantId"] = tenant;
            _settings[Scope(request, tenant) + key] = setting;
            return Results.Json(setting.Data);
        }));

        settings.MapPatch("/{key}", (string? tenant, string key, JsonObject body, HttpRequest request) => Locked(() =>
            _settings.TryGetValue(Scope(request, tenant) + key, out var setting)
                ? Results.Json(Patch(setting, new JsonObject { ["value"] = Normalize(body)["value"]?.DeepClone() }, request))
                : NotFound($"Setting {key}")));

        settings.MapDelete("/{key}", (string? tenant, string key, HttpRequest request) => Locked(() =>
            _settings.Remove(Scope(request, tenant) + key) ? Results.NoContent() : NotFound($"Setting {key}")));
    }

    // Presigned alignment uploads: the signature in the URL stands for the access a cloud store would check.
    private void MapStorage(WebApplication app)
    {
        app.MapPut("/storage/{key}", async (string key, string signature, HttpRequest request) =>
        {
            using var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            return Locked(() =>
            {
                if (!_alignments.TryGetValue(key, out var alignment) || alignment.Signature != signature)
                {
                    return Problem(403, "Invalid or expired upload URL.");
                }
                alignment.Content = body.ToArray();
                alignment.Mission.Data["alignmentTrn"] = $"trn:mobilemapping:alignment:{key}";
                return Results.Ok();
            });
        });

        app.MapGet("/storage/{key}", (string key, string signature) => Locked(() =>
            _alignments.TryGetValue(key, out var alignment) && alignment.Signature == signature && alignment.Content is not null
                ? Results.Bytes(alignment.Content, "application/octet-stream", enableRangeProcessing: true)
                : NotFound("File")));
    }

    private IResult Locked(Func<IResult> action)
    {
        lock (_missions)
        {
            return action();
        }
    }

    private IResult WithMission(string tenant, string missionTrn, Func<Entry, IResult> action) => Locked(() =>
        _missions.FirstOrDefault(m => m.Owner == tenant && (m.Id == missionTrn || (string?)m.Data["missionTrn"] == missionTrn)) is { } mission
            ? action(mission)
            : NotFound($"Mission {missionTrn}"));

    private IResult WithRun(string tenant, string missionTrn, string runId, Func<Entry, Entry, IResult> action) =>
        WithMission(tenant, missionTrn, mission =>
            mission.Children.FirstOrDefault(r => r.Id == runId) is { } run ? action(mission, run) : NotFound($"Run {runId}"));

    private IResult WithCamera(string tenant, string missionTrn, string runId, string cameraId, Func<Entry, Entry, IResult> action) =>
        WithRun(tenant, missionTrn, runId, (_, run) =>
            run.Children.FirstOrDefault(c => c.Id == cameraId) is { } camera ? action(run, camera) : NotFound($"Camera {cameraId}"));

    private static Entry NewRun(Entry mission, JsonObject body, HttpRequest request)
    {
        var run = NewChild(mission, body, request);
        run.Data["missionTrn"] = mission.Data["missionTrn"]?.DeepClone();
        run.Data["status"] = "Created";
        return run;
    }

    private static Entry NewChild(Entry parent, JsonObject body, HttpRequest request)
    {
        var child = NewEntry(parent.Id, body, request);
        parent.Children.Add(child);
        return child;
    }

    private static Entry NewEntry(string owner, JsonObject body, HttpRequest request)
    {
        var entry = new Entry(owner, Guid.NewGuid().ToString(), Normalize(body));
        var now = DateTime.UtcNow;
        entry.Data["id"] = entry.Id;
        entry.Data["createdAt"] = now;
        entry.Data["createdBy"] = User(request);
        entry.Data["modifiedOn"] = now;
        entry.Data["modifiedBy"] = User(request);
        return entry;
    }

    /// <summary>Sets the non-null fields of a patch body and stamps the change.</summary>
    private static JsonObject Patch(Entry entry, JsonObject body, HttpRequest request)
    {
        foreach (var (name, value) in Normalize(body))
        {
            if (value is not null && name is not ("id" or "missionTrn" or "createdAt" or "createdBy"))
            {
                entry.Data[name] = value.DeepClone();
            }
        }
        entry.Data["modifiedOn"] = DateTime.UtcNow;
        entry.Data["modifiedBy"] = User(request);
        return entry.Data;
    }

    private static string User(HttpRequest request) =>
        request.Headers.TryGetValue("On-Behalf-Of-User", out var user) ? user.ToString() : "me";

    private static IResult Page(HttpRequest request, IEnumerable<Entry> entries, int? pageIndex, int? pageSize)
    {
        var index = pageIndex ?? 0;
        var size = pageSize ?? 100;
        if (index < 0 || size <= 0)
        {
            return Problem(400, "pageIndex must be 0 or more and pageSize more than 0.");
        }
        var all = entries.ToList();
        var links = new JsonObject { ["self"] = new JsonObject { ["href"] = request.Path + request.QueryString } };
        if ((index + 1) * size < all.Count)
        {
            links["next"] = new JsonObject { ["href"] = $"{request.Path}?pageIndex={index + 1}&pageSize={size}" };
        }
        return Results.Json(new JsonObject
        {
            ["pageIndex"] = index,
            ["items"] = new JsonArray(all.Skip(index * size).Take(size).Select(e => e.Data.DeepClone()).ToArray()),
            ["totalItems"] = all.Count,
            ["links"] = links,
        });
    }

    /// <summary>A copy of a posted object with every property name in camelCase.</summary>
    private static JsonObject Normalize(JsonObject body) => (JsonObject)NormalizeNode(body)!;

    private static JsonNode? NormalizeNode(JsonNode? node) => node switch
    {
        JsonObject o => new JsonObject(o.Select(p => KeyValuePair.Create(char.ToLowerInvariant(p.Key[0]) + p.Key[1..], NormalizeNode(p.Value)))),
        JsonArray a => new JsonArray(a.Select(NormalizeNode).ToArray()),
        _ => node?.DeepClone(),
    };

    /// <summary>A mission, run, camera or setting: its data, its owner (tenant or parent id) and its children.</summary>
    private sealed class Entry(string owner, string id, JsonObject data)
    {
        public string Owner { get; } = owner;

        public string Id { get; } = id;

        public JsonObject Data { get; } = data;

        public List<Entry> Children { get; } = [];
    }

    private sealed class Alignment(Entry mission, string signature)
    {
        public Entry Mission { get; } = mission;

        public string Signature { get; } = signature;

        public byte[]? Content { get; set; }
    }
}
