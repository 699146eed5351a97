using System;

namespace Brimeto.Ralvoria.Imaging.Sdk;

public class ImagingClientConfig
{
    public const string SectionName = "ImagingClientConfig";

    public string BaseUrl { get; set; } = string.Empty;
    public int Retries { get; set; } = 3;
    public int MaxConcurrentRequests { get; set; } = 5;

    // Constraints based on S3 multipart limits:
    // - Minimum part size: 5 MB (except last part)
    // - Maximum parts: 10,000
    // - Maximum object size: 5 TB
    // See: https://aws.amazon.com/s3/features/multipart-upload/
    private const long MinChunkSize = 5L * 1024 * 1024; // 5 MB
    private const long MaxChunkSize = 5L * 1024 * 1024 * 1024; // 5 GB
    private long _chunkSize = 1024L * 1024 * 1024; // Default 1 GB - larger chunks mean less overhead
    public long ChunkSize
    {
        get => _chunkSize;
        set
        {
            if (value < MinChunkSize || value > MaxChunkSize)
                throw new ArgumentOutOfRangeException(nameof(value), $"{nameof(ChunkSize)} must be between {MinChunkSize:N0} bytes (5 MB) and {MaxChunkSize:N0} bytes (5 GB)");

            _chunkSize = value;
        }
    }
}
