/*
 * Exercises the imaging SDK's dataset, image, tileset and job APIs over HTTP against an in-process
 * ImagingServer on the loopback address. xUnit builds a new instance per test, so InitializeAsync
 * gives each test its own server, a default client and a private temporary folder, and
 * DisposeAsync removes both again. NewFile writes seeded random bytes to that folder, so the
 * upload and download tests can compare the downloaded file with its source byte for byte. Job
 * tests adjust the server store's JobDelay before starting work, so that a job is still queued
 * when it is read or cancelled and then reaches its end state while WaitForJobCompletionAsync
 * polls. Two private handler types record request URIs and progress reports for the tests that
 * check them.
 */
using System.Net;
using Brimeto.ID;
using Brimeto.Ralvoria.Imaging.Sdk.Exceptions;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Datasets;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Images;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Jobs;
using ImagingService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Brimeto.Ralvoria.Imaging.Sdk.Tests;

/// <summary>
/// The SDK against the Imaging service stand-in on 127.0.0.1.
/// </summary>
public sealed class ImagingClientTests : IAsyncLifetime
{
    private const string Tenant = "trn:tenant:rail";
    private const long MB = 1024 * 1024;
    /// <summary>
    /// Polling interval handed to WaitForJobCompletionAsync in every job test.
    /// </summary>
    private static readonly TimeSpan Poll = TimeSpan.FromMilliseconds(50);

    /// <summary>
    /// A unique directory per test instance, removed recursively in DisposeAsync.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("imaging-tests-").FullName;
    private ImagingServer _server = null!;
    private ImagingClient _client = null!;

    public async Task InitializeAsync()
    {
        _server = await ImagingServer.StartAsync();
        _client = NewClient(new ImagingClientConfig());
    }

    public async Task DisposeAsync()
    {
        await _server.DisposeAsync();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Every client made here sends the token "token" and acts for the user trn:user:surveyor,
    /// which comes back as CreatedBy on new datasets.
    /// </summary>
    private ImagingClient NewClient(ImagingClientConfig config) =>
        new(new BearerTokenHttpClientProvider(new FixedTokenProvider("token"), _server.BaseUri), config, new ConfigurableOnBehalfOfUserProvider("trn:user:surveyor"));

    private string NewFile(string name, long size)
    {
        var bytes = new byte[size];
        // The fixed seed gives the same bytes for the same size on every run.
        new Random(7).NextBytes(bytes);
        var path = Path.Combine(_folder, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    private async Task<Dataset> NewDatasetAsync(string name = "Track 12") =>
        await _client.Datasets.CreateDatasetAsync(Tenant, new CreateDataset { Name = name }, CancellationToken.None);

    [Fact]
    public async Task DatasetsAreCreatedFoundQueriedAndDeleted()
    {
        var created = await NewDatasetAsync("Track 12 north");
        await NewDatasetAsync("Track 7");

        var read = await _client.Datasets.GetDatasetAsync(Tenant, created.Id!, CancellationToken.None);
        var all = await _client.Datasets.ListDatasetsAsync(Tenant, CancellationToken.None);
        // The name filter matches a part of the name: "north" finds only "Track 12 north", not
        // "Track 7".
        var found = await _client.Datasets.QueryDatasetsAsync(Tenant, new DatasetQueryFilter { Name = "north" });
        await _client.Datasets.DeleteDatasetAsync(Tenant, created.Id!, CancellationToken.None);

        Assert.Equal("Track 12 north", read.Name);
        Assert.Equal("trn:user:surveyor", read.CreatedBy);
        // Both datasets exist before the delete, and exactly one remains after it.
        Assert.Equal(2, all.Count);
        Assert.Equal(created.Id, Assert.Single(found).Id);
        Assert.Single(await _client.Datasets.ListDatasetsAsync(Tenant, CancellationToken.None));
    }

    [Fact]
    public async Task AMissingDatasetGivesANotFoundProblem()
    {
        var e = await Assert.ThrowsAsync<ProblemDetailsException>(() => _client.Datasets.GetDatasetAsync(Tenant, "nope", CancellationToken.None));

        Assert.Equal(HttpStatusCode.NotFound, e.StatusCode);
        Assert.Contains("nope", e.Message);
    }

    [Fact]
    public async Task AnImageIsUploadedWithItsMetadataAndDownloadedAgain()
    {
        var dataset = await NewDatasetAsync();
        var source = NewFile("frame.jpg", 200_000);
        var progress = new List<int>();

        var result = await _client.Images.UploadImageAsync(Tenant, dataset.Id!, source,
            new CreateImage { Path = "run1/frame.jpg", CameraMetadata = new CameraMetadata { Make = "Cam", CameraType = CameraType.Fisheye } },
            new SyncProgress(progress), CancellationToken.None);
        var target = Path.Combine(_folder, "back.jpg");
        await _client.Images.DownloadImageAsync(Tenant, dataset.Id!, result.Image.Id!, target, null, CancellationToken.None);
        var image = await _client.Images.GetImageAsync(Tenant, dataset.Id!, result.Image.Id!);

        // Without AutoIngest the upload starts no job, so the result is not asynchronous and the
        // image is Ready at once.
        Assert.False(result.IsAsync);
        Assert.Equal(UploadStatus.Ready, image!.Status);
        Assert.Equal(200_000, image.Size);
        Assert.Equal(CameraType.Fisheye, image.CameraMetadata!.CameraType);
        Assert.Contains(100, progress);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));
    }

    [Fact]
    public async Task ALargeImageGoesUpInPartsAndComesBackInRanges()
    {
        // With 5 MB chunks the 11 MB + 3 byte file spans three chunks: 5 MB, 5 MB and a final 1 MB
        // + 3 bytes, so the last part is short.
        var client = NewClient(new ImagingClientConfig { ChunkSize = 5 * MB });
        var dataset = await NewDatasetAsync();
        var source = NewFile("pano.tif", 11 * MB + 3);

        var result = await client.Images.UploadImageAsync(Tenant, dataset.Id!, source, new CreateImage { Path = "run1/pano.tif", Multipart = true }, null, CancellationToken.None);
        var target = Path.Combine(_folder, "pano-back.tif");
        await client.Images.DownloadImageAsync(Tenant, dataset.Id!, result.Image.Id!, target, null, CancellationToken.None);

        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));
    }

    [Fact]
    public async Task MultipartIsRefusedForAFileWithinOneChunkAndNothingIsCreated()
    {
        var dataset = await NewDatasetAsync();
        var source = NewFile("small.jpg", 1000);

        // Multipart is refused for a 1000-byte file under the default chunk size.
        await Assert.ThrowsAsync<ArgumentException>(() => _client.Images.UploadImageAsync(Tenant, dataset.Id!, source, new CreateImage { Path = "small.jpg", Multipart = true }, null, CancellationToken.None));

        // The empty list shows the refusal happens before any image record is created on the
        // server.
        Assert.Empty(await _client.Images.ListImagesAsync(Tenant, dataset.Id!));
    }

    [Fact]
    public async Task AnImageNotYetUploadedCannotBeDownloaded()
    {
        var dataset = await NewDatasetAsync();
        // CreateImageAsync makes only the record; with no content uploaded, the download below
        // raises FileContentNotAvailableException.
        var created = await _client.Images.CreateImageAsync(Tenant, dataset.Id!, new CreateImage { Path = "later.jpg" });

        await Assert.ThrowsAsync<FileContentNotAvailableException>(() =>
            _client.Images.DownloadImageAsync(Tenant, dataset.Id!, created.Id!, Path.Combine(_folder, "x.jpg"), null, CancellationToken.None));
    }

    [Fact]
    public async Task AnAutoIngestedUploadStartsAJobThatIsReadUntilItCompletes()
    {
        // A one-second job delay keeps the ingestion job Queued when it is first read, then lets
        // it finish while the test polls.
        _server.Store.JobDelay = TimeSpan.FromSeconds(1);
        var dataset = await NewDatasetAsync();

        var result = await _client.Images.UploadImageAsync(Tenant, dataset.Id!, NewFile("a.jpg", 5000), new CreateImage { Path = "a.jpg", AutoIngest = true }, null, CancellationToken.None);
        var started = await _client.Jobs.GetJobAsync(Tenant, dataset.Id!, result.JobId!.Value);
        var done = await _client.Jobs.WaitForJobCompletionAsync(Tenant, dataset.Id!, result.JobId.Value, Poll);
        var image = await _client.Images.GetImageAsync(Tenant, dataset.Id!, result.Image.Id!);

        Assert.Equal(UploadStatus.PendingIngestion, result.Image.Status);
        Assert.Equal(JobType.ImageIngestion, started.Type);
        Assert.Equal(JobStatus.Queued, started.Status);
        Assert.Equal(JobStatus.Completed, done.Status);
        Assert.Equal(UploadStatus.Ready, image!.Status);
    }

    [Fact]
    public async Task AQueuedJobIsCancelledAndListedByStatus()
    {
        // Five minutes means the job cannot complete within the test, so only the cancel can move
        // it out of Queued.
        _server.Store.JobDelay = TimeSpan.FromMinutes(5);
        var dataset = await NewDatasetAsync();

        var job = await _client.Datasets.IngestDatasetAsync(Tenant, dataset.Id!);
        await _client.Jobs.CancelJobAsync(Tenant, dataset.Id!, job.Id);
        var cancelled = await _client.Jobs.WaitForJobCompletionAsync(Tenant, dataset.Id!, job.Id, Poll);
        var listed = await _client.Jobs.ListJobsAsync(Tenant, dataset.Id!, new JobQueryOptions { Type = JobType.DatasetIngestion, Status = JobStatus.Cancelled });

        Assert.Equal(JobStatus.Cancelled, cancelled.Status);
        Assert.Equal(job.Id, Assert.Single(listed).Id);
        // After the cancel no job is left in the Queued state.
        Assert.Empty(await _client.Jobs.ListJobsAsync(Tenant, dataset.Id!, new JobQueryOptions { Status = JobStatus.Queued }));
    }

    [Fact]
    public async Task ListingFollowsThePagesAndDeletingByPrefixRunsAsAJob()
    {
        var dataset = await NewDatasetAsync();
        // 100 images under run1/ plus one under run2/ give the 101 that the full listing has to
        // return across its pages.
        await _client.Images.CreateImagesAsync(Tenant, dataset.Id!, Enumerable.Range(0, 100).Select(i => new CreateImage { Path = $"run1/{i}.jpg" }).ToList());
        await _client.Images.CreateImageAsync(Tenant, dataset.Id!, new CreateImage { Path = "run2/0.jpg" });

        var all = await _client.Images.ListImagesAsync(Tenant, dataset.Id!);
        // Deleting by prefix runs as a server job whose id is returned; the test waits for it
        // before listing again.
        var jobId = await _client.Images.DeleteImagesAsync(Tenant, dataset.Id!, "run1/");
        await _client.Jobs.WaitForJobCompletionAsync(Tenant, dataset.Id!, jobId!.Value, Poll);

        Assert.Equal(101, all.Count);
        Assert.Equal("run2/0.jpg", Assert.Single(await _client.Images.ListImagesAsync(Tenant, dataset.Id!)).Path);
        // A prefix that matches no image gives a null job id instead of starting a job.
        Assert.Null(await _client.Images.DeleteImagesAsync(Tenant, dataset.Id!, "run9/"));
    }

    [Fact]
    public async Task ATilesetIsUploadedAndProcessed()
    {
        var dataset = await NewDatasetAsync();
        var created = await _client.Images.CreateImageAsync(Tenant, dataset.Id!, new CreateImage { Path = "pano.jpg" });
        var tileset = new CreateTileset
        {
            TileWidth = 256, TileHeight = 256, MimeType = "image/jpeg", Extension = ".jpg",
            BoundingBox = new BoundingBox(0, 0, 1, 1), MaxZoomLevel = 1, Levels = [new TilesetLevel { Level = 1, Width = 512, Height = 256 }]
        };

        var result = await _client.Images.UploadTilesetAsync(Tenant, dataset.Id!, created.Id!, NewFile("tiles.tar.gz", 3000), tileset, null, CancellationToken.None);
        await _client.Jobs.WaitForJobCompletionAsync(Tenant, dataset.Id!, result.JobId!.Value, Poll);
        var image = await _client.Images.GetImageAsync(Tenant, dataset.Id!, created.Id!);

        // The upload result still shows the tileset as Processing; it is Ready only after the job
        // has completed.
        Assert.Equal(UploadStatus.Processing, result.Image.Tileset!.Status);
        Assert.Equal(UploadStatus.Ready, image!.Tileset!.Status);
    }

    [Fact]
    public async Task TheApisAreWiredFromTheBaseUrlInTheConfiguration()
    {
        var builder = Host.CreateApplicationBuilder();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["ImagingClientConfig:BaseUrl"] = _server.BaseUri.ToString().TrimEnd('/') });
        // AddImagingApis is given the token provider type, and an instance of that type is
        // registered here.
        builder.Services.AddSingleton(new FixedTokenProvider("token"));
        builder.AddImagingApis<FixedTokenProvider>();
        using var host = builder.Build();

        var datasets = host.Services.GetRequiredService<IDatasetsApi>();
        var created = await datasets.CreateDatasetAsync(Tenant, new CreateDataset { Name = "Wired" }, CancellationToken.None);

        // The dataset is read back through the test's own client, which shows the configured APIs
        // reached the same server.
        Assert.Equal("Wired", (await _client.Datasets.GetDatasetAsync(Tenant, created.Id!, CancellationToken.None)).Name);
    }

    [Fact]
    public async Task TheUrlOptionsOfOneImageAreSentWithoutARotationMode()
    {
        var sent = new List<Uri>();
        // This client has no on-behalf-of user provider and records each request URI into sent.
        var client = new ImagingClient(new RecordingHttpClientProvider(new BearerTokenHttpClientProvider(new FixedTokenProvider("token"), _server.BaseUri), sent), new ImagingClientConfig());
        var dataset = await NewDatasetAsync();
        var created = await _client.Images.CreateImageAsync(Tenant, dataset.Id!, new CreateImage { Path = "pano.jpg" });

        var image = await client.Images.GetImageAsync(Tenant, dataset.Id!, created.Id!, new ImageQueryOptions { GetImageUrls = true, GetTilesetUrls = true });

        Assert.Equal(created.Id, image!.Id);
        // Exactly one request, and its query carries only the two URL flags in this order, with no
        // rotation mode parameter.
        Assert.Equal("?getImageUrls=true&getTilesetUrls=true", Assert.Single(sent).Query);
    }

    /// <summary>Hands the SDK's handler chain on, with a first handler that records each request's address.</summary>
    private sealed class RecordingHttpClientProvider(IHttpClientProvider inner, List<Uri> sent) : IHttpClientProvider
    {
        /// <summary>
        /// Puts the recording handler in front of the handler the SDK supplies, so it sees every
        /// request before the rest of the chain.
        /// </summary>
        public void SetHttpMessageHandler(HttpMessageHandler httpMessageHandler) =>
            inner.SetHttpMessageHandler(new RecordingHandler(sent) { InnerHandler = httpMessageHandler });

        public Task<HttpClient> RetrieveClient() => inner.RetrieveClient();
    }

    private sealed class RecordingHandler(List<Uri> sent) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            sent.Add(request.RequestUri!);
            // The request is passed on unchanged once its URI is recorded.
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>Records every report at once, unlike Progress, which posts to the thread pool.</summary>
    private sealed class SyncProgress(List<int> reports) : IProgress<int>
    {
        public void Report(int value)
        {
            // Report may be called from more than one thread during an upload, so additions to the
            // shared list are serialized.
            lock (reports)
            {
                reports.Add(value);
            }
        }
    }
}
