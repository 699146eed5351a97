/*
 * Wraps a DriveInfo behind ILogicalDriveInfo, passing through its readiness, type, format and
 * sizes, and adds free-space percentages.
 */
using System.IO;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

internal class LogicalDriveInfo : ILogicalDriveInfo
{
  private readonly DriveInfo _driveInfo;

  public LogicalDriveInfo(DriveInfo drive)
  {
    _driveInfo = drive.Guard();
  }

  public string RootDirectoryFullName => _driveInfo.RootDirectory.FullName;

  public bool IsReady => _driveInfo.IsReady;

  public DriveType DriveType => _driveInfo.DriveType;

  public long AvailableFreeSpace => _driveInfo.AvailableFreeSpace;

  public long TotalSize => _driveInfo.TotalSize;

  /// <summary>
  /// The result is a whole percent, truncated by the byte cast: 50 GB free of 200 GB gives 0.25 ×
  /// 100 = 25.
  /// </summary>
  public byte FreeSpaceAsPercentage => (byte)(((double)_driveInfo.AvailableFreeSpace / _driveInfo.TotalSize) * 100);

  public string DriveFormat => _driveInfo.DriveFormat;

  /// <summary>
  /// Uses the same formula after subtracting spaceToReserve from the free space: 50 GB free, 10 GB
  /// reserved and 200 GB total gives 20.
  /// </summary>
  public byte CalculateFreeSpacePercentage(long spaceToReserve) => _driveInfo.AvailableFreeSpace < spaceToReserve ? (byte)0 : (byte)(((double)(_driveInfo.AvailableFreeSpace - spaceToReserve) / _driveInfo.TotalSize) * 100);
}
