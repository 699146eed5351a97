/*
 * Holds the main app's data folder, settings config path and name, each run through Guard at
 * construction and exposed read-only. Pointing at a different data folder means building a new
 * instance, which is how ServiceSettings changes the path.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class PrimaryAppSettings : IPrimaryAppSettings, IAppMigrationSettings
{
  public PrimaryAppSettings(string dataPath,
                            string settingsConfigPath,
                            string name)
  {
    _dataPath = dataPath.Guard();
    _settingsConfigPath = settingsConfigPath.Guard();
    _name = name.Guard();
  }

  public string DataPath => _dataPath;

  public string SettingsConfigPath => _settingsConfigPath;

  public string Name => _name;

  private readonly string _dataPath;
  private readonly string _settingsConfigPath;
  private readonly string _name;
}
