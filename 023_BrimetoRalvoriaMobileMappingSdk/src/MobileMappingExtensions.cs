using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;
using System;
using System.Net;
using System.Net.Http;
using Brimeto.Ralvoria.MobileMapping.Sdk.Internal;
using Brimeto.ID;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

public static class MobileMappingExtensions
{
    /// <summary>
    /// Register MobileMapping APIs with dependency injection framework in an ASP.NET Core msproject. This will make the MobileMapping
    /// APIs available via constructor injection (e.g. public example(ISettingsApi settingsApi, ...)).
    /// </summary>
    /// <typeparam name="TokenProviderType">Users must provide a class that implements the ITokenProvider interface so that the call can be authenticated with the Brimeto ID server.</typeparam>
    /// <param name="services">Service collection from ConfigureServices.</param>
    /// <param name="baseAddress">API base address.</param>
    /// <param name="clientConfig">See MobileMappingClientConfig.</param>
    /// <returns></returns>
    public static IServiceCollection AddMobileMappingApis<TokenProviderType>(this IServiceCollection services,
        Uri baseAddress, MobileMappingClientConfig? clientConfig = null) where TokenProviderType : class, ITokenProvider
    {
        clientConfig ??= new();

        services.AddSingleton(clientConfig);
        services.AddHttpContextAccessor();

        services.AddTransient<ICamerasApi, CamerasApi>();
        services.AddTransient<IRunsApi, RunsApi>();
        services.AddTransient<IMissionsApi, MissionsApi>();
        services.AddTransient<ISettingsApi, SettingsApi>();

        if (!baseAddress.AbsolutePath.EndsWith('/'))
            baseAddress = new Uri(baseAddress.OriginalString + '/');

        var builder = services.AddHttpClient<IMobileMappingApiClient, MobileMappingApiClient>()
            .AddPolicyHandler((sp, httpRequestMessage) => GetRetryPolicy(sp))
            .ConfigureHttpClient((sp, httpClient) =>
            {
                httpClient.BaseAddress = baseAddress;
                var config = sp.GetRequiredService<MobileMappingClientConfig>();
                httpClient.Timeout = config.HttpTimeout;
            })
            .AddHttpMessageHandler(sp => new TokenHandler(sp.GetRequiredService<TokenProviderType>()))
            .AddHttpMessageHandler(sp => new OnBehalfOfUserHandler(sp.GetService<IOnBehalfOfUserProvider>()));

        // If we are allowed to ignore SSL error e.g. when we are working with localhost and self signed certificates
        // N.B. This should NEVER be allowed in production!
        if (clientConfig.IgnoreSslErrors)
            builder.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
            });

        return services;
    }

    public static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy(IServiceProvider sp)
    {
        var config = sp.GetRequiredService<MobileMappingClientConfig>();
        return GetRetryPolicy(config);
    }

    public static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy(MobileMappingClientConfig clientConfig)
    {
        return HttpPolicyExtensions.HandleTransientHttpError()
            .OrResult(response => response.StatusCode == HttpStatusCode.TooManyRequests)  // Retry on 429
            .WaitAndRetryAsync(clientConfig.Retries, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
    }
}
