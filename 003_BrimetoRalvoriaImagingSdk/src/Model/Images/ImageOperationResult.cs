using System;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images;

/// <summary>
/// Represents the result of a long-running image operation, containing both the current image state and an optional job identifier.
/// </summary>
public class ImageOperationResult
{
    /// <summary>
    /// Gets the image in its current state.
    /// </summary>
    public required Image Image { get; init; }

    /// <summary>
    /// Gets the unique identifier of the job handling the image operation.
    /// </summary>
    /// <remarks>
    /// If present, indicates that an asynchronous background operation is managing this image.
    /// Use this ID to poll the job status via the JobsApi.
    /// If null, the operation has been completed synchronously.
    /// </remarks>
    public Guid? JobId { get; init; }

    /// <summary>
    /// Gets a value indicating whether the operation was processed asynchronously.
    /// </summary>
    /// <remarks>
    /// When true, the image status will be PendingIngestion and requires polling.
    /// Use <see cref="JobId"/> to monitor the job status.
    /// </remarks>
    public bool IsAsync => JobId.HasValue;
}
