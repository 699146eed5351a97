using System.Collections.Generic;
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Represents a model for drive information regarding workspace storage.
/// This class holds properties related to drive specifications, current data usage, and compatibility, 
/// along with a method to calculate free space percentage.
/// </summary>
public interface IWorkspaceDriveInfo
{
    /// <summary>
    /// Gets the root directory of the drive (e.g., "C:\").
    /// </summary>
    string RootDirectoryFullName { get; }

    /// <summary>
    /// Gets the available free space on the drive in bytes.
    /// </summary>
    long AvailableFreeSpace { get; }

    /// <summary>
    /// Gets the total size of the drive in bytes.
    /// </summary>
    long TotalSize { get; }

    /// <summary>
    /// Gets the workspace data path.
    /// </summary>
    string WorkspaceDataPath { get; }

    /// <summary>
    /// Gets a value indicating whether this drive contains the current data.
    /// </summary>
    bool IsCurrentDataDrive { get; }
    
    /// <summary>
    /// Gets the free space as a percentage of the total size.
    /// </summary>
    byte FreeSpaceAsPercentage { get; }
    
    /// <summary>
    /// Calculates the free space percentage, given the ratio of the available free space to the total size of the drive.
    /// </summary>
    /// <param name="additionalSpace">The space to reserve in bytes (e.g. the required space for an operation).</param>
    /// <returns>The percentage value (0-100).</returns>
    byte CalculateFreeSpacePercentage(long additionalSpace);
    
    /// <summary>
    /// Gets a value indicating whether the drive is suitable for data synchronization.
    /// </summary>
    bool IsSuitableForSync { get; }

    /// <summary>
    /// Gets drive eligibility details.
    /// </summary>
    IReadOnlyList<DriveDetail> ValidationDetails { get; }

    /// <summary>
    /// Gets the total data size in bytes.
    /// </summary>
    long WorkspaceDataSize { get; }
}
