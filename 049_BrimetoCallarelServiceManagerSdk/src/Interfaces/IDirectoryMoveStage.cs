/*
 * Describes one stage of a directory move by a name and a unit string.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IDirectoryMoveStage
{
    string Name { get; }
    string Unit { get; }
}
