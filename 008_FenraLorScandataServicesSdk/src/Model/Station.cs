/*
 * Describes one scan station of a point cloud as the service returns it. It groups the station's
 * identity and a free-text status with nested geometry, camera calibration, image and tileset
 * details. Every nested part and the capture time are nullable, so code reading a station must
 * check each one before use.
 */
using System;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Reuses the orientation, position, field-of-view and calibration types of
    /// StationCreateRequest. That type adds a file name but has no id, status, image or tileset
    /// data.
    /// </summary>
    public class Station
    {
        /// <summary>
        /// Station's ID.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Station's name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Station's status.
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// Station's Field Of View in degrees.
        /// </summary>
        public StationFieldOfView? FOV { get; set; }

        /// <summary>
        /// Station's position.
        /// </summary>
        public StationPosition? Position { get; set; }

        /// <summary>
        /// Station's orientation.
        /// </summary>
        public StationOrientation? Orientation { get; set; }

        /// <summary>
        /// Station's image information.
        /// </summary>
        public StationImageInfo? ImageInfo { get; set; }

        /// <summary>
        /// Station's Tileset information.
        /// </summary>
        public StationTilesetInfo? TilesetInfo { get; set; }

        /// <summary>
        /// Station's calibration information.
        /// </summary>
        public StationCalibration? Calibration { get; set; }

        /// <summary>
        /// Station's capture date, represent in ISO 8601 (UTC) format.
        /// </summary>
        public DateTime? CaptureUtc { get; set; }
    }
}
