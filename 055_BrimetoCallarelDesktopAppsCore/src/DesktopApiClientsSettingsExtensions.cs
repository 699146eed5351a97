/*
 * Binds a client settings object from the configuration section named after the application. It
 * can also register that object in the service container as a singleton.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Brimeto.Callarel.DesktopApps.Core;

public static class DesktopApiClientsSettingsExtensions
{
    public static TDesktopApiClientSettings CreateDesktopApiClientSettings<TDesktopApiClientSettings>(this IConfigurationRoot configuration, string desktopAppName) where TDesktopApiClientSettings : class, IDesktopApiClientSettings
    {
        var settings = configuration.GetSection(desktopAppName).Get<TDesktopApiClientSettings>(binderOptions =>
        {
            // Binding fills the private setters. Any key in the section without a matching
            // property makes binding throw, so a misspelt setting fails instead of being ignored.
            binderOptions.BindNonPublicProperties = true;
            binderOptions.ErrorOnUnknownConfiguration = true;
        });

        return settings;
    }

    public static TDesktopApiClientSettings AddDesktopApiClientSettings<TDesktopApiClientSettings>(this IServiceCollection services, IConfigurationRoot configuration, string desktopAppName) where TDesktopApiClientSettings : class, IDesktopApiClientSettings
    {
        var settings = configuration.CreateDesktopApiClientSettings<TDesktopApiClientSettings>(desktopAppName);

        // The singleton is registered under the concrete settings type, not its interface, so
        // consumers must request that type.
        services.AddSingleton(settings);

        return settings;
    }
}
