/*
 * Keeps an in-memory list of drives from the drive detector and serves it through GetDrivesAsync.
 * The first call loads everything, a change in the number or the letters of the logical drives
 * triggers a full reload, and otherwise only size and readiness are refreshed from the file-system
 * service. All public methods take one shared semaphore, and the private methods assume it is
 * already held.
 * Drives are keyed by their path root without the trailing backslash, compared case-insensitively.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Runtime.Versioning;
using Brimeto.Callarel.ServiceManager.Sdk.Extensions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Services;

/// <summary>
/// Memory cache for drive information with smart refresh based on drive changes.
/// </summary>
[SupportedOSPlatform("windows")]
public class DriveInfoCache : IDriveInfoCache
{
  private readonly IDriveDetectorService _driveDetector;
  private readonly IFileSystemService _fileSystemService;
  private readonly ILogger<DriveInfoCache>? _logger;
  /// <summary>
  /// Single-slot lock that serializes every read and replacement of the two cache fields.
  /// SemaphoreSlim is not reentrant, so a public method called while the lock is held would wait
  /// forever.
  /// </summary>
  private readonly SemaphoreSlim _cacheLock = new(1, 1);
  private List<CompleteDriveInfo>? _cachedDrives;
  /// <summary>
  /// Root keys (for example C: from C:\) recorded at the last full refresh; only the staleness
  /// check reads them, and dynamic updates leave them unchanged.
  /// </summary>
  private HashSet<string>? _cachedDriveLetters;

  /// <summary>
  /// Initializes a new instance of the <see cref="DriveInfoCache"/> class.
  /// </summary>
  /// <param name="driveDetector">The drive detector service.</param>
  /// <param name="fileSystemService">The file system service.</param>
  /// <param name="logger">Optional logger for diagnostics.</param>
  public DriveInfoCache(IDriveDetectorService driveDetector, IFileSystemService fileSystemService, ILogger<DriveInfoCache>? logger = null)
  {
    _driveDetector = driveDetector.Guard();
    _fileSystemService = fileSystemService.Guard();
    _logger = logger;
  }

  /// <summary>
  /// Gets cached drives, refreshing cache if configuration has changed.
  /// </summary>
  /// <returns>List of cached drive information.</returns>
  public async Task<IReadOnlyList<CompleteDriveInfo>> GetDrivesAsync()
  {
    await _cacheLock.WaitAsync();
    try
    {
      // Check if we need to refresh the entire cache (drive configuration changed)
      if (_cachedDrives == null)
      {
        await RefreshInternalAsync();
      }
      else
      {
        // Quick check - first verify drive count
        var currentDriveCount = await Task.Run(() => _fileSystemService.GetLogicalDrives().Count());
        // A changed count or, at the same count, a changed set of letters (one drive swapped for
        // another under a different letter) triggers a full refresh.
        if (currentDriveCount != _cachedDrives.Count || await IsCacheStaleInternalAsync())
        {
          _logger?.LogInformation("Drive count changed from {Cached} to {Current} - refreshing cache",
              _cachedDrives.Count, currentDriveCount);
          await RefreshInternalAsync();
        }
        else
        {
          // Only check dynamic properties (free space, availability)
          await UpdateDynamicInfoAsync();
        }
      }

      // Both refresh paths assign a new list rather than editing the old one, so a wrapper handed
      // out earlier keeps showing the snapshot it was created from. The null-forgiving operator
      // relies on RefreshInternalAsync either setting the list or throwing.
      return _cachedDrives!.AsReadOnly();
    }
    finally
    {
      _cacheLock.Release();
    }
  }

  /// <summary>
  /// Forces a complete refresh of drive information regardless of change detection.
  /// </summary>
  public async Task RefreshAsync()
  {
    await _cacheLock.WaitAsync();
    try
    {
      await RefreshInternalAsync();
    }
    finally
    {
      _cacheLock.Release();
    }
  }

  /// <summary>
  /// Checks if drive letters have changed without doing full cache invalidation.
  /// </summary>
  /// <returns>True if drive configuration has changed, false otherwise.</returns>
  public async Task<bool> IsCacheStaleAsync()
  {
    await _cacheLock.WaitAsync();
    try
    {
      return await IsCacheStaleInternalAsync();
    }
    finally
    {
      _cacheLock.Release();
    }
  }

  /// <summary>
  /// Compares the sets of root keys in both directions, so one letter swapped for another is
  /// reported as stale even when the count is unchanged. A cache that was never loaded is always
  /// stale.
  /// </summary>
  private async Task<bool> IsCacheStaleInternalAsync()
  {
    if (_cachedDrives == null || _cachedDriveLetters == null)
      return true;

    // Fast check for drive letter changes without full WMI queries
    var currentDriveLetters = await Task.Run(() =>
        _fileSystemService.GetLogicalDrives()
            .Select(d => _fileSystemService.GetPathRoot(d.RootDirectoryFullName).TrimEnd('\\'))
            .ToHashSet(StringComparer.OrdinalIgnoreCase));

    var driveLettersChanged = currentDriveLetters.Except(_cachedDriveLetters).Any() ||
                              _cachedDriveLetters.Except(currentDriveLetters).Any();

    if (driveLettersChanged)
    {
      _logger?.LogInformation("Drive configuration changed - Added: {Added}, Removed: {Removed}",
          currentDriveLetters.Except(_cachedDriveLetters).Any(),
          _cachedDriveLetters.Except(currentDriveLetters).Any());
      return true;
    }

    return false;
  }

  private async Task RefreshInternalAsync()
  {
    _logger?.LogInformation("Refreshing drive cache with full WMI queries");
    var stopwatch = Stopwatch.StartNew();

    try
    {
      var drives = await _driveDetector.GetAllDrivesAsync();
      _cachedDrives = drives.ToList();
      // The keys come from the same detector result as the cached list, so the list and the key
      // set describe the same moment.
      _cachedDriveLetters = drives.Select(d => _fileSystemService.GetPathRoot(d.RootDirectoryFullName).TrimEnd('\\'))
          .ToHashSet(StringComparer.OrdinalIgnoreCase);

      stopwatch.Stop();

      _logger?.LogInformation("Drive cache refreshed - {Count} drives cached in {ElapsedMs}ms",
          drives.Count, stopwatch.ElapsedMilliseconds);

      foreach (var drive in drives)
      {
        _logger?.LogDebug("Cached drive: {Drive} - Type: {Type}, Connection: {Connection}, Ready: {Ready}",
            drive.RootDirectoryFullName, drive.DriveType, drive.ConnectionType, drive.IsReady);
      }
    }
    catch (Exception ex)
    {
      stopwatch.Stop();
      _logger?.LogError(ex, "Failed to refresh drive cache after {ElapsedMs}ms", stopwatch.ElapsedMilliseconds);
      // Rethrowing after logging leaves the earlier cache intact when the detector call fails, and
      // the caller's finally block still releases the lock.
      throw;
    }
  }

  /// <summary>
  /// Rebuilds each cached entry through WithUpdatedDynamicInfo with fresh total size, free space
  /// and readiness, keeping the cached order and all other properties. The new list replaces the
  /// old one only after every entry is built.
  /// </summary>
  private async Task UpdateDynamicInfoAsync()
  {
    if (_cachedDrives == null)
      return;

    _logger?.LogDebug("Updating dynamic drive information (free space, availability)");

    // Fast update of only dynamic properties without WMI connection queries
    var updatedDrives = new List<CompleteDriveInfo>();

    // Do the LogicalDrive setup once in a bulk operation
    var logicalDriveMap = await Task.Run(() => _fileSystemService.GetLogicalDrives()
        .ToDictionary(d => _fileSystemService.GetPathRoot(d.RootDirectoryFullName).TrimEnd('\\'), d => d, StringComparer.OrdinalIgnoreCase));
    // The logical-drive lookup is built once, so each cached entry costs one dictionary lookup
    // instead of a new enumeration.
    foreach (var cachedDrive in _cachedDrives)
    {
      var driveLetter = _fileSystemService.GetPathRoot(cachedDrive.RootDirectoryFullName).TrimEnd('\\');
      if (logicalDriveMap.TryGetValue(driveLetter, out var logicalDrive))
      {
        // Sizes are read only from ready drives; a present but not-ready drive gets 0 for both
        // sizes along with IsReady false.
        updatedDrives.Add(cachedDrive.WithUpdatedDynamicInfo(
            logicalDrive.IsReady ? logicalDrive.TotalSize : 0,
            logicalDrive.IsReady ? logicalDrive.AvailableFreeSpace : 0,
            logicalDrive.IsReady
        ));
      }
      else
      {
        // Drive no longer exists
        updatedDrives.Add(cachedDrive.WithUpdatedDynamicInfo(0, 0, false));
      }
    }

    _cachedDrives = updatedDrives;
  }
}
