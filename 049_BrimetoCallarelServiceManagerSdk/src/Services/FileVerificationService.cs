/*
 * Checks that a destination directory tree matches a source tree. It lists every file under both
 * roots and wraps each one through the file factory together with its root. It fails fast on files
 * that are missing from the destination, then on extra files. Only after that does it compare the
 * size and last-modified time of the shared files in parallel. Per-file results go to a
 * VerificationProgress sized by the source file count, and failures are collected under a lock.
 * Any exception other than the three specific verification ones is logged and wrapped as
 * WorkspaceVerificationException.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions.WorkspaceVerificationExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Services
{
    /// <summary>
    /// Service for comparing contents of source and destination directories.
    /// </summary>
    internal class FileVerificationService : IVerificationService
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly IFileFactory _fileFactory;
        private readonly FileNameWithRelativePathComparer _fileNameWithRelativePathComparer;
        private readonly FileSizeComparer _fileSizeComparer;
        private readonly FileLastModifiedComparer _fileLastModifiedComparer;
        private readonly ILogger<FileVerificationService> _logger;

        public FileVerificationService(
            IFileSystemService fileSystemService,
            IFileFactory fileFactory,
            FileNameWithRelativePathComparer fileNameWithRelativePathComparer,
            FileSizeComparer fileSizeComparer,
            FileLastModifiedComparer fileLastModifiedComparer,
            ILogger<FileVerificationService> logger)
        {
            _fileSystemService = fileSystemService ?? throw new ArgumentNullException(nameof(fileSystemService));
            _fileFactory = fileFactory ?? throw new ArgumentNullException(nameof(fileFactory));
            _fileNameWithRelativePathComparer = fileNameWithRelativePathComparer ?? throw new ArgumentNullException(nameof(fileNameWithRelativePathComparer));
            _fileSizeComparer = fileSizeComparer ?? throw new ArgumentNullException(nameof(fileSizeComparer));
            _fileLastModifiedComparer = fileLastModifiedComparer ?? throw new ArgumentNullException(nameof(fileLastModifiedComparer));
            _logger = logger.Guard(nameof(logger));
        }

        /// <summary>
        /// All work runs on a thread-pool task. The token is also handed to Task.Run, so a token
        /// that is already cancelled yields a cancelled task and no file is listed.
        /// </summary>
        public Task VerifyDirectories(
            string sourcePath,
            string destPath,
            IProgress<DirectoryMoveProgress>? progress,
            CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Get all files from source directory
                    var srcFiles = _fileSystemService
                        .GetFiles(sourcePath, "*", SearchOption.AllDirectories)
                        .Select(f => _fileFactory.CreateFileSource(f, sourcePath))
                        .ToList();

                    // Get all files from destination directory
                    var destFiles = _fileSystemService
                        .GetFiles(destPath, "*", SearchOption.AllDirectories)
                        .Select(f => _fileFactory.CreateFileSource(f, destPath))
                        .ToList();

                    // Report total files to process
                    var totalFiles = srcFiles.Count;
                    // The total counts source files only. Since the checks below throw unless both
                    // trees hold the same relative paths, this also equals the number of files
                    // verified.
                    _logger.LogInformation($"Verifying {totalFiles} files.");
                    var verificationProgress = new VerificationProgress(progress, totalFiles);

                    // Find missing files in destination
                    var missingFiles = srcFiles.Except(destFiles, _fileNameWithRelativePathComparer).ToList();
                    if (missingFiles.Any())
                    {
                        foreach (var missingFile in missingFiles)
                        {
                            _logger.LogError($"{missingFile} was not found in destination: {destPath}");
                        }

                        // Missing files are checked before extra files. When both kinds exist,
                        // only this exception is thrown. The general catch below excludes it, so
                        // the caller receives it unwrapped.
                        throw new FileNotFoundInDestinationException(
                            $"File(s) missing in destination directory: {string.Join(", ", missingFiles.Select(f => f.RelativePath))}");
                    }

                    // Find extra files in destination
                    var extraFiles = destFiles.Except(srcFiles, _fileNameWithRelativePathComparer).ToList();
                    // Mirror of the missing check. Example: destination {a.txt, old.log} against
                    // source {a.txt} gives extraFiles = [old.log].
                    if (extraFiles.Any())
                    {
                        foreach (var extraFile in extraFiles)
                        {
                            _logger.LogError($"{extraFile} was found in the destination directory {destPath}, but not in the source directory {sourcePath}");
                        }

                        throw new ExtraFileInDestinationException(
                            $"Extra file(s) found in destination directory: {string.Join(", ", extraFiles.Select(f => f.RelativePath))}");
                    }

                    // Compare matching files for size and date if they exist in both directories
                    var filesToVerify = srcFiles.Intersect(destFiles, _fileNameWithRelativePathComparer).ToList();
                    // Block workers run on several threads at once. List is not thread-safe, so
                    // every Add goes through failedFilesLock.
                    var failedFiles = new List<string>();
                    var failedFilesLock = new object();

                    // Use TPL Dataflow ActionBlock for parallel processing
                    var actionBlock = new System.Threading.Tasks.Dataflow.ActionBlock<IFile>(
                        sourceFile =>
                    {
                        var relativePath = sourceFile.RelativePath;

                        try
                        {
                            verificationProgress.ReportStarted(relativePath);

                            // Find corresponding file in destination
                            var destFile = destFiles.First(f => _fileNameWithRelativePathComparer.Equals(f, sourceFile));

                            var sizesMatch = _fileSizeComparer.Equals(sourceFile, destFile);
                            var datesMatch = _fileLastModifiedComparer.Equals(sourceFile, destFile);

                            // Both comparers must agree. A mismatch in either marks the file
                            // failed, but the other files keep being processed so that the summary
                            // lists every failure.
                            if (!sizesMatch || !datesMatch)
                            {
                                var error = $"Size match: {sizesMatch}, Date match: {datesMatch}";
                                _logger.LogError($"File verification mismatch for {relativePath}. {error}");

                                lock (failedFilesLock)
                                {
                                    failedFiles.Add(relativePath);
                                }

                                verificationProgress.ReportCompleted(relativePath, false, $"Failed: {relativePath} ({error})");
                            }
                            else
                            {
                                verificationProgress.ReportCompleted(relativePath, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catching per file keeps one bad file from faulting the whole block.
                            // The error is counted the same way as a mismatch.
                            _logger.LogError(ex, $"Error verifying file {relativePath}");
                            lock (failedFilesLock)
                            {
                                failedFiles.Add(relativePath);
                            }
                            verificationProgress.ReportCompleted(relativePath, false, $"Error: {relativePath} ({ex.Message})");
                        }
                    },
                        new System.Threading.Tasks.Dataflow.ExecutionDataflowBlockOptions
                        {
                            MaxDegreeOfParallelism = 4, // Adjust based on system capabilities
                            CancellationToken = cancellationToken
                        });

                    // Post all files to the action block
                    foreach (var file in filesToVerify)
                    {
                        actionBlock.Post(file);
                    }

                    // Signal completion and wait for all files to be processed
                    actionBlock.Complete();
                    // Wait throws OperationCanceledException if the token fires during the wait. A
                    // block that faulted or was cancelled instead surfaces as an
                    // AggregateException, which the second catch turns into a mismatch exception.
                    actionBlock.Completion.Wait(cancellationToken);

                    // This runs only after every posted file has finished, so the message names
                    // all failed paths. Example: two failures give "File mismatch found in 2
                    // files: x, y".
                    if (failedFiles.Any())
                    {
                        var summaryError = $"Verification failed for {failedFiles.Count} files";
                        verificationProgress.ReportCompleted(summaryError);
                        throw new FileMismatchFoundDuringVerificationException(
                            $"File mismatch found in {failedFiles.Count} files: {string.Join(", ", failedFiles)}");
                    }
                        
                    verificationProgress.ReportCompleted("Verification completed successfully");
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // The filter restricts this path to cancellation of this call's own token. The
                    // progress sink is told, and the original exception is rethrown unchanged.
                    progress?.Report(new DirectoryMoveProgress(new VerifyStage(), "Verification cancelled"));
                    throw;
                }
                catch (AggregateException aggregateEx)
                {
                    progress?.Report(new DirectoryMoveProgress(new VerifyStage(), $"Verification failed with multiple errors"));
                    throw new FileMismatchFoundDuringVerificationException("File mismatch found during verification", aggregateEx);
                }
                catch (Exception ex) when (ex is not FileNotFoundInDestinationException
                    and not ExtraFileInDestinationException
                    and not FileMismatchFoundDuringVerificationException)
                {
                    progress?.Report(new DirectoryMoveProgress(new VerifyStage(),
                        $"Verification failed: {ex.Message}"));
                    _logger.LogError(ex, "Verification failed: source and destination files do not match");
                    throw new WorkspaceVerificationException("General verification failure", ex);
                }
            }, cancellationToken);
        }
    }
}
