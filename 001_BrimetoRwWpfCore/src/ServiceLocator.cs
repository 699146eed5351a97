/*
 * Holds the application host's service provider in a static property, so code without injection
 * can still resolve services.
 */
using Microsoft.Extensions.Hosting;

namespace Brimeto.Rw.Wpf.Core;

/// <summary>
/// Global class that allows communication with the dependency injection container.
/// </summary>
public static class ServiceLocator
{
    /// <summary>
    /// Get the service providers
    /// </summary>
    public static IServiceProvider? Services { get; private set; }

    /// <summary>
    /// Enable the service locator with the application host when the application host is fully built.
    /// </summary>
    public static void Enable(IHost? applicationHost)
    {
        // Can be enabled only once; a second call throws. A null host or a host without services
        // throws ArgumentNullException and leaves Services null.
        if (Services is not null)
            throw new InvalidOperationException();

        var services = applicationHost?.Services;

        if (services is null)
            throw new ArgumentNullException(nameof(applicationHost));

        Services = services;
    }
}
