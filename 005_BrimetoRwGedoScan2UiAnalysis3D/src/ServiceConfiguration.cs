/*
 * Registers the Analysis3D services on an IServiceCollection while the host starts up. The only
 * service added is ChainageLineTool, registered as a singleton so that every resolution shares one
 * instance.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D
{
    /// <summary>
    /// Defines extensions for registering services during application startup.
    /// </summary>
    public static class ServiceConfiguration
    {
        /// <summary>
        /// Registers all Analysis3D services in an <see cref="IServiceCollection"/>.
        /// </summary>
        /// <param name="services">The service collection instance to register services into.</param>
        /// <param name="ctx">The host builder context.</param>
        /// <exception cref="ArgumentNullException">
        ///     This exception will be thrown, if either <paramref name="services"/> or <paramref name="ctx"/> are <see langword="null"/>.
        /// </exception>
        public static void RegisterAnalysis3DServices(this IServiceCollection services, HostBuilderContext ctx)
        {
            // The host context is only checked here; the exception names the argument that is null,
            // services when both are.
            if (services == null || ctx == null)
            {
                throw new ArgumentNullException(services == null ? nameof(services) : nameof(ctx));
            }

            services.AddSingleton<ChainageLineTool>();
        }
    }
}
