/*
 * Finds which drives could hold a workspace's data folder and moves the folder to one of them. The
 * listing and current-drive queries split the data path into a root and a relative part, measure
 * the folder's size, and ask the eligibility service about each drive using that size and the
 * disk-space threshold. A move validates the target, stops the services, has the transfer service
 * copy the data, records the new data path and restarts the services. If the transfer fails, the
 * configuration is given the source path again and the services are restarted before the error is
 * rethrown. Other failures are wrapped in ServiceManagerException.
 */
using Microsoft.Extensions.Logging;
using Brimeto.Callarel.ServiceManager.Sdk.Constants;
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ServiceExecutionExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Extensions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using static Brimeto.Callarel.Validation.GuardApiExtensions;
using static Brimeto.Callarel.ServiceManager.Sdk.Extensions.ServiceSettingsValidationExtensions;
using static Brimeto.Callarel.ServiceManager.Sdk.Extensions.IWorkspaceDriveInfoValidationExtensions;

namespace Brimeto.Callarel.ServiceManager.Sdk.Services
{
  /// <summary>
  /// Provides workspace storage operations including drive management, 
  /// space calculations, and workspace data movement between drives.
  /// </summary>
  public class WorkspaceStorageService : IWorkspaceStorageService
  {
    /// <summary>
    /// Performs the directory transfer; MoveData hands it the source and target paths, the settings
    /// service built for the primary settings, the progress sink and the token.
    /// </summary>
    private readonly IDirectoryTransferService _mover;
    private readonly ILogger<IWorkspaceStorageService> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IFileSystemService _fileSystemService;
    private readonly IExecutionService _executionService;
    private readonly IWorkspaceSettingsServiceFactory _settingsServiceFactory;
    private readonly IDriveInfoCache _driveCache;
    private readonly IDriveEligibilityService _driveEligibilityService;

    public WorkspaceStorageService(
        IDirectoryTransferService mover,
        ILogger<WorkspaceStorageService> logger,
        IWorkspaceSettingsServiceFactory settingsServiceFactory,
        IFileSystemService fileSystemService,
        IExecutionService executionService,
        ILoggerFactory loggerFactory,
        IDriveInfoCache driveCache,
        IDriveEligibilityService driveEligibilityService)
    {
      _mover = mover.Guard(nameof(mover));
      _logger = logger.Guard(nameof(logger));
      _settingsServiceFactory = settingsServiceFactory.Guard(nameof(settingsServiceFactory));
      _loggerFactory = loggerFactory.Guard(nameof(loggerFactory));
      _fileSystemService = fileSystemService.Guard(nameof(fileSystemService));
      _executionService = executionService.Guard(nameof(executionService));
      _driveCache = driveCache.Guard(nameof(driveCache));
      _driveEligibilityService = driveEligibilityService.Guard(nameof(driveEligibilityService));
    }

    /// <summary>
    /// Gets all storage drives that can be used for the workspace data.
    /// </summary>
    public async Task<IEnumerable<IWorkspaceDriveInfo>> GetWorkspaceStorageDrivesAsync(IServiceSettings serviceSettings)
    {
      serviceSettings.Validate();

      var path = serviceSettings.PrimaryAppSettings.DataPath;
      var rootPath = _fileSystemService.GetPathRoot(path);
      // Relative part of the data path below its root: if GetPathRoot returns D:\ for
      // D:\Callarel\Data, this is Callarel\Data. TrimStart also strips a leading separator left by
      // a root such as D:, so both forms give the same value, and every returned drive gets this
      // same relative part.
      var relativePath = path.Substring(rootPath.Length).TrimStart('\\', '/');

      // Walks the whole data tree on a thread-pool thread; a missing folder or any read error
      // yields 0 rather than an exception, so drives may then be judged against a size of zero.
      var requiredSpace = await Task.Run(() => CalculateDirectorySize(serviceSettings.PrimaryAppSettings.DataPath));
      string currentDriveRoot = GetCurrentDrive(serviceSettings).RootDirectoryFullName;

      _logger.LogInformation("Current drive: {CurrentDrive}, Required space: {RequiredSpace} bytes",
          currentDriveRoot, requiredSpace);

      var completeDrives = await _driveCache.GetDrivesAsync();
      // Eligibility is checked for all drives concurrently, and Task.WhenAll keeps the results in
      // the same order as the cached drive list.
      var result = await Task.WhenAll(completeDrives.Select(async completeDrive =>
      {
        var eligibilityDetails = await Task.Run(() =>
              _driveEligibilityService.DetermineEligibility(
                  completeDrive,
                  requiredSpace,
                  DiskSpaceConstants.DiskSpaceThresholdPercentage
              ));

        // Determine if this is the current drive
        bool isCurrentDrive = completeDrive.RootDirectoryFullName == currentDriveRoot;

        // If this is the current drive, ensure CurrentDrive is in the EligibilityDetails list
        if (isCurrentDrive && !eligibilityDetails.Contains(DriveDetail.CurrentDrive))
        {
          // Copies into a new list so the collection returned by the eligibility service is never
          // modified.
          var updatedDetails = eligibilityDetails.ToList();
          updatedDetails.Add(DriveDetail.CurrentDrive);
          eligibilityDetails = updatedDetails;
        }

        return new WorkspaceDriveInfo(
            completeDrive,
            relativePath,
            isCurrentDrive,
            _fileSystemService,
            requiredSpace,
            eligibilityDetails);
      }));

      return result;
    }

    /// <summary>
    /// Gets information about the drive where the workspace is currently stored.
    /// </summary>
    public IWorkspaceDriveInfo GetCurrentDataDrive(IServiceSettings serviceSettings)
    {
      serviceSettings.Validate();

      var currentDrive = GetCurrentDrive(serviceSettings);

      var path = serviceSettings.PrimaryAppSettings.DataPath;
      var rootPath = _fileSystemService.GetPathRoot(path);
      var relativePath = path.Substring(rootPath.Length).TrimStart('\\', '/');

      // Sizes are read only when the drive is ready and are 0 otherwise, which keeps
      // CompleteDriveInfo's non-negative and free-not-above-total checks satisfied; the connection
      // type is always Unknown here.
      var completeDriveInfo = new CompleteDriveInfo(
          currentDrive.RootDirectoryFullName,
          currentDrive.DriveType,
          DriveConnectionType.Unknown,
          currentDrive.IsReady ? currentDrive.TotalSize : 0,
          currentDrive.IsReady ? currentDrive.AvailableFreeSpace : 0,
          currentDrive.IsReady);

      // Unlike the listing method, this measures the folder synchronously on the calling thread.
      var requiredSpace = CalculateDirectorySize(serviceSettings.PrimaryAppSettings.DataPath);
      var eligibilityDetails = _driveEligibilityService.DetermineEligibility(
          completeDriveInfo,
          requiredSpace,
          DiskSpaceConstants.DiskSpaceThresholdPercentage).ToList();

      eligibilityDetails.Add(DriveDetail.CurrentDrive);

      return new WorkspaceDriveInfo(
          completeDriveInfo,
          relativePath,
          true,
          _fileSystemService,
          requiredSpace,
          eligibilityDetails);
    }

    /// <summary>
    /// Validates if a workspace can be moved to a specified destination.
    /// </summary>
    public void ValidateDestinationPath(IServiceSettings serviceSettings, IWorkspaceDriveInfo destinationDrive)
    {
      serviceSettings.Validate();
      destinationDrive.ValidateForMove();

      // Roots are compared ignoring case, so D:\Data and d:\Other are rejected as being on the
      // same drive.
      if (AreSameDrives(serviceSettings.PrimaryAppSettings.DataPath, destinationDrive.WorkspaceDataPath))
      {
        throw new IdenticalSourceAndDestinationDataPathsException("Source and destination must be on different drives.");
      }

      // Example: source D:\Callarel\Data with destination E:\Callarel\Data passes this check,
      // while E:\Callarel\Other fails it.
      if (!PathsHaveSameStructure(serviceSettings.PrimaryAppSettings.DataPath, destinationDrive.WorkspaceDataPath))
      {
        throw new InvalidDestinationDataPathException(
            $"Destination path structure must be identical to the source path structure except for the drive. " +
            $"Source: {serviceSettings.PrimaryAppSettings.DataPath}, " +
            $"Destination: {destinationDrive.WorkspaceDataPath}");
      }
    }

    /// <summary>
    /// Moves workspace data to another drive with progress reporting.
    /// </summary>
    public async Task<IEnumerable<MoveWarning>> MoveData(
        IServiceSettings serviceSettings,
        IWorkspaceDriveInfo targetDrive,
        IProgress<DirectoryMoveProgress>? progress,
        CancellationToken cancellationToken)
    {
      serviceSettings.Validate();
      targetDrive.ValidateForMove();

      // Throws before any service is stopped, so a rejected target leaves the services untouched.
      ValidateDestinationPath(serviceSettings, targetDrive);

      // The same settings service is given to the transfer and is used again in the rollback to
      // rewrite the configuration file.
      var workspaceSettingsService = _settingsServiceFactory.Create(serviceSettings.PrimaryAppSettings);

      try
      {
        await _executionService.StopServicesAsync(serviceSettings, cancellationToken);
        // Checked after stopping so that a cancellation during the stop never begins the transfer;
        // the outer OperationCanceledException handler then makes sure the services are running
        // again.
        cancellationToken.ThrowIfCancellationRequested();

        IEnumerable<MoveWarning> moveWarnings;
        try
        {
          moveWarnings = await _mover.MoveDirectory(
              serviceSettings.PrimaryAppSettings.DataPath,
              targetDrive.WorkspaceDataPath,
              workspaceSettingsService,
              progress,
              cancellationToken);
        }
        catch (Exception moveEx)
        {
          _logger.LogError(moveEx,
              "Failed to move directory from {Source} to {Destination}.",
              serviceSettings.PrimaryAppSettings.DataPath,
              targetDrive.WorkspaceDataPath);

          // Rollback uses CancellationToken.None because the caller's token may already be
          // cancelled and would abort the restart. The configuration file gets the original data
          // path first, then the services are started and confirmed running.
          try
          {
            await workspaceSettingsService.UpdateConfigurationFileAsync(serviceSettings.PrimaryAppSettings.DataPath);
            await _executionService.StartServicesAsync(serviceSettings, CancellationToken.None);
            await _executionService.EnsureServicesRunningAsync(serviceSettings, CancellationToken.None);
          }
          catch (Exception rollbackEx)
          {
            _logger.LogError(rollbackEx, "Failed to rollback data move operation.");
            var rollbackResult = new ServiceExecutionResult(
                ErrorCodes.UnexpectedError,
                "Critical failure: Unable to restart services during rollback operation.",
                null);
            // Both the transfer error and the rollback error are kept in the AggregateException,
            // with the transfer error first.
            throw new ServiceOperationFailedException(
                "CRITICAL FAILURE: Unable to restart services during rollback operation. " +
                "The data move failed and services could not be restarted. Application is in an inconsistent state.",
                rollbackResult,
                new AggregateException(moveEx, rollbackEx));
          }

          // After a successful rollback the original transfer exception is rethrown unchanged, so
          // a cancellation raised during the transfer reaches the OperationCanceledException
          // handler below, which calls EnsureServicesRunningAsync a second time.
          throw;
        }

        // Reached only after the transfer returned without throwing, so the settings never point
        // at a target whose transfer failed.
        await serviceSettings.UpdateDataPathAsync(targetDrive.WorkspaceDataPath);

        progress?.Report(new DirectoryMoveProgress(new StartServicesStage()));
        try
        {
          // Any failure here becomes a ServiceOperationFailedException, because the data path has
          // already been switched and no rollback is attempted. The restart uses
          // CancellationToken.None, as the rollback does, so a late cancellation cannot leave the
          // services stopped.
          await _executionService.StartServicesAsync(serviceSettings, CancellationToken.None);
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, "Failed to restart services after successful data move.");
          var restartResult = new ServiceExecutionResult(
              ErrorCodes.UnexpectedError,
              "Critical failure: Unable to restart services after successful data migration.",
              null);
          throw new ServiceOperationFailedException(
              "CRITICAL FAILURE: Unable to restart services after successful data migration. " +
              "Data has been moved but services cannot be started. Application is in an inconsistent state.",
              restartResult,
              ex);
        }

        return moveWarnings;
      }
      catch (OperationCanceledException)
      {
        // Cancellation is rethrown as is and never wrapped, after the services are restarted if
        // needed with a token that cannot be cancelled.
        _logger.LogInformation("Operation was cancelled.");
        await _executionService.EnsureServicesRunningAsync(serviceSettings, CancellationToken.None);
        throw;
      }
      catch (Exception ex) when (ex is not ServiceManagerException)
      {
        // The filter lets exceptions of type ServiceManagerException pass through unwrapped;
        // everything else is logged and wrapped, with its message appended to a fixed prefix.
        _logger.LogError(ex, "Unhandled exception during data move operation.");
        throw new ServiceManagerException("Unhandled exception during data move operation: " + ex.Message, ex);
      }
    }

    /// <summary>
    /// Creates a new ServiceSettings instance with the specified primary app settings.
    /// </summary>
    public IServiceSettings CreateServiceSettings(IPrimaryAppSettings primaryAppSettings, IRunnerAppSettings runnerAppSettings)
    {
      primaryAppSettings.Guard();
      runnerAppSettings.Guard();

      // The new settings get their own settings service from the factory for the given primary
      // settings, plus a logger from the shared logger factory.
      return new ServiceSettings(
        primaryAppSettings,
        runnerAppSettings,
        _settingsServiceFactory.Create(primaryAppSettings), _loggerFactory.CreateLogger<ServiceSettings>());

    }

    private long CalculateDirectorySize(string directoryPath)
    {
      if (!_fileSystemService.DirectoryExists(directoryPath))
      {
        _logger.LogInformation("Directory does not exist: {DirectoryPath}", directoryPath);
        return 0;
      }

      try
      {
        // Sums the lengths of all files in every subdirectory. The long Sum is checked, so an
        // overflow lands in the catch and gives 0, just as an unreadable folder does.
        return _fileSystemService.GetFiles(directoryPath, "*", SearchOption.AllDirectories)
                .Sum(_fileSystemService.GetFileLength);
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error calculating directory size for {DirectoryPath}", directoryPath);
        return 0;
      }
    }

    private ILogicalDriveInfo GetCurrentDrive(IServiceSettings serviceSettings)
    {
      var allDrives = _fileSystemService.GetLogicalDrives();

      // Separate throws distinguish an empty drive list from a data path that matches none of the
      // drives.
      if (!allDrives.Any())
      {
        _logger.LogError("No drives found when determining current drive.");
        throw new CurrentDriveNotFoundException("No drives found when determining current drive.");
      }

      // Picks the first drive whose root is a case-insensitive prefix of the data path and skips
      // drives with no root; for D:\Callarel\Data, a drive rooted at D:\ or d:\ matches.
      var currentDrive = allDrives.FirstOrDefault(d =>
          d.RootDirectoryFullName is not null &&
          serviceSettings.PrimaryAppSettings.DataPath.StartsWith(d.RootDirectoryFullName, StringComparison.OrdinalIgnoreCase));

      if (currentDrive == null)
      {
        _logger.LogError("Data path doesn't match any available drive: {DataPath}",
            serviceSettings.PrimaryAppSettings.DataPath);
        throw new CurrentDriveNotFoundException();
      }

      return currentDrive;
    }

    private bool PathsHaveSameStructure(string sourcePath, string destPath)
    {
      // Normalize paths by removing trailing slashes
      sourcePath = sourcePath.TrimEnd('\\', '/');
      destPath = destPath.TrimEnd('\\', '/');

      // Get root paths (drive letters)
      var sourceRoot = _fileSystemService.GetPathRoot(sourcePath);
      var destRoot = _fileSystemService.GetPathRoot(destPath);

      // If either path is exactly a root path, handle specially
      if (sourcePath.Equals(sourceRoot.TrimEnd('\\', '/')) || destPath.Equals(destRoot.TrimEnd('\\', '/')))
      {
        // When either side reduces to just its root, the result is true only if both do, so a root
        // source can match a root destination but never E:\Data.
        return sourcePath.Equals(sourceRoot.TrimEnd('\\', '/')) && destPath.Equals(destRoot.TrimEnd('\\', '/'));
      }

      // Extract path structure without drive letters
      string sourceStructure = sourcePath.Substring(sourceRoot.Length);
      string destStructure = destPath.Substring(destRoot.Length);

      // Compare ignoring case since Windows is case-insensitive
      return string.Equals(sourceStructure, destStructure, StringComparison.OrdinalIgnoreCase);
    }

    private bool AreSameDrives(string path1, string path2)
    {
      string drive1 = _fileSystemService.GetPathRoot(path1);
      string drive2 = _fileSystemService.GetPathRoot(path2);
      // Case-insensitive, so C:\ and c:\ count as the same drive.
      return string.Equals(drive1, drive2, StringComparison.OrdinalIgnoreCase);
    }

  }
}
