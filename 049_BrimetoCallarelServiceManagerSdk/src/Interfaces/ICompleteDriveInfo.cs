using System.IO;
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Provides information about a drive on the computer, including its type, status, and storage details.
/// </summary>
public interface ICompleteDriveInfo
{
    /// <summary>
    /// Indicates whether the drive is ready (i.e. it’s mounted and accessible).
    /// </summary>
    bool IsReady { get; }

    /// <summary>
    /// The root directory of the drive (e.g. "C:\" or "/mnt").
    /// This is a derived property that maps to RootDirectory.FullName.
    /// </summary>
    string RootDirectoryFullName { get; }

    /// <summary>
    /// Determines whether the drive is internal, removable, or network, etc.
    /// </summary>
    DriveType DriveType { get; }

    /// <summary>
    /// Provides a connection type. For example:
    /// "Internal" or "Removable".
    /// </summary>
    DriveConnectionType ConnectionType { get; }

    /// <summary>
    /// The total capacity of the drive in bytes (if ready).
    /// </summary>
    long TotalSize { get; }

    /// <summary>
    /// The available (free) space in bytes (if ready).
    /// </summary>
    long AvailableFreeSpace { get; }
}
