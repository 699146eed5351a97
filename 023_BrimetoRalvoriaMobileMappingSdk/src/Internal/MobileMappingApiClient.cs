/*
 * Holds the HttpClient and config given at construction; ApiBase resolves its relative request
 * paths against this HttpClient.
 */
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Internal;

internal class MobileMappingApiClient : IMobileMappingApiClient
{
	public MobileMappingApiClient(HttpClient httpClient, MobileMappingClientConfig clientConfig)
	{
		HttpClient = httpClient;
		ClientConfig = clientConfig;
	}

	public HttpClient HttpClient { get; }
	public MobileMappingClientConfig ClientConfig { get; }
}
