/*
 * Creates file sources backed by the local disk, each a new FileSystemFile built from its full
 * path and base path.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Extensions.Factories;

/// <summary>
/// Factory implementation for creating file sources backed by the local file system.
/// </summary>
public class FileSystemFileFactory : IFileFactory
{
    /// <inheritdoc />
    public IFile CreateFileSource(string fullPath, string basePath)
    {
        return new FileSystemFile(fullPath, basePath);
    }
}
