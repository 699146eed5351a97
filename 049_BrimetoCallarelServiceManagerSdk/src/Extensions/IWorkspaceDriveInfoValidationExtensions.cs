/*
 * Checks a workspace drive before it is used as a move target. The basic check requires the drive
 * object and its computed data path. The move check also requires that the drive is not the
 * current data location and that no validation detail blocks syncing, and it throws a typed
 * validation exception for each failure.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Extensions;

internal static class IWorkspaceDriveInfoValidationExtensions
{
    /// <summary>
    /// Validates that an <see cref="IWorkspaceDriveInfo"/> object and its workspace data path are present.
    /// </summary>
    ///
    /// <param name="workspaceDriveInfo">The drive information to validate. Cannot be null.</param>
    ///
    /// <returns>The validated <see cref="IWorkspaceDriveInfo"/> instance.</returns>
    public static IWorkspaceDriveInfo Validate(this IWorkspaceDriveInfo workspaceDriveInfo)
    {
        workspaceDriveInfo.Guard();
        // WorkspaceDataPath is computed on access, so this combines the root and relative path
        // again on every call.
        workspaceDriveInfo.WorkspaceDataPath.Guard();
        return workspaceDriveInfo;
    }

    /// <summary>
    /// Validates that a drive is suitable for synchronization operations.
    /// </summary>
    /// <param name="workspaceDriveInfo">The workspace drive information to validate.</param>
    /// <returns>The validated drive info instance.</returns>
    /// <exception cref="IdenticalSourceAndDestinationDataPathsException">
    /// Thrown when the drive is already hosting the workspace data.
    /// </exception>
    /// <exception cref="DriveUnsuitableForSyncingException">
    /// Thrown when the drive is not suitable for synchronization.
    /// </exception>
    public static IWorkspaceDriveInfo ValidateForMove(this IWorkspaceDriveInfo workspaceDriveInfo)
    {
        // The basic checks run first, so a missing drive or path fails in the guard before any
        // move-specific check.
        workspaceDriveInfo.Validate();

        if (workspaceDriveInfo.IsCurrentDataDrive)
        {
            throw new IdenticalSourceAndDestinationDataPathsException(
                "Cannot move data to the drive where it's already located.");
        }

        if (!workspaceDriveInfo.IsSuitableForSync)
        {
            // The message lists every recorded detail, blocking or not, as enum names joined by
            // commas, for example NetworkDrive, InsufficientSpace.
            throw new DriveUnsuitableForSyncingException(
                $"Drive is not suitable for synchronization. Details: {string.Join(", ", workspaceDriveInfo.ValidationDetails)}");
        }

        return workspaceDriveInfo;
    }
}
