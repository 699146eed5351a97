/*
 * Offers a service-collection extension that registers nothing and only throws
 * ArgumentNullException when either argument is null.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D;

public static class ServiceConfiguration
{
    public static void RegisterProfiles2DServices(this IServiceCollection services, HostBuilderContext ctx)
    {
        if (services == null || ctx == null)
        {
            throw new ArgumentNullException(services == null ? nameof(services) : nameof(ctx));
        }
    }
}
