/*
 * Registers the SDK with dependency injection. ClientOptions are configured from the caller's
 * delegate, and Client is registered as a singleton IClient.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Extension methods to be used by implementations using SDS
    /// </summary>
    public static class IServiceCollectionExtensions
    {
        /// <summary>
        /// Add SDS configuration options
        /// </summary>
        /// <param name="services">The services collection enumerable.</param>
        /// <param name="configureOptions">Options used to configure the SDS client</param>
        public static void AddScandataServicesSdkClients(this IServiceCollection services, Action<ClientOptions> configureOptions)
        {
            // Configure only records the delegate, which runs when the options are first resolved.
            services.Configure(configureOptions);
            // Every resolver shares one Client instance for the lifetime of the container.
            services.AddSingleton<IClient, Client>();
        }
    }
}
