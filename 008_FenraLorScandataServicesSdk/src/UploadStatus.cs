namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Represents the status of an upload operation
    /// </summary>
    public class UploadStatus
    {
        /// <summary>
        /// Total number of bytes to be uploaded
        /// </summary>
        public long TotalBytes { get; internal set; }

        /// <summary>
        /// Number of bytes uploaded so far
        /// </summary>
        public long BytesTransferred { get; internal set; }

        /// <summary>
        /// Tota number of files to be uploaded
        /// </summary>
        public int TotalNumberOfFiles { get; internal set; }

        /// <summary>
        /// Number of files uploaded so far
        /// </summary>
        public int NumberOfFilesTransferred { get; internal set; }

        /// <summary>
        ///  File size of the current file that is being uploaded
        /// </summary>
        public long CurrentFileTotalBytes { get; internal set; }

        /// <summary>
        /// Name of the current file that is being uploaded
        /// </summary>
        public string CurrentFilename { get; internal set; }

        /// <summary>
        /// Number of bytes uploaded of the current file that is being uploaded
        /// </summary>
        public long CurrentFileBytesTransferred { get; internal set; }

        /// <summary>
        /// If the upload fails for any reason, this property will be set to the reason for failure
        /// </summary>
        public string FailureReason { get; internal set; }
    }
}
