using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Polly;
using Polly.Extensions.Http;
using System;
using System.Net;
using System.Net.Http;
using Brimeto.Ralvoria.Imaging.Sdk.Internal;
using Brimeto.ID;

namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Extension methods for registering the Imaging API clients with dependency injection.
/// </summary>
public static class ImagingExtensions
{
    /// <summary>
    /// Adds Imaging API services to the host application builder using configuration from appsettings.json.
    /// </summary>
    /// <typeparam name="TTokenProvider">The type of token provider used for authentication.</typeparam>
    /// <param name="builder">The host application builder.</param>
    /// <param name="sectionName">The configuration section name for the configuration. Defaults to "ImagingClientConfig".</param>
    /// <param name="configProvider">An optional provider for the Imaging client configuration. If provided, this configuration will override any settings from the configuration file.</param>
    /// <returns>The host application builder.</returns>
    public static IHostApplicationBuilder AddImagingApis<TTokenProvider>(this IHostApplicationBuilder builder, string sectionName = ImagingClientConfig.SectionName, Func<ImagingClientConfig, ImagingClientConfig>? configProvider = null) where TTokenProvider : class, ITokenProvider
    {
        var clientConfig = new ImagingClientConfig();
        builder.Configuration.GetSection(sectionName).Bind(clientConfig);
        if (configProvider != null)
            clientConfig = configProvider(clientConfig);

        if (string.IsNullOrWhiteSpace(clientConfig.BaseUrl))
            throw new InvalidOperationException($"BaseUrl is required. Configure it in the '{sectionName}' configuration section or provide it via the configProvider callback.");

        var baseAddress = new Uri(clientConfig.BaseUrl);
        builder.Services.AddImagingApis<TTokenProvider>(baseAddress, clientConfig);

        return builder;
    }

    /// <summary>
    /// Adds Imaging API services to the service collection.
    /// </summary>
    /// <typeparam name="TTokenProvider">The type of token provider used for authentication.</typeparam>
    /// <param name="services">The service collection.</param>
    /// <param name="baseAddress">The base URI of the API.</param>
    /// <param name="clientConfig">The Imaging client configuration. If null, a default configuration is used.</param>
    /// <returns>The service collection.</returns>
    public static IServiceCollection AddImagingApis<TTokenProvider>(this IServiceCollection services, Uri baseAddress, ImagingClientConfig? clientConfig = null) where TTokenProvider : class, ITokenProvider
    {
        if (clientConfig == null)
            clientConfig = new ImagingClientConfig();

        services.AddSingleton(clientConfig);

        // Add HttpContextAccessor to enable reading headers from the current HTTP request
        services.AddHttpContextAccessor();
        
        // Register default on-behalf-of user provider that reads from HTTP request headers
        // Only register if not already registered (allows consumers to provide their own implementation)
        services.TryAddScoped<IOnBehalfOfUserProvider, RequestHeaderOnBehalfOfUserProvider>();

        services.AddTransient<IDatasetsApiClient, DatasetsApiClient>();
        services.AddTransient<IDatasetsApi, DatasetsApi>();
        services.AddTransient<IImagesApi, ImagesApi>();
        services.AddTransient<IJobsApi, JobsApi>();

        if (!baseAddress.AbsolutePath.EndsWith('/'))
            baseAddress = new Uri(baseAddress.OriginalString + '/'); // Ensure trailing slash because REST API Paths are relative.

        // See https://www.pollydocs.org/strategies/retry.html
        services.AddHttpClient<IDatasetsApiClient, DatasetsApiClient>((sp, httpClient) =>
        {
            httpClient.BaseAddress = baseAddress;
            _ = sp.GetRequiredService<ImagingClientConfig>();
        })
        .AddPolicyHandler((sp, httpRequestMessage) => GetRetryPolicy(sp))
        .AddHttpMessageHandler((IServiceProvider sp) => new TokenHandler(sp.GetRequiredService<TTokenProvider>()))
        .AddHttpMessageHandler((IServiceProvider sp) => new OnBehalfOfUserHandler(sp.GetService<IOnBehalfOfUserProvider>()));

        // The HttpClient retry policy and configuration is different for the IImagesApi endpoints.
        services.AddHttpClient<IImagesApi, ImagesApi>(httpClient =>
        {
            httpClient.Timeout = TimeSpan.FromDays(1); // Large files could take a while
        })
        .AddPolicyHandler((sp, httpRequestMessage) => GetRetryPolicy(sp));

        return services;
    }


    /// <summary>
    /// Get the polly retry policy for transient errors.
    /// </summary>
    /// <param name="sp">The service provider.</param>
    /// <returns>returns a <see cref="IAsyncPolicy"/> with the retry strategy.</returns>
    public static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy(IServiceProvider sp)
    {
        return GetRetryPolicy(sp.GetRequiredService<ImagingClientConfig>());
    }

    public static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy(ImagingClientConfig clientConfig)
    {
        return HttpPolicyExtensions.HandleTransientHttpError()
            .OrResult(response => response.StatusCode == HttpStatusCode.TooManyRequests)
            .WaitAndRetryAsync(clientConfig.Retries, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
    }
}
