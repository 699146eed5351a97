/*
 * Builds a list of drives by reading the operating system's logical drives and giving each one a
 * connection type. Two lookups run in parallel: one maps drive letters to disk numbers through WMI
 * partition associations, and the other indexes disk objects by number. Each drive then goes from
 * letter to disk number to disk object to bus type, and if any link is missing the classification
 * falls back to the drive's own type. Either lookup logs its own failure and returns an empty or
 * partial map, so drives are still listed, and a failure on one drive skips only that drive.
 */
using System.Runtime.Versioning;

using Brimeto.Callarel.Validation;

using Microsoft.Extensions.Logging;

using Brimeto.Callarel.ServiceManager.Sdk.Constants;
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Services;

/// <summary>
/// Provides multi-source drive detection capabilities using .NET APIs, WMI, and MSFT_DISK for comprehensive
/// connection type identification.
/// </summary>
/// <param name="fileSystemService">File system service abstraction (for testability).</param>
/// <param name="logger">Optional logger for diagnostic output.</param>
[SupportedOSPlatform("windows")]
public sealed class DriveDetectorService(IFileSystemService fileSystemService, ILogger<DriveDetectorService>? logger = null) 
    : IDriveDetectorService
{
    /// <summary>
    /// Marks a missing or unmapped disk number. Real disk numbers are zero or above, so any
    /// negative Index is treated the same way.
    /// </summary>
    private const int InvalidDiskNumber = -1;

    private readonly IFileSystemService _fileSystemService = fileSystemService.Guard();

    /// <summary>
    /// Enumerates all available drives with enriched connection type information using multiple disk source.
    /// </summary>
    /// <returns>The collection of all available drives with enriched connection type information.</returns>
    public async Task<IReadOnlyList<CompleteDriveInfo>> GetAllDrivesAsync()
    {
        var drives = new List<CompleteDriveInfo>();

        try
        {
            // Only a failure here, or while awaiting the tasks, reaches the outer catch and is
            // rethrown, because the two lookups below catch their own errors.
            var driveInfos = await Task.Run(() => _fileSystemService.GetLogicalDrives().ToList());

            // Kick off all our parallel sources 
            var driveToDiskMapTask = Task.Run(BuildDriveLetterToDiskNumberMap);
            var msftTask = Task.Run(GetMsftDisksByNumber);

            // Wait until our parallel sources are done their jobs
            await Task.WhenAll(driveToDiskMapTask, msftTask);

            // Both tasks have completed after WhenAll, so Result returns without blocking.
            var driveToDiskMap = driveToDiskMapTask.Result;
            var msftDisksByNumber = msftTask.Result;

            foreach (var driveInfo in driveInfos)
            {
                try
                {
                    var completeDrive = CreateCompleteDriveInfo(driveInfo, driveToDiskMap, msftDisksByNumber);
                    drives.Add(completeDrive);
                }
                catch (Exception ex)
                {
                    logger?.LogWarning(ex, "Failed to get any info for a drive");
                }
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "Failed to enumerate drives");
            throw;
        }

        return drives;
    }

    private Dictionary<string, int> BuildDriveLetterToDiskNumberMap()
    {
        var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        try
        {
            logger?.LogDebug("Creating drive letter to disk number mapping");

            using var mappingSearcher = new System.Management.ManagementObjectSearcher(
                "SELECT Antecedent, Dependent FROM Win32_LogicalDiskToPartition");

            foreach (var mapping in mappingSearcher.Get())
            {
                var antecedent = mapping["Antecedent"]?.ToString();
                var dependent = mapping["Dependent"]?.ToString();

                if (string.IsNullOrEmpty(antecedent) || string.IsNullOrEmpty(dependent))
                {
                    continue;
                }

                // The Dependent path ends in a quoted key. For a value ending in DeviceID="C:",
                // the last piece after '=' is "C:", and trimming the quotes gives C: with no
                // trailing backslash.
                var driveLetter = dependent.Split('=')
                    .LastOrDefault()
                    ?.Trim('"');

                if (string.IsNullOrEmpty(driveLetter))
                {
                    continue;
                }

                using var partitionSearcher = new System.Management.ManagementObjectSearcher(
                    $"ASSOCIATORS OF {{{antecedent}}} WHERE AssocClass = Win32_DiskDriveToDiskPartition");

                // Only the first associated object is used, and its Index is taken as the disk
                // number.
                var partition = partitionSearcher.Get().OfType<System.Management.ManagementObject>().FirstOrDefault();
                if (partition is null)
                {
                    continue;
                }

                // A missing Index becomes -1, and the check below then skips this mapping.
                var diskNumber = Convert.ToInt32((partition["Index"]) ?? InvalidDiskNumber);

                if (diskNumber < 0)
                {
                    continue;
                }

                // Keys compare case-insensitively, and a letter seen twice keeps the last disk
                // number.
                map[driveLetter] = diskNumber;

                logger?.LogDebug("Mapped drive {DriveLetter} to disk {DiskNumber}", 
                    driveLetter, diskNumber);
            }

            logger?.LogInformation("Created drive mapping for {Count} drives", map.Count);
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "Failed to create drive-to-disk mapping");
        }

        return map;
    }

    private Dictionary<int, IMsftDisk> GetMsftDisksByNumber()
    {
        var map = new Dictionary<int, IMsftDisk>();

        try
        {
            var msftDisks = _fileSystemService.GetMsftDisks();
            foreach (var msftDisk in msftDisks)
            {
                // If two disks share a number, the last one returned wins.
                map[msftDisk.Number] = msftDisk;
            }
        }
        catch (Exception ex)
        {
            logger?.LogDebug(ex, "MSFT_Disk not available (expected on Windows 7)");
        }

        return map;
    }

    private CompleteDriveInfo CreateCompleteDriveInfo(
        ILogicalDriveInfo driveInfo, 
        Dictionary<string, int> driveToDiskMap, 
        Dictionary<int, IMsftDisk> msftDisksByNumber)
    {
        // Trims the backslash so a root such as C:\ becomes C:, which matches the keys built from
        // WMI.
        var driveLetter = _fileSystemService.GetPathRoot(driveInfo.RootDirectoryFullName).TrimEnd('\\');
        IMsftDisk? msftDisk = null;

        // A letter with no mapping yields -1 and leaves msftDisk null, so classification falls
        // back to the drive type.
        var diskNumber = driveToDiskMap.GetValueOrDefault(driveLetter, InvalidDiskNumber);
        if (diskNumber != InvalidDiskNumber)
        {
            msftDisk = msftDisksByNumber.GetValueOrDefault(diskNumber);
        }

        var connectionType = DetermineConnectionType(driveInfo, msftDisk);

        // Log drive detection info
        logger?.LogInformation(
            "Drive '{Drive}' detected - Type: {DriveType}, Connection: {ConnectionType}, MSFT: {HasMsft}",
            driveInfo.RootDirectoryFullName,
            driveInfo.DriveType,
            connectionType,
            msftDisk is not null);

        if (msftDisk is not null)
        {
            logger?.LogInformation("  MSFT Info - BusType: {BusType}, FriendlyName: {FriendlyName}", 
                msftDisk.BusType, msftDisk.FriendlyName);
        }

        // Sizes are read only when the drive is ready, and otherwise both are reported as 0.
        return new CompleteDriveInfo(
            driveInfo.RootDirectoryFullName,
            driveInfo.DriveType,
            connectionType,
            driveInfo.IsReady ? driveInfo.TotalSize : 0,
            driveInfo.IsReady ? driveInfo.AvailableFreeSpace : 0,
            driveInfo.IsReady);
    }

    private static DriveConnectionType DetermineConnectionType(ILogicalDriveInfo drive, IMsftDisk? msftDisk)
    {
        if (msftDisk is not null)
        {
            // When a disk object exists, its bus type alone decides the result. Codes outside
            // these lists give Unknown, even if the drive type is Removable or Network.
            return msftDisk.BusType switch
            {
                BusTypes.Usb => DriveConnectionType.USB,
                BusTypes.Scsi or BusTypes.Ata or BusTypes.Sas or BusTypes.Sata or BusTypes.NvMe => DriveConnectionType.Internal,
                BusTypes.Virtual or BusTypes.FileBackedVirtual => DriveConnectionType.Virtual,
                _ => DriveConnectionType.Unknown
            };
        }

        // Without a disk object, only the Removable and Network drive types are recognised. Fixed,
        // optical and all other types give Unknown.
        return drive.DriveType switch
        {
            System.IO.DriveType.Removable => DriveConnectionType.USB,
            System.IO.DriveType.Network => DriveConnectionType.Network,
            _ => DriveConnectionType.Unknown
        };
    }
}
