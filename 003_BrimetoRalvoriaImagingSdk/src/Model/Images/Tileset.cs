using System;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images
{
    /// <summary>
    /// The tileset of an image.
    /// </summary>
    public class Tileset
    {
        /// <summary>
        /// Status of the tileset: Pending until uploaded, Processing while the service unpacks it, then Ready.
        /// </summary>
        public UploadStatus Status { get; set; }

        /// <summary>
        /// URL to upload the tileset file to.
        /// </summary>
        public Uri? UploadUrl { get; set; }
    }
}
