namespace Brimeto.Ralvoria.Imaging.Sdk.Internal;

/// <summary>
/// Context of the Imaging client: the HttpClient that carries every JSON request of the APIs and
/// the configuration they share.
/// </summary>
public interface IDatasetsApiClient
{
    /// <summary>
    /// The HttpClient whose base address is the Imaging API.
    /// </summary>
    HttpClient HttpClient { get; }

    /// <summary>
    /// Configuration shared by all APIs (chunk size, concurrency, retries).
    /// </summary>
    ImagingClientConfig ClientConfig { get; }
}
