using System.IO;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Defines metadata information about a logical drive.
/// 
/// Includes information such as the root directory, drive readiness, type (e.g. fixed, removable), file system format,
/// as well as storage capacity metrics (total size and available free space). This is a useful abstraction for querying
/// drive status and making decisions based on storage availability.
/// </summary>
public interface ILogicalDriveInfo
{
    /// <summary>
    /// Gets the full path of the root directory of the logical drive.
    /// </summary>
    string RootDirectoryFullName { get; }

    /// <summary>
    /// Gets a value indicating whether the drive is ready for an operation.
    /// </summary>
    bool IsReady { get; }

    /// <summary>
    /// Gets the type of drive (e.g. Fixed, Network, Removable, etc.).
    /// </summary>
    DriveType DriveType { get; }

    /// <summary>
    /// Gets the name of the file system used on the drive (e.g. NTFS or FAT32).
    /// </summary>
    string DriveFormat { get; }

    /// <summary>
    /// Gets the amount of available free space on the drive, in bytes.
    /// </summary>
    long AvailableFreeSpace { get; }

    /// <summary>
    /// Gets the total capacity of the drive, in bytes.
    /// </summary>
    long TotalSize { get; }

    /// <summary>
    /// Gets the current free space percentage of the drive.
    /// </summary>
    byte FreeSpaceAsPercentage { get; }

    /// <summary>
    /// Calculates the free space percentage, given the ratio of the available free space to the total size of the drive.
    /// </summary>
    /// <param name="spaceToReserve">The space to reserve in bytes (e.g. the required space for an operation).</param>
    /// <returns>The percentage value (0-100).</returns>
    byte CalculateFreeSpacePercentage(long spaceToReserve);
}
