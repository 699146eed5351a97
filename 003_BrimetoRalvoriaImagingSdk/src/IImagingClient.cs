namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Client for the Imaging API.
/// </summary>
public interface IImagingClient
{
    /// <summary>
    /// Datasets of a tenant.
    /// </summary>
    IDatasetsApi Datasets { get; }

    /// <summary>
    /// Images of a dataset, with their uploads and downloads.
    /// </summary>
    IImagesApi Images { get; }

    /// <summary>
    /// Jobs of a dataset.
    /// </summary>
    IJobsApi Jobs { get; }
}
