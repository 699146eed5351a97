using System;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Exception thrown when a file upload operation fails.
    /// </summary>
    public class FileUploadFailedException : Exception
    {
        /// <summary />
        public FileUploadFailedException() { }

        /// <summary />
        public FileUploadFailedException(string message) : base(message) { }

        /// <summary />
        public FileUploadFailedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
