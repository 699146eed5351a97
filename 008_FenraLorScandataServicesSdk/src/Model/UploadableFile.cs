/*
 * Describes a file registered on a point cloud and ready to receive content, as AddFilesAsync
 * returns it. It holds the file's id, name, creation time, size in bytes and the link to upload
 * to. CreatedUtc and Size are not nullable, so they read as defaults when absent.
 */
using System;

namespace FenraLor.ScandataServices.Sdk.Model
{
    public class UploadableFile
    {
        /// <summary>
        /// File's ID.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// File's name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// File's creation date.
        /// </summary>
        public DateTime CreatedUtc { get; set; }

        /// <summary>
        /// File's size in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// File's upload URL.
        /// </summary>
        public string? UploadLink { get; set; }
    }
}
