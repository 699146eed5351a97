/*
 * Settings of the main application: its name, its current data path and the path of its settings
 * file.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IPrimaryAppSettings : IAppMigrationSettings
{
    string DataPath { get; }

    string SettingsConfigPath { get; }
}
