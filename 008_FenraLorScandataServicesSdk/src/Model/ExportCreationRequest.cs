using System.Collections.Generic;

namespace FenraLor.ScandataServices.Sdk.Model
{
    /// <summary>
    /// Create a export request
    /// </summary>
    public class ExportCreationRequest
    {
        /// <summary>
        /// The name of the export
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Point cloud Ids to export
        /// </summary>
        public IEnumerable<string> PointcloudIds { get; set; }

        /// <summary>
        /// Point cloud output format (Default is laz)
        /// </summary>
        public string Format { get; set; } = "laz";

        /// <summary>
        /// GeoJson to use to keep points inside or outside the polygons in the GeoJson (Optional)
        /// </summary>
        public string GeoJsonFilter { get; set; }

        /// <summary>
        /// Clip box to use to keep points aligned with the clip box (Optional)
        /// </summary>
        public ClipBox ClipBoxFilter { get; set; }
    }
}
