/*
 * Coordinates moving workspace data between drives. It lists candidate drives with their
 * eligibility, finds the drive that holds the current data, validates a chosen destination, and
 * then moves the data with progress and cancellation. Every step takes an IServiceSettings, which
 * CreateServiceSettings builds from the primary settings and the optional runner settings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// This service is used to move workspace data from one drive to another.
/// </summary>
public interface IWorkspaceStorageService
{
    /// <summary>
    /// Gets the eligible and non-eligible storage drives, asynchronously.
    /// Ineligible drives are those systematically inapplicable for workspace data storage.
    /// </summary>
    Task<IEnumerable<IWorkspaceDriveInfo>> GetWorkspaceStorageDrivesAsync(IServiceSettings serviceSettings);

    /// <summary>
    /// Gets the current data drive.
    /// </summary>
    IWorkspaceDriveInfo GetCurrentDataDrive(IServiceSettings serviceSettings);

    /// <summary>
    /// Validates the destination space and path before moving workspace data.
    /// </summary>
    void ValidateDestinationPath(IServiceSettings serviceSettings, IWorkspaceDriveInfo destinationDrive);

    /// <summary>
    /// Moves workspace data from one drive to another, asynchronously.
    /// </summary>
    Task<IEnumerable<MoveWarning>> MoveData(IServiceSettings serviceSettings, IWorkspaceDriveInfo targetDrive, IProgress<DirectoryMoveProgress> progress, CancellationToken cancellationToken);

    /// <summary>
    /// runnerAppSettings may be null, which matches IServiceSettings, where RunnerAppSettings can
    /// be null.
    /// </summary>
    IServiceSettings CreateServiceSettings(IPrimaryAppSettings primaryAppSettings, IRunnerAppSettings? runnerAppSettings);
}
