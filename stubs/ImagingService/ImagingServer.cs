// Stand-in for the Imaging REST service on 127.0.0.1: datasets, images, tilesets and jobs of a
// tenant under tenants/{tenant}/datasets, kept in memory as they were posted (property names in
// camelCase) with the fields the service adds. Every API call needs a bearer token (any is taken);
// the On-Behalf-Of-User header, when sent, is recorded as createdBy. Files travel through
// presigned URLs on this server, storage/{key}?signature=..., which take a single PUT or numbered
// parts (partNumber=n, each answered with an ETag) and serve byte ranges. Jobs run in the
// background after Store.JobDelay: ingesting marks images Ready, deleting removes them.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace ImagingService;

public sealed class ImagingServer : IAsyncDisposable
{
    private ImagingServer(WebApplication app)
    {
        App = app;
    }

    public WebApplication App { get; }

    public ImagingStore Store { get; } = new();

    /// <summary>The address the server listens on, with a trailing "/".</summary>
    public Uri BaseUri => new(App.Urls.First().TrimEnd('/') + "/");

    /// <summary>Starts the server on <paramref name="url"/> (port 0 picks a free port).</summary>
    public static async Task<ImagingServer> StartAsync(string url = "http://127.0.0.1:0", string[]? args = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? [], ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var server = new ImagingServer(builder.Build());
        if (TimeSpan.TryParse(builder.Configuration["JobDelay"], out var jobDelay))
        {
            server.Store.JobDelay = jobDelay;
        }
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

    private void Map()
    {
        var app = App;
        var store = Store;

        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/tenants") &&
                !context.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                await Problem(StatusCodes.Status401Unauthorized, "Bearer token required").ExecuteAsync(context);
                return;
            }
            await next();
        });

        MapStorage(app);

        var datasets = app.MapGroup("/tenants/{tenant}/datasets");

        datasets.MapGet("", (string tenant, int? pageIndex, int? pageSize, HttpRequest request) =>
        {
            lock (store)
            {
                return Page(request, store.Datasets.Where(d => d.Tenant == tenant).Select(d => d.Data), pageIndex, pageSize);
            }
        });

        datasets.MapPost("/query", (string tenant, JsonObject body, HttpRequest request) =>
        {
            var name = (string?)body["query"]?["name"];
            lock (store)
            {
                return Page(request, store.Datasets
                    .Where(d => d.Tenant == tenant && (name is null || ((string?)d.Data["name"] ?? "").Contains(name, StringComparison.OrdinalIgnoreCase)))
                    .Select(d => d.Data), (int?)body["pageIndex"], (int?)body["pageSize"]);
            }
        });

        datasets.MapPost("", (string tenant, JsonObject body, HttpRequest request) =>
        {
            var dataset = new DatasetEntry(tenant, Normalize(body));
            dataset.Data["id"] = Guid.NewGuid().ToString();
            dataset.Data["createdAt"] = DateTimeOffset.UtcNow;
            dataset.Data["createdBy"] = OnBehalfOf(request);
            lock (store)
            {
                store.Datasets.Add(dataset);
                return Results.Json(dataset.Data);
            }
        });

        datasets.MapGet("/{datasetId}", (string tenant, string datasetId) =>
        {
            lock (store)
            {
                return store.FindDataset(tenant, datasetId) is { } dataset ? Results.Json(dataset.Data) : DatasetNotFound(datasetId);
            }
        });

        datasets.MapDelete("/{datasetId}", (string tenant, string datasetId) =>
        {
            lock (store)
            {
                if (store.FindDataset(tenant, datasetId) is not { } dataset)
                {
                    return DatasetNotFound(datasetId);
                }
                store.Datasets.Remove(dataset);
                foreach (var image in dataset.Images)
                {
                    store.RemoveBlobs(image);
                }
                return Results.NoContent();
            }
        });

        datasets.MapPost("/{datasetId}/ingest", (string tenant, string datasetId, HttpRequest request) =>
        {
            lock (store)
            {
                if (store.FindDataset(tenant, datasetId) is not { } dataset)
                {
                    return DatasetNotFound(datasetId);
                }
                var images = dataset.Images.Where(i => store.Blobs[i.BlobKey].Content is not null && (string?)i.Data["status"] != "Ready").ToList();
                images.ForEach(i => i.Data["status"] = "PendingIngestion");
                var job = store.StartJob(dataset, "DatasetIngestion", OnBehalfOf(request), () => images.ForEach(Ingest));
                return Results.Json(job.Data);
            }
        });

        MapImages(datasets.MapGroup("/{datasetId}/images"));
        MapJobs(datasets.MapGroup("/{datasetId}/jobs"));
    }

    private void MapImages(RouteGroupBuilder images)
    {
        var store = Store;

        images.MapPost("", (string tenant, string datasetId, JsonObject body, HttpRequest request) =>
        {
            lock (store)
            {
                return store.FindDataset(tenant, datasetId) is { } dataset ? Results.Json(CreateImage(dataset, body, request)) : DatasetNotFound(datasetId);
            }
        });

        images.MapPost("/bulk", (string tenant, string datasetId, JsonArray body, HttpRequest request) =>
        {
            if (body.Count is 0 or > 100)
            {
                return Problem(400, "Between 1 and 100 images can be created in one request.");
            }
            lock (store)
            {
                return store.FindDataset(tenant, datasetId) is { } dataset
                    ? Results.Json(new JsonArray(body.Select(b => (JsonNode)CreateImage(dataset, b!.AsObject(), request)).ToArray()))
                    : DatasetNotFound(datasetId);
            }
        });

        images.MapGet("", (string tenant, string datasetId, int? pageIndex, int? pageSize, string? path, bool? recursive, bool? getImageUrls, HttpRequest request) =>
        {
            lock (store)
            {
                if (store.FindDataset(tenant, datasetId) is not { } dataset)
                {
                    return DatasetNotFound(datasetId);
                }
                var folder = path is null ? null : path.TrimEnd('/') + "/";
                var found = dataset.Images
                    .Select(i => i.Data)
                    .Where(d => folder is null || (((string?)d["path"] ?? "").StartsWith(folder, StringComparison.Ordinal) &&
                                                   (recursive == true || !((string)d["path"]!)[folder.Length..].Contains('/'))))
                    .Select(d =>
                    {
                        var copy = d.DeepClone().AsObject();
                        if (getImageUrls != true)
                        {
                            copy.Remove("uploadUrl");
                            copy.Remove("downloadUrl");
                        }
                        return copy;
                    });
                return Page(request, found, pageIndex, pageSize);
            }
        });

        images.MapGet("/{imageId}", (string tenant, string datasetId, string imageId) =>
            WithImage(tenant, datasetId, imageId, (_, image) => Results.Json(image.Data)));

        images.MapDelete("/{imageId}", (string tenant, string datasetId, string imageId) =>
            WithImage(tenant, datasetId, imageId, (dataset, image) =>
            {
                dataset.Images.Remove(image);
                store.RemoveBlobs(image);
                return Results.NoContent();
            }));

        images.MapDelete("", (string tenant, string datasetId, string pathPrefix, bool? permanent, HttpRequest request) =>
        {
            lock (store)
            {
                if (store.FindDataset(tenant, datasetId) is not { } dataset)
                {
                    return DatasetNotFound(datasetId);
                }
                var doomed = dataset.Images.Where(i => ((string?)i.Data["path"] ?? "").StartsWith(pathPrefix, StringComparison.Ordinal)).ToList();
                if (doomed.Count == 0)
                {
                    return Results.NoContent();
                }
                var job = store.StartJob(dataset, "ImageDeletion", OnBehalfOf(request), () =>
                {
                    foreach (var image in doomed)
                    {
                        dataset.Images.Remove(image);
                        store.RemoveBlobs(image);
                    }
                });
                return Results.Accepted(JobLocation(tenant, datasetId, job));
            }
        });

        // Completes the upload of the image file: the single PUT, or the parts named in the body.
        images.MapPost("/{imageId}", (string tenant, string datasetId, string imageId, JsonObject body, HttpRequest request) =>
            WithImage(tenant, datasetId, imageId, (dataset, image) =>
            {
                if (Assemble(store.Blobs[image.BlobKey], body["parts"] as JsonArray) is { } error)
                {
                    return Problem(400, error);
                }
                var content = store.Blobs[image.BlobKey].Content!;
                image.Data.Remove("uploadUrl");
                image.Data["size"] = content.LongLength;
                image.Data["downloadUrl"] = StorageUrl(image.BlobKey).ToString();
                if ((bool?)image.Data["autoIngest"] == true)
                {
                    image.Data["status"] = "PendingIngestion";
                    var job = store.StartJob(dataset, "ImageIngestion", OnBehalfOf(request), () => Ingest(image));
                    return Results.Accepted(JobLocation(tenant, datasetId, job), image.Data);
                }
                image.Data["status"] = "Ready";
                return Results.Json(image.Data);
            }));

        images.MapPost("/{imageId}/ingest", (string tenant, string datasetId, string imageId, HttpRequest request) =>
            WithImage(tenant, datasetId, imageId, (dataset, image) =>
            {
                if (store.Blobs[image.BlobKey].Content is null)
                {
                    return Problem(409, $"The file of image {imageId} has not been uploaded.");
                }
                image.Data["status"] = "PendingIngestion";
                return Results.Json(store.StartJob(dataset, "ImageIngestion", OnBehalfOf(request), () => Ingest(image)).Data);
            }));

        images.MapPost("/{imageId}/tileset", (string tenant, string datasetId, string imageId, JsonObject body) =>
            WithImage(tenant, datasetId, imageId, (_, image) =>
            {
                store.RemoveBlob(image.TilesetBlobKey);
                image.TilesetBlobKey = store.NewBlob();
                var tileset = Normalize(body);
                tileset["status"] = "Pending";
                tileset["uploadUrl"] = UploadUrl(image.TilesetBlobKey, (bool?)tileset["multipart"] == true);
                image.Data["tileset"] = tileset;
                return Results.Json(image.Data);
            }));

        images.MapPost("/{imageId}/tileset-complete", (string tenant, string datasetId, string imageId, JsonObject body, HttpRequest request) =>
            WithImage(tenant, datasetId, imageId, (dataset, image) =>
            {
                if (image.TilesetBlobKey is null || image.Data["tileset"] is not JsonObject tileset)
                {
                    return Problem(409, $"Image {imageId} has no tileset.");
                }
                if (Assemble(store.Blobs[image.TilesetBlobKey], body["parts"] as JsonArray) is { } error)
                {
                    return Problem(400, error);
                }
                tileset.Remove("uploadUrl");
                tileset["status"] = "Processing";
                var job = store.StartJob(dataset, "TilesetProcessing", OnBehalfOf(request), () => tileset["status"] = "Ready");
                return Results.Accepted(JobLocation(tenant, datasetId, job), image.Data);
            }));
    }

    private void MapJobs(RouteGroupBuilder jobs)
    {
        var store = Store;

        jobs.MapGet("", (string tenant, string datasetId, int? pageIndex, int? pageSize, string? type, string? status, HttpRequest request) =>
        {
            lock (store)
            {
                return store.FindDataset(tenant, datasetId) is { } dataset
                    ? Page(request, dataset.Jobs.Select(j => j.Data)
                        .Where(j => (type is null || (string?)j["type"] == type) && (status is null || (string?)j["status"] == status)), pageIndex, pageSize)
                    : DatasetNotFound(datasetId);
            }
        });

        jobs.MapGet("/{jobId:guid}", (string tenant, string datasetId, Guid jobId) =>
            WithJob(tenant, datasetId, jobId, job => Results.Json(job.Data)));

        jobs.MapDelete("/{jobId:guid}", (string tenant, string datasetId, Guid jobId) =>
            WithJob(tenant, datasetId, jobId, job =>
            {
                if ((string?)job.Data["status"] is not ("Queued" or "Running"))
                {
                    return Problem(409, $"Job {jobId} has already ended ({job.Data["status"]}).");
                }
                job.Data["status"] = "Cancelled";
                return Results.NoContent();
            }));
    }

    // Presigned storage: the signature in the URL stands for the access a cloud store would check.
    private void MapStorage(WebApplication app)
    {
        var store = Store;

        app.MapPut("/storage/{key}", async (string key, string signature, int? partNumber, HttpRequest request, HttpResponse response) =>
        {
            using var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            var bytes = body.ToArray();
            lock (store)
            {
                if (!store.Blobs.TryGetValue(key, out var blob) || blob.Signature != signature)
                {
                    return Problem(403, "Invalid or expired upload URL.");
                }
                if (partNumber is { } part)
                {
                    blob.Parts[part] = bytes;
                }
                else
                {
                    blob.Content = bytes;
                }
            }
            response.Headers.ETag = ETagOf(bytes);
            return Results.Ok();
        });

        app.MapGet("/storage/{key}", (string key, string signature) =>
        {
            lock (store)
            {
                return store.Blobs.TryGetValue(key, out var blob) && blob.Signature == signature && blob.Content is not null
                    ? Results.Bytes(blob.Content, "application/octet-stream", enableRangeProcessing: true)
                    : Problem(404, "No such file.");
            }
        });
    }

    private JsonObject CreateImage(DatasetEntry dataset, JsonObject body, HttpRequest request)
    {
        var image = new ImageEntry(Normalize(body), Store.NewBlob());
        var multipart = (bool?)image.Data["multipart"] == true;
        image.Data["id"] = Guid.NewGuid().ToString();
        image.Data["status"] = "Pending";
        image.Data["uploadUrl"] = UploadUrl(image.BlobKey, multipart);
        image.Data["multipart"] = multipart;
        image.Data["createdAt"] = DateTimeOffset.UtcNow;
        image.Data["createdBy"] = OnBehalfOf(request);
        dataset.Images.Add(image);
        return image.Data;
    }

    /// <summary>
    /// Joins the uploaded parts named in <paramref name="parts"/> in part order, checking each ETag;
    /// without parts the single PUT must have arrived. Returns an error message, or null.
    /// </summary>
    private static string? Assemble(Blob blob, JsonArray? parts)
    {
        if (parts is { Count: > 0 })
        {
            using var content = new MemoryStream();
            foreach (var part in parts.OrderBy(p => (int)p!["partNumber"]!))
            {
                var number = (int)part!["partNumber"]!;
                if (!blob.Parts.TryGetValue(number, out var bytes) || ETagOf(bytes) != (string?)part["etag"])
                {
                    return $"Part {number} was not uploaded or its ETag does not match.";
                }
                content.Write(bytes);
            }
            blob.Content = content.ToArray();
            blob.Parts.Clear();
        }
        return blob.Content is null ? "The file has not been uploaded." : null;
    }

    private static void Ingest(ImageEntry image)
    {
        image.Data["status"] = "Ready";
    }

    private IResult WithImage(string tenant, string datasetId, string imageId, Func<DatasetEntry, ImageEntry, IResult> action)
    {
        lock (Store)
        {
            if (Store.FindDataset(tenant, datasetId) is not { } dataset)
            {
                return DatasetNotFound(datasetId);
            }
            return dataset.Images.FirstOrDefault(i => (string?)i.Data["id"] == imageId) is { } image
                ? action(dataset, image)
                : Problem(404, $"Image {imageId} not found.");
        }
    }

    private IResult WithJob(string tenant, string datasetId, Guid jobId, Func<JobEntry, IResult> action)
    {
        lock (Store)
        {
            if (Store.FindDataset(tenant, datasetId) is not { } dataset)
            {
                return DatasetNotFound(datasetId);
            }
            return dataset.Jobs.FirstOrDefault(j => j.Id == jobId) is { } job ? action(job) : Problem(404, $"Job {jobId} not found.");
        }
    }

    private static IResult DatasetNotFound(string datasetId) => Problem(404, $"Dataset {datasetId} not found.");

    private static string JobLocation(string tenant, string datasetId, JobEntry job) => $"/tenants/{tenant}/datasets/{datasetId}/jobs/{job.Id}";

    private string UploadUrl(string key, bool multipart) => StorageUrl(key) + (multipart ? "&partNumber=*" : "");

    private Uri StorageUrl(string key) => new(BaseUri, $"storage/{key}?signature={Store.Blobs[key].Signature}");

    private static string? OnBehalfOf(HttpRequest request) =>
        request.Headers.TryGetValue("On-Behalf-Of-User", out var user) ? user.ToString() : null;

    private static string ETagOf(byte[] bytes) => "\"" + Convert.ToHexStringLower(MD5.HashData(bytes)) + "\"";

    private static IResult Page(HttpRequest request, IEnumerable<JsonNode> items, int? pageIndex, int? pageSize)
    {
        var index = pageIndex ?? 0;
        var size = pageSize ?? 100;
        if (index < 0 || size <= 0)
        {
            return Problem(400, "pageIndex must be 0 or more and pageSize more than 0.");
        }
        var all = items.ToList();
        var links = new JsonObject { ["self"] = new JsonObject { ["href"] = request.Path + request.QueryString } };
        if ((index + 1) * size < all.Count)
        {
            links["next"] = new JsonObject { ["href"] = $"{request.Path}?pageIndex={index + 1}&pageSize={size}" };
        }
        return Results.Json(new JsonObject
        {
            ["pageIndex"] = index,
            ["items"] = new JsonArray(all.Skip(index * size).Take(size).Select(i => i.DeepClone()).ToArray()),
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
}
