/*
 * Base settings contract that holds only an application name; IPrimaryAppSettings extends it.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Represents the basic settings required for an application during migration.
/// Covers application name.
/// </summary>
public interface IAppMigrationSettings
{
    string Name { get; }
}
