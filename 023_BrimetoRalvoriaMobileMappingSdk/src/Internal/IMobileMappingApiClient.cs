using System.Net.Http;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Internal;

/// <summary>
/// Context of Mobile Mapping client
/// </summary>
public interface IMobileMappingApiClient
{
    /// <summary>
    /// The Http client used by the current Mobile Mapping client on all request from api domain
    /// </summary>
    HttpClient HttpClient { get; }
    /// <summary>
    /// Global config for all services
    /// </summary>
    MobileMappingClientConfig ClientConfig { get; }
}
