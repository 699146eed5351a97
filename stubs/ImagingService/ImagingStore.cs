// Stand-in for the Imaging REST service: what the server keeps in memory. Callers lock the store
// while they read or change it; jobs lock it when they start and when they run their work.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace ImagingService;

public sealed class ImagingStore
{
    /// <summary>How long a new job stays Queued before it runs.</summary>
    public TimeSpan JobDelay { get; set; } = TimeSpan.FromMilliseconds(200);

    public List<DatasetEntry> Datasets { get; } = [];

    public Dictionary<string, Blob> Blobs { get; } = [];

    public DatasetEntry? FindDataset(string tenant, string datasetId) =>
        Datasets.FirstOrDefault(d => d.Tenant == tenant && (string?)d.Data["id"] == datasetId);

    /// <summary>Adds an empty blob with a fresh signature and returns its key.</summary>
    public string NewBlob()
    {
        var key = Guid.NewGuid().ToString("N");
        Blobs[key] = new Blob(Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)));
        return key;
    }

    public void RemoveBlob(string? key)
    {
        if (key is not null)
        {
            Blobs.Remove(key);
        }
    }

    public void RemoveBlobs(ImageEntry image)
    {
        RemoveBlob(image.BlobKey);
        RemoveBlob(image.TilesetBlobKey);
    }

    /// <summary>
    /// Adds a Queued job to the dataset that runs <paramref name="work"/> after <see cref="JobDelay"/>
    /// unless it was cancelled before; it ends Completed, or Failed with the error as its message.
    /// </summary>
    public JobEntry StartJob(DatasetEntry dataset, string type, string? createdBy, Action work)
    {
        var job = new JobEntry(Guid.NewGuid());
        job.Data["id"] = job.Id;
        job.Data["type"] = type;
        job.Data["createdBy"] = createdBy;
        job.Data["createdAt"] = DateTimeOffset.UtcNow;
        job.Data["status"] = "Queued";
        job.Data["message"] = "";
        dataset.Jobs.Add(job);

        _ = Task.Run(async () =>
        {
            await Task.Delay(JobDelay);
            lock (this)
            {
                if ((string?)job.Data["status"] != "Queued")
                {
                    return;
                }
                job.Data["status"] = "Running";
                try
                {
                    work();
                    job.Data["status"] = "Completed";
                }
                catch (Exception e)
                {
                    job.Data["status"] = "Failed";
                    job.Data["message"] = e.Message;
                }
            }
        });
        return job;
    }
}

public sealed class DatasetEntry(string tenant, JsonObject data)
{
    public string Tenant { get; } = tenant;

    public JsonObject Data { get; } = data;

    public List<ImageEntry> Images { get; } = [];

    public List<JobEntry> Jobs { get; } = [];
}

public sealed class ImageEntry(JsonObject data, string blobKey)
{
    public JsonObject Data { get; } = data;

    public string BlobKey { get; } = blobKey;

    public string? TilesetBlobKey { get; set; }
}

public sealed class JobEntry(Guid id)
{
    public Guid Id { get; } = id;

    public JsonObject Data { get; } = [];
}

/// <summary>A stored file: its content once uploaded, and the parts of a multipart upload.</summary>
public sealed class Blob(string signature)
{
    public string Signature { get; } = signature;

    public byte[]? Content { get; set; }

    public Dictionary<int, byte[]> Parts { get; } = [];
}
