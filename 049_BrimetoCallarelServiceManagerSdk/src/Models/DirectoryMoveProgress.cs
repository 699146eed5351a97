/*
 * Carries one progress report for a directory move: the stage, an optional message, processed and
 * total counts, and a percentage derived from those counts.
 */
using System;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using static Brimeto.Callarel.Validation.GuardApiExtensions;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class DirectoryMoveProgress
{

  public DirectoryMoveProgress(IDirectoryMoveStage stage, string message, long unitsProcessed, long unitsTotal)
  {
    MoveStage = stage.Guard();
    UnitsProcessed = unitsProcessed;
    UnitsTotal = unitsTotal;
    // A null message becomes an empty string; the counts are stored without any range checks.
    Message = message ?? string.Empty;
  }

  /// <summary>
  /// Used for stage-only reports, such as the start-services report MoveData sends; counts are 0,
  /// so PercentComplete is 0.
  /// </summary>
  public DirectoryMoveProgress(IDirectoryMoveStage stage) : this(stage, string.Empty, 0, 0)
  {
  }

  public DirectoryMoveProgress(IDirectoryMoveStage stage, string message) : this(stage, message, 0, 0)
  {
  }

  public DirectoryMoveProgress(IDirectoryMoveStage stage, long unitsProcessed, long unitsTotal) : this(stage, string.Empty, unitsProcessed, unitsTotal)
  {
  }

  /// <summary>
  /// Specific message describing the current progress
  /// </summary>
  public string Message { get; }

  /// <summary>
  /// Number of items processed so far in the current stage
  /// </summary>
  public long UnitsProcessed { get; }

  /// <summary>
  /// Total number of items to process in the current stage
  /// </summary>
  public long UnitsTotal { get; }

  /// <summary>
  /// Gets the current stage of the directory move operation
  /// </summary>
  public IDirectoryMoveStage MoveStage { get; }

  /// <summary>
  /// Gets the percentage of completion (0-100)
  /// </summary>
  public int PercentComplete
  {
    get
    {
      // Avoids dividing by zero for stage-only reports.
      if (UnitsTotal == 0) return 0;
      // Rounds to the nearest integer using Math.Round's default round-to-even rule and caps the
      // result at 100: 2 of 3 gives 67, 1 of 8 gives 12, and 150 of 100 gives 100.
      return Math.Min(100, (int)Math.Round((double)UnitsProcessed / UnitsTotal * 100));
    }
  }
}
