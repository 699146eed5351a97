/*
 * Marks the initializing step of a directory move, with a stage name and no progress unit.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public record InitializingStage : IDirectoryMoveStage
{
  public string Name => DirectoryMoveStageNames.Initializing;
  public string Unit => null;
}
