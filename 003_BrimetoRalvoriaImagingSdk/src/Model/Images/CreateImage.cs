using System;
using System.Text.Json.Serialization;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images
{
    /// <summary>
    /// Model to create a new image.
    /// </summary>
    public class CreateImage
    {
        /// <summary>
        /// Relative path to the image folder. (e.g. "marketplace/avatar.jpg" where "marketplace" is the root folder and "avatar.jpg" is the image name)
        /// Must not be null or empty. Must not contain any whitespace or '//' characters.
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Indicates whether multipart upload is enabled to support chunked file uploads for large files.
        /// Default is false
        /// </summary>
        public bool Multipart { get; set; }

        /// <summary>
        /// Camera metadata.
        /// </summary>
        public CameraMetadata? CameraMetadata { get; set; }

        /// <summary>
        /// Orientation of the camera.
        /// </summary>
        public Orientation? Orientation { get; set; }

        /// <summary>
        /// Position of the camera.
        /// </summary>
        public Position? Position { get; set; }

        /// <summary>
        /// GPS information of the intended image
        /// </summary>
        public GpsPosition? GpsPosition { get; set; }

        /// <summary>
        /// Information about the field of view of the camera. 
        /// </summary>
        public FieldOfView? FOV { get; set; }
        
        /// <summary>
        /// Undistorted camera model parameters
        /// </summary>
        public UndistortedCalibration? UndistortedCalibration { get; set; }

        /// <summary>
        /// Lens distortion model parameters
        /// </summary>
        public DistortedPerspectiveCalibration? DistortedPerspectiveCalibration { get; set; }

        /// <summary>
        /// Calibration model parameters. Can be fisheye or perspective
        /// </summary>
        public FisheyeCalibration? FisheyeCalibration { get; set; }

        /// <summary>
        /// Date and time when the image was captured/taken.
        /// </summary>
        public DateTimeOffset? CaptureUtc { get; set; }

        /// <summary>
        /// Specifies the classification and convertibility of an image's content. Auto-concluded during image detection process. Only needed for an image already uploaded via the source file staging process
        /// </summary>
        public ImageType ImageType { get; set; }

        /// <summary>
        /// Indicates whether the image should be automatically ingested after upload. Default is false
        /// If true, the image status will be set to PendingIngestion upon upload completion, triggering automatic processing of image format. 
        /// If false, the image status will be set to Ready and the image will already be processed.
        /// Raw format images or unsupported image formats cannot be auto-ingested.
        /// </summary>
        public bool AutoIngest { get; set; }
    }
}
