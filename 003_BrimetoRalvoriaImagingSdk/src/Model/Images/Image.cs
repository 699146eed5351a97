using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Constants;
using Brimeto.Ralvoria.Imaging.Sdk.Model.Images.Metadata;

namespace Brimeto.Ralvoria.Imaging.Sdk.Model.Images
{
    public class Image
    {
        /// <summary>
        /// Unique ID of the image.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Path to the image.
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Current status of the image.
        /// </summary>
        public UploadStatus Status { get; set; }

        /// <summary>
        /// URL to use to update/upload the image.
        /// </summary>
        public Uri? UploadUrl { get; set; }

        /// <summary>
        /// Indicates if multipart support is enabled to support chunked file uploads for large files.
        /// </summary>
        public bool? Multipart { get; set; }
        
        /// <summary>
        /// URL to use to download the image.
        /// </summary>
        public Uri? DownloadUrl { get; set; }

        /// <summary>
        /// Size of the image in bytes.
        /// </summary>
        public long? Size { get; set; }

        /// <summary>
        /// Date and time the item was created.
        /// RFC 3339 formatted date-time with UTC timezone. The value will be converted to UTC - 2025-12-24T23:45:32Z.
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// GUID of the user who created the item.
        /// </summary>
        public string? CreatedBy { get; set; }

        /// <summary>
        /// Last modified on date/time.
        /// RFC 3339 formatted date-time with UTC timezone. The value will be converted to UTC - 2025-12-24T23:45:32Z.
        /// </summary>
        public DateTimeOffset ModifiedOn { get; set; }

        /// <summary>
        /// GUID of the user who last modified the item.
        /// </summary>
        public string? ModifiedBy { get; set; }

        /// <summary>
        /// Camera metadata.
        /// </summary>
        public CameraMetadata? CameraMetadata { get; set; }

        /// <summary>
        /// Position of the camera.
        /// </summary>
        public Position? Position { get; set; }

        /// <summary>
        /// Georegistration information for the image
        /// </summary>
        public GpsPosition? GpsPosition { get; set; }

        /// <summary>
        /// Information about the field of view of the camera. 
        /// </summary>
        public FieldOfView? FOV { get; set; }

        /// <summary>
        /// Orientation of the camera.
        /// </summary>
        public Orientation? Orientation { get; set; }

        /// <summary>
        /// Quaternion Orientation of the camera.
        /// </summary>
        public QuaternionOrientation? QuaternionOrientation { get; set; }
        
        /// <summary>
        /// Information about the image/image itself.
        /// </summary>
        public ImageInfo? ImageInfo { get; set; }

        /// <summary>
        /// Information about the image tileset.
        /// </summary>
        public Tileset? Tileset { get; set; }
        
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
        /// RFC 3339 formatted date-time with UTC timezone. The value will be converted to UTC - 2025-12-24T23:45:32Z.
        /// </summary>
        public DateTimeOffset? CaptureUtc { get; set; }

        /// <summary>
        /// Collection of flags associated with the image collection item.
        /// </summary>
        public List<string>? Flags { get; set; }

        /// <summary>
        /// Specifies the classification and convertibility of an image's content. Auto-concluded during image detection process. Only needed for an image already uploaded via the source file staging process
        /// </summary>
        public ImageType ImageType { get; set; }

        /// <summary>
        /// Indicates whether the image is configured for automatic ingestion after upload completion.
        /// </summary>
        /// <remarks>
        /// When true, the image status transitions through the pipeline automatically: Pending -> PendingIngestion -> Ingesting -> Ready.
        /// When false, the image remains in Pending status until manual ingestion is triggered.
        /// Raw format images or unsupported image formats cannot be auto-ingested.
        /// </remarks>
        public bool AutoIngest { get; set; }
    }
}
