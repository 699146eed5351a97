/*
 * Marks the configuration-update step of a directory move, named by a shared constant, with no
 * progress unit.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public record UpdateConfigurationSettingsStage : IDirectoryMoveStage
{
  public string Name => DirectoryMoveStageNames.UpdatingConfiguration;
  public string Unit => null;
}
