using System.Collections.Generic;
using System.Text.Json.Serialization;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images
{
    /// <summary>
    /// Encapsulates the parameters required to create a new tileset, including tile dimensions, file format, and work area details.
    /// </summary>
    /// <remarks>This class is typically used when initiating the creation of a tileset for mapping or rendering
    /// scenarios. All properties must be specified to ensure a valid tileset definition. The class supports deserialization
    /// from JSON using the provided property names.</remarks>
    public class CreateTileset
    {
        /// <summary>
        /// Gets or sets the width of each tile in pixels.
        /// </summary>
        public int TileWidth { get; set; }
        /// <summary>
        /// Gets or sets the height of each tile in pixels.
        /// </summary>
        public int TileHeight { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether multipart data submission is enabled.
        /// </summary>
        /// <remarks>When enabled, this property allows the workflow to accept multipart content for
        /// processing requests. Ensure that the destination and any intermediate services support multipart submissions
        /// before enabling this option.</remarks>
        public bool Multipart { get; set; }
        /// <summary>
        /// Gets or sets the MIME type associated with the resource.
        /// </summary>
        public required string MimeType { get; set; }
        /// <summary>
        /// Gets or sets the file extension associated with the resource. e.g. ".jpg" or ".png"
        /// </summary>
        public required string Extension { get; set; }
        /// <summary>
        /// Gets or sets the bounding box that defines the spatial extent of the work area.
        /// </summary>
        public required BoundingBox BoundingBox { get; set; }
        /// <summary>
        /// Gets or sets the minimum zoom level supported for map rendering or data visualization.
        /// </summary>
        public int MinZoomLevel { get; set; }
        /// <summary>
        /// Gets or sets the maximum zoom level supported for map rendering or data visualization.
        /// </summary>
        public int MaxZoomLevel { get; set; }
        /// <summary>
        /// Gets or sets the collection of tileset levels associated with the current configuration.
        /// </summary>
        /// <remarks>Each element in the collection represents a distinct tileset level, which may define
        /// how tiles are organized, stored, or served for a particular zoom or resolution. The collection should not be
        /// null and typically contains at least one level for valid operation.</remarks>
        public required List<TilesetLevel> Levels { get; set; }
    }
}
