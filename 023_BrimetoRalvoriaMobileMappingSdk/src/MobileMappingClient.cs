/*
 * Builds a ready-to-use client without dependency injection: it assembles an HTTP handler chain,
 * gets an HttpClient from the supplied provider, and creates one instance of each API over a
 * shared REST client.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http;
using Brimeto.Ralvoria.MobileMapping.Sdk.Internal;
using Brimeto.ID;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

public class MobileMappingClient : IMobileMappingClient
{
    public ICamerasApi Cameras { get; private set; }
    public IRunsApi Runs { get; private set; }
    public IMissionsApi Missions { get; private set; }
    public ISettingsApi Settings { get; private set; }

    /// <summary>
    /// Create a MobileMapping client.
    /// </summary>
    /// <param name="httpClientProvider">The http client provider. Should be from BrimetoIdClient.</param>
    /// <param name="clientConfig">Extra configuration.</param>
    /// <param name="onBehalfOfUserProvider">On-Behalf-Of-User provider.</param>
    /// <param name="loggerFactory">Optional log factory.</param>
    public MobileMappingClient(IHttpClientProvider httpClientProvider, MobileMappingClientConfig? clientConfig = null, IOnBehalfOfUserProvider? onBehalfOfUserProvider = null, ILoggerFactory? loggerFactory = null)
    {
        clientConfig ??= new();

        // OnBehalfOfUserHandler is the outermost handler and the Polly retry handler sits beneath
        // it, so a retry repeats only the inner send to HttpClientHandler.
        var onBehalfOfHandler = new OnBehalfOfUserHandler(onBehalfOfUserProvider)
        {
            InnerHandler = new Microsoft.Extensions.Http.PolicyHttpMessageHandler(MobileMappingExtensions.GetRetryPolicy(clientConfig))
            {
                InnerHandler = new HttpClientHandler()
            }
        };

        httpClientProvider.SetHttpMessageHandler(onBehalfOfHandler);

        // The handler is set before the client is fetched, and .Result blocks the constructor
        // until RetrieveClient completes.
        HttpClient httpClient = httpClientProvider.RetrieveClient().Result;
        httpClient.Timeout = clientConfig.HttpTimeout;

        var restClient = new MobileMappingApiClient(httpClient, clientConfig);

        Cameras = new CamerasApi(restClient, loggerFactory?.CreateLogger<CamerasApi>());
        Runs = new RunsApi(restClient, loggerFactory?.CreateLogger<RunsApi>());
        // Missions reuses the Runs and Cameras instances created above for building mission trees,
        // so those two must be created first.
        Missions = new MissionsApi(restClient, Runs, Cameras, loggerFactory?.CreateLogger<MissionsApi>());
        Settings = new SettingsApi(restClient, loggerFactory?.CreateLogger<SettingsApi>());
    }
}
