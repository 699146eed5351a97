/*
 * Contract for relocating a directory tree: checking the two paths, checking that the destination
 * can hold the workspace data, moving with progress reports and cancellation, and removing a
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IDirectoryTransferService
{
    /// <summary>
    /// Returns the non-fatal problems as MoveWarning values, so callers must inspect the result
    /// even when no exception is thrown.
    /// </summary>
    Task<IEnumerable<MoveWarning>> MoveDirectory(string sourcePath, string destPath, IWorkspaceSettingsService settingsService, IProgress<DirectoryMoveProgress> progress, CancellationToken cancellationToken = default);

    void ValidateDirectoryPaths(string sourcePath, string destPath);

    IWorkspaceData ValidateWorkspaceStorage(string sourcePath, string destPath);

    bool CleanupDirectory(string dirPath);
}
