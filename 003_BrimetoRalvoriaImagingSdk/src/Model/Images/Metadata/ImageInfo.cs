using System.Text.Json.Serialization;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata
{
    public class ImageInfo
    {
        /// <summary>
        /// Size, in bytes, of the raw file content.
        /// </summary>
        public long RawFileSize { get; set; }

        /// <summary>
        /// original width in pixels of the image captured by the camera
        /// the same value as the 'FullWidth' in the TilesetOptions
        /// 'width' in the Image matrix
        /// </summary>
        public int OriginalWidth { get; set; }

        /// <summary>
        /// original height in pixels of the image captured by the camera
        /// the same value as the 'FullHeight' in the TilesetOptions
        /// 'height' in the Image matrix
        /// </summary>
        public int OriginalHeight { get; set; }
    }
}
