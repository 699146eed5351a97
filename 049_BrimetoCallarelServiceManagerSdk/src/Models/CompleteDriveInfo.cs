/*
 * Holds an immutable snapshot of a drive's root, type, connection type, sizes and readiness, and
 * rejects inconsistent sizes when it is built.
 */
using System.IO;
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

using static Brimeto.Callarel.Validation.GuardApiExtensions;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

/// <summary>
/// Represents complete information about a physical drive
/// </summary>
public class CompleteDriveInfo : ICompleteDriveInfo
{
  public string RootDirectoryFullName { get; }
  public DriveType DriveType { get; }
  public DriveConnectionType ConnectionType { get; }
  public long TotalSize { get; }
  public long AvailableFreeSpace { get; }
  public bool IsReady { get; }

  public CompleteDriveInfo(
      string rootDirectoryFullName,
      DriveType driveType,
      DriveConnectionType connectionType,
      long totalSize,
      long availableFreeSpace,
      bool isReady = true)
  {
    RootDirectoryFullName = rootDirectoryFullName.Guard();
    DriveType = driveType;
    ConnectionType = connectionType;
    // Readiness is stored as given and is not checked against the sizes.
    IsReady = isReady;

    // The checks run in order: each size must be non-negative, then free space may not exceed the
    // total. A totalSize of 100 with an availableFreeSpace of 150 throws ArgumentException, while
    // 0 and 0, as used for unready drives, passes.
    if (totalSize < 0)
      throw new ArgumentOutOfRangeException(nameof(totalSize), "Total size cannot be negative");

    if (availableFreeSpace < 0)
      throw new ArgumentOutOfRangeException(nameof(availableFreeSpace), "Available space cannot be negative");

    if (availableFreeSpace > totalSize)
      throw new ArgumentException("Available space cannot exceed total size");

    TotalSize = totalSize;
    AvailableFreeSpace = availableFreeSpace;
  }

}
