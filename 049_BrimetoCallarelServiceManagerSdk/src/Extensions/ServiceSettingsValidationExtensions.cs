/*
 * Checks service settings in a fixed order and throws InvalidArgumentsException naming the first
 * field that fails. On success it returns the same instance so calls can be chained. The order is:
 * the settings object, the primary and runner sections, the runner name, the primary name, then
 * the primary data path.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Extensions;

internal static class ServiceSettingsValidationExtensions
{
    /// <summary>
    /// Validates the properties of an <see cref="IServiceSettings"/> instance and
    /// throws exceptions if any properties are invalid.
    /// </summary>
    ///
    /// <param name="serviceSettings">The service settings instance to validate.</param>
    ///
    /// <returns>The validated <see cref="IServiceSettings"/> instance.</returns>
    ///
    /// <exception cref="InvalidArgumentsException">
    /// Thrown when:
    /// - The primary or runner app settings are null.
    /// - The <see cref="IRunnerAppSettings.Name"/> property or the primary app name is null or empty.
    /// - The primary app data path is null or empty.
    /// </exception>
    public static IServiceSettings Validate(this IServiceSettings? serviceSettings)
    {
        // A null settings object is left to Guard, before any member is read.
        serviceSettings.Guard();

        if (serviceSettings.PrimaryAppSettings == null)
        {
            throw new InvalidArgumentsException("PrimaryAppSettings cannot be null.");
        }

        if (serviceSettings.RunnerAppSettings == null)
        {
            throw new InvalidArgumentsException("RunnerAppSettings cannot be null.");
        }

        // Names use the whitespace check, so a name of only spaces is rejected.
        if (string.IsNullOrWhiteSpace(serviceSettings.RunnerAppSettings.Name))
        {
            throw new InvalidArgumentsException(
                "RunnerAppSettings.Name cannot be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(serviceSettings.PrimaryAppSettings.Name))
        {
            throw new InvalidArgumentsException(
                "PrimaryAppSettings.Name cannot be null or empty.");
        }

        // The data path uses only the null-or-empty check, so a path of only spaces passes here.
        if (string.IsNullOrEmpty(serviceSettings.PrimaryAppSettings.DataPath))
        {
            // Appending a null path adds nothing, so in that case the message ends right after the
            // colon.
            throw new InvalidArgumentsException(
                "The DataPath cannot be null or empty: " + serviceSettings.PrimaryAppSettings.DataPath);
        }

        return serviceSettings;
    }

    /// <summary>
    /// Validates the properties of an <see cref="IRunnerAppSettings"/> instance and
    /// throws exceptions if any properties are invalid.
    /// </summary>
    ///
    /// <param name="runnerAppSettings">The runner settings instance to validate.</param>
    ///
    /// <returns>The validated <see cref="IRunnerAppSettings"/> instance.</returns>
    ///
    /// <exception cref="InvalidArgumentsException">
    /// Thrown when the <see cref="IRunnerAppSettings.Name"/> property is null or empty.
    /// </exception>
    public static IRunnerAppSettings Validate(this IRunnerAppSettings? runnerAppSettings)
    {
        // The runner-only check applies the same whitespace rule to the name as the full settings
        // check.
        runnerAppSettings.Guard();

        if (string.IsNullOrWhiteSpace(runnerAppSettings.Name))
        {
            throw new InvalidArgumentsException("RunnerAppSettings.Name cannot be null or empty.");
        }

        return runnerAppSettings;
    }
}
