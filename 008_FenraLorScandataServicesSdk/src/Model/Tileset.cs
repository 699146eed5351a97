/*
 * Describes one tileset of a point cloud: its id, format and format version, a free-text status
 * and the root address its content is served from. That root address is the model base an export
 * uses.
 */
using System;

namespace FenraLor.ScandataServices.Sdk.Model
{
    public class Tileset
    {
        /// <summary>
        /// Tileset id.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Tileset's format.
        /// </summary>
        public string? Format { get; set; }

        /// <summary>
        /// Tileset's format version.
        /// </summary>
        public string? FormatVersion { get; set; }

        /// <summary>
        /// Tileset's status.
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// Tileset's root URL. Model base URL for [Export](Exports).
        /// </summary>
        public Uri? RootUrl { get; set; }
    }
}
