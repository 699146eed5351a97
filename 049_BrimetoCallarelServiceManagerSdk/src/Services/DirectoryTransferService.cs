/*
 * Moves a directory tree to another volume as a fixed series of stages, reporting each stage
 * through the optional progress sink. MoveDirectory validates the paths and the source files, then
 * empties and rebuilds the destination's folder structure. It copies the files through a dataflow
 * block that runs at most four copies at once, then verifies the copy, points the settings at the
 * destination and deletes the source. Any failure or cancellation after validation and before the
 * source is deleted removes the destination again, and a failure of that removal surfaces as its
 * own exception. The public helpers are also usable on their own, but MoveDirectory calls them in
 * the order the stages need.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions.WorkspaceVerificationExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using Brimeto.Callarel.Validation;
using Microsoft.Extensions.Logging;
using System.Security;
using System.Threading.Tasks.Dataflow;


namespace Brimeto.Callarel.ServiceManager.Sdk.Services
{
    /// <summary>
    /// Each constructor dependency is passed through Guard once and stored in a field, and all
    /// file-system access except directory attributes goes through _fileSystemService.
    /// </summary>
    internal class DirectoryTransferService(
        IFileSystemService fileSystemService,
        IVerificationService fileVerifier,
        ILogger<DirectoryTransferService> logger
    ) : IDirectoryTransferService
    {
        private readonly ILogger<DirectoryTransferService> _logger = logger.Guard(nameof(logger));

        private readonly IFileSystemService _fileSystemService =
            fileSystemService.Guard(nameof(fileSystemService));

        private readonly IVerificationService _fileVerifier = fileVerifier.Guard(nameof(fileVerifier));

        public async Task<IEnumerable<MoveWarning>> MoveDirectory(
            string sourcePath,
            string destPath,
            IWorkspaceSettingsService settingsService,
            IProgress<DirectoryMoveProgress>? progress,
            CancellationToken cancellationToken = default
        )
        {
            long totalSize = 0;
            var destinationPrepared = false;
            try
            {
                // The stage is reported before the argument guards run, so a listener sees
                // Initializing even when a guard then fails.
                progress?.Report(new DirectoryMoveProgress(new InitializingStage()));
                sourcePath.Guard(nameof(sourcePath));
                destPath.Guard(nameof(destPath));
                settingsService.Guard(nameof(settingsService));

                ValidateDirectoryPaths(sourcePath, destPath);
                var workspaceData = ValidateWorkspaceStorage(sourcePath, destPath);

                destinationPrepared = true;
                // The destination is emptied first so the copy starts from nothing; if this fails,
                // the exception bypasses the general handler below, so no second cleanup is
                // attempted.
                if (!CleanupDirectory(destPath))
                {
                    throw new CleanupDestinationDirectoryFailedException();
                }
                
                
                _fileSystemService.CreateDirectory(destPath);
                var subdirs = _fileSystemService.GetDirectories(sourcePath, "*", SearchOption.AllDirectories);
                foreach (var dir in subdirs)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Each target path swaps the source prefix for the destination, for example
                    // D:\Data\a\b with source D:\Data and destination E:\Data becomes E:\Data\a\b.
                    var newDir = dir.Replace(sourcePath, destPath);
                    _fileSystemService.CreateDirectory(newDir);
                }
                
                // This first copy report counts files, while the reports from parallelProgress
                // below are measured in bytes against totalSize.
                progress?.Report(new DirectoryMoveProgress(new CopyStage(), 0, workspaceData.Files.Count()));
                totalSize = workspaceData.Files.Sum(_fileSystemService.GetFileLength);

                // The factory turns an aggregated processed/total pair into a CopyStage report, so
                // per-file byte counts from concurrent copies are combined into one figure.
                var parallelProgress = new ParallelOperationProgress<string, DirectoryMoveProgress>(
                    progress,
                    totalSize,
                    (processed, total) => new DirectoryMoveProgress(new CopyStage(), processed, total),
                    1
                );

                // Configure the ActionBlock  
                var copyBlock = new ActionBlock<string>(
                    async filePath =>
                    {
                        await Task.Run(
                            async () =>
                            {
                                var destinationPath = filePath.Replace(sourcePath, destPath);
                                var fileSize = _fileSystemService.GetFileLength(filePath);

                                var fileProgress = new Progress<long>(bytesCopied =>
                                {
                                    // bytesCopied is cumulative for this file, and filePath keys
                                    // it, so parallelProgress can tell the file's updates apart
                                    // from those of the other copies running at the same time.
                                    parallelProgress.Update(filePath, bytesCopied, fileSize);
                                });

                                // The buffer follows the file size within 80 KB to 1 MB, for
                                // example 10 KB gives 81920, 500 KB gives 512000 and 5 MB gives
                                // 1048576.
                                await _fileSystemService.CopyFileWithProgressAsync(
                                    filePath,
                                    destinationPath,
                                    overwrite: true,
                                    bufferSize: Math.Clamp(fileSize, 80 * 1024, 1024 * 1024),
                                    progress: fileProgress,
                                    cancellationToken: cancellationToken
                                );
                            },
                            cancellationToken
                        );
                    },
                    new ExecutionDataflowBlockOptions
                    {
                        MaxDegreeOfParallelism = 4, // Limit the number of concurrent tasks  
                        CancellationToken = cancellationToken,
                    }
                );

                // Post files to the ActionBlock  
                foreach (var file in workspaceData.Files)
                {
                    // Each file is queued to the block, and with no bounded capacity set,
                    // SendAsync accepts every file without waiting.
                    await copyBlock.SendAsync(file);
                }

                copyBlock.Complete();
                // Awaiting Completion rethrows a copy failure, or throws an
                // OperationCanceledException if the token fired, so either reaches the catch
                // blocks and triggers destination cleanup.
                await copyBlock.Completion;

                progress?.Report(
                    new DirectoryMoveProgress(
                        new CopyStage(),
                        workspaceData.Files.Count(),
                        workspaceData.Files.Count()
                    )
                );

                progress?.Report(new DirectoryMoveProgress(new VerifyStage(), 0, workspaceData.Files.Count()));
                // Verification runs before the settings change, so the configuration is only
                // pointed at a copy that has passed VerifyDirectories.
                await _fileVerifier.VerifyDirectories(sourcePath, destPath, progress, cancellationToken);
                progress?.Report(
                    new DirectoryMoveProgress(
                        new VerifyStage(),
                        workspaceData.Files.Count(),
                        workspaceData.Files.Count()
                    )
                );

                progress?.Report(new DirectoryMoveProgress(new UpdateConfigurationSettingsStage()));
                // The configuration is updated before the source is deleted, so at every step at
                // least one complete copy is the one the settings name.
                await settingsService.UpdateConfigurationFileAsync(destPath);

                progress?.Report(new DirectoryMoveProgress(new DeleteSourceStage()));
                // A failed source deletion is returned as a warning instead of thrown, because a
                // throw here would reach the general handler and delete the destination, which by
                // now is the only configured copy.
                if (!CleanupDirectory(sourcePath))
                {
                    var warnings = new List<MoveWarning>()
                    {
                        new() { Type = Enumerations.MoveWarningType.SourceDeletionFailed },
                    };
                    // Report that deletion failed as a warning, but don't throw
                    return warnings;
                }
                progress?.Report(new DirectoryMoveProgress(new CompletedStage()));
                return new List<MoveWarning>();
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("Directory move operation was cancelled");
                // The partial destination is removed before the cancellation is rethrown; if
                // removal fails, the cleanup exception replaces the cancellation.
                if (!CleanupDirectory(destPath))
                {
                    throw new CleanupDestinationDirectoryFailedException();
                }
                throw; // Rethrow the cancellation exception 
            }
            catch (Exception ex) when (ex is not CleanupDestinationDirectoryFailedException)
            {
                // Any other failure after validation also removes the partial destination, and if
                // that removal fails the original exception is kept as the inner exception.
                if (destinationPrepared && !CleanupDirectory(destPath))
                {
                    throw new CleanupDestinationDirectoryFailedException(ex);
                }
                throw; // Rethrow the exception to indicate failure
            }
        }

        /// <summary>
        /// The checks run in order: source exists, destination volume found, volumes differ, then
        /// the write probe, which is the only check that touches the destination.
        /// </summary>
        public void ValidateDirectoryPaths(string sourcePath, string destPath)
        {
            if (!_fileSystemService.DirectoryExists(sourcePath))
            {
                throw new SourceDirectoryNotFoundException();
            }

            var drives = _fileSystemService.GetLogicalDrives();

            // The appended backslash makes a bare drive such as E: give a root with a trailing
            // separator, which is the form logical drive roots take; SingleOrDefault throws if
            // more than one drive matches.
            var destDrive = drives.SingleOrDefault(di =>
                string.Equals(
                    di.RootDirectoryFullName,
                    _fileSystemService.GetPathRoot(destPath + "\\"),
                    StringComparison.OrdinalIgnoreCase
                )
            );

            var sourceDrive = drives.SingleOrDefault(di =>
                string.Equals(
                    di.RootDirectoryFullName,
                    _fileSystemService.GetPathRoot(sourcePath + "\\"),
                    StringComparison.OrdinalIgnoreCase
                )
            );

            if (destDrive == null)
            {
                throw new DestinationDriveNotFoundException(
                    "Destination volume not found: " + _fileSystemService.GetPathRoot(destPath) + "\\"
                );
            }

            // An unmatched source drive skips this check, so only two known and equal roots are
            // rejected.
            if (sourceDrive != null && destDrive.RootDirectoryFullName == sourceDrive.RootDirectoryFullName)
            {
                throw new IdenticalSourceAndDestinationDataPathsException(
                    "Source and destination must be on different volumes"
                );
            }

            if (!HasRequiredDirectoryPermissions(destPath))
            {
                throw new WorkspaceAccessPermissionException("No write permission to destination: " + destPath);
            }
        }

        /// <summary>
        /// The returned file list is enumerated again by MoveDirectory for sizes, counts and
        /// posting, so it is the fixed set of files that gets moved.
        /// </summary>
        public IWorkspaceData ValidateWorkspaceStorage(string sourcePath, string destPath)
        {
            var workspaceFiles = _fileSystemService.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories);
            var totalSize = workspaceFiles.Sum(_fileSystemService.GetFileLength);
            var freeSpace = _fileSystemService.GetAvailableFreeSpace(destPath);

            // Equal sizes also fail, for example 100 bytes needed with 100 bytes free throws, so
            // the copy always leaves some space free.
            if (totalSize >= freeSpace)
            {
                _logger.LogError(
                    $"Not enough space on destination drive. Required: {totalSize} bytes, Available: {freeSpace} bytes"
                );
                throw new InsufficientDestinationStorageException();
            }
            // The lock check runs only after the space check passes, so a volume that is too small
            // is reported before any locked files.
            if (_fileSystemService.HasAnyLockedFiles(workspaceFiles))
            {
                _logger.LogError("One or more source files are locked");
                throw new SourceFilesLockedException();
            }

            return new WorkspaceData(totalSize, workspaceFiles);
        }

        /// <summary>
        /// A missing directory counts as success, and any exception is logged and turned into false
        /// so callers decide whether to throw or warn.
        /// </summary>
        public bool CleanupDirectory(string dirPath)
        {
            try
            {
                if (_fileSystemService.DirectoryExists(dirPath))
                {
                    // Read-only files are cleared first, because a recursive delete stops at a
                    // read-only file on Windows.
                    ClearReadOnlyAttributes(dirPath);
                    _fileSystemService.DeleteDirectory(dirPath, recursive: true);
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to clean up directory: " + dirPath);
                return false;
            }
        }

        private void ClearReadOnlyAttributes(string directoryPath)
        {
            // Clear attributes recursively  
            foreach (var file in _fileSystemService.GetFiles(directoryPath, "*", SearchOption.AllDirectories))
            {
                try
                {
                    var attributes = _fileSystemService.GetFileAttributes(file);
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        _fileSystemService.SetFileAttributes(file, attributes & ~FileAttributes.ReadOnly);
                        _logger?.LogInformation("Cleared read-only attribute from file: {FilePath}", file);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one file is logged and skipped so the rest are still cleared,
                    // though the delete that follows may then fail and return false.
                    _logger?.LogWarning(ex, "Unable to clear attributes for file: {FilePath}", file);
                }
            }

            // Clear attributes for directories  
            foreach (
                var dir in _fileSystemService.GetDirectories(directoryPath, "*", SearchOption.AllDirectories)
            )
            {
                try
                {
                    // File.GetAttributes and SetAttributes accept directory paths as well, and
                    // here they go straight to the file system rather than through
                    // _fileSystemService.
                    var attributes = File.GetAttributes(dir);
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(dir, attributes & ~FileAttributes.ReadOnly);
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Unable to clear attributes for directory: {DirPath}", dir);
                }
            }
        }

        /// <summary>
        /// Write access is probed by actually creating a randomly named directory and a file inside
        /// it, so the result reflects real rights rather than inspected access rules.
        /// </summary>
        private bool HasRequiredDirectoryPermissions(string path)
        {
            try
            {
                // Create a temporary directory for permission testing
                var tempDirName = "_test_" + _fileSystemService.GetRandomFileName();
                var tempDir = _fileSystemService.CombinePaths(path, tempDirName);
                var testFile = _fileSystemService.CombinePaths(tempDir, _fileSystemService.GetRandomFileName());

                // The test file opens with DeleteOnClose and a buffer size of 1, so leaving the
                // using block removes it and the directory can then be deleted.
                _fileSystemService.CreateDirectory(tempDir);

                // Try to create and write to a test file
                using (_fileSystemService.CreateFile(testFile, 1, FileOptions.DeleteOnClose)) { }

                // Cleanup - DeleteOnClose will handle the file, but we still want to delete the directory
                _fileSystemService.DeleteDirectory(tempDir, recursive: true);

                // Every exception type below yields false, and the catches differ only in the
                // logged message, so the caller sees a plain permission failure.
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                _logger?.LogInformation("Access denied to path: " + path);
                return false;
            }
            catch (SecurityException)
            {
                _logger?.LogInformation("Security restrictions prevent access to path: " + path);
                return false;
            }
            catch (IOException ex)
            {
                _logger?.LogInformation(ex, "IO error while checking permissions for path: " + path);
                return false;
            }
            catch (Exception ex)
            {
                _logger?.LogInformation(ex, "Unexpected error while checking permissions for path: " + path);
                return false;
            }
        }
    }
}
