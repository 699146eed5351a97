/*
 * Marks the step that stops the service during a directory move, named by a shared constant, with
 * no progress unit.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public record StopServicesStage : IDirectoryMoveStage
{
  public string Name => DirectoryMoveStageNames.StoppingService;
  public string Unit => null;
}
