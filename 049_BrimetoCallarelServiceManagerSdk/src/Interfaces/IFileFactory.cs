namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

/// <summary>
/// Provides methods to create file instances.
/// </summary>
public interface IFileFactory
{
    /// <summary>
    /// Creates a new file source by combining a base path with an existing full file path.
    /// It calculates the relative path automatically.
    /// </summary>
    /// <param name="fullPath">The full file path.</param>
    /// <param name="basePath">The base path.</param>
    /// <returns>A new IFile instance.</returns>
    IFile CreateFileSource(string fullPath, string basePath);
}
