/*
 * Settings contract of the runner app, which the service manager stops and starts beside the primary app.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IRunnerAppSettings : IAppMigrationSettings
{
}
