/*
 * Bundles the primary application's settings with the runner app's settings, and through
 * IRefreshableSettings lets the data path be updated and reloaded. RunnerAppSettings may be null,
 * so callers must check it before use.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IServiceSettings : IRefreshableSettings
{
    /// <summary>
    /// Gets the settings of the primary application that is associated with this service configuration.
    /// This must be initialized as part of the service configuration process, typically using an injected implementation
    /// of <see cref="IPrimaryAppSettings"/>.
    /// </summary>
    IPrimaryAppSettings PrimaryAppSettings { get; }

    /// <summary>
    /// Gets the settings for the dependent service. Can be null if no dependent settings are defined.
    /// </summary>
    IRunnerAppSettings RunnerAppSettings { get; }
}
