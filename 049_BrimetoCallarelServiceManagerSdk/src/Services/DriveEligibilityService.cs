/*
 * Builds a list of DriveDetail entries for one drive. A drive that is not ready yields only
 * DriveNotReady. Otherwise the list collects connection and type traits, an optional free-space
 * check, and a write test that creates and deletes a uniquely named folder on the drive root. All
 * checks read the passed drive info except the write test, which goes through the file-system
 * service and is also reached directly by HasWritePermission. Any unexpected failure collapses the
 * result to a single Undetermined entry, so an empty list only means a ready drive with no
 * findings.
 */
using Microsoft.Extensions.Logging;
using System.IO;
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;
using Brimeto.Callarel.ServiceManager.Sdk.Extensions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Services;

/// <summary>
/// Service for determining drive eligibility for backup operations.
/// </summary>
public class DriveEligibilityService : IDriveEligibilityService
{
  private readonly IFileSystemService _fileSystemService;
  private readonly ILogger<DriveEligibilityService>? _logger;
  /// <summary>
  /// Percentage of the total size that must still be free after the planned backup; it is the
  /// default for DetermineEligibility.
  /// </summary>
  private const float DefaultMinimumFreeSpacePercentage = 10f;

  /// <summary>
  /// Initializes a new instance of the <see cref="DriveEligibilityService"/> class.
  /// </summary>
  /// <param name="fileSystemService">The file system service.</param>
  /// <param name="logger">Optional logger for diagnostics.</param>
  public DriveEligibilityService(
      IFileSystemService fileSystemService,
      ILogger<DriveEligibilityService>? logger = null)
  {
    _fileSystemService = fileSystemService.Guard();
    _logger = logger;
  }

  /// <summary>
  /// Determines if a drive is eligible for backup operations and identifies characteristics.
  /// </summary>
  /// <param name="driveInfo">The drive information to evaluate.</param>
  /// <param name="requiredSpace">Minimum free space required in bytes (default: 0).</param>
  /// <param name="minimumFreeSpacePercentage">Minimum free space percentage (default: 10%).</param>
  /// <returns>List of criteria and characteristics about the drive.</returns>
  public IReadOnlyList<DriveDetail> DetermineEligibility(
      ICompleteDriveInfo driveInfo,
      long requiredSpace = 0,
      float minimumFreeSpacePercentage = DefaultMinimumFreeSpacePercentage)
  {
    driveInfo.Guard();

    // Everything below is wrapped so that no exception from the evaluation reaches the caller; a
    // log entry and the Undetermined result take its place.
    try
    {
      _logger?.LogDebug("Evaluating drive '{Drive}' - Type: {DriveType}, Connection: {ConnectionType}, Ready: {IsReady}",
          driveInfo.RootDirectoryFullName, driveInfo.DriveType, driveInfo.ConnectionType, driveInfo.IsReady);

      var validationDetails = new List<DriveDetail>();

      // 1. Check for critical blocking conditions first (if any fail, return immediately)
      var criticalIssue = CheckCriticalBlockingConditions(driveInfo);
      // Readiness is checked first so that a drive that is not ready is reported alone and no
      // space calculation or write test is attempted on it.
      if (criticalIssue.HasValue)
      {
        _logger?.LogInformation("Drive '{Drive}' has critical issue: {Detail}",
            driveInfo.RootDirectoryFullName, criticalIssue.Value);
        // A one-element array is returned instead of the working list, so callers see only the
        // blocking detail.
        return new[] { criticalIssue.Value };
      }

      // 2. Identify drive characteristics and connection types
      IdentifyDriveCharacteristics(driveInfo, validationDetails);

      // 3. Check operational requirements (space, permissions) - for reference only
      //    These are calculated and logged but NOT used to exclude drives from the list
      CheckOperationalRequirements(driveInfo, requiredSpace, minimumFreeSpacePercentage, validationDetails);

      // 4. Log drive details
      LogEvaluationResult(driveInfo, validationDetails);

      // Entries keep the order of the checks: traits first, then InsufficientSpace, then
      // NoWritePermission.
      return validationDetails;
    }
    catch (Exception ex)
    {
      _logger?.LogError(ex, "Unexpected error while determining eligibility for drive '{Drive}'",
          driveInfo.RootDirectoryFullName);
      // Any failure discards the details already gathered and replaces them with this single
      // entry.
      return new[] { DriveDetail.Undetermined };
    }
  }

  /// <summary>
  /// Checks if a drive has write permissions by attempting a comprehensive write test.
  /// </summary>
  /// <param name="driveRootPath">The root path of the drive.</param>
  /// <returns>True if write permissions are available, false otherwise.</returns>
  public bool HasWritePermission(string driveRootPath)
  {
    // Runs the same create, write and delete test used during evaluation, so every call touches
    // the disk, and failures inside the test come back as false rather than as exceptions.
    return CanWriteToPath(driveRootPath);
  }

  /// <summary>
  /// Readiness is the only condition that stops evaluation; null means the remaining checks may
  /// run.
  /// </summary>
  private DriveDetail? CheckCriticalBlockingConditions(ICompleteDriveInfo driveInfo)
  {
    if (!driveInfo.IsReady)
      return DriveDetail.DriveNotReady;

    return null; // No critical issues
  }

  /// <summary>
  /// Traits are added independently, so one drive can collect several; a USB removable stick yields
  /// ExternalDrive, RemovableDrive and UsbConnection.
  /// </summary>
  private void IdentifyDriveCharacteristics(ICompleteDriveInfo driveInfo, List<DriveDetail> details)
  {
    // Check if drive is external
    bool isExternal = IsExternalDrive(driveInfo);
    if (isExternal)
    {
      _logger?.LogInformation("Drive '{Drive}' identified as external", driveInfo.RootDirectoryFullName);
      details.Add(DriveDetail.ExternalDrive);
    }

    // Add drive type information
    switch (driveInfo.DriveType)
    {
      // Fixed, RAM and other drive types add no entry here.
      case DriveType.CDRom:
        _logger?.LogInformation("Drive '{Drive}' is optical drive", driveInfo.RootDirectoryFullName);
        details.Add(DriveDetail.OpticalDrive);
        break;
      case DriveType.Network:
        _logger?.LogInformation("Drive '{Drive}' is network drive", driveInfo.RootDirectoryFullName);
        details.Add(DriveDetail.NetworkDrive);
        break;
      case DriveType.Removable:
        _logger?.LogInformation("Drive '{Drive}' is removable drive", driveInfo.RootDirectoryFullName);
        details.Add(DriveDetail.RemovableDrive);
        break;
    }

    // Add connection type information
    switch (driveInfo.ConnectionType)
    {
      // Connection types not listed here add no entry of their own; an External connection shows
      // up only through ExternalDrive above.
      case DriveConnectionType.USB:
        _logger?.LogInformation("Drive '{Drive}' has USB connection", driveInfo.RootDirectoryFullName);
        details.Add(DriveDetail.UsbConnection);
        break;
      case DriveConnectionType.Virtual:
        _logger?.LogInformation("Drive '{Drive}' is virtual drive", driveInfo.RootDirectoryFullName);
        details.Add(DriveDetail.VirtualDrive);
        break;
      // An unknown connection yields both this entry and ExternalDrive, because IsExternalDrive
      // treats unknown as external.
      case DriveConnectionType.Unknown:
        _logger?.LogInformation("Drive '{Drive}' has unknown connection type", driveInfo.RootDirectoryFullName);
        details.Add(DriveDetail.UnknownConnectionType);
        break;
    }
  }

  private void CheckOperationalRequirements(ICompleteDriveInfo driveInfo, long requiredSpace, float minimumFreeSpacePercentage, List<DriveDetail> details)
  {
    // Check space requirements (only if specific space is required)
    if (requiredSpace > 0)
    {
      // With the default requiredSpace of 0 the space check is skipped entirely, so
      // InsufficientSpace can only appear when a backup size is given.
      CheckSpaceRequirements(driveInfo, requiredSpace, minimumFreeSpacePercentage, details);
    }

    // Check write permissions (comprehensive test, no fallback)
    if (!CanWriteToPath(driveInfo.RootDirectoryFullName))
    {
      // The write test runs on every evaluation of a ready drive, whatever the space result, and
      // each run creates and removes a folder on the drive root.
      _logger?.LogInformation("Drive '{Drive}' lacks write permissions", driveInfo.RootDirectoryFullName);
      details.Add(DriveDetail.NoWritePermission);
    }
  }

  private void LogEvaluationResult(ICompleteDriveInfo driveInfo, List<DriveDetail> validationDetails)
  {
    var criteriaCount = validationDetails.Count;
    if (criteriaCount == 0)
    {
      _logger?.LogInformation("Drive '{Drive}' has no validation issues", driveInfo.RootDirectoryFullName);
    }
    else
    {
      // Entries are split by IsBlockingForSync only for this log message; the returned list is
      // left unchanged.
      var blockingIssues = validationDetails.Where(d => d.IsBlockingForSync()).ToList();
      var informationalItems = validationDetails.Where(d => !d.IsBlockingForSync()).ToList();

      _logger?.LogInformation("Drive '{Drive}' evaluation complete. Blocking issues: {BlockingCount} [{BlockingDetails}], Informational: {InfoCount} [{InfoDetails}]",
          driveInfo.RootDirectoryFullName,
          blockingIssues.Count,
          string.Join(", ", blockingIssues.Select(d => d.ToString())),
          informationalItems.Count,
          string.Join(", ", informationalItems.Select(d => d.ToString())));
    }
  }

  /// <summary>
  /// Checks run in order and stop at the first match: a USB or External connection, then a
  /// Removable or CDRom type, then an Unknown connection. A Fixed or Network drive whose connection
  /// is none of these returns false.
  /// </summary>
  private bool IsExternalDrive(ICompleteDriveInfo driveInfo)
  {
    // Check connection type first (most reliable)
    if (driveInfo.ConnectionType == DriveConnectionType.USB ||
        driveInfo.ConnectionType == DriveConnectionType.External)
    {
      _logger?.LogDebug("Drive '{Drive}' identified as external due to connection type: {ConnectionType}",
          driveInfo.RootDirectoryFullName, driveInfo.ConnectionType);
      return true;
    }

    // Check drive type
    if (driveInfo.DriveType == DriveType.Removable ||
        driveInfo.DriveType == DriveType.CDRom)
    {
      _logger?.LogDebug("Drive '{Drive}' identified as external due to drive type: {DriveType}",
          driveInfo.RootDirectoryFullName, driveInfo.DriveType);
      return true;
    }

    // For unknown connections, be more conservative - treat as external for safety
    if (driveInfo.ConnectionType == DriveConnectionType.Unknown)
    {
      _logger?.LogDebug("Drive '{Drive}' identified as external due to unknown connection type",
          driveInfo.RootDirectoryFullName);
      return true;
    }

    return false;
  }

  /// <summary>
  /// Write access is judged only by whether a real folder and a file can be created under the root;
  /// every exception inside the test becomes false and is logged at debug level.
  /// </summary>
  private bool CanWriteToPath(string driveRootPath)
  {
    driveRootPath.Guard();

    // A new GUID in N format (32 hex digits, no hyphens) makes the folder name unique, so parallel
    // tests on the same drive do not collide and an existing folder is not reused.
    string testPath = _fileSystemService.CombinePaths(driveRootPath, $"_temp_writetest_{Guid.NewGuid():N}");

    try
    {
      // Try to create directory in root
      _fileSystemService.CreateDirectory(testPath);

      // The inner try exists only for cleanup. Once the folder exists, it is removed whether the
      // file write succeeds or throws. If CreateDirectory itself throws, no cleanup is attempted.
      try
      {
        // Try to write a file in the directory we just created
        string testFile = _fileSystemService.CombinePaths(testPath, "test.tmp");
        // A write exception passes through the finally block and is then mapped to false by the
        // catch blocks below.
        _fileSystemService.WriteAllTextToFile(testFile, "test");

        // If we got here, write permissions are confirmed
        return true;
      }
      finally
      {
        // ALWAYS attempt to clean up test directory, even if file write failed
        TryDeleteDirectory(testPath);
      }
    }
    catch (UnauthorizedAccessException ex)
    {
      _logger?.LogDebug(ex, "Write test failed for '{Path}': Access denied", driveRootPath);
      return false;
    }
    catch (IOException ex)
    {
      _logger?.LogDebug(ex, "Write test failed for '{Path}': IO error", driveRootPath);
      return false;
    }
    catch (Exception ex)
    {
      // This catch covers every other exception type, so failures other than access or IO errors
      // also yield false.
      _logger?.LogDebug(ex, "Write test failed for '{Path}': Unexpected error", driveRootPath);
      return false;
    }
  }

  /// <summary>
  /// Deletion is recursive because the folder still holds test.tmp. A cleanup failure is only
  /// logged, so the write result stands and the folder may remain on the drive.
  /// </summary>
  private void TryDeleteDirectory(string path)
  {
    try
    {
      if (_fileSystemService.DirectoryExists(path))
      {
        _fileSystemService.DeleteDirectory(path, recursive: true);
      }
    }
    catch (Exception ex)
    {
      // Log cleanup failure but don't fail the validation
      _logger?.LogWarning(ex, "Failed to delete temporary directory: {Path}", path);
    }
  }

  /// <summary>
  /// Measures the share of the drive that stays free after the backup as (AvailableFreeSpace -
  /// requiredSpace) * 100 / TotalSize. For 50 GB available, 30 GB required and 500 GB total this
  /// gives 20 * 100 / 500 = 4%, which is below the default 10%, so InsufficientSpace is added.
  /// </summary>
  private void CheckSpaceRequirements(ICompleteDriveInfo driveInfo, long requiredSpace, float minimumFreeSpacePercentage, List<DriveDetail> details)
  {
    try
    {
      // Multiplying by 100.0 switches the calculation to double before the division, so no
      // fraction is lost to integer division. A requirement larger than the free space gives a
      // negative percentage, which falls below any non-negative minimum.
      float freeSpacePercentage = (float)(((driveInfo.AvailableFreeSpace - requiredSpace) * 100.0) / driveInfo.TotalSize);

      if (freeSpacePercentage < minimumFreeSpacePercentage)
      {
        details.Add(DriveDetail.InsufficientSpace);
        _logger?.LogInformation("Drive '{Drive}' has insufficient space. Required: {Required}, Free after: {Percentage:F1}%",
            driveInfo.RootDirectoryFullName, requiredSpace, freeSpacePercentage);
      }
    }
    catch (Exception ex)
    {
      // An exception while reading the drive's size values is recorded as
      // FreeSpaceCalculationError, and the write test still runs afterwards.
      details.Add(DriveDetail.FreeSpaceCalculationError);
      _logger?.LogError(ex, "Failed to calculate free space for drive '{Drive}'", driveInfo.RootDirectoryFullName);
    }
  }
}
