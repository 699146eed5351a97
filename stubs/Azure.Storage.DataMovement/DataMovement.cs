// Stand-in for Azure.Storage.DataMovement (not served here): a transfer manager that copies one
// local file to a local path or to a blob, with byte progress and failed-item reporting, as the
// scan data SDK (008) calls it. Only the members that code calls.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace Azure.Storage.DataMovement
{
    /// <summary>One end of a transfer.</summary>
    public abstract class StorageResource
    {
        internal abstract Task CopyFromAsync(string sourcePath, IProgress<long> progress, CancellationToken cancellationToken);
    }

    /// <summary>Gives resources for files on this machine.</summary>
    public class LocalFilesStorageResourceProvider
    {
        public StorageResource FromFile(string filePath)
        {
            return new LocalFileStorageResource(filePath);
        }
    }

    internal sealed class LocalFileStorageResource : StorageResource
    {
        private readonly string path;

        public LocalFileStorageResource(string path)
        {
            this.path = Path.GetFullPath(path);
        }

        public string FilePath => path;

        internal override async Task CopyFromAsync(string sourcePath, IProgress<long> progress, CancellationToken cancellationToken)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            using var source = File.OpenRead(sourcePath);
            using var destination = File.Create(path);
            var buffer = new byte[81920];
            long total = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
            {
                await destination.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                total += read;
                progress?.Report(total);
            }
        }
    }

    /// <summary>How the progress of a transfer is reported.</summary>
    public class TransferProgressHandlerOptions
    {
        public IProgress<TransferProgress> ProgressHandler { get; set; }

        public bool TrackBytesTransferred { get; set; }
    }

    /// <summary>A progress report of a transfer.</summary>
    public class TransferProgress
    {
        public long? BytesTransferred { get; internal set; }
    }

    /// <summary>Options of one transfer.</summary>
    public class TransferOptions
    {
        public TransferProgressHandlerOptions ProgressHandlerOptions { get; set; }

        /// <summary>Raised when an item of the transfer fails.</summary>
        public event SyncAsyncEventHandler<TransferItemFailedEventArgs> ItemTransferFailed;

        internal Task RaiseItemTransferFailedAsync(TransferItemFailedEventArgs args)
        {
            return ItemTransferFailed?.Invoke(args) ?? Task.CompletedTask;
        }
    }

    /// <summary>Tells which item failed and why.</summary>
    public class TransferItemFailedEventArgs : SyncAsyncEventArgs
    {
        public TransferItemFailedEventArgs(Exception exception, bool isRunningSynchronously, CancellationToken cancellationToken)
            : base(isRunningSynchronously, cancellationToken)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>The state of a transfer.</summary>
    public class TransferStatus
    {
        public bool HasFailedItems { get; internal set; }
    }

    /// <summary>A running transfer.</summary>
    public class TransferOperation
    {
        private readonly Task task;

        internal TransferOperation(Task task, TransferStatus status)
        {
            this.task = task;
            Status = status;
        }

        public TransferStatus Status { get; }

        /// <summary>Waits for the transfer to end; a failed item does not throw here (see the status).</summary>
        public Task WaitForCompletionAsync(CancellationToken cancellationToken = default)
        {
            return task.WaitAsync(cancellationToken);
        }
    }

    /// <summary>Starts transfers; each copies its source file to its destination.</summary>
    public class TransferManager
    {
        public Task<TransferOperation> StartTransferAsync(StorageResource sourceResource, StorageResource destinationResource,
            TransferOptions transferOptions = default, CancellationToken cancellationToken = default)
        {
            if (sourceResource is not LocalFileStorageResource source)
            {
                throw new NotSupportedException("Only local files can be the source of a transfer.");
            }
            var status = new TransferStatus();
            var handler = transferOptions?.ProgressHandlerOptions?.ProgressHandler;
            var task = Task.Run(async () =>
            {
                try
                {
                    await destinationResource.CopyFromAsync(source.FilePath, handler == null ? null : new SyncProgress(handler), cancellationToken);
                    handler?.Report(new TransferProgress { BytesTransferred = new FileInfo(source.FilePath).Length });
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    status.HasFailedItems = true;
                    if (transferOptions != null)
                    {
                        await transferOptions.RaiseItemTransferFailedAsync(new TransferItemFailedEventArgs(ex, false, cancellationToken));
                    }
                }
            }, cancellationToken);
            return Task.FromResult(new TransferOperation(task, status));
        }

        private sealed class SyncProgress : IProgress<long>
        {
            private readonly IProgress<TransferProgress> handler;

            public SyncProgress(IProgress<TransferProgress> handler)
            {
                this.handler = handler;
            }

            public void Report(long value)
            {
                handler.Report(new TransferProgress { BytesTransferred = value });
            }
        }
    }
}

namespace Azure.Storage.DataMovement.Blobs
{
    /// <summary>Gives resources for blobs, addressed by a URI that carries its own access (SAS).</summary>
    public class BlobsStorageResourceProvider
    {
        public StorageResource FromBlob(Uri blobUri)
        {
            return new BlobStorageResource(new BlobClient(blobUri));
        }
    }

    internal sealed class BlobStorageResource : StorageResource
    {
        private readonly BlobClient blob;

        public BlobStorageResource(BlobClient blob)
        {
            this.blob = blob;
        }

        internal override async Task CopyFromAsync(string sourcePath, IProgress<long> progress, CancellationToken cancellationToken)
        {
            using var source = File.OpenRead(sourcePath);
            await blob.UploadAsync(source, new BlobUploadOptions { ProgressHandler = progress }, cancellationToken);
        }
    }
}
