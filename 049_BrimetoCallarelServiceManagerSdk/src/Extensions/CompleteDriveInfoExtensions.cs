/*
 * Creates a new drive snapshot that keeps a drive's root path, drive type and connection type
 * while replacing its size, free space and readiness. The original instance is not changed.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Extensions;

/// <summary>
/// Extension methods for <see cref="CompleteDriveInfo"/>.
/// </summary>
public static class CompleteDriveInfoExtensions
{
    /// <summary>
    /// Updates the dynamic information of the drive.
    /// </summary>
    /// <param name="drive">The drive whose static information is kept.</param>
    /// <param name="totalSize">The new total size of the drive in bytes.</param>
    /// <param name="availableFreeSpace">The new available free space in bytes.</param>
    /// <param name="isReady">Whether the drive is ready for operations.</param>
    /// <returns>A new <see cref="CompleteDriveInfo"/> instance with updated dynamic info.</returns>
    public static CompleteDriveInfo WithUpdatedDynamicInfo(this CompleteDriveInfo drive, long totalSize, long availableFreeSpace, bool isReady)
    {
        // Values are taken as given with no range checks, so free space larger than the total size
        // passes through unchanged.
        return new CompleteDriveInfo(
            drive.RootDirectoryFullName,
            drive.DriveType,
            drive.ConnectionType,
            totalSize,
            availableFreeSpace,
            isReady);
    }
}
