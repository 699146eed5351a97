/*
 * Describes a station's raw image: its file size in bytes and its original width and height in
 * pixels. None of these is nullable, so a missing value reads as zero.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    public class StationImageInfo
    {
        
        /// <summary>
        /// Station's raw image size in bytes.
        /// </summary>
        public long RawFileSize { get; set; }

        /// <summary>
        /// Station's width in pixles.
        /// </summary>
        public int OriginalWidth { get; set; }

        /// <summary>
        /// Station's height in pixles.
        /// </summary>
        public int OriginalHeight { get; set; }
    }
}
