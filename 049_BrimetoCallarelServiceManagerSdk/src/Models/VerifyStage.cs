using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

/// <summary>
/// Represents the verification stage of a directory move operation.
/// </summary>
public record VerifyStage : IDirectoryMoveStage
{
    /// <summary>
    /// Gets the name of the current directory move stage.
    /// </summary>
    public string Name => DirectoryMoveStageNames.Verifying;

    /// <summary>
    /// Gets the name of the current directory move stage's unit type.
    /// </summary>
    public string Unit => ProgressUnitTypes.Files;
}
