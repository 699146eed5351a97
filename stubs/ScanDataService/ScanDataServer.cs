// Stand-in for the cloud scan data REST service on 127.0.0.1. Global routes (global/regions,
// global/projects/{id}) answer at the root; each region's routes answer below its own base URL
// regions/{code}/, which global/regions hands out. Any bearer token is accepted. Upload links point
// at blobs/{fileId} on this server, which takes the bytes the way blob storage does (a single PUT,
// or blocks and then a block list).
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Linq;

namespace ScanDataService;

public sealed class ScanDataServer : IAsyncDisposable
{
    private ScanDataServer(WebApplication app, Store store)
    {
        App = app;
        Store = store;
    }

    public WebApplication App { get; }

    public Store Store { get; }

    /// <summary>The address the server listens on, with a trailing "/".</summary>
    public Uri BaseUri => new Uri(App.Urls.First().TrimEnd('/') + "/");

    /// <summary>
    /// Starts the server on <paramref name="url"/> (port 0 picks a free port). Projects come from
    /// the configuration's "Projects" section; a test adds its own through <see cref="Store"/>.
    /// </summary>
    public static async Task<ScanDataServer> StartAsync(string url = "http://127.0.0.1:0", string[]? args = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            o.SerializerOptions.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase));
        });

        var store = new Store(builder.Configuration["StorageRoot"] ?? Path.Combine(Path.GetTempPath(), "ScanDataService-" + Guid.NewGuid().ToString("N")));
        foreach (var project in builder.Configuration.GetSection("Projects").Get<ProjectEntry[]>() ?? Array.Empty<ProjectEntry>())
        {
            store.AddProject(project);
        }

        var app = builder.Build();
        var server = new ScanDataServer(app, store);
        server.Map();
        await app.StartAsync();
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }

    private IEnumerable<string> RegionCodes =>
        Store.Projects.Values.Select(p => p.ConnectRegion).Append("us").Distinct();

    private object RegionOf(string code) =>
        new { sdsRegionCode = code, sdsBaseUrl = new Uri(BaseUri, $"regions/{code}/").ToString(), connectRegion = code };

    private static IResult Error(int status, string message) =>
        Results.Json(new { code = status, message }, statusCode: status);

    private void Map()
    {
        var app = App;

        // Every API call carries a bearer token; the upload links carry their own access instead.
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path;
            if (!path.StartsWithSegments("/blobs") &&
                !context.Request.Headers.Authorization.ToString().StartsWith("Bearer", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync("Bearer token required");
                return;
            }
            await next();
        });

        app.MapGet("/global/regions", () => RegionCodes.Select(RegionOf));

        app.MapGet("/global/projects/{projectId}", (string projectId) =>
            Store.Projects.TryGetValue(projectId, out var p) && p.HasTenancy
                ? Results.Json(RegionOf(p.ConnectRegion))
                : Error(404, $"Project {projectId} not found"));

        var region = app.MapGroup("/regions/{region}");

        region.MapGet("/projects/", (string region, string? nameLike) =>
            Store.Projects.Values
                .Where(p => string.IsNullOrEmpty(nameLike) || p.Name.Contains(nameLike, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.Name)
                .Select(p => ToProject(p, region)));

        region.MapGet("/projects/{projectId}", (string region, string projectId) =>
            FindProject(region, projectId) is { HasTenancy: true } p && p.ConnectRegion == region ? Results.Json(ToProject(p, region)) : Error(404, $"Project {projectId} not found"));

        region.MapPost("/projects", (string region, TenancyRequest request) =>
        {
            if (FindProject(region, request.ProjectId) is not { } p)
            {
                return Error(404, $"Project {request.ProjectId} not found");
            }
            p.HasTenancy = true;
            p.ConnectRegion = region;
            return Results.Json(ToProject(p, region));
        });

        region.MapDelete("/projects/{projectId}", (string region, string projectId) =>
        {
            if (FindProject(region, projectId) is not { } p)
            {
                return Error(404, $"Project {projectId} not found");
            }
            p.HasTenancy = false;
            return Results.Ok();
        });

        region.MapGet("/quotas", (string region, string projectId) =>
        {
            if (FindProject(region, projectId) is not { } p)
            {
                return Error(404, $"Project {projectId} not found");
            }
            if (p.AccountNotAllowed)
            {
                return Error(403, "Account not allowed to use the scan data services.");
            }
            var usedByProject = Store.UsedByProject(projectId);
            return Results.Json(new[] { new { quota = p.Quota, quotaUsedByAccount = p.QuotaUsedByAccount + usedByProject, quotaUsedByProject = usedByProject } });
        });

        region.MapGet("/permissions", (string region, string projectId) =>
        {
            if (FindProject(region, projectId) is not { } p)
            {
                return Error(404, $"Project {projectId} not found");
            }
            var validity = p.AccountNotAllowed ? "noAccess"
                : p.QuotaUsedByAccount + Store.UsedByProject(projectId) >= p.Quota ? "quotaExceeded"
                : "valid";
            return Results.Json(new { ingestionAllowed = p.HasTenancy && validity == "valid", userValidity = validity });
        });

        var pointclouds = region.MapGroup("/projects/{projectId}/pointclouds");

        pointclouds.MapPost("", (string region, string projectId, PointcloudRequest request) =>
        {
            if (FindProject(region, projectId) is not { HasTenancy: true })
            {
                return Error(404, $"Project {projectId} not found");
            }
            var pc = new PointcloudEntry
            {
                Id = Guid.NewGuid().ToString(),
                ProjectId = projectId,
                Name = request.Name ?? "",
                ExternalFileId = request.ExternalFileId,
                MultiImportsAllowed = request.MultiImportsAllowed ?? false,
                AutoIngestAfterImports = request.AutoIngestAfterImports ?? false,
            };
            Store.Pointclouds[pc.Id] = pc;
            return Results.Json(ToPointcloud(pc));
        });

        pointclouds.MapGet("", (string projectId, int? pageIndex, int? pageSize) =>
            Page(Store.Pointclouds.Values.Where(p => p.ProjectId == projectId).OrderBy(p => p.Name).Select(ToPointcloud), pageIndex, pageSize));

        pointclouds.MapGet("/{pointcloudId}", (string projectId, string pointcloudId) =>
            FindPointcloud(projectId, pointcloudId) is { } pc ? Results.Json(ToPointcloud(pc)) : Error(404, $"Point cloud {pointcloudId} not found"));

        pointclouds.MapDelete("/{pointcloudId}", (string projectId, string pointcloudId) =>
        {
            if (FindPointcloud(projectId, pointcloudId) is not { } pc)
            {
                return Error(404, $"Point cloud {pointcloudId} not found");
            }
            Store.Pointclouds.TryRemove(pc.Id, out _);
            foreach (var f in pc.Files.Values.Where(f => File.Exists(f.BlobPath)))
            {
                File.Delete(f.BlobPath);
            }
            return Results.Ok();
        });

        pointclouds.MapGet("/{pointcloudId}/previews", (string projectId, string pointcloudId) =>
            FindPointcloud(projectId, pointcloudId) is not null ? Results.Json(Array.Empty<object>()) : Error(404, $"Point cloud {pointcloudId} not found"));

        pointclouds.MapPost("/{pointcloudId}/files", (string projectId, string pointcloudId, FileCreationRequest request) =>
        {
            if (FindPointcloud(projectId, pointcloudId) is not { } pc)
            {
                return Error(404, $"Point cloud {pointcloudId} not found");
            }
            var created = new List<object>();
            foreach (var file in request.Files ?? Array.Empty<FileCreation>())
            {
                var id = Guid.NewGuid().ToString("N");
                var entry = new FileEntry { Id = id, Name = file.Name, Size = file.Size, CreatedUtc = DateTime.UtcNow, BlobPath = Path.Combine(Store.StorageRoot, id) };
                pc.Files[id] = entry;
                created.Add(new { id, name = entry.Name, createdUtc = entry.CreatedUtc, size = entry.Size, uploadLink = BlobLink(id) });
            }
            return Results.Json(created);
        });

        pointclouds.MapGet("/{pointcloudId}/files", (string projectId, string pointcloudId, int? pageIndex, int? pageSize) =>
            FindPointcloud(projectId, pointcloudId) is { } pc
                ? Results.Json(Page(pc.Files.Values.Where(f => File.Exists(f.BlobPath)).OrderBy(f => f.Name)
                    .Select(f => new { id = f.Id, name = f.Name, createdUtc = f.CreatedUtc, size = new FileInfo(f.BlobPath).Length, downloadLink = BlobLink(f.Id) }), pageIndex, pageSize))
                : Error(404, $"Point cloud {pointcloudId} not found"));

        // Blob storage for the upload links: PUT of a whole blob, PUT ?comp=block, PUT ?comp=blocklist.
        app.MapPut("/blobs/{fileId}", async (HttpContext context, string fileId, string? comp, string? blockid) =>
        {
            if (FindFile(fileId) is not { } file)
            {
                return Results.NotFound();
            }
            var blockDir = file.BlobPath + ".blocks";
            // Any blockid is taken here, even a missing one. Blob storage answers 400 unless the
            // id is valid Base64 and, within one blob, has the same length as the blob's other
            // block ids.
            if (comp == "block")
            {
                Directory.CreateDirectory(blockDir);
                await using var block = File.Create(Path.Combine(blockDir, BlockFileName(blockid ?? "")));
                await context.Request.Body.CopyToAsync(block);
            }
            else if (comp == "blocklist")
            {
                var list = XDocument.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
                await using (var blob = File.Create(file.BlobPath))
                {
                    // Every child of the root counts as a block id whatever its element name, so
                    // Committed, Uncommitted and Latest entries are not told apart as blob storage
                    // does. An id with no staged block throws here, where blob storage answers 400
                    // InvalidBlockList.
                    foreach (var id in list.Root!.Elements().Select(e => e.Value))
                    {
                        await using var block = File.OpenRead(Path.Combine(blockDir, BlockFileName(id)));
                        await block.CopyToAsync(blob);
                    }
                }
                // Deleting all staged blocks means a later block list cannot name blocks that were
                // already committed, which blob storage allows.
                Directory.Delete(blockDir, true);
            }
            else
            {
                // Every comp value other than block and blocklist reaches this branch and replaces
                // the blob's bytes, so comp=metadata or comp=properties overwrites the blob here.
                // No x-ms-blob-type header is needed either, while blob storage requires it on a
                // whole-blob PUT and answers 400 without it.
                await using var blob = File.Create(file.BlobPath);
                await context.Request.Body.CopyToAsync(blob);
            }
            // These headers go out on block uploads too, where blob storage's Put Block response
            // carries no ETag or Last-Modified.
            context.Response.Headers.ETag = "\"" + Guid.NewGuid().ToString("N") + "\"";
            context.Response.Headers.LastModified = DateTime.UtcNow.ToString("R");
            context.Response.Headers["x-ms-request-server-encrypted"] = "false";
            return Results.StatusCode(StatusCodes.Status201Created);
        });

        app.MapGet("/blobs/{fileId}", (string fileId) =>
            FindFile(fileId) is { } file && File.Exists(file.BlobPath)
                ? Results.File(file.BlobPath, "application/octet-stream", file.Name)
                : Results.NotFound());
    }

    /// <summary>
    /// The sig value is random and no route ever reads it. Blob storage answers 403 to a request
    /// whose shared access signature does not verify.
    /// </summary>
    private string BlobLink(string fileId) => new Uri(BaseUri, $"blobs/{fileId}?sv=stand-in&sig={Guid.NewGuid():N}").ToString();

    private static string BlockFileName(string blockId) => Convert.ToHexString(System.Text.Encoding.UTF8.GetBytes(blockId));

    /// <summary>Every region knows every Connect project of the user; the data lives in one region.</summary>
    private ProjectEntry? FindProject(string region, string projectId) =>
        Store.Projects.TryGetValue(projectId ?? "", out var p) ? p : null;

    private PointcloudEntry? FindPointcloud(string projectId, string pointcloudId) =>
        Store.Pointclouds.TryGetValue(pointcloudId, out var pc) && pc.ProjectId == projectId ? pc : null;

    private FileEntry? FindFile(string fileId) =>
        Store.Pointclouds.Values.Select(pc => pc.Files.TryGetValue(fileId, out var f) ? f : null).FirstOrDefault(f => f != null);

    private static object ToProject(ProjectEntry p, string region) =>
        new { id = p.Id, name = p.Name, hasTenancy = p.HasTenancy && p.ConnectRegion == region, connectRegion = p.ConnectRegion };

    private object ToPointcloud(PointcloudEntry pc) => new
    {
        id = pc.Id,
        name = pc.Name,
        externalFileId = pc.ExternalFileId,
        status = pc.Status,
        numberOfFiles = pc.Files.Values.Count(f => File.Exists(f.BlobPath)),
        fileSize = pc.Files.Values.Where(f => File.Exists(f.BlobPath)).Sum(f => new FileInfo(f.BlobPath).Length),
        multiImportsAllowed = pc.MultiImportsAllowed,
        autoIngestAfterImports = pc.AutoIngestAfterImports,
    };

    private static object Page<T>(IEnumerable<T> items, int? pageIndex, int? pageSize)
    {
        var all = items.ToList();
        int index = pageIndex ?? 0, size = pageSize ?? 100;
        return new { pageIndex = index, pageSize = size, totalItems = all.Count, items = all.Skip(index * size).Take(size) };
    }

    public record TenancyRequest(string ProjectId, string? ProjectLocation);

    public record PointcloudRequest(string? Name, string? ExternalFileId, bool? MultiImportsAllowed, bool? AutoIngestAfterImports);

    public record FileCreation(string Name, long Size);

    public record FileCreationRequest(FileCreation[]? Files);
}
