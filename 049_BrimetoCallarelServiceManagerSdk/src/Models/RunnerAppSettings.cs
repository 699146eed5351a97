/*
 * Holds the runner app's name. Guard runs each time Name is read rather than at construction, so
 * the constructor accepts any value.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class RunnerAppSettings : IRunnerAppSettings, IAppMigrationSettings
{
  public RunnerAppSettings(string name)
  {
    _name = name;
  }

  public string Name => _name.Guard();

  string _name;
}
