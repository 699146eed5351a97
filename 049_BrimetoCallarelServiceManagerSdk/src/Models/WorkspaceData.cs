/*
 * Immutable holder that pairs a workspace's total size in bytes with its file list, both set once
 * at construction.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

/// <summary>
/// Implementation of <see cref="IWorkspaceData"/> interface.
/// </summary>
public class WorkspaceData : IWorkspaceData
{
    private readonly long _size;
    private readonly IEnumerable<string> _files;

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkspaceData"/> class.
    /// </summary>
    /// <param name="size">The total size of the workspace data in bytes.</param>
    /// <param name="files">The files within the workspace data.</param>
    public WorkspaceData(long size, IEnumerable<string> files)
    {
        _size = size;
        // Keeps the given sequence reference rather than a copy, so a lazy sequence is enumerated
        // again on each read of Files.
        _files = files;
    }

    /// <inheritdoc/>
    public long Size => _size;

    /// <inheritdoc/>
    public IEnumerable<string> Files => _files;
}
