using System;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// StationCreateRequest.
    /// </summary>
    public class StationCreateRequest
    {
        /// <summary>
        /// Station's name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Final PTX/E57 filename defined in the pointcloud creation request.
        /// </summary>
        public string? Filename { get; set; }

        /// <summary>
        /// Station's orientation.
        /// </summary>
        public StationOrientation? Orientation { get; set; }

        /// <summary>
        /// Station's position.
        /// </summary>
        public StationPosition? Position { get; set; }

        /// <summary>
        /// Station's Field Of View in degrees.
        /// </summary>
        public StationFieldOfView? FOV { get; set; }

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
