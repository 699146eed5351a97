using System;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images
{
    public class ImageCreated
    {
        /// <summary>
        /// Unique ID of the image.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Path to the image.
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Current status of the image creation.
        /// </summary>
        public UploadStatus Status { get; set; }

        /// <summary>
        /// URL to use to update/upload the image.
        /// </summary>
        public Uri? UploadUrl { get; set; }

        /// <summary>
        /// Indicates if multipart support is enabled to support chunked file uploads for large files.
        /// </summary>
        public bool? Multipart { get; set; }

        /// <summary>
        /// Specifies the classification and convertibility of an image's content. Auto-concluded during image detection process. Only needed for an image already uploaded via the source file staging process
        /// </summary>
        public ImageType ImageType { get; set; }

        /// <summary>
        /// Date and time the item was created.
        /// RFC 3339 formatted date-time with UTC timezone. The value will be converted to UTC - 2025-12-24T23:45:32Z.
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// GUID of the user who created the item.
        /// </summary>
        public string? CreatedBy { get; set; }
    }
}
