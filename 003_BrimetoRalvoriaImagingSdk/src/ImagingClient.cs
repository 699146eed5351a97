using Microsoft.Extensions.Http;
using Polly;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Brimeto.Ralvoria.Imaging.Sdk.Internal;
using Brimeto.ID;

namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Client for the Imaging API.
/// </summary>
public class ImagingClient : IImagingClient
{
    /// <inheritdoc /> 
    public IDatasetsApi Datasets { get; private set; }
    /// <inheritdoc /> 
    public IImagesApi Images { get; private set; }
    /// <inheritdoc /> 
    public IJobsApi Jobs { get; private set; }

    /// <summary>
    /// Create a new instance of <see cref="ImagingClient"/>.
    /// </summary>
    /// <param name="httpClientProvider">The HTTP client provider used to make requests.</param>
    /// <param name="clientConfig">Configuration for API endpoints.</param>
    /// <param name="onBehalfOfUserProvider">Optional provider for on-behalf-of user TRN. The returned value will be included as the "On-Behalf-Of-User" header in requests to the Imaging API. If null or empty, the header will be omitted.</param>
    public ImagingClient(IHttpClientProvider httpClientProvider,
        ImagingClientConfig? clientConfig = null,
        IOnBehalfOfUserProvider? onBehalfOfUserProvider = null)
    {
        if (clientConfig == null)
            clientConfig = new ImagingClientConfig();

        var onBehalfOfUserHandler = new OnBehalfOfUserHandler(onBehalfOfUserProvider)
        {
            InnerHandler = new PolicyHttpMessageHandler(ImagingExtensions.GetRetryPolicy(clientConfig))
            {
                InnerHandler = new HttpClientHandler(),
            }
        };
        httpClientProvider.SetHttpMessageHandler(onBehalfOfUserHandler);

        var datasetsHttpClient = httpClientProvider.RetrieveClient().Result;
        var datasetsApiClient = new DatasetsApiClient(datasetsHttpClient, clientConfig);

        var filesApiClient = new HttpClient(new PolicyHttpMessageHandler(ImagingExtensions.GetRetryPolicy(clientConfig)) { InnerHandler = new HttpClientHandler() }, disposeHandler: true);
        filesApiClient.Timeout = TimeSpan.FromDays(1); // Large files could take a while

        Datasets = new DatasetsApi(datasetsApiClient);
        Images = new ImagesApi(datasetsApiClient, filesApiClient);
        Jobs = new JobsApi(datasetsApiClient);
    }
}
