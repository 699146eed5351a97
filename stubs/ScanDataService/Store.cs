// Stand-in for the cloud scan data REST service: the state the server keeps (Connect projects and
// their quotas, point clouds, registered files and the uploaded bytes on disk).
using System.Collections.Concurrent;

namespace ScanDataService;

/// <summary>A Connect project as the stand-in knows it.</summary>
public class ProjectEntry
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string ConnectRegion { get; set; } = "us";
    public bool HasTenancy { get; set; }
    public long Quota { get; set; }
    public long QuotaUsedByAccount { get; set; }
    /// <summary>The account may not use the service: quota and permission reads are refused.</summary>
    public bool AccountNotAllowed { get; set; }
}

public class PointcloudEntry
{
    public string Id { get; set; } = "";
    public string ProjectId { get; set; } = "";
    public string Name { get; set; } = "";
    public string? ExternalFileId { get; set; }
    public string Status { get; set; } = "initializing";
    public bool MultiImportsAllowed { get; set; }
    public bool AutoIngestAfterImports { get; set; }
    public ConcurrentDictionary<string, FileEntry> Files { get; } = new();
}

public class FileEntry
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public long Size { get; set; }
    public DateTime CreatedUtc { get; set; }
    /// <summary>Where the uploaded bytes are kept; missing until the upload is committed.</summary>
    public string BlobPath { get; set; } = "";
}

public class Store
{
    public Store(string storageRoot)
    {
        StorageRoot = storageRoot;
        Directory.CreateDirectory(storageRoot);
    }

    public string StorageRoot { get; }

    public ConcurrentDictionary<string, ProjectEntry> Projects { get; } = new();

    public ConcurrentDictionary<string, PointcloudEntry> Pointclouds { get; } = new();

    public void AddProject(ProjectEntry project) => Projects[project.Id] = project;

    public long UsedByProject(string projectId) =>
        Pointclouds.Values.Where(p => p.ProjectId == projectId)
            .SelectMany(p => p.Files.Values)
            .Where(f => File.Exists(f.BlobPath))
            .Sum(f => new FileInfo(f.BlobPath).Length);
}
