/*
 * Wraps System.IO, DriveInfo and WMI calls behind one interface, so that other code, such as
 * ExecutionService's check for its helper, works on files, folders, drives and disks through it.
 * Most members Guard their arguments and then forward to a single framework call. The larger
 * pieces are a locked-file probe that can run in parallel over many files, a chunked copy that
 * reports progress and then restores the source's attributes and timestamps, and two WMI queries
 * that list physical disks with their drive identifiers and bus details.
 */
using System.Management;
using Brimeto.Callarel.ServiceManager.Sdk.Extensions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using static Brimeto.Callarel.Validation.GuardApiExtensions;

namespace Brimeto.Callarel.ServiceManager.Sdk.Services;

internal class FileSystemService : IFileSystemService
{
    public void CopyFile(string sourcePath, string destPath, bool overwrite)
    {
        sourcePath.Guard("Source path cannot be null or empty", nameof(sourcePath));
        destPath.Guard("Destination path cannot be null or empty", nameof(destPath));
        
        System.IO.File.Copy(sourcePath, destPath, overwrite);
    }

    public void CreateDirectory(string path)
    {
        path.Guard("Directory path cannot be null or empty", nameof(path));
        
        System.IO.Directory.CreateDirectory(path);
    }

    public void DeleteDirectory(string path, bool recursive)
    {
        path.Guard("Directory path cannot be null or empty", nameof(path));
        
        System.IO.Directory.Delete(path, recursive);
    }

    public bool DirectoryExists(string path)
    {
        path.Guard("Directory path cannot be null or empty", nameof(path));
        
        return System.IO.Directory.Exists(path);
    }

    public IEnumerable<string> GetDirectories(string path, string searchPattern, SearchOption searchOption)
    {
        path.Guard("Directory path cannot be null or empty", nameof(path));
        searchPattern.Guard("Search pattern cannot be null or empty", nameof(searchPattern));
        
        // Returns a filled array, not a lazy sequence. With SearchOption.AllDirectories the whole
        // tree is walked before this returns; GetFiles behaves the same way.
        return System.IO.Directory.GetDirectories(path, searchPattern, searchOption);
    }

    public IEnumerable<ILogicalDriveInfo> GetLogicalDrives()
    {
        // GetDrives runs on this call, but ToDriveInfo runs per drive only as the result is
        // enumerated.
        return System.IO.DriveInfo.GetDrives()
            .Select(d => d.ToDriveInfo());
    }

    public long GetFileLength(string path)
    {
        path.Guard("File path cannot be null or empty", nameof(path));
        
        // FileInfo.Length throws FileNotFoundException when the file does not exist.
        return new System.IO.FileInfo(path).Length;
    }

    public IEnumerable<string> GetFiles(string path, string searchPattern, SearchOption searchOption)
    {
        path.Guard("Directory path cannot be null or empty", nameof(path));
        searchPattern.Guard("Search pattern cannot be null or empty", nameof(searchPattern));
        
        return System.IO.Directory.GetFiles(path, searchPattern, searchOption);
    }

    public string GetFullPath(string path)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        
        return System.IO.Path.GetFullPath(path);
    }

    public string GetPathRoot(string path)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        
        // Callers never get null here. A relative path such as data\x.txt has an empty root
        // anyway.
        return System.IO.Path.GetPathRoot(path) ?? string.Empty;
    }

    public System.IO.FileStream OpenFile(string path, FileMode mode, System.IO.FileAccess access, FileShare share)
    {
        path.Guard("File path cannot be null or empty", nameof(path));
        
        return System.IO.File.Open(path, mode, access, share);
    }

    public System.IO.FileStream CreateFile(string path, int bufferSize, System.IO.FileOptions options)
    {
        path.Guard("File path cannot be null or empty", nameof(path));
        
        // File.Create truncates an existing file.
        return System.IO.File.Create(path, bufferSize, options);
    }

    public string CombinePaths(params string[] paths)
    {
        paths.Guard("Paths array cannot be null", nameof(paths));
        
        // Path.Combine restarts at any later rooted segment; e.g. C:\app combined with D:\x gives
        // D:\x.
        return System.IO.Path.Combine(paths);
    }

    public string GetRandomFileName()
    {
        return System.IO.Path.GetRandomFileName();
    }

    public long GetAvailableFreeSpace(string drivePath)
    {
        drivePath.Guard("Drive path cannot be null or empty", nameof(drivePath));
        
        // The volume is picked from the path's root; e.g. C:\data\file.bin gives C:\.
        // AvailableFreeSpace honours per-user quotas, so it can be less than the drive's total
        // free space.
        var driveInfo = new DriveInfo(GetPathRoot(drivePath));
        return driveInfo.AvailableFreeSpace;
    }

    /// <summary>
    /// Probes by opening for read while sharing only read, so the open fails if another handle is
    /// writing or denies read sharing. Every failure counts as locked, including a missing file
    /// (FileNotFoundException is an IOException) and denied access. True therefore means the file
    /// could not be opened this way.
    /// </summary>
    public bool IsFileLocked(string filePath)
    {
        filePath.Guard("File path cannot be null or empty", nameof(filePath));
        
        try
        {
            // The stream is disposed at once; only whether the open succeeds matters.
            using var _ = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            return false;
        }
        catch (System.IO.IOException)
        {
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return true;
        }
        catch (Exception)
        {
            return true; // Conservative approach - treat unknown errors as file being locked
        }
    }
    
    /// <summary>
    /// Any returns as soon as one locked file is found, so the checks are not in a fixed order, and
    /// an empty collection gives false. An exception from the query itself, which PLINQ wraps in an
    /// AggregateException, also yields true.
    /// </summary>
    public bool HasAnyLockedFiles(IEnumerable<string> files)
    {
        files.Guard("Files collection cannot be null", nameof(files));
        
        try
        {
            // Using AsParallel for concurrent execution to check multiple files simultaneously
            // Not buffered processing returns results as soon as they become available (lazy evaluation)
            return files.AsParallel()
                .WithMergeOptions(ParallelMergeOptions.NotBuffered)
                .Any(IsFileLocked);
        }
        catch (Exception)
        {
            // If anything goes wrong, conservatively assume files might be locked
            return true;
        }
    }


    public bool FileExists(string path)
    {
        path.Guard("File path cannot be null or empty", nameof(path));
        
        return System.IO.File.Exists(path);
    }

    public void WriteAllTextToFile(string path, string content)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        // WriteAllTextAsync, by contrast, puts no Guard on its content.
        content.Guard("Content cannot be null or empty", nameof(content));
        System.IO.File.WriteAllText(path, content);
    }

    public void DeleteFile(string path)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        System.IO.File.Delete(path); 
    }
    
    public string GetFileName(string path)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        return System.IO.Path.GetFileName(path);
    }

    public char GetPathDirectorySeparatorChar()
    {
        return System.IO.Path.DirectorySeparatorChar;
    }

    public string GetDirectoryName(string path)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        // Path.GetDirectoryName returns null for a root such as C:\ and an empty string for a bare
        // file name, so callers must handle both.
        return System.IO.Path.GetDirectoryName(path);
    }

    public System.IO.FileAttributes GetFileAttributes(string path)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        return System.IO.File.GetAttributes(path);
    }

    public void SetFileAttributes(string path, System.IO.FileAttributes attributes)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        System.IO.File.SetAttributes(path, attributes);
    }

    public async Task<string> ReadAllTextAsync(string path)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        // StreamReader detects the encoding from a byte-order mark and otherwise reads UTF-8.
        using var reader = new System.IO.StreamReader(path);
        return await reader.ReadToEndAsync();
    }

    public async Task WriteAllTextAsync(string path, string content)
    {
        path.Guard("Path cannot be null or empty", nameof(path));
        // With append set to false, an existing file is overwritten.
        using var writer = new System.IO.StreamWriter(path, false);
        await writer.WriteAsync(content);
    }

    /// <summary>
    /// Copies stream to stream instead of using File.Copy, so that progress is reported and
    /// cancellation is observed between chunks. A failure or cancellation in the loop leaves the
    /// partly written destination in place, because File.Create has already created or truncated
    /// it.
    /// </summary>
    public async Task CopyFileWithProgressAsync(string sourcePath, string destPath, bool overwrite, 
        long bufferSize = 81920, IProgress<long>? progress = null, CancellationToken cancellationToken = default)
    {
        sourcePath.Guard("Source path cannot be null or empty", nameof(sourcePath));
        destPath.Guard("Destination path cannot be null or empty", nameof(destPath));
        
        // Check cancellation before starting
        cancellationToken.ThrowIfCancellationRequested();
        
        // The check is made up front because File.Create below would otherwise truncate an
        // existing destination without notice.
        if (FileExists(destPath) && !overwrite)
        {
            throw new IOException($"The destination file '{destPath}' already exists.");
        }
        
        // Create destination directory if it doesn't exist
        var directory = GetDirectoryName(destPath);
        // For a root path GetDirectoryName gives null, so there is no folder to create.
        if (directory != null && !DirectoryExists(directory))
        {
            CreateDirectory(directory);
        }
        
        // Store source file metadata before copying
        var sourceFileInfo = new System.IO.FileInfo(sourcePath);
        // The metadata is captured before the source is opened, so the last-access time recorded
        // is from before this copy reads the file.
        var sourceLastWriteTimeUtc = sourceFileInfo.LastWriteTimeUtc;
        var sourceCreationTimeUtc = sourceFileInfo.CreationTimeUtc;
        var sourceLastAccessTimeUtc = sourceFileInfo.LastAccessTimeUtc;
        var sourceAttributes = GetFileAttributes(sourcePath);
        
        using var sourceStream = System.IO.File.OpenRead(sourcePath);
        using var destStream = System.IO.File.Create(destPath);
        
        var totalBytes = sourceStream.Length;
        // The tracker gets the reporter, which may be null, the total size and a step of 4,194,304
        // bytes. After each chunk it is given the running total.
        var progressTracker = new FileTransferProgress(progress, totalBytes, 4 * 1024 * 1024); // Report every 4MB
        
        // Copy the file in chunks to allow for progress updates
        var buffer = new byte[bufferSize];
        var totalBytesCopied = 0L;
        int bytesRead;
        
        // ReadAsync returns 0 only at end of file. With the default 81920-byte buffer, a
        // 10,485,760-byte file takes 128 reads. An empty file skips the loop, so the tracker is
        // never updated.
        while ((bytesRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            await destStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
            totalBytesCopied += bytesRead;
            progressTracker.Update(totalBytesCopied);
        }

        // The explicit flush makes write errors and cancellation surface here, before the streams
        // close.
        await destStream.FlushAsync(cancellationToken);
        
        // Close streams before setting attributes
        destStream.Close();
        // Closing first means no later buffered write or handle release can move the destination's
        // last-write time. The using declarations then dispose streams that are already closed,
        // which does nothing.
        sourceStream.Close();
        
        // Preserve file attributes and timestamps using stored metadata
        try
        {
            // Attributes are set first, then the three timestamps. Any failure in this block is
            // swallowed, including cancellation during the delay, so the method completes once the
            // data is copied.
            SetFileAttributes(destPath, sourceAttributes);
            System.IO.File.SetLastWriteTimeUtc(destPath, sourceLastWriteTimeUtc);
            System.IO.File.SetCreationTimeUtc(destPath, sourceCreationTimeUtc);
            System.IO.File.SetLastAccessTimeUtc(destPath, sourceLastAccessTimeUtc);
            
            // Verify the timestamp was actually set
            var destTimeCheck = System.IO.File.GetLastWriteTimeUtc(destPath);
            // The gap is an absolute number of seconds; e.g. a destination three seconds off the
            // source gives 3.0, which is over the tolerance and triggers the single retry.
            var timeDiff = Math.Abs((destTimeCheck - sourceLastWriteTimeUtc).TotalSeconds);
            
            // If the timestamp is still wrong, try one more time with a small delay
            if (timeDiff > 2.0) // Allow 2 second tolerance for filesystem differences
            {
                await Task.Delay(500, cancellationToken); // Give the filesystem a moment
                // The retry resets only the last-write time, and it is not checked again.
                System.IO.File.SetLastWriteTimeUtc(destPath, sourceLastWriteTimeUtc);
            }
        }
        catch (Exception)
        {
            // If we can't preserve attributes or timestamps, continue anyway
            // This is not critical for the file transfer functionality
        }
    }
    /// <summary>
    /// Reads each physical disk from Win32_DiskDrive, then follows two WMI associations, disk to
    /// partitions and partition to logical disks, to collect the drive identifiers on that disk. A
    /// null property becomes an empty string or 0, so a missing Index reads the same as disk 0.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public IEnumerable<IWmiDiskDrive> GetWmiDiskDrives()
    {
        var drives = new List<WmiDiskDrive>();
        
        try
        {
            // Get all disk drives and their partitions/logical drives
            using var diskSearcher = new ManagementObjectSearcher("SELECT DeviceID, Index, MediaType, InterfaceType, Model FROM Win32_DiskDrive");
            using var diskCollection = diskSearcher.Get();
            
            foreach (ManagementObject diskDrive in diskCollection)
            {
                var deviceId = diskDrive["DeviceID"]?.ToString() ?? "";
                var index = Convert.ToInt32(diskDrive["Index"] ?? 0);
                var mediaType = diskDrive["MediaType"]?.ToString() ?? "";
                var interfaceType = diskDrive["InterfaceType"]?.ToString() ?? "";
                var model = diskDrive["Model"]?.ToString() ?? "";
                
                // Get associated logical drives
                var logicalDrives = new List<string>();
                // An error while walking one disk's partitions is ignored. The disk is still
                // added, with the identifiers found before the error.
                try
                {
                    using var partitionSearcher = new ManagementObjectSearcher(
                        $"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{deviceId}'}} WHERE AssocClass=Win32_DiskDriveToDiskPartition");
                    using var partitionCollection = partitionSearcher.Get();
                    
                    foreach (ManagementObject partition in partitionCollection)
                    {
                        // One association query runs per partition, and a partition with no
                        // logical disk adds nothing.
                        using var logicalSearcher = new ManagementObjectSearcher(
                            $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass=Win32_LogicalDiskToPartition");
                        using var logicalCollection = logicalSearcher.Get();
                        
                        foreach (ManagementObject logicalDisk in logicalCollection)
                        {
                            var deviceID = logicalDisk["DeviceID"]?.ToString();
                            if (!string.IsNullOrEmpty(deviceID))
                            {
                                logicalDrives.Add(deviceID);
                            }
                        }
                    }
                }
                catch
                {
                    // Ignore errors when getting logical drives for this disk
                }
                
                drives.Add(new WmiDiskDrive
                {
                    DeviceId = deviceId,
                    Index = index,
                    MediaType = mediaType,
                    InterfaceType = interfaceType,
                    Model = model,
                    LogicalDrives = logicalDrives
                });
            }
        }
        catch (Exception)
        {
            // Return empty collection if WMI fails
        }
        
        // After an outer failure, the disks already added are kept; the list is empty only if WMI
        // fails before the first disk is read.
        return drives;
    }

    /// <summary>
    /// Queries the Windows storage namespace for MSFT_Disk and keeps BusType as its raw number.
    /// Missing values become 0 or an empty string, and a failure returns the disks read before it.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public IEnumerable<IMsftDisk> GetMsftDisks()
    {
        var disks = new List<MsftDisk>();
        
        try
        {
            using var searcher = new ManagementObjectSearcher(@"\\.\root\Microsoft\Windows\Storage", 
                "SELECT Number, BusType, FriendlyName FROM MSFT_Disk");
            using var collection = searcher.Get();
            
            foreach (ManagementObject disk in collection)
            {
                disks.Add(new MsftDisk
                {
                    Number = Convert.ToInt32(disk["Number"] ?? 0),
                    BusType = Convert.ToInt32(disk["BusType"] ?? 0),
                    FriendlyName = disk["FriendlyName"]?.ToString() ?? ""
                });
            }
        }
        catch (Exception)
        {
            // Return empty collection if MSFT API fails
        }
        
        return disks;
    }
}
