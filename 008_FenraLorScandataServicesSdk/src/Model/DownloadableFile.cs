using System;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Model representing a file ready to download from SDS
    /// </summary>
    public class DownloadableFile
    {
        /// <summary>
        /// Identifier of the file
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The name of the file
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The date and time the file was created
        /// </summary>
        public DateTime CreatedUtc { get; set; }

        /// <summary>
        /// The size of the file in bytes
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// The link to download the file with a short-lived access token.
        /// </summary>
        public string DownloadLink { get; set; }
    }
}
