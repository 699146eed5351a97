/*
 * Reports the progress of one file upload as an immutable value. The project id, point cloud id,
 * local path and completion flag are always set. The file id, destination, byte counts and error
 * are optional and stay null unless the reporter supplies them.
 */
using Azure.Storage.DataMovement;
using System;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// A readonly struct, so each report is a copy and a later report never changes one already
    /// received.
    /// </summary>
    public readonly struct UploadStatus
    {
        public UploadStatus(string projectId, string pointcloudId, string filePath, bool isCompleted, string? fileId = null, string? destinationPath = null, long? bytesTransferred = null, long? totalSize = null, Exception? error = null)
        {
            ProjectId = projectId;
            PointcloudId = pointcloudId;
            FilePath = filePath;
            IsCompleted = isCompleted;
            FileId = fileId;
            DestinationPath = destinationPath;
            BytesTransferred = bytesTransferred;
            TotalSize = totalSize;
            Error = error;
        }

        public string ProjectId { get; }

        public string PointcloudId { get; }

        public string FilePath { get; }

        /// <summary>
        /// IsCompleted and Error are independent, so a report can carry both a completion flag and
        /// an exception.
        /// </summary>
        public bool IsCompleted { get; }

        public string? FileId { get; }

        public string? DestinationPath { get; }

        /// <summary>
        /// When both counts are set, BytesTransferred divided by TotalSize gives the fraction done;
        /// for example, 250 of 1000 bytes gives 25%.
        /// </summary>
        public long? BytesTransferred { get; }

        public long? TotalSize { get; }

        public Exception? Error { get; }
    }
}
