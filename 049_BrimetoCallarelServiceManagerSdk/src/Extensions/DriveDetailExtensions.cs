/*
 * Sorts drive validation details into those that block syncing to a drive and those that are only
 * informational.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

namespace Brimeto.Callarel.ServiceManager.Sdk.Extensions;

/// <summary>
/// Extension methods for <see cref="DriveDetail"/> enum.
/// </summary>
public static class DriveDetailExtensions
{
    /// <summary>
    /// Determines whether this validation detail blocks synchronization.
    /// </summary>
    /// <param name="detail">The validation detail to check.</param>
    /// <returns>True if the detail indicates a blocking issue; otherwise, false.</returns>
    public static bool IsBlockingForSync(this DriveDetail detail)
    {
        // Six details block syncing; any other value falls to the default arm and does not block.
        return detail switch
        {
            DriveDetail.DriveNotReady => true,
            DriveDetail.NetworkDrive => true,
            DriveDetail.InsufficientSpace => true,
            DriveDetail.NoWritePermission => true,
            DriveDetail.OpticalDrive => true,
            DriveDetail.UnknownConnectionType => true,
            _ => false
        };
    }
}
