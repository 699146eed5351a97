/*
 * Provides two file helpers. The first reads a file's last write time in UTC, sampling up to three
 * times 333 ms apart so that a timestamp still changing under an active writer can settle. The
 * second turns an absolute path into a path relative to a base folder.
 */
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Extensions;

/// <summary>
/// Extension methods for <see cref="FileInfo"/>.
/// </summary>
public static class FileInfoExtensions
{
    /// <summary>
    /// Gets the last write time UTC with consistency verification by sampling multiple times.
    /// </summary>
    /// <param name="fileInfo">The FileInfo to check.</param>
    /// <returns>The most stable LastWriteTimeUtc value.</returns>
    /// <exception cref="ArgumentException">Thrown when <paramref name="fileInfo"/> is null.</exception>
    /// <exception cref="FileNotFoundException">Thrown when the file no longer exists.</exception>
    public static DateTime GetLastWriteTimeUtcWithConsistency(this FileInfo fileInfo)
    {
        fileInfo.Guard("File info is required");

        // Refresh to get current metadata
        fileInfo.Refresh();

        // Sample multiple times to get a consistent reading
        var firstReading = fileInfo.LastWriteTimeUtc;
        // Each call blocks the thread for at least 333 ms, and for about 666 ms when the first two
        // readings differ.
        Thread.Sleep(333);

        fileInfo.Refresh();
        var secondReading = fileInfo.LastWriteTimeUtc;

        // If readings are consistent, return the value
        if (firstReading == secondReading)
        {
            // Two equal readings end the sampling after a single wait.
            return firstReading;
        }

        // If readings differ, wait again and take a third reading
        Thread.Sleep(333);
        fileInfo.Refresh();
        var thirdReading = fileInfo.LastWriteTimeUtc;

        // Return the most recent reading that matches at least one previous reading
        if (thirdReading == firstReading) return thirdReading;
        // Whichever comparison matches, the third reading is returned, so the result is always the
        // latest sample.
        if (thirdReading == secondReading) return thirdReading;

        // If nothing matches, return the most recent reading as a best effort
        return thirdReading;
    }

    /// <summary>
    /// Gets the relative path of a file with respect to a base path.
    /// </summary>
    /// <param name="fullPath">The full path of the file.</param>
    /// <param name="basePath">The base path to calculate the relative path from.</param>
    /// <returns>The relative path of the file from the base path.</returns>
    /// <exception cref="ArgumentException">Thrown when <paramref name="fullPath"/> or <paramref name="basePath"/> is null.</exception>
    public static string GetRelativePath(this string fullPath, string basePath)
    {
        fullPath.Guard("Full path is required");
        basePath.Guard("Base path is required");

        // The base path goes first here. For example, full path C:\data\ws\a.txt with base C:\data
        // gives ws\a.txt on Windows; paths on different roots come back unchanged.
        return Path.GetRelativePath(basePath, fullPath);
    }
}
