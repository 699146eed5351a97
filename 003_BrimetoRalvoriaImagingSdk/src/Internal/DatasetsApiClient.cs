/*
 * Holds the HttpClient and config given at construction; ApiBase resolves its relative request
 * paths against this HttpClient.
 */
namespace Brimeto.Ralvoria.Imaging.Sdk.Internal;

internal class DatasetsApiClient(HttpClient httpClient, ImagingClientConfig clientConfig) : IDatasetsApiClient
{
    public HttpClient HttpClient { get; } = httpClient;

    public ImagingClientConfig ClientConfig { get; } = clientConfig;
}
