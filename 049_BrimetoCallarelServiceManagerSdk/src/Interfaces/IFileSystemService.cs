/*
 * Wraps file, path, drive and disk access behind one interface, so the transfer, verification and
 * drive services depend on it rather than on System.IO directly. It covers existence checks,
 * creation and deletion, plain copies and copies that report progress, attribute and lock
 * inspection, text reads and writes, and free-space and logical-drive queries. It also exposes two
 * physical-disk listings that connect drive letters to hardware. Methods that return a FileStream
 * hand that stream to the caller, who must dispose of it to release the file handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Defines an abstraction over common file system operations.
/// 
/// Implementations of this interface encapsulate low-level I/O tasks such as
/// checking for file and directory existence, deleting files, and retrieving
/// information about the file system. This design allows for easier unit testing
/// and maintenance by isolating the underlying file system implementation details.
/// </summary>
public interface IFileSystemService
{
    /// <summary>
    /// Determines whether the specified directory exists.
    /// </summary>
    /// <param name="path">The directory path to check.</param>
    /// <returns>True if the directory exists; otherwise, false.</returns>
    bool DirectoryExists(string path);

    /// <summary>
    /// Determines whether the specified file exists. 
    /// </summary>
    /// <param name="path">The file path to check.</param>
    /// <returns>True if the file exists; otherwise, false.</returns>
    bool FileExists(string path);

    /// <summary>
    /// Deletes the specified file.
    /// </summary>
    /// <param name="path">The file path to delete.</param>
    void DeleteFile(string path);

    /// <summary>
    /// Retrieves the file name from the specified file path.
    /// </summary>
    /// <param name="filePath">The full path of the file.</param>
    /// <returns>The file name.</returns>
    string GetFileName(string filePath);

    /// <summary>
    /// Gets the directory name from the specified file path.
    /// </summary>
    /// <param name="filePath">The full path of the file.</param>
    /// <returns>The directory name.</returns>
    string GetDirectoryName(string filePath);

    /// <summary>
    /// Returns the platform-specific directory separator character.
    /// </summary>
    /// <returns>The directory separator character.</returns>
    char GetPathDirectorySeparatorChar();

    /// <summary>
    /// Creates a directory at the specified path.
    /// </summary>
    /// <param name="path">The directory path to create.</param>
    void CreateDirectory(string path);

    /// <summary>
    /// Deletes a directory.
    /// </summary>
    /// <param name="path">The directory path to delete.</param>
    /// <param name="recursive">True to delete all subdirectories and files recursively; otherwise, false.</param>
    void DeleteDirectory(string path, bool recursive);

    /// <summary>
    /// Gets all files from the specified path that match a given search pattern and search option.
    /// </summary>
    /// <param name="path">The directory path to search.</param>
    /// <param name="searchPattern">The file search pattern.</param>
    /// <param name="searchOption">Specifies whether to search only the top directory or all subdirectories.</param>
    /// <returns>An enumerable of file paths.</returns>
    IEnumerable<string> GetFiles(string path, string searchPattern, SearchOption searchOption);

    /// <summary>
    /// Gets all directories from the specified path that match a given search pattern and search option.
    /// </summary>
    /// <param name="path">The directory path to search.</param>
    /// <param name="searchPattern">The directory search pattern.</param>
    /// <param name="searchOption">Specifies whether to search only the top directory or all subdirectories.</param>
    /// <returns>An enumerable of directory paths.</returns>
    IEnumerable<string> GetDirectories(string path, string searchPattern, SearchOption searchOption);

    /// <summary>
    /// Copies a file from the source path to the destination path.
    /// </summary>
    /// <param name="sourcePath">The source file path.</param>
    /// <param name="destPath">The destination file path.</param>
    /// <param name="overwrite">True to overwrite an existing file; otherwise, false.</param>
    void CopyFile(string sourcePath, string destPath, bool overwrite);

    /// <summary>
    /// Opens a file stream using the specified parameters.
    /// </summary>
    /// <param name="path">The file path to open.</param>
    /// <param name="mode">The file mode (e.g., open, create, append).</param>
    /// <param name="access">The access mode (e.g., read, write, read-write). </param>
    /// <param name="share">The file sharing mode (e.g., None, Read, Write, ReadWrite).</param>
    /// <returns>A FileStream instance associated with the specified file.</returns>
    FileStream OpenFile(string path, FileMode mode, FileAccess access, FileShare share);

    /// <summary>
    /// Creates a new file stream for writing to the specified path with a specified buffer size and file options.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="bufferSize">The buffer size.</param>
    /// <param name="options">The file options (e.g., WriteThrough, Asynchronous).</param>
    /// <returns>A FileStream instance for writing to the file.</returns>
    FileStream CreateFile(string path, int bufferSize, FileOptions options);

    /// <summary>
    /// Retrieves metadata for all logical drives.
    /// </summary>
    /// <returns>An enumerable of ILogicalDriveInfo instances.</returns>
    IEnumerable<ILogicalDriveInfo> GetLogicalDrives();

    /// <summary>
    /// Gets the size of the specified file in bytes.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <returns>The file size in bytes.</returns>
    long GetFileLength(string path);

    /// <summary>
    /// Gets the root directory of the specified path.
    /// </summary>
    /// <param name="path">The directory or file path.</param>
    /// <returns>The root directory.</returns>
    string GetPathRoot(string path);

    /// <summary>
    /// Gets the full (absolute) path for the specified path.
    /// </summary>
    /// <param name="path">The path to convert.</param>
    /// <returns>The full path.</returns>
    string GetFullPath(string path);

    /// <summary>
    /// Combines multiple path segments into a single path string.
    /// </summary>
    /// <param name="paths">Array of path segments.</param>
    /// <returns>The combined path string.</returns>
    string CombinePaths(params string[] paths);

    /// <summary>
    /// Generates a random file name (not the full path).
    /// </summary>
    /// <returns>A random file name.</returns>
    string GetRandomFileName();

    /// <summary>
    /// Returns the number of available free bytes for the specified drive path.
    /// </summary>
    /// <param name="drivePath">The drive path to check.</param>
    /// <returns>The number of free bytes available.</returns>
    long GetAvailableFreeSpace(string drivePath);

    /// <summary>
    /// Determines whether the specified file is currently locked.
    /// </summary>
    /// <param name="filePath">The file path to check.</param>
    /// <returns>True if the file is locked; otherwise, false.</returns>
    bool IsFileLocked(string filePath);

    /// <summary>
    /// Checks if any file in the provided list is locked.
    /// </summary>
    /// <param name="files">An enumerable of file paths to check.</param>
    /// <returns>True if at least one file is locked; otherwise, false.</returns>
    bool HasAnyLockedFiles(IEnumerable<string> files);

    /// <summary>
    /// Writes the specified text content to a file.
    /// </summary>
    /// <param name="path">The file path where the content should be written.</param>
    /// <param name="content">The text content to write to the file.</param>
    void WriteAllTextToFile(string path, string content);

    /// <summary>
    /// Retrieves the file attributes for the specified file or directory.
    /// </summary>
    /// <param name="path">The file or directory path.</param>
    /// <returns>The attributes of the file or directory.</returns>
    FileAttributes GetFileAttributes(string path);

    /// <summary>
    /// Sets the file attributes for the specified file or directory.
    /// </summary>
    /// <param name="path">The file or directory path.</param>
    /// <param name="attributes">The attributes to set.</param>
    void SetFileAttributes(string path, FileAttributes attributes);

    /// <summary>
    /// Asynchronously reads the entire text content of a file.
    /// </summary>
    /// <param name="path">The file path to read from.</param>
    /// <returns>A task whose result is the file's text content.</returns>
    Task<string> ReadAllTextAsync(string path);

    /// <summary>
    /// Asynchronously writes the specified text content to a file.
    /// </summary>
    /// <param name="path">The file path where the content should be written.</param>
    /// <param name="content">The text content to write to the file.</param>
    /// <returns>A task representing the asynchronous write operation.</returns>
    Task WriteAllTextAsync(string path, string content);

    /// <summary>
    /// Asynchronously copies a file from source to destination while reporting progress.
    /// </summary>
    /// <param name="sourcePath">The source file path.</param>
    /// <param name="destPath">The destination file path.</param>
    /// <param name="overwrite">True to overwrite an existing file; otherwise, false.</param>
    /// <param name="bufferSize">The size of the buffer (in bytes) to use during the copy operation. Defaults to 81920 bytes (80 KB).</param>
    /// <param name="progress">An optional IProgress instance to report the cumulative bytes copied.</param>
    /// <param name="cancellationToken">A cancellation token to cancel the copy operation.</param>
    /// <returns>A task representing the asynchronous copy operation.</returns>
    Task CopyFileWithProgressAsync(string sourcePath, string destPath, bool overwrite, long bufferSize = 81920, IProgress<long> progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists physical disks as described by IWmiDiskDrive. Each entry's LogicalDrives links the
    /// disk to drive letters, so a caller can map a drive such as D: back to its disk, media type
    /// and interface type.
    /// </summary>
    IEnumerable<IWmiDiskDrive> GetWmiDiskDrives();
    /// <summary>
    /// Lists disks by number, numeric bus type and friendly name. BusType can be compared with the
    /// BusTypes constants, for example 7 for USB or 17 for NVMe, to tell how a disk is attached.
    /// </summary>
    IEnumerable<IMsftDisk> GetMsftDisks();
}
