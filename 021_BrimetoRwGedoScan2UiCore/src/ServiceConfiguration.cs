/*
 * Adds the core UI services to a dependency-injection container as an extension on
 * IServiceCollection, and throws ArgumentNullException when either the services or the host
 * context is missing.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Brimeto.Rw.GedoScan2.Ui.Core.Services;

namespace Brimeto.Rw.GedoScan2.Ui.Core {
    public static class ServiceConfiguration {
        public static void RegisterGso2CoreServices(this IServiceCollection services, HostBuilderContext ctx) {
            if (services == null) {
                throw new ArgumentNullException(nameof(services));
            }
            if (ctx == null) {
                throw new ArgumentNullException(nameof(ctx));
            }

            services.AddSingleton<IGeodeticCoordinateSystemService, ScanOfficeGeodeticCoordinateSystemService>();
            // Resolving through the service interface makes both interfaces return the one
            // singleton instance.
            services.AddSingleton<IGeodeticCoordinateSystem>(sp => sp.GetRequiredService<IGeodeticCoordinateSystemService>());
        }
    }
}
