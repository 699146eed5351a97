/*
 * Builds application settings in two passes. The first is a strict bind of the named section from
 * the main configuration. If settings-override.json exists under the resulting ProgramDataPath,
 * that file's same-named section is layered over the main configuration and bound again.
 * AddDesktopAppSettings registers the final object as a singleton.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace Brimeto.Callarel.DesktopApps.Core;

public static class DesktopAppsSettingsExtensions
{
    public static TDesktopAppSettings CreateDesktopAppSettings<TDesktopAppSettings>(this IConfigurationRoot configuration, string desktopAppName) where TDesktopAppSettings : class, IDesktopAppSettings
    {
        var settings = configuration.GetSection(desktopAppName).Get<TDesktopAppSettings>(binderOptions =>
        {
            binderOptions.BindNonPublicProperties = true;
            binderOptions.ErrorOnUnknownConfiguration = true;
        });

        
        // The override path comes from the first bind, so a ProgramDataPath inside the override
        // file cannot change where the file itself is looked for.
        if (File.Exists(settings.SettingsOverrideFilePath))
        {
            var overrideSection = new ConfigurationBuilder()
                .SetBasePath(Path
                .GetDirectoryName(settings.SettingsOverrideFilePath))
                .AddJsonFile(Path
                .GetFileName(settings.SettingsOverrideFilePath)).Build()
                .GetSection(desktopAppName);

            if (overrideSection.Exists())
            {
                // Later sources win, so override values replace base ones. For example, a base
                // Environment of Production with an override of Staging binds Staging, while an
                // empty override Description keeps the base value.
                settings = new ConfigurationBuilder()
                    .AddConfiguration(configuration)
                    .AddInMemoryCollection(overrideSection.AsEnumerable().Where(pair => !string.IsNullOrEmpty(pair.Value))) // Only consider non-empty values
                    .Build().GetSection(desktopAppName).Get<TDesktopAppSettings>(binderOptions =>
                    {
                        binderOptions.BindNonPublicProperties = true;
                        // Unknown keys are tolerated on this pass, so extra entries in the
                        // override file do not throw.
                        binderOptions.ErrorOnUnknownConfiguration = false;
                    });
            }
        }

        return settings;
    }

    public static TDesktopAppSettings AddDesktopAppSettings<TDesktopAppSettings>(this IServiceCollection services, IConfigurationRoot configuration, string desktopAppName) where TDesktopAppSettings : class, IDesktopAppSettings
    {
        var settings = configuration.CreateDesktopAppSettings<TDesktopAppSettings>(desktopAppName);

        services.AddSingleton(settings);

        return settings;
    }
}
