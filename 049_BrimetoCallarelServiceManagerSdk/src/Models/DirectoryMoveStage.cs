/*
 * Names the stages of a directory move as fixed strings and defines stage records that expose one
 * of those names plus an optional progress unit, which DirectoryMoveProgress carries to progress
 * listeners.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

/// <summary>
/// Contains string constants for directory move stage names
/// </summary>
public static class DirectoryMoveStageNames
{
  public static string Initializing => "Initializing";

  public static string Copying => "Copying";

  public static string Verifying => "Verifying";

  public static string UpdatingConfiguration => "UpdatingConfiguration";

  public static string DeletingSource => "DeletingSource";

  public static string StartingServices => "StartingServices";

  /// <summary>
  /// Stage indicating services are being stopped before moving data
  /// </summary>
  public static string StoppingService => "StoppingService";

  /// <summary>
  /// Stage indicating the move operation has been completed
  /// </summary>
  public static string Completed => "Completed";
}

/// <summary>
/// Declares no fields, so record equality makes any two instances equal; this stage reports no
/// unit.
/// </summary>
public record DeleteSourceStage : IDirectoryMoveStage
{
  public string Name => DirectoryMoveStageNames.DeletingSource;
  public string? Unit => null;
}

public record CompletedStage : IDirectoryMoveStage
{
  public string Name => DirectoryMoveStageNames.Completed;
  public string? Unit => null;
}

public record CopyStage : IDirectoryMoveStage
{
  public string Name => DirectoryMoveStageNames.Copying;
  /// <summary>
  /// Copying is the only stage here whose progress is counted in ProgressUnitTypes.Bytes.
  /// </summary>
  public string? Unit => ProgressUnitTypes.Bytes;
}
