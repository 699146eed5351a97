/*
 * Marks the starting-services step of a directory move, named by a shared constant, with no
 * progress unit.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public record StartServicesStage : IDirectoryMoveStage
{
  public string Name => DirectoryMoveStageNames.StartingServices;
  public string Unit => null;
}
