/*
 * Describes one point cloud as the service reports it: identity and an external link to other
 * systems, capture and processing dates, storage and point statistics, location, tags, preview
 * images, soft-delete state, error details, and the import and classification settings. Every
 * property has a public getter and setter, so a JSON serializer such as Newtonsoft.Json can fill
 * it straight from a response. Reference-typed values are nullable because the service may leave
 * them unset; for example, ClassStatistics stays null for an unclassified cloud. Every date except
 * CaptureDatetimeUtc is kept as a string, so parsing and time-zone handling fall to the caller.
 */
using System;
using System.Collections.Generic;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// As a record, two instances are equal when all their property values are equal, but
    /// ClassStatistics and Tags are compared by reference. Two copies that hold separately built
    /// dictionaries or sequences with the same contents are therefore not equal. A with expression
    /// copies only top-level values, so the copy shares the same ClassStatistics and Tags instances
    /// as the original. Counters such as FileSize, NumberOfFiles and PointCount are value types, so
    /// they read as zero, not null, when the response omits them. PointCount is an unsigned 64-bit
    /// value, so arithmetic that mixes it with the signed long FileSize or the long counts in
    /// ClassStatistics needs explicit casts.
    /// </summary>
    public record Pointcloud
    {
        /// <summary>
        /// Unique pointcloud Id.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Name of pointcloud, does not have to be unique.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// A User supplied Id to help link this Pointcloud resource with other systems e.g. 
        /// the serial number of the project in a customers project management system.
        /// </summary>
        public string? ExternalFileId { get; set; }

        /// <summary>
        /// Approximate surface area of coverage.
        /// </summary>
        public double? Area { get; set; }

        /// <summary>
        /// The capture date of the scandata in its own time zone.
        /// </summary>
        public string? CaptureDate { get; set; }

        /// <summary>
        /// The capture date in UTC time. If time is not recorded then this will be null.
        /// </summary>
        public DateTime? CaptureDatetimeUtc { get; set; }

        /// <summary>
        /// Dictionary containing the class numbers and their point counts. 
        /// This will be null when a pointcloud has no classification.
        /// </summary>
        public Dictionary<string, long>? ClassStatistics { get; set; }

        /// <summary>
        /// EPSG code of the pointcloud's 2-dimensional coordinate reference system.
        /// </summary>
        public string? Crs { get; set; }

        /// <summary>
        /// An indicator state used to represent each pointcloud's principle status.
        /// 
        /// When creating new pointclouds and updating imports, you should treat status <br />
        /// as read-only. The expected behaviour of the system is that status will be either <br />
        /// set to 'processing' or 'error' if the server encounters an issue. Users should not <br />
        /// set this property to 'error' and the only two available values on pointcloud creation <br />
        /// and updates are 'processing' or 'completed'. It will be adjusted to 'processing' by <br />
        /// the system if completed is asserted.
        /// </summary>
        public PointcloudStatus Status { get; set; }

        /// <summary>
        /// The size in bytes of all imported files.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Indicates whether the pointcloud contains point classification values.
        /// </summary>
        public bool IsClassified { get; set; }

        /// <summary>
        /// The physical address of the site.
        /// </summary>
        public Address? Location { get; set; }

        /// <summary>
        /// User notes for the pointcloud. Can be a maximum of 1024 characters.
        /// </summary>
        public string? Notes { get; set; }

        /// <summary>
        /// Total number of files that were imported.
        /// </summary>
        public int NumberOfFiles { get; set; }

        /// <summary>
        /// Total number of stations that were imported.
        /// </summary>
        public int NumberOfStations { get; set; }

        /// <summary>
        /// The total number of points when all files were ingested.
        /// </summary>
        public ulong PointCount { get; set; }

        /// <summary>
        /// A generated 2D image of the point cloud.
        /// </summary>
        public Uri? PreviewUrl { get; set; }

        /// <summary>
        /// Technology used to acquire the data.
        /// </summary>
        public string? ScannerType { get; set; }

        /// <summary>
        /// User created tags to make providing search criteria easier.
        /// Tags are case-insensitive and are not unique on Pointclouds.
        /// Resource requests for Tags are case-sensitive and must match the actual e.g. added by user.
        /// </summary>
        public IEnumerable<string>? Tags { get; set; }

        /// <summary>
        /// A generated 2D image of the point cloud
        /// </summary>
        public Uri? ThumbnailUrl { get; set; }

        /// <summary>
        /// Name of the user with permission that created the pointcloud.
        /// </summary>
        public string? UploadedBy { get; set; }

        /// <summary>
        /// The date this resource was created in the users project local datetime
        /// All dates relating to pointclouds are in the inherited local timezone 
        /// </summary>
        public string? UploadedDate { get; set; }

        /// <summary>
        /// The date the project began conversion of the supplied scan data
        /// </summary>
        public string? IngestionStartedDate { get; set; }

        /// <summary>
        /// The date the project finished conversion of the supplied scan data
        /// </summary>
        public string? IngestionFinishedDate { get; set; }

        /// <summary>
        /// Soft-deleted on or not.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// If the pointcloud has been deleted, this the date that the resource was deleted
        /// </summary>
        public string? DeletedDate { get; set; }

        /// <summary>
        /// If the pointcloud has been deleted, this is the username of who deleted it
        /// </summary>
        public string? DeletedBy { get; set; }

        /// <summary>
        /// Contains information on this processing run if an error occured.
        /// 
        /// Type
        /// * `processing` - issue with scandata in original source files or the combined results
        /// * `internalserver` -  there was an issue on the server side
        /// * Do not show the internal server error, a message like "try again soon" should be shown to end users or 
        /// to support them in them getting the result they want by creating a new pointcloud with the same files
        /// </summary>
        public PointcloudErrorInfo? ErrorInfo { get; set; }

        /// <summary>
        /// StationTransform is nullable like the other reference members, so it stays null whenever
        /// the response carries no value for it, and callers should check for null before reading
        /// it.
        /// </summary>
        public StationTransform? StationTransform { get; set; }

        /// <summary>
        /// Indicates whether the pointcloud allows additional imports
        /// </summary>
        public bool MultiImportsAllowed { get; set; }

        /// <summary>
        /// Used to determine whether processing (auto ingest) must occur automatically after pointcloud imports complete
        /// </summary>
        public bool AutoIngestAfterImports { get; set; }

        /// <summary>
        /// If the pointcloud was classified by a server managed classification process, the server 
        /// returned classifier configuration will be captured here for reference.
        /// </summary>
        public ClassifierSpec? Classifier { get; set; }
    }
}
