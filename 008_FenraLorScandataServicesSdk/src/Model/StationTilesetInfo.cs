/*
 * Describes how a station's image is served as tiles. It holds the tileset address, the tile width
 * and height, the resized image size, the number of levels and a tile template string.
 */
using System;

namespace FenraLor.ScandataServices.Sdk.Model
{
    public class StationTilesetInfo
    {
        /// <summary>
        /// Tileset’s URL for the station.
        /// </summary>
        public Uri? TilesetUrl { get; set; }

        /// <summary>
        /// Station’s tilesets’s tile width.
        /// </summary>
        public int TileWidth { get; set; }

        /// <summary>
        /// Station’s tilesets’s tile height.
        /// </summary>
        public int TileHeight { get; set; }
        
        /// <summary>
        /// Station’s resized width.
        /// </summary>
        public int ResizedWidth { get; set; }
        
        /// <summary>
        /// Station's resized height, paired with ResizedWidth. Like the other integer fields, it
        /// reads as zero when the payload leaves it out.
        /// </summary>
        public int ResizedHeight { get; set; }

        /// <summary>
        /// Station’s number of levels.
        /// </summary>
        public int Levels { get; set; }

        /// <summary>
        /// Station’s template.
        /// </summary>
        public string? TileTemplate { get; set; }
    }
}
