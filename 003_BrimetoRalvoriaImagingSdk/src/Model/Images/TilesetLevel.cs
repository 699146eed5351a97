namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images
{
    /// <summary>
    /// One zoom level of a tileset.
    /// </summary>
    public class TilesetLevel
    {
        /// <summary>
        /// Zoom level.
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Width of the whole image at this level, in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height of the whole image at this level, in pixels.
        /// </summary>
        public int Height { get; set; }
    }
}
