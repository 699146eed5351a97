/*
 * Carries the settings a client sends to create a point cloud: name, external id, coordinate
 * reference system, and the import, auto-ingest and classification options.
 */
namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Every property is nullable, including the bool flags, so null can stand for an option that
    /// was not chosen, distinct from an explicit false. Unlike Pointcloud, CRS here is a Crs
    /// object, not an EPSG code string.
    /// </summary>
    public record PointcloudCreationRequest
    {
        /// <summary>
        /// Pointcloud name, does not have to be unique.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// A User supplied Id to help link this Pointcloud resource with other systems e.g. the serial number of the project in a customers project management system.
        /// </summary>
        public string? ExternalFileId { get; set; }

        /// <summary>
        /// Spatial Coordinate Reference System the project is recorded in.
        /// </summary>
        public Crs? CRS { get; set; }

        /// <summary>
        /// Indicates whether the pointcloud allows additional imports
        /// </summary>
        public bool? MultiImportsAllowed { get; set; }

        /// <summary>
        /// Used to determine whether processing (auto ingest) must occur automatically after pointcloud imports complete
        /// </summary>
        public bool? AutoIngestAfterImports { get; set; }

        /// <summary>
        /// When specified, any processing services (i.e. ground classification) will be configured accordingly
        /// Use this to apply point classifications and configure the ground classification process 
        /// </summary>
        public ClassifierSpec? Classifier { get; set; }
    }
}
