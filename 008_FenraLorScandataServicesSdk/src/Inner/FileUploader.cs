/*
 * Sends local files to the upload links that the service returned for them, one after another,
 * through the storage transfer manager. Progress goes out as UploadStatus: the totals of the whole
 * batch and the bytes of the file in flight. A file that fails stops the batch: its reason is
 * reported and FileUploadFailedException is thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.DataMovement;
using Azure.Storage.DataMovement.Blobs;

namespace FenraLor.ScandataServices.Sdk.Inner
{
    /// <summary>
    /// Files go strictly one after another, since each transfer is awaited before the next starts.
    /// Each UploadAsync call uses its own TransferManager.
    /// </summary>
    internal class FileUploader
    {
        private readonly LocalFilesStorageResourceProvider localFiles = new LocalFilesStorageResourceProvider();
        private readonly BlobsStorageResourceProvider blobs = new BlobsStorageResourceProvider();

        /// <summary>
        /// Each entry is (local file path, upload link, size in bytes).
        /// </summary>
        internal async Task UploadAsync((string, string, long)[] files, IProgress<UploadStatus> progress, CancellationToken cancellationToken)
        {
            // The total comes from the sizes given in the tuples, not from the disk. For files of
            // 100 and 50 bytes, with the second 20 bytes in, the report shows 120 of 150.
            long totalBytes = files.Sum(f => f.Item3);
            long bytesDone = 0;
            int filesDone = 0;
            var transferManager = new TransferManager();

            foreach (var (filePath, uploadLink, size) in files)
            {
                // Cancellation is checked between files and is also passed into the transfer and
                // its wait.
                cancellationToken.ThrowIfCancellationRequested();
                var fileName = Path.GetFileName(filePath);
                // The failure is kept per file. The ItemTransferFailed handler sets it through
                // this captured variable.
                Exception failure = null;

                var options = new TransferOptions
                {
                    ProgressHandlerOptions = new TransferProgressHandlerOptions
                    {
                        TrackBytesTransferred = true,
                        ProgressHandler = new SyncProgress<TransferProgress>(p =>
                        {
                            // A report without a byte count counts as 0 for the current file.
                            var current = p.BytesTransferred ?? 0;
                            // Progress may be null; then no status is reported.
                            progress?.Report(new UploadStatus
                            {
                                TotalBytes = totalBytes,
                                BytesTransferred = bytesDone + current,
                                TotalNumberOfFiles = files.Length,
                                NumberOfFilesTransferred = filesDone,
                                CurrentFilename = fileName,
                                CurrentFileTotalBytes = size,
                                CurrentFileBytesTransferred = current,
                            });
                        }),
                    },
                };
                options.ItemTransferFailed += args =>
                {
                    failure = args.Exception;
                    return Task.CompletedTask;
                };

                var operation = await transferManager.StartTransferAsync(
                    localFiles.FromFile(filePath), blobs.FromBlob(new Uri(uploadLink)), options, cancellationToken);
                await operation.WaitForCompletionAsync(cancellationToken);

                // Failure is read from the operation status after completion. The handler may not
                // have set a failure, so the reason falls back to a fixed text.
                if (operation.Status.HasFailedItems)
                {
                    var reason = failure?.Message ?? "Upload failed";
                    // This last report of a failed file leaves CurrentFileBytesTransferred unset,
                    // and its bytes are not added to the batch total.
                    progress?.Report(new UploadStatus
                    {
                        TotalBytes = totalBytes,
                        BytesTransferred = bytesDone,
                        TotalNumberOfFiles = files.Length,
                        NumberOfFilesTransferred = filesDone,
                        CurrentFilename = fileName,
                        CurrentFileTotalBytes = size,
                        FailureReason = reason,
                    });
                    throw new FileUploadFailedException($"{fileName}: {reason}", failure);
                }

                // The batch counters advance by the declared size, so after the last file
                // BytesTransferred equals TotalBytes. With an empty array nothing is reported at
                // all.
                bytesDone += size;
                filesDone++;
                // The completion report shows the current file fully sent, even if the last byte
                // report was lower.
                progress?.Report(new UploadStatus
                {
                    TotalBytes = totalBytes,
                    BytesTransferred = bytesDone,
                    TotalNumberOfFiles = files.Length,
                    NumberOfFilesTransferred = filesDone,
                    CurrentFilename = fileName,
                    CurrentFileTotalBytes = size,
                    CurrentFileBytesTransferred = size,
                });
            }
        }

        /// <summary>
        /// Hands each report on at once, on the reporting thread.
        /// </summary>
        private sealed class SyncProgress<T> : IProgress<T>
        {
            /// <summary>
            /// Unlike Progress&lt;T&gt;, nothing is posted to a captured synchronization context.
            /// Each report reaches the caller at once and reads bytesDone and filesDone as they are
            /// at that moment.
            /// </summary>
            private readonly Action<T> handler;

            public SyncProgress(Action<T> handler)
            {
                this.handler = handler;
            }

            public void Report(T value) => handler(value);
        }
    }
}
