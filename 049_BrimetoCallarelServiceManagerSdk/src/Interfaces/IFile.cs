namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Represents a file on the file system.
/// </summary>
public interface IFile : ILastModifiedFile
{
    /// <summary>
    /// The file's path relative to the base directory (e.g. "folder/file.txt").
    /// </summary>
    string RelativePath { get; }

    /// <summary>
    /// Gets the file size in bytes (if available).
    /// </summary>
    long? Size { get; }

    /// <summary>
    /// Gets the full path of the file, computed as RelativePath combined with BasePath.
    /// </summary>
    string FullPath { get; }
}
